/*
 * Holds one PDO mapping as an ordered array of entries, each with a bit length, an object index
 * and a subindex. The mapping can be built from an object-directory IMapping, from free text made
 * of triples, or from MappingEntry XML elements. It can be written back as one text line per entry
 * or as XML attributes. When an object directory is supplied, text parsing checks that each index
 * and subindex exists and clamps the bit length to the size of the data type. Comparison against
 * an IMapping is by position, and Clone copies the entry array.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Eds;
using Eds.ObjDir;



namespace CanOpenProtocol.Controls {
  // ==================================================================
  public class PdoMapping : ICloneable {

    // ----------------------------------------------------------------
    class MappingEntry : ICloneable{
      /// <summary>
      /// Length of the mapped value in bits; zero marks the entry as disabled (see Enabled).
      /// </summary>
      public byte Bits;
      public ushort Index;
      public byte SubIndex;

      /// <summary>
      /// Copies the directory entry's fields as they are, without any range or existence check.
      /// </summary>
      public MappingEntry(IMappingEntry e) {
        this.Bits = e.Bits;
        this.Index = e.Index;
        this.SubIndex = e.Subindex;
      }

      private MappingEntry(byte b, ushort i, byte s)
        {this.Bits = b; this.Index = i; this.SubIndex = s;}

      // ----------------------------------------------------------------
      public MappingEntry(string b, string i, string s, IObjectDirectory obj) {
        // b and s are parsed as decimal and i as hex, so "8", "6000", "1" gives 8 bits at index
        // 0x6000, subindex 1. Without a directory the parsed values are kept unchecked.
        try {
          this.Bits = byte.Parse(b);
          this.Index = Convert.ToUInt16(i, 16);
          this.SubIndex = byte.Parse(s);
          if(obj == null)
            return;
          IIndex idx = obj[Index];
          if(idx == null)
            throw new FormatException(RM.GetString("properties.user.pdo.map.except"));
          ISubIndex subIdx = idx[SubIndex];
          if(subIdx == null)
            throw new FormatException(RM.GetString("properties.user.pdo.map.except"));
          // Only an int size result clamps Bits; for example 32 bits requested for a 2-byte type
          // becomes 16. Any other result leaves Bits as parsed.
          object len = ObjectInfoBase.GetTypeSizeObject(subIdx.DataType);
          
          if (len is int) {
            byte maxBits = (byte)((int)len * 8);
            if (maxBits < Bits)
              Bits = maxBits;
          }
        }
        finally {
          // This runs even when an earlier step threw; if Bits already exceeds 64, the
          // OverflowException replaces the pending exception.
          if(Bits > 64)
            throw new OverflowException(RM.GetString("properties.user.pdo.map.bits"));
        }
      }

      // ----------------------------------------------------------------
      public string ToString() {
        // Index is written in hex and SubIndex in decimal, matching how the parsing constructor
        // reads them.
        return String.Format("{0} {1:X} {2}", Bits, Index, SubIndex);
      }

      // ----------------------------------------------------------------
      public void Write(XmlTextWriter writer) {
        // Index is written in hex so the XML constructor, which hands it to the hex-parsing entry
        // constructor, reads the same value back.
        writer.WriteAttributeString("Index", Index.ToString("X"));
        writer.WriteAttributeString("SubIndex", SubIndex.ToString());
        writer.WriteAttributeString("Bits", Bits.ToString());
      }

      // ----------------------------------------------------------------
      public bool IsEqual(IMappingEntry other) {
        return (this.Bits == other.Bits && this.Index == other.Index && this.SubIndex == other.Subindex); 
      }

      // ----------------------------------------------------------------
      public bool Enabled {
        get{
          return Bits != 0;
        }
      }

      // ----------------------------------------------------------------
      public bool AddPdoMapEntry(IDeviceWritable dev, int pdo, byte entry, bool rPdo ) {
        // rPdo chooses between receive and transmit mapping; entry is this entry's position within
        // the PDO, and the device call's result is passed back.
        if(rPdo)
          return dev.AddRPdoMapEntry(pdo, entry, Bits, Index, SubIndex);
        else
          return dev.AddTPdoMapEntry(pdo, entry, Bits, Index, SubIndex);
      }

      public object Clone() {
        return new MappingEntry(Bits, Index, SubIndex);
      }
    }

    /// <summary>
    /// Entries in mapping order; this array is what Write, ToString and IsEqual walk.
    /// </summary>
    private MappingEntry[] maps;
    /// <summary>
    /// Stays null for XML-loaded and default instances, which disables the per-entry existence and
    /// size checks.
    /// </summary>
    private IObjectDirectory obj; // for checking the data length

    public PdoMapping() {
      maps = new MappingEntry[0];
    }

    // ----------------------------------------------------------------
    public PdoMapping(IMapping map, IObjectDirectory dir) {
      // A null map or null Entries yields an empty array rather than a null one.
      int idx = 0, temp = (map != null && map.Entries != null) ?map.Entries.Length:0;
      maps = new MappingEntry[temp];
      obj = dir;

      if(temp == 0)
        return;
      foreach (IMappingEntry entry in map.Entries)
        maps[idx++] = new MappingEntry(entry);
    }

    /// <summary>
    /// Used by Clone; Array.Clone makes a shallow copy, so the new mapping shares the same
    /// MappingEntry objects.
    /// </summary>
    private  PdoMapping(MappingEntry[] maps, IObjectDirectory dir) {
      this.maps = (MappingEntry[])maps.Clone();
      this.obj = dir;
    }

    // ----------------------------------------------------------------
    private static string NextPart(string[] parts, ref int idx) {
      // Returns the next non-empty trimmed token, recursing over the empty tokens left by adjacent
      // separators. For example, "8,,6000" yields "8" and then "6000"; null means the tokens are
      // used up.
      if (idx >= parts.Length)
        return null;
      string retVal = parts[idx++].Trim();
      return retVal.Length > 0 ? retVal : NextPart(parts, ref idx);
    }
    // ----------------------------------------------------------------
    public PdoMapping(string data, IObjectDirectory dir) {
      obj = dir;
      // CRLF is first reduced to LF and every LF becomes a comma, so line breaks separate tokens
      // just like spaces, commas and semicolons.
      data = data.Replace("\r\n", "\n");
      data = data.Replace("\n", ",");
      string[] parts = data.Split(new char[]{' ', ',', ';'});
      ArrayList arr = new ArrayList();
      int idx = 0;
      while (true) {
        string bits = NextPart(parts, ref idx);
        string index = NextPart(parts, ref idx);
        string subIndex = NextPart(parts, ref idx);
        // A trailing group of fewer than three tokens is dropped without error.
        if (bits == null || index == null || subIndex == null)
          break;
        arr.Add(new MappingEntry(bits, index, subIndex, obj));
        
      }
      maps = (MappingEntry[]) arr.ToArray(typeof (MappingEntry));

      // The summed bit lengths may not exceed 64 (8 bytes). For example, 32+16+16 passes, while
      // adding another 8 throws.
      int len = 0;
      foreach (MappingEntry me in maps)
        len += me.Bits;

      if(len > 0x40)
        throw new Exception(RM.GetString("properties.user.pdo.map.bits"));
    }

    // ----------------------------------------------------------------
    public  PdoMapping(XmlTextReader reader) {
      
      // Steps from the current node to its first child; the loop then consumes MappingEntry
      // elements until some other node is reached.
      reader.Read();
      MappingEntry me;
      ArrayList arr = new ArrayList();
      while(reader.IsStartElement("MappingEntry")) {
        // Elements without an Index attribute are skipped, but the reader still advances past
        // them.
        if(reader.GetAttribute("Index") != null) {
          // A null directory is passed, so XML entries are parsed but not checked against the
          // object directory.
          me = new MappingEntry(reader["Bits"], reader["Index"],
                                reader["SubIndex"], null);
          arr.Add(me);
        }
        reader.Read();
      }
      maps = (MappingEntry[]) arr.ToArray(typeof (MappingEntry));
    }

    // ----------------------------------------------------------------
    public new string ToString() {
      string retVal = String.Empty;
      foreach (MappingEntry me in maps) {
        if (retVal.Length > 0) retVal += "\n";
        retVal += me.ToString();
      }
      return retVal;
    }

    // ----------------------------------------------------------------
    public bool IsEmpty {
      get {return maps == null || maps.Length == 0; }
    }

    // ----------------------------------------------------------------
    public void Write(XmlTextWriter writer) {
      // Writes only the MappingEntry child elements; the caller opens and closes the enclosing
      // element.
      foreach (MappingEntry me in maps) {
        writer.WriteStartElement("MappingEntry");
        me.Write(writer);
        writer.WriteEndElement();
      }
    }

    // ----------------------------------------------------------------
    public bool IsEqual(IMapping other) {
      // test null references like Container ArrayList
      if (maps == null || other.Entries == null)
        return (maps == other.Entries);

      // Entries must match one-to-one in the same order; the same entries in a different order
      // compare unequal.
      int len = other.Entries.Length;
      if (len != maps.Length)
        return false;
      for (int i=0; i < len; i++)
        if (!maps[i].IsEqual(other.Entries[i]))
          return false;
      return true;
    }

    public object Clone() {
      return new PdoMapping(maps, obj);
    }
  }
}
