/*
 * Holds a numbered list of elements, each with text and an optional explicit integer value. Save
 * writes a keyword plus one value and text pair per element, counting up from a minimum and
 * restarting from any explicit value. SaveLinear writes only the texts, under a "Param" keyword.
 * Neither writes anything when the list is empty. Clone copies the number and each element, so the
 * copy can be edited separately.
 */
using System;
using antlr.collections;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;
using Eds.DeviceNet.Reader;

namespace Eds.DeviceNet
{
    public class EnumEntry : ICloneable
    {
        private AstInt number;
        
        #region ICloneable Members

        public object Clone()
        {
            // The int cast gives a starting entry, and then the number is replaced by a full
            // clone; elements are cloned one by one, so the two entries hold separate element
            // objects.
            EnumEntry cp = new EnumEntry((int)number);
            cp.number = (AstInt)number.Clone();
            foreach (Element e in elements)
                cp.elements.Add((Element)e.Clone());
            return cp;
        }

        #endregion

        #region Element Class
        public class Element : ICloneable
        {
            /// <summary>
            /// Starts unset; only the constructors that take a value fill it.
            /// </summary>
            internal OptInt value = new OptInt();
            private AstString text;

            public Element(AST text)
            {
                this.text = new AstString(text);
            }
            public Element(AST value, AST text)
            {
                this.text = new AstString(text);
                this.value = new OptInt(value);
            }
            public Element(string text)
            {

                this.text = new AstString();
                this.text.Value = text;
            }
            public Element(int value, string text)
                : this(text)
            {
                this.value = new OptInt();
                this.value.Value = value;
            }

            public bool ValueValid
            {
                get
                {
                    return value.Valid;
                }
            }
            public int Value
            {
                get
                {
                    return value.Value;
                }
            }
            public string Text
            {
                get
                {
                    return text.Value;
                }
            }

            internal void SaveLinear(EdsFormatter formatter)
            {
                formatter.EntryC(text);
            }
            /// <summary>
            /// enumValue is shared across the caller's loop by reference: an explicit value
            /// replaces the running count, and the caller adds one after each element, so later
            /// elements continue from it.
            /// </summary>
            internal void Save(EdsFormatter formatter, ref int enumValue)
            {
                if (value.Valid) enumValue = value.Value;
                formatter.Entry(enumValue, value.Comment);
                formatter.EntryC(text);
            }

            #region ICloneable Members

            public object Clone()
            {
                // The placeholder text is replaced right away by a clone of the real text.
                Element cp = new Element(string.Empty);
                cp.value = (OptInt)value.Clone();
                cp.text = (AstString)text.Clone();
                return cp;
            }

            #endregion
        }
        #endregion

        #region Props
        public EnumElementCollection Elements
        {
            get
            {
                return elements;
            }
        }
        public int Number
        {
            get
            {
                return (int)number;
            }
            set
            {
                number.Value = value;
            }
        }
        #endregion
        #region Data
        private EnumElementCollection elements = new EnumElementCollection();
        #endregion

        public EnumEntry(int val)
        {
            number = new AstInt(val);
        }
        public EnumEntry(AST eName, int val)
        {
            number = new AstInt(val);
            number.AssignAst(eName);
        }

        /// <summary>
        /// Wraps MyAST.GetNumValue; used to turn the minimum-value text into an int.
        /// </summary>
        public static int ParsePrefixInt(string text)
        {
            return MyAST.GetNumValue(text);
        }
        internal void Save(EdsFormatter formatter, string prefix, string minimumValue)
        {
            if( elements.Count <= 0 )
                return;
            int minVal;
            // If parsing throws, counting starts at 0.
            try
            {
                minVal = ParsePrefixInt(minimumValue);
            }
            catch
            {
                minVal = 0;
            }
            Save(formatter, prefix, minVal);
        }
        internal void SaveLinear(EdsFormatter formatter, string minimumValue)
        {
            if (elements.Count <= 0)
                return;
            int minVal;
            try
            {
                minVal = ParsePrefixInt(minimumValue);
            }
            catch
            {
                minVal = 0;
            }

            // The first element's value goes along with the keyword, as in the prefixed Save.
            formatter.KeywordC("Param" + number.ToString(), elements[0].value);
            foreach (Element e in elements)
                e.SaveLinear(formatter);
        }
        /// <summary>
        /// Worked example: minimum 1 and elements A, B=5, C. A writes 1 and the count becomes 2; B
        /// resets it to 5 and writes 5, and the count becomes 6; C writes 6.
        /// </summary>
        private void Save(EdsFormatter formatter, string prefix, int minimumValue)
        {
            if (elements.Count <= 0)
                return;
            AstHandle entry = elements[0].value;
            formatter.KeywordC(prefix + number.ToString(), entry);

            int enumValue = minimumValue;
            foreach (Element e in elements)
            {
                e.Save(formatter, ref enumValue);
                enumValue++;
            }
        }

        public string EnumsText
        {
            get
            {
                string s = string.Empty;
                foreach (Element e in elements)
                {
                    if (s.Length > 0)
                        s += " ";
                    // Elements are joined by single spaces, each written as its quoted text with
                    // "value=" in front when a value is set; A without a value and B with 5 give
                    // "A" 5="B".
                    s += (e.ValueValid ? e.Value.ToString() + "=" : string.Empty) + "\"" + e.Text + "\"";
                }
                return s;
            }
        }
        public void SetElements(EnumEntry other)
        {
            // Both entries end up holding the same collection object, so later adds or removals
            // through either one are seen by both.
            this.elements = other.elements;
        }

    }
}
