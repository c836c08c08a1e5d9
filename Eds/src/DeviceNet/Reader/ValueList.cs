/*
 * Holds value strings read from attributes w0, w1, … up to the first one missing. With store true
 * the list is also saved under its Name attribute in static tables. With store false, a
 * "predefined" attribute copies a saved list instead, so stored lists must be read first.
 */
using System;
using System.Collections;
using System.Xml;

namespace Eds.DeviceNet.Reader
{
  public class ValueList : ArrayList
  {
    static ArrayList names;
    static ArrayList data;

    public ValueList(XmlTextReader reader, bool store) {
      if (!store && reader["predefined"] != null) GetPreDef(reader["predefined"]);
      else {
        for(int idx=0; reader["w"+idx.ToString()] != null; ++idx) {
          Add(reader["w"+idx.ToString()]);
        }
        if (store) {
          if (names == null) { names = new ArrayList(); data = new ArrayList(); }
          names.Add(reader["Name"]);
          data.Add(this);
        }
      }
      
    }

    void  GetPreDef(string name) {
      if (names != null) {
        for (int i=0; i<names.Count;++i) if ((string)names[i] == name) {
          Clear(); AddRange((ArrayList)data[i]);
          return;
        }
      }
      // An unknown predefined name throws.
      throw new Exception(string.Format(RM.GetString("err.unknownType"),name));

    } 
  }
}
