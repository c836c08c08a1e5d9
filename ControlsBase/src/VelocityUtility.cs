/*
 * Helpers for templates: turn a code into a char, format an int as uppercase hex, HTML-encode text
 * with line breaks, and create empty collections.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;

namespace ControlsBase
{
    public class VelocityUtility
    {
        public char ASCII2CHAR(int ascii)
        {
            char c = (char)ascii;
            return c;
        }

        public string int2X(int number)
        {
            return number.ToString("X");
        }

        public string HtmlEncode(string str)
        {
            // CRLF is first reduced to LF, so each line break yields exactly one <br>.
            return HttpUtility.HtmlEncode(str).Replace("\r\n", "\n").Replace("\n", "<br>\n");
        }

        public Hashtable MakeHashtable()
        {
            return new Hashtable();
        }

        public ListDictionary MakeListDictionary()
        {
            return new ListDictionary();
        }
    }
}
