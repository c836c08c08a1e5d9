/*
 * Reconstructs an SDO download, in which a client writes one object to a server, from a series of
 * captured CAN frames, for display and analysis. A stream starts when Make builds an SdoDownload
 * from the client's initiate frame. Every later frame is then passed to StreamSegment.
 * StreamSegment tells the direction from the COB-ID, picks a nested frame class through its static
 * Check methods and builds that frame with Make. AddPackage then runs it through a sequence state
 * machine that records ordering and toggle errors. The stream's state is shared by these methods:
 * the sequence, byte counters, toggle, block-transfer counters and a lock-guarded package list.
 * GetData and GetStatusText report on that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CanComm;
using CommBase;
using CommBase.Protocol;
using CanUserFilter;
using System.Globalization;
using ControlsBase;
using System.Collections;
using System.ComponentModel;
using KindOf = CanUserFilter.CanOpenInfo.KindOf;

namespace CanOpenProtocol
{
  /// <summary>
  /// Serves as two things at once. It is the package for the client's initiate frame, whose first
  /// byte, index, subindex and d bytes it decodes. It is also the stream that collects every later
  /// frame of the same transfer.
  /// </summary>
  public class SdoDownload : ISdo, ISdoPackage, ICanOpenPackage, IPackage, IStream, ISdoProperty
  {
    #region Child Classes
    /// <summary>
    /// Server reply to an ordinary (non-block) initiate download. Index and subindex are read from
    /// bytes 1 to 3 of the frame through the SdoUpload helpers.
    /// </summary>
    internal class InitiateDnlResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      /// <summary>
      /// Returns an invalid-SDO package when the frame is shorter than 4 bytes. Otherwise it builds
      /// the reply. With a stream, it takes the SDO number and node from that stream. Without one,
      /// it looks up the server-to-client SDO number from the COB-ID. The count passed to
      /// CheckError differs between frame types; here it is 4.
      /// </summary>
      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new InitiateDnlResponse(canPackage, deviceInfo) :
              new InitiateDnlResponse(canPackage, stream);
        AnySdo.CheckError(ref package, 4, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      /// <summary>
      /// Response classes resolve their SDO number with GetTSdoFromCobID, and request classes use
      /// GetRSdoFromCobID, because the two directions use different COB-IDs.
      /// </summary>
      private InitiateDnlResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private InitiateDnlResponse(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// Matches when the top three bits of byte 0 equal 3. For example, 0x60 gives 0x60 &amp; 0xE0
      /// = 0x60 and matches, while 0x41 gives 0x40 and does not.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] & 0xE0) == 0x60;
      }
      /// <summary>
      /// Besides the command bits, it requires at least 4 bytes. The frame's index and subindex
      /// must also equal the stream's, so a reply for another object on the same channel is not
      /// taken.
      /// </summary>
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == SdoUpload.GetIndex(canPackage) &&
               pkg.Subindex == SdoUpload.GetSubindex(canPackage);
      }
      public int X
      {
        get { return canPackage.Data[0] & 0x1f; }
      }
      /// <summary>
      /// Copies bytes 4 onward into a zeroed 4-byte array. Missing bytes in a short frame stay
      /// zero.
      /// </summary>
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[4];
          Array.Clear(data, 0, 4);
          if (canPackage.Data.Length > 4)
            Array.Copy(canPackage.Data, 4, data, 0, canPackage.Data.Length - 4);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node { get { return this.node; } }




      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "SDO Init Download Response"; } }

      public string Description { get { return string.Empty; } }

      /// <summary>
      /// Field masks map the 8 frame bytes onto a 64-bit value, with byte 0 in the top byte. So
      /// 0xE000000000000000 covers bits 7 to 5 of byte 0, 0x00FFFF0000000000 covers bytes 1 and 2
      /// (index), 0xFF00000000 covers byte 3 (subindex), and 0xffffffff covers bytes 4 to 7.
      /// </summary>
      public IField[] GetFields()
      {
        IField[] fields = new IField[5];
        fields[0] = new Field(0xE000000000000000, "scs", "3", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[3] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        fields[4] = new Field(0xffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));

        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    /// <summary>
    /// Client request that opens a block download. SdoDownload.Check also accepts it, so a block
    /// transfer starts a stream just like an ordinary initiate.
    /// </summary>
    internal class InitiateBlockDnl : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
        IPackage package = stream == null ? new InitiateBlockDnl(canPackage, deviceInfo) :
            new InitiateBlockDnl(canPackage, stream);
        AnySdo.CheckError(ref package, 8, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private InitiateBlockDnl(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }

      private InitiateBlockDnl(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// Shifting by 1 and then by 4 keeps the top three bits of byte 0. For example, 0xC6 &gt;&gt;
      /// 5 = 6 matches. This test accepts every first byte from 0xC0 to 0xDF.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] >> 1 >> 4) == 6;
      }
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == SdoUpload.GetIndex(canPackage) &&
               pkg.Subindex == SdoUpload.GetSubindex(canPackage);
      }

      /// <summary>
      /// These properties read the bits below the command: X masks bits 4 and 3, CC is bit 2 and S
      /// is bit 1. CS is true when bit 0 is clear.
      /// </summary>
      public int X { get { return canPackage.Data[0] & 0x18; } }
      public bool CC { get { return (canPackage.Data[0] & 4) > 0; } }
      public bool S { get { return (canPackage.Data[0] & 2) > 0; } }
      public bool CS { get { return (canPackage.Data[0] & 1) == 0; } }
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[4];
          Array.Clear(data, 0, 4);
          if (canPackage.Data.Length > 4)
            Array.Copy(canPackage.Data, 4, data, 0, canPackage.Data.Length - 4);
          return data;
        }
      }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }

      public ICommPackage CommPackage { get { return canPackage; } }

      public string Object { get { return "SDO Block Download Init"; } }

      public string Description { get { return string.Empty; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[8];
        fields[0] = new Field(0xE000000000000000, "ccs", "6", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x1F00000000000000, "CC", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.cc"));
        fields[3] = new Field(0x1F00000000000000, "S", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[4] = new Field(0x1F00000000000000, "CS", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("clientCommandSpecifier"));
        fields[5] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[6] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        fields[7] = new Field(0xffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }

      #endregion
    }

    /// <summary>
    /// Server's answer to a block download initiate. StreamSegment uses its arrival to switch the
    /// stream into block mode, and AddPackage takes the first sub-block size from it.
    /// </summary>
    public class InitiateBlockDnlResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new InitiateBlockDnlResponse(canPackage, deviceInfo) :
              new InitiateBlockDnlResponse(canPackage, stream);
        AnySdo.CheckError(ref package, 6, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private InitiateBlockDnlResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private InitiateBlockDnlResponse(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      /// <summary>
      /// Requires command 5 with the low two bits equal to 0. For example, 0xA4 gives 0xA4 &gt;&gt;
      /// 5 = 5 and 0xA4 &amp; 3 = 0, so it matches, and its bit 2 sets SC.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] >> 1 >> 4) == 5 &&
               (canPackage.Data[0] & 3) == 0;
      }
      /// <summary>
      /// Unlike the ordinary initiate reply, this does not compare index and subindex with the
      /// stream. It only checks the command bits and a length of at least 4.
      /// </summary>
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        return true;
      }
      public int X
      {
        get { return canPackage.Data[0] & 0x18; }
      }
      /// <summary>
      /// SC is bit 2 of byte 0. When it is set, the block end handling in StreamSegment computes
      /// and compares a CRC.
      /// </summary>
      public bool SC { get { return (canPackage.Data[0] & 4) > 0; } }
      public int SS { get { return canPackage.Data[0] & 3; } }
      /// <summary>
      /// Byte 4 holds the number of segments the server accepts in the next sub-block. AddPackage
      /// stores it as blockPackageRequestedPackageCount.
      /// </summary>
      public int BlockSize
      {
        get { return canPackage.Data[4]; }
      }
      /// <summary>
      /// Copies bytes 5 onward into a zeroed 3-byte array. It stays zero for frames of 5 bytes or
      /// fewer.
      /// </summary>
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[3];
          Array.Clear(data, 0, 3);
          if (canPackage.Data.Length > 5)
            Array.Copy(canPackage.Data, 5, data, 0, canPackage.Data.Length - 5);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node { get {return this.node;} }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "SDO Block Download Init Response"; } }

      public string Description { get { return string.Format("BlockSize: {0}", BlockSize); } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[7];
        fields[0] = new Field(0xE000000000000000, "scs", "5", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1800000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x0400000000000000, "SC", SC.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.crc"));
        fields[3] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[4] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        fields[5] = new Field(0xff000000, "BlockSize", BlockSize.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.blockSize"));
        fields[6] = new Field(0xffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    /// <summary>
    /// Server acknowledgement sent after each sub-block of segments. Byte 1 is the last sequence
    /// number received (AckSeq), and byte 2 is the size of the next sub-block.
    /// </summary>
    internal class InitiateBlockDnlSubBlockResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new InitiateBlockDnlSubBlockResponse(canPackage, deviceInfo) :
              new InitiateBlockDnlSubBlockResponse(canPackage, stream);
        AnySdo.CheckError(ref package, 6, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private InitiateBlockDnlSubBlockResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private InitiateBlockDnlSubBlockResponse(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      /// <summary>
      /// Requires command 5 with the low two bits equal to 2. For example, 0xA2 gives 5 and 2 and
      /// matches. The other server block frames in this class set use 0 (initiate reply) and 1 (end
      /// reply).
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] >> 1 >> 4) == 5 &&
               (canPackage.Data[0] & 3) == 2;
      }
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        return true;
      }
      public int X
      {
        get { return canPackage.Data[0] & 28; }
      }
      public int SS { get { return canPackage.Data[0] & 3; } }
      public int BlockSize
      {
        get { return canPackage.Data[2]; }
      }
      public int AckSeq
      {
        get { return canPackage.Data[1]; }
      }
      /// <summary>
      /// When the frame is longer than 5 bytes, copies bytes 3 onward into a 5-byte array. An
      /// 8-byte frame fills it exactly. Otherwise it stays zero.
      /// </summary>
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[5];
          Array.Clear(data, 0, 5);
          if (canPackage.Data.Length > 5)
            Array.Copy(canPackage.Data, 3, data, 0, canPackage.Data.Length - 3);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node { get {return this.node;} }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "SDO Block Download Sub Response"; } }

      public string Description { get { return string.Format("BlockSize: {0}", BlockSize); } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[5];
        fields[0] = new Field(0xE000000000000000, "scs", "5", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1800000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x00FF000000000000, "AckSeq", AckSeq.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.ackSeq"));
        fields[3] = new Field(0xff0000000000, "BlockSize", BlockSize.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.blockSize"));
        fields[4] = new Field(0xffffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    /// <summary>
    /// Client frame that closes a block download. It carries the count of valid bytes in the last
    /// segment and a CRC. StreamSegment tests it before treating a client frame as a block segment.
    /// </summary>
    internal class BlockDnlEndRequest : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new BlockDnlEndRequest(canPackage, deviceInfo) :
              new BlockDnlEndRequest(canPackage, stream);
        AnySdo.CheckError(ref package, 8, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private BlockDnlEndRequest(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private BlockDnlEndRequest(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      /// <summary>
      /// Command 6 with bit 0 set. Block initiate frames (command 6) also pass
      /// InitiateBlockDnl.Check, so this narrower test is the one applied within block mode.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] >> 1 >> 4) == 6 &&
               (canPackage.Data[0] & 1) == 1;
      }
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == SdoUpload.GetIndex(canPackage) &&
               pkg.Subindex == SdoUpload.GetSubindex(canPackage);
      }
      /// <summary>
      /// Bits 4 to 2 hold the count of unused bytes in the last segment. The property returns 7
      /// minus that count, which is the number of data bytes. For example, 0xC9 gives (0xC9 &amp;
      /// 0x1C) &gt;&gt; 2 = 2, so N = 5.
      /// </summary>
      public int N
      {
        get { return 7-((canPackage.Data[0] & 28) >>2 ); }
      }
      public int X { get { return (canPackage.Data[0] & 2) >> 1; } }
      public bool CS { get { return (canPackage.Data[0] & 1) > 0; } }
      /// <summary>
      /// Reads bytes 1 and 2 as a little-endian 16-bit value. StreamSegment compares it with its
      /// own CRC over the acknowledged data.
      /// </summary>
      public int CRC
      {
        get
        {
          return Tools.EndianHelpers.GetUInt16(Tools.EndianHelpers.Endian.Little, canPackage.Data, 1);
        }
      }
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[5];
          Array.Clear(data, 0, 5);
          if (canPackage.Data.Length > 5)
            Array.Copy(canPackage.Data, 3, data, 0, canPackage.Data.Length - 3);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node { get {return this.node;} }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "SDO Block Download End Request"; } }

      public string Description { get { return string.Empty; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[6];
        fields[0] = new Field(0xE000000000000000, "ccs", "6", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1C00000000000000, "N", N.ToString(), RM.GetString("field.desc.cntBytesInLastSegment"));
        fields[2] = new Field(0x0200000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[3] = new Field(0x0100000000000000, "CS", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[4] = new Field(0x00FFFF0000000000, "CRC", CRC.ToString("X4", CultureInfo.CurrentUICulture),"CRC");
        fields[5] = new Field(0xffffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    /// <summary>
    /// Server's final reply to a block end request. Its arrival marks the stream Completed.
    /// </summary>
    internal class BlockDnlEndResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public int Index { get { return SdoUpload.GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoDownloadInitiateConfirm; } }
      public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new BlockDnlEndResponse(canPackage, deviceInfo) :
              new BlockDnlEndResponse(canPackage, stream);
        AnySdo.CheckError(ref package, 6, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private BlockDnlEndResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private BlockDnlEndResponse(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      /// <summary>
      /// Command 5 with the low two bits equal to 1. For example, 0xA1 matches.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] >> 1 >> 4) == 5 &&
               (canPackage.Data[0] & 3) == 1;
      }
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        return true;
      }
      public int X
      {
        get { return canPackage.Data[0] & 28; }
      }
      public int SS { get { return canPackage.Data[0] & 3; } }
      /// <summary>
      /// Only a frame longer than 7 bytes contributes, and an 8-byte frame supplies just its byte
      /// 7.
      /// </summary>
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[7];
          Array.Clear(data, 0, 7);
          if (canPackage.Data.Length > 7)
            Array.Copy(canPackage.Data, 7, data, 0, canPackage.Data.Length - 7);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node {get { return this.node; } }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "SDO Block Download End Response"; } }

      public string Description { get { return ""; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[4];
        fields[0] = new Field(0xE000000000000000, "scs", "5", RM.GetString("field.desc.dataserverCommandSpecifier"));
        fields[1] = new Field(0x1C00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x0300000000000000, "ss", SS.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.dataserverSubCommandSpecifier"));
        fields[3] = new Field(0xffffffffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// Client segment in an ordinary segmented download. Index and subindex come from the owning
    /// stream, or are -1 when there is none.
    /// </summary>
    internal class SegmentRequest : ISegSdoPackage, ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public KindOf KindOf { get { return KindOf.SdoDownloadSegmentRequest; } }
      public int SdoNumber { get { return sdoNumber; } }
      public int Index { get { return stream == null ? -1 : stream.Index; } }
      public int Subindex { get { return stream == null ? -1 : stream.Subindex; } }

      /// <summary>
      /// Needs only 1 byte. The count given to CheckError is 8 - N, so it follows how many bytes
      /// the segment says are used.
      /// </summary>
      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        IPackage package = stream == null ? new SegmentRequest(canPackage, deviceInfo) : new SegmentRequest(canPackage, stream);
        AnySdo.CheckError(ref package, 8 - ((SegmentRequest)package).N, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private SegmentRequest(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private SegmentRequest(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      /// <summary>
      /// Matches any first byte whose top three bits are zero. Block segments can look the same,
      /// which is why StreamSegment applies this test only when the stream is not in block mode.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] & 0xE0) == 0;
      }

      /// <summary>
      /// Bit 4 is the toggle. CheckToggle compares it with the stream's expected value.
      /// </summary>
      bool ISegSdoPackage.T { get { return (canPackage.Data[0] & 0x10) == 0x10; } }
      /// <summary>
      /// Bits 3 to 1 count the unused bytes at the end of the segment. For example, 0x0B gives
      /// (0x0B &gt;&gt; 1) &amp; 7 = 5, so Length = 2, and C = 1 marks the last segment.
      /// </summary>
      private int N { get { return (canPackage.Data[0] >> 1) & 7; } }
      public bool C { get { return (canPackage.Data[0] & 1) == 1; } }
      public int X { get { return 0; } }
      /// <summary>
      /// Copies bytes 1 onward into a zeroed 7-byte array. This holds the whole segment, including
      /// unused trailing bytes.
      /// </summary>
      private byte[] Data
      {
        get
        {
          byte[] data = new byte[7];
          Array.Clear(data, 0, 7);
          if (canPackage.Data.Length > 0)
            Array.Copy(canPackage.Data, 1, data, 0, canPackage.Data.Length - 1);
          return data;
        }
      }
      public int Length { get { return 7 - N; } }
      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node {get { return this.node; } }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "Download SDO-Segment"; } }

      public string Description { get { return string.Format(RM.GetString("cntBytes"), Length); } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[5];
        fields[0] = new Field(0xE000000000000000, "ccs", "0", RM.GetString("field.desc.clientCommandSpecifier"));
        fields[1] = new Field(0x1000000000000000, "t", ((ISegSdoPackage)this).T ? "1" : "0", RM.GetString("field.desc.toggleBit"));
        fields[2] = new Field(0x0E00000000000000, "n", N.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.indicatesByteCnt"));
        fields[3] = new Field(0x0100000000000000, "c", C ? "1" : "0", RM.GetString("field.desc.indicatesDownloadSegments"));
        fields[4] = new Field(0xffffffffffffff, RM.GetString("field.segData"), StringToBinary.ToString(Data), RM.GetString("field.desc.atmost7Bytes"));

        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// Server confirmation of one ordinary download segment. Its command bits (0x20) are the same
    /// as an initiate request's, so the two are told apart by COB-ID in StreamSegment.
    /// </summary>
    internal class SegmentResponse : ISegSdoPackage, ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public KindOf KindOf { get { return KindOf.SdoDownloadSegmentConfirm; } }
      public int SdoNumber { get { return sdoNumber; } }
      public int Index { get { return stream == null ? -1 : stream.Index; } }
      public int Subindex { get { return stream == null ? -1 : stream.Subindex; } }

      bool ISegSdoPackage.T { get { return (canPackage.Data[0] & 0x10) == 0x10; } }
      /// <summary>
      /// The low four bits of byte 0, below the toggle bit.
      /// </summary>
      public int X { get { return canPackage.Data[0] & 0x0F; } }
      private byte[] Reserved
      {
        get
        {
          byte[] data = new byte[7];
          Array.Clear(data, 0, 7);
          if (canPackage.Data.Length > 0)
            Array.Copy(canPackage.Data, 1, data, 0, canPackage.Data.Length - 1);
          return data;
        }
      }
      /// <summary>
      /// Needs only 1 byte, since a segment response carries no payload.
      /// </summary>
      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
          IPackage package = stream == null ? new SegmentResponse(canPackage, deviceInfo) :
              new SegmentResponse(canPackage, stream);
        AnySdo.CheckError(ref package, 1, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      private SegmentResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private SegmentResponse(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] & 0xE0) == 0x20;
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node {get { return this.node; } }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return "Segment response"; } }

      public string Description { get { return string.Empty; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[4];
        fields[0] = new Field(0xE000000000000000, "scs", "1", RM.GetString("field.desc.serverCommandSpecifier"));
        fields[1] = new Field(0x1000000000000000, "t", ((ISegSdoPackage)this).T ? "1" : "0", RM.GetString("field.desc.toggleBit2"));
        fields[2] = new Field(0x0F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[3] = new Field(0xffffffffffffff, RM.GetString("field.reserved(hex)"), StringToBinary.ToString(Reserved), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    
    /// <summary>
    /// One data segment of a block download. Byte 0 holds the last-segment flag in bit 7 and the
    /// sequence number in bits 6 to 0, and bytes 1 to 7 carry data. Length starts at 7. It is cut
    /// to the end request's N for the final segment. IsAcked is set when a sub-block response
    /// covers the segment.
    /// </summary>
    internal class BlockTransferSegment : ISegSdoPackage, ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoDownload stream;
      private ICanPackage canPackage;
      private int node;

      public KindOf KindOf { get { return KindOf.SdoDownloadSegmentRequest; } }
      public int SdoNumber { get { return sdoNumber; } }
      public int Index { get { return stream == null ? -1 : stream.Index; } }
      public int Subindex { get { return stream == null ? -1 : stream.Subindex; } }
      public bool IsAcked { get; set; }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoDownload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        IPackage package = stream == null ? new BlockTransferSegment(canPackage, deviceInfo) : new BlockTransferSegment(canPackage, stream);
        AnySdo.CheckError(ref package, 8, ref error, ok);
        return package;
      }
      private int sdoNumber = -1;
      /// <summary>
      /// Defaults to a full 7 bytes. Only the block end handling in StreamSegment lowers it, and
      /// only on the last recorded segment.
      /// </summary>
      public int Length { get; set; } = 7;
      private BlockTransferSegment(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;

      }
      private BlockTransferSegment(ICanPackage canPackage, SdoDownload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }

      public static bool Check(ICanPackage canPackage)
      {
        return (canPackage.Data[0] & 0xE0) == 0;
      }

      /// <summary>
      /// Block segments carry no toggle bit, so this reports false. AddPackage does not run
      /// CheckToggle on them.
      /// </summary>
      bool ISegSdoPackage.T { get { return (false); } }
      public int X { get { return 0; } }
      /// <summary>
      /// Bits 6 to 0 of byte 0. For example, 0x85 gives sequence 5 with IsLastSegment set.
      /// </summary>
      public int SequenceNo { get { return (canPackage.Data[0] & 0x7F); } }
      public bool IsLastSegment { get { return (canPackage.Data[0] & 0x80) > 0; } }
      private byte[] Data
      {
        get
        {
          byte[] data = new byte[7];
          Array.Clear(data, 0, 7);
          if (canPackage.Data.Length > 0)
            Array.Copy(canPackage.Data, 1, data, 0, canPackage.Data.Length - 1);
          return data;
        }
      }

      #region IPackage Members

      public IStream Stream
      {
        get { return stream; }
      }

      public int Node { get { return this.node; } }

      public ICommPackage CommPackage
      {
        get { return canPackage; }
      }

      public string Object { get { return $"SDO Block Download Segment ({SequenceNo})" + (IsLastSegment ? " - Last" : ""); } }

      public string Description { get { return string.Format(RM.GetString("cntBytes"), Length) + (IsAcked ? " - Acked" : ""); } }

      /// <summary>
      /// Builds a mask with one 0xFF byte for each valid byte, starting from the low end of the
      /// 64-bit value. For example, Length 3 gives 0xFFFFFF. The data field shows only the first
      /// Length bytes of the payload.
      /// </summary>
      public IField[] GetFields()
      {
        ulong mask = 0;
        for (int i = 0; i < Length; i++)
        {
          mask |= (ulong)0xFF << (i * 8);
        }
        IField[] fields = new IField[2];
        fields[0] = new Field(0x0E00000000000000, "n", Length.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.indicatesByteCnt"));
        fields[1] = new Field(mask, RM.GetString("field.segData"), StringToBinary.ToString(Data.Take(Length).ToArray()), RM.GetString("field.desc.atmost7Bytes"));

        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    #endregion

    private ICanPackage canPackage;
    private IDeviceInfo deviceInfo;
    private int node;
    /// <summary>
    /// Milliseconds allowed between recorded frames before StreamSegment marks the stream timed
    /// out.
    /// </summary>
    private const int Timeout = 5000;
    /// <summary>
    /// Set when the server's block initiate reply arrives. After that, client frames are parsed as
    /// block segments or end requests instead of ordinary segments.
    /// </summary>
    private bool isBlockTransfer;
    /// <summary>
    /// Number of block segments seen since the last sub-block response. The ack handling uses it to
    /// find where the current sub-block starts.
    /// </summary>
    private int blockTransferTransmittedPacketsInBlock;
    /// <summary>
    /// Null until a block end request has been checked against a CRC. It stays null when the server
    /// did not request CRC support.
    /// </summary>
    private bool? blockTransferCrcOk;
    /// <summary>
    /// Reset to zero by each block initiate reply. AddPackage compares it with the requested
    /// sub-block size to decide when a sub-block response is due.
    /// </summary>
    private int blockPackageCounter;
    private int blockPackageRequestedPackageCount;
    /// <summary>
    /// Toggle value expected on the next segment request and response. It starts false and flips
    /// only after an accepted segment response.
    /// </summary>
    private bool toggle;

    #region ISdo
    public int Index { get { return SdoUpload.GetIndex(canPackage); } }

    public int Subindex { get { return SdoUpload.GetSubindex(canPackage); } }
    #endregion


    /// <summary>
    /// The top three bits of byte 0: 1 for an ordinary initiate and 6 for a block initiate.
    /// </summary>
    private int CCS { get { return (canPackage.Data[0] >> 4) >> 1; } }
    /// <summary>
    /// The expedited flag (bit 1) counts only for command 1. A block initiate is never expedited.
    /// </summary>
    private bool E { get { return CCS == 1 && (canPackage.Data[0] & 2) == 2; } }
    /// <summary>
    /// For command 1, bit 0 tells whether a size is given. For any other command, such as a block
    /// initiate, a size is always assumed. That is why the constructor reads bytes 4 to 7 as a
    /// length for block transfers.
    /// </summary>
    private bool S { get { return CCS == 1 ? (canPackage.Data[0] & 1) == 1 : true; } }
    public int X { get { return (canPackage.Data[0] & 0x10) >> 4; } }
    /// <summary>
    /// Bits 3 and 2 of byte 0. For an expedited frame with a size, they give the number of d bytes
    /// that hold no data.
    /// </summary>
    private int N { get { return (canPackage.Data[0] >> 2) & 3; } }
    /// <summary>
    /// Bytes 4 to 7 of the initiate frame. These are the data of an expedited transfer, or the size
    /// otherwise.
    /// </summary>
    private byte[] D
    {
      get
      {
        byte[] data = new byte[4];
        Array.Clear(data, 0, 4);
        if (canPackage.Data.Length > 4)
          Array.Copy(canPackage.Data, 4, data, 0, canPackage.Data.Length - 4);
        return data;
      }
    }
    /// <summary>
    /// Every frame AddPackage recognises is stored here in arrival order, including those flagged
    /// as out of sequence. Reads and writes go through packagesLocker.
    /// </summary>
    private List<IPackage> packages = new List<IPackage>();
    private object packagesLocker = new object();
    /// <summary>
    /// Updated on each stored frame, and compared against Timeout when an unrelated frame arrives.
    /// </summary>
    private DateTime lastPackageTime = DateTime.Now;
    private int sdoNumber = -1;
    #region ISdo
    public KindOf KindOf { get { return KindOf.SdoDownloadInitiateRequest; } }

    public int SdoNumber { get { return sdoNumber; } }

    public int RSdoID { get { return deviceInfo.GetCobIDForRSdo(SdoNumber); } }
    public int TSdoID { get { return deviceInfo.GetCobIDForTSdo(SdoNumber); } }
    #endregion



    /// <summary>
    /// Entry point that opens a new stream from a client initiate frame. Frames shorter than 4
    /// bytes give an invalid-SDO package instead of a stream.
    /// </summary>
    public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, ref IError[] error)
    {
      AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
      if (ok == AnySdo.LenChk.Nok)
        return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
      IPackage package = new SdoDownload(canPackage, deviceInfo);
      AnySdo.CheckError(ref package, 8 - ((SdoDownload)package).N, ref error, ok);
      return package;
    }

    /// <summary>
    /// -1 means the size is unknown. This is the case when the initiate frame gives neither a size
    /// nor expedited data.
    /// </summary>
    private int expectedBytes = -1;
    private int transmitedBytes = 0;
    /// <summary>
    /// Length of the latest accepted segment request. It is added to transmitedBytes only when the
    /// matching server response is accepted.
    /// </summary>
    private int pendingBytes = 0;
    /// <summary>
    /// Set by a segment request with the c bit. The next accepted response then completes the
    /// stream.
    /// </summary>
    private bool bCompleted = false;
    private AnySdo.Sequence sequence = AnySdo.Sequence.InitResponse;
    /// <summary>
    /// COB-ID on which the server's replies for this SDO channel arrive. It is derived from the SDO
    /// number of the request's COB-ID.
    /// </summary>
    private int tcob;
    private Status status = Status.Pending;

    /// <summary>
    /// Derives expectedBytes from the initiate frame. For a segmented frame 0x21 with bytes 4 to 7
    /// = 10 02 00 00, the loop sums 0x10 + (0x02 &lt;&lt; 8) = 528; a short frame stops the loop at
    /// its end. For an expedited frame 0x2B, N = 2, so 4 - 2 = 2 bytes. Without a size, expedited
    /// gives 4. With neither flag, it stays -1.
    /// </summary>
    private SdoDownload(ICanPackage canPackage, IDeviceInfo deviceInfo)
    {
      this.canPackage = canPackage;
      this.deviceInfo = deviceInfo;
      node = deviceInfo.Node;
      sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
      tcob = deviceInfo.GetCobIDForTSdo(sdoNumber);
      bool e = this.E;
      bool s = this.S;
      if (!e && s)
      {
        expectedBytes = 0;
        int i = 0;
        for (; i < 4 && 4 + i < canPackage.Data.Length; i++)
          expectedBytes += canPackage.Data[4 + i] << (i * 8);
      }
      else if (e)
        expectedBytes = pendingBytes = s ? 4 - N : 4;
    }

    /// <summary>
    /// Accepts an ordinary initiate (top bits 0x20) or a block initiate, so both kinds of download
    /// open a stream.
    /// </summary>
    public static bool Check(ICanPackage canPackage)
    {
      return (canPackage.Data[0] & 0xE0) == 0x20 || InitiateBlockDnl.Check(canPackage);
    }
    int ISdoProperty.ExpectedBytes
    {
      get { return expectedBytes; }
    }

    int ISdoProperty.TransferedBytes
    {
      get { return transmitedBytes; }
    }

    /// <summary>
    /// For a Completed block transfer, the text adds the CRC result: true gives CRC OK, false gives
    /// CRC ERROR, and null gives no CRC. Null covers both a transfer without SC and one whose end
    /// request did not reach the CRC step.
    /// </summary>
    string ISdoProperty.GetStatusText()
    {
      switch (status)
      {
        case Status.Pending:
          lock (packagesLocker)
          {
            return packages.Any() ? RM.GetString("status.inProgress") : RM.GetString("desc.waitingForResponse");
          }
        case Status.Completed:
          string text = RM.GetString("status.complete");
          if (isBlockTransfer)
            text += $", {((blockTransferCrcOk ?? false) ? "CRC OK" : (blockTransferCrcOk != null ? "CRC ERROR" : "no CRC"))}";
          return text;
        case Status.Timeout:
          return RM.GetString("desc.timedOut");
        case Status.Aborted:
          return RM.GetString("desc.aborted");
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Rebuilds the written bytes in one of three ways. In block mode, it joins Length bytes from
    /// byte 1 of each acknowledged block segment in arrival order. For an expedited transfer, it
    /// returns all four d bytes. Otherwise it joins Length bytes of every stored segment request,
    /// with none when no frames are stored.
    /// </summary>
    byte[] ISdoProperty.GetData()
    {
      IPackage[] pkgs = GetPackages();
      if (isBlockTransfer)
      {
        var result = pkgs.Where(p => p is BlockTransferSegment && ((BlockTransferSegment)p).IsAcked)
          .SelectMany(p =>
          {
            var len = ((BlockTransferSegment)p).Length;
            byte[] data = new byte[len];
            Array.Copy(p.CommPackage.Data, 1, data, 0, len);
            return data;
          }).ToArray();
        return result;
      }
      else if(this.E)
      {
        return D;
      }
      if ((pkgs == null) || (pkgs.Length == 0))
        return new byte[0];
      ArrayList lst = new ArrayList();
      foreach (IPackage pkg in pkgs)
        if (pkg is SegmentRequest)
        {
          int len = ((SegmentRequest)pkg).Length;
          for (int i = 1; i <= len; i++)
            lst.Add(pkg.CommPackage.Data[i]);
        }
      return ((byte[])lst.ToArray(typeof(byte)));
    }

    /// <summary>
    /// Advances the sequence state and appends a sequence error when a frame arrives in the wrong
    /// state. Every recognised frame is still stored. It returns true only for segment requests and
    /// responses or block segments that fit the current state, and for aborts. An unknown frame
    /// type returns false and is not stored.
    /// </summary>
    private bool AddPackage(IPackage package, ref IError[] error)
    {
      bool error_sequence = false, add_package = false;
      #region Init Download Response
      if (package is InitiateDnlResponse)
      {
        // Only valid as the first reply. After it, ordinary segment requests are expected. An
        // expedited download is finished by StreamSegment at this point instead.
        if (sequence != AnySdo.Sequence.InitResponse)
          error_sequence = true;
        else
          sequence = AnySdo.Sequence.SegmentRequest;
      }
      #endregion
      #region Init Block Download Response
      else if (package is InitiateBlockDnlResponse)
      {
        // Accepted first, or while in segment state, which allows a later block initiate reply to
        // restart the counters.
        if ((sequence != AnySdo.Sequence.InitResponse) && (sequence != AnySdo.Sequence.BlockTransferSegment))
        {
          error_sequence = true;
        }
        else
        {
          blockPackageCounter = 0;
          blockPackageRequestedPackageCount = ((InitiateBlockDnlResponse)package).BlockSize;
          sequence = AnySdo.Sequence.BlockTransferSegment;
        }
        }
      else if (package is InitiateBlockDnlSubBlockResponse)
      {
        // A sub-block acknowledgement is allowed while segments are still arriving or once a
        // response is due. Either way, the next sub-block of segments is then expected.
        if ((sequence != AnySdo.Sequence.BlockTransferSegment) && (sequence != AnySdo.Sequence.BlockTransferSubBlockResponse))
          error_sequence = true;
        else
        {
          sequence = AnySdo.Sequence.BlockTransferSegment;
        }
      }
      else if (package is BlockDnlEndRequest)
      {
        if (sequence != AnySdo.Sequence.BlockTransferSegment)
        {
          error_sequence = true;
        }
        else
        {
          sequence = AnySdo.Sequence.BlockTransferEndRequest;
        }
      }
      else if (package is BlockDnlEndResponse)
      {
        // This is the last frame of a block transfer, so the sequence is left as it is.
        if (sequence != AnySdo.Sequence.BlockTransferEndRequest)
        {
          error_sequence = true;
        }
      }
      #endregion
      #region Segment Request/Response
      else if (package is SegmentRequest)
      {
        if (sequence != AnySdo.Sequence.SegmentRequest)
          error_sequence = true;
        else
        {
          add_package = true;
          this.CheckToggle(package, ref error);
        }
        // Set even on a sequence error, so that after any segment request the next expected frame
        // is a response.
        sequence = AnySdo.Sequence.SegmentResponse;
      }
      else if (package is SegmentResponse)
      {
        if (sequence != AnySdo.Sequence.SegmentResponse)
          error_sequence = true;
        else
        {
          add_package = true;
          this.CheckToggle(package, ref error);
        }
        // Likewise reset to expect another request after any response, whether or not this one was
        // in order.
        sequence = AnySdo.Sequence.SegmentRequest;
      }
      #endregion
      #region Block Transfer
      else if (package is BlockTransferSegment)
      {
        if (sequence != AnySdo.Sequence.BlockTransferSegment)
          error_sequence = true;
        else
        {
          add_package = true;
          // Once the number of counted segments reaches the sub-block size taken from the server,
          // a sub-block response is expected next.
          if (blockPackageCounter == blockPackageRequestedPackageCount)
          {
            sequence = AnySdo.Sequence.BlockTransferSubBlockResponse;
          }
          }
        }
      #endregion
      #region Abort
      else if (package is SdoUpload.Abort)
      {
        // An abort is accepted in any state and ends the sequence.
        sequence = AnySdo.Sequence.Abort;
        add_package = true;
      }
      #endregion
      else
        return false;
      if (error_sequence)
      {
        string err_msg = RM.GetString("cao.analyze.error.sdo.sequence");
        error = ErrorPackage.Add(
          error, new ErrorPackage(ErrorLevel.Error, err_msg, package, this, string.Empty));
      }
      lock (packagesLocker)
      {
        packages.Add(package);
      }
      this.lastPackageTime = DateTime.Now;
      return add_package;
    }

    #region IStream Member
    public IStream Stream { get { return null; } }
    public int Node
    {
      get { return node; }
    }

    public string Description
    {
      get { return String.Format(RM.GetString("desc.sub"), Index, Subindex); }
    }

    public CommBase.ICommPackage CommPackage
    {
      get { return canPackage; }
    }

    public string Object { get { return "Initiate SDO-Download"; } }

    public IField[] GetFields()
    {
      IField[] fields = new IField[8];

      fields[0] = new Field(0xE000000000000000, "ccs", "1"
        , RM.GetString("clientCommandSpecifier"));
      fields[1] = new Field(0x1000000000000000, "X", this.X.ToString(), RM.GetString("notUsed"));
      fields[2] = new Field(0x0C00000000000000, "n", N.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.onlyValidIf"));
      fields[3] = new Field(0x0200000000000000, "e", this.E ? "1" : "0", RM.GetString("field.desc.transferType"));
      fields[4] = new Field(0x0100000000000000, "s", this.S ? "1" : "0", RM.GetString("field.desc.sizeIndicator"));
      fields[5] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), string.Empty,string.Empty);
      fields[6] = new Field(0xFF00000000, RM.GetString("field.subindex(hex)"), string.Empty, string.Empty);
      fields[7] = new Field(0xffffffff, "d (hex)", (StringToBinary.ToString(D)), RM.GetString("field.data"));
      return new SdoPropertyBag(this.deviceInfo, this).GetFields(fields, 5, 6);
    }
    #endregion

    #region IStreamable Member
    public object Properties
    {
      get { return new SdoPropertyBag(this, this.deviceInfo); }
    }
    #endregion

    /// <summary>
    /// Request and response of one segment pair must both match the current toggle, because it
    /// flips only after the response. For example, the first request and response carry t = 0, and
    /// the next pair must carry t = 1.
    /// </summary>
    private void CheckToggle(IPackage canPackage, ref IError[] error)
    {
      if (!(canPackage is ISegSdoPackage)) return;
      if (((ISegSdoPackage)canPackage).T != this.toggle)
        error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Error,
          RM.GetString("cao.analyze.error.sdo.toggle"),
          canPackage, this, string.Empty));
    }

    /// <summary>
    /// Feeds one captured frame to the stream. A frame on the request COB-ID is treated as client
    /// to server, and one on tcob as server to client. Any other frame returns null and may mark
    /// the stream timed out. A matching frame that fits no known type also returns null. The error
    /// output starts as null and collects problems raised while the frame is handled.
    /// </summary>
    public IPackage StreamSegment(CommBase.ICommPackage canPackage, out IError[] error)
    {
      IPackage package = null;
      error = null;
      ICanPackage cpkg = (ICanPackage)canPackage;

      // Client --> server
      if (cpkg.COBID == ((ICanPackage)this.CommPackage).COBID)
      {
        // A frame of invalid length on this channel is returned as an invalid SDO package and not
        // processed further.
        if (!AnySdo.CheckSdoLen(cpkg))
          return AnySdo.MakeInvalidSdo(cpkg, this, AnySdo.Type.Length, ref error);
        //Segmented Download
        if (!isBlockTransfer && SegmentRequest.Check(cpkg))
        {
          package = SegmentRequest.Make(cpkg, deviceInfo, this, ref error);
          // Bytes are held in pendingBytes and not yet counted. They are added to transmitedBytes
          // only when the server's response for this segment is accepted.
          if (this.AddPackage(package, ref error))
          {
            SegmentRequest pkg = (SegmentRequest)package;
            this.pendingBytes = pkg.Length;
            if (pkg.C)
              this.bCompleted = true;
          }
          return package;
        }
        else if (isBlockTransfer && !SdoUpload.Abort.Check(cpkg, this))
        {
          if (BlockDnlEndRequest.Check(cpkg))
          {
            package = BlockDnlEndRequest.Make(cpkg, deviceInfo, this, ref error);
            AddPackage(package, ref error);
            // Trimming and the CRC check run only when no error came from building or sequencing
            // the end request.
            if (package is BlockDnlEndRequest bde && error == null)
            {
              BlockTransferSegment lastSegment = null;
              lock (packagesLocker)
              {
                // A block end request that arrives with no block segment recorded leaves
                // lastSegment null, and no length adjustment is made.
                lastSegment = packages.Where(p => p is BlockTransferSegment).LastOrDefault() as BlockTransferSegment;
              }
              if (lastSegment != null)
              {
                // The last segment was counted as a full 7 bytes when it was acknowledged, so its
                // length is cut to N, and the surplus is taken back. For example, N = 5 subtracts
                // 2.
                lastSegment.Length = (int)bde.N;
                transmitedBytes -= (7 - (int)bde.N);
              }
              // The CRC is checked only if the server's block initiate reply set SC. It is
              // computed after trimming, so GetData covers exactly the valid bytes of the
              // acknowledged segments.
              var blockResponse = packages.FirstOrDefault(p => p is InitiateBlockDnlResponse) as InitiateBlockDnlResponse;
              if (blockResponse != null)
              {
                if (blockResponse.SC)
                {
                  var transferedData = ((ISdoProperty)this).GetData();
                  // The call passes 0x1021 as the CRC-16 polynomial. The result is compared with
                  // the CRC field of the end request.
                  var calculatedCRC = Tools.Crc.CalcCrc16(transferedData, 0, 0x1021);
                  blockTransferCrcOk = calculatedCRC == bde.CRC;
                }
              }
            }
          }
          else
          {
            package = BlockTransferSegment.Make(cpkg, deviceInfo, this, ref error);
            AddPackage(package, ref error);
            blockTransferTransmittedPacketsInBlock++;
          }
          return package;
        }

      }
      // Server-->Client
      else if (cpkg.COBID == this.tcob)
      {
        if (!AnySdo.CheckSdoLen(cpkg))
          return AnySdo.MakeInvalidSdo(cpkg, this, AnySdo.Type.Length, ref error);
        // The index and subindex must match the stream. For an expedited download, this reply ends
        // the transfer, and all expected bytes count as transferred.
        if (InitiateDnlResponse.Check(cpkg, this))
        {
          package = InitiateDnlResponse.Make(cpkg, deviceInfo, this, ref error);
          this.AddPackage(package, ref error);
          if (this.E)
          {
            this.status = Status.Completed;
            this.transmitedBytes = this.expectedBytes;
          }
          return package;
        }
        else if (InitiateBlockDnlResponse.Check(cpkg, this))
        {
          package = InitiateBlockDnlResponse.Make(cpkg, deviceInfo, this, ref error);
          // Switches client-side parsing to block mode and starts counting segments for the first
          // sub-block.
          this.isBlockTransfer = true;
          blockTransferTransmittedPacketsInBlock = 0;
          AddPackage(package, ref error);
          return package;
        }
        else if (InitiateBlockDnlSubBlockResponse.Check(cpkg, this))
        {
          package = InitiateBlockDnlSubBlockResponse.Make(cpkg, deviceInfo, this, ref error);
          InitiateBlockDnlSubBlockResponse subPkg = package as InitiateBlockDnlSubBlockResponse;
          // Falls back to 0 when Make returned an invalid package instead of a sub-block response.
          // In that case no segment is marked acknowledged.
          int ackSeq = subPkg?.AckSeq ?? 0;
          // The acknowledged segments are taken as the first ackSeq segments of the most recent
          // block, whose length is the number of segments sent since the last response, counted
          // back from the newest segment. For example, 20 segments stored, 10 in the current block
          // and ackSeq 7 skip 10 and mark segments 11 to 17.
          int packageCount = (this.packages).Count(p => p is BlockTransferSegment);
          var segments = this.packages.Where(p => p is BlockTransferSegment)
            .Skip(packageCount - blockTransferTransmittedPacketsInBlock).Take(ackSeq)
            .Select(p => (p as BlockTransferSegment));
          foreach (var pkg in segments)
          {
            this.transmitedBytes += pkg.Length;
            pkg.IsAcked = true;
          }
          // Cleared after marking, so the next sub-block is counted from zero.
          blockTransferTransmittedPacketsInBlock = 0;
          AddPackage(package, ref error);
          return package;
        }
        else if (BlockDnlEndResponse.Check(cpkg, this))
        {
          package = BlockDnlEndResponse.Make(cpkg, deviceInfo, this, ref error);
          AddPackage(package, ref error);
          this.status = Status.Completed;
          return package;
        }
        else if (SegmentResponse.Check(cpkg))
        {
          package = SegmentResponse.Make(cpkg, deviceInfo, this, ref error);

          // When the response fits the sequence, the pending segment's bytes are counted. If that
          // segment was the last one, the stream completes. A warning is added when a known size
          // differs from the counted total; for example, expected 10 but counted 7 gives a
          // warning. The toggle then flips for the next pair.
          if (this.AddPackage(package, ref error))
          {
            this.transmitedBytes += this.pendingBytes;
            if (this.bCompleted)
            {
              this.status = Status.Completed;
              if ((this.expectedBytes != -1) && (this.expectedBytes != this.transmitedBytes))
              {
                string err_msg = string.Format(RM.GetString("cao.analyze.warn.down.len"), this.transmitedBytes, this.expectedBytes);
                error = ErrorPackage.Add(
                  error, new ErrorPackage(ErrorLevel.Warning, err_msg, package, this, string.Empty));
              }
            }
            this.toggle = !this.toggle;
          }
          // Cleared in every case, so bytes from an unconfirmed segment are never counted by a
          // later response.
          this.pendingBytes = 0;
          return package;
        }
      }
      else
      {
        // Measured by wall-clock time, between now and the last stored frame of this stream. It is
        // checked only when a frame for another COB-ID is processed.
        if(DateTime.Now - lastPackageTime > new TimeSpan(0, 0, 0, 0, Timeout)){
          this.status = Status.Timeout;
        }
        return null;
      }
      // Reached by frames from either direction that matched no specific type, including
      // block-mode aborts. AddPackage returns true for every abort, so a recognised abort always
      // sets Aborted.
      if (SdoUpload.Abort.Check(cpkg, this))
      {
        if (this.AddPackage(package = SdoUpload.Abort.Make(cpkg, deviceInfo, this, ref error), ref error))
          this.status = Status.Aborted;
        return package;
      }
      return null;
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while StreamSegment keeps
    /// adding frames.
    /// </summary>
    public IPackage[] GetPackages()
    {
      lock (packagesLocker)
      {
        return packages.ToArray();
      }
    }

    public int PackageCount
    {
      get { return packages.Count; }
    }

    /// <summary>
    /// The stream's name, which is separate from the public Object that names only the initiate
    /// frame.
    /// </summary>
    string IStream.Object
    {
      get { return "SDO-Download"; }
    }

    string IStream.Description
    {
      get { return AnySdo.GetStreamDescription(this, deviceInfo); }
    }

    public Status Status
    {
      get { return status; }
    }
  }
}
