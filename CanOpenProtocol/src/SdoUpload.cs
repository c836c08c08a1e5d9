/*
 * Tracks one CANopen SDO upload on the bus, from the client's initiate request to completion,
 * abort or timeout, in normal (expedited or segmented) and block form. Make builds the stream from
 * the request frame. After that, StreamSegment receives each later frame, routes it by COB-ID and
 * command byte to one of the nested decoder classes, and passes the decoded message to AddPackage,
 * whose sequence field checks the order. Only messages accepted in order update the shared state:
 * expected and transferred bytes, toggle and status. Every message AddPackage handles is kept in a
 * locked list, which GetPackages, GetData and the status text read. Block uploads credit bytes
 * only when a sub-block acknowledge covers a segment; the end request then trims the last segment
 * and may check a CRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CanComm;
using CommBase;
using CommBase.Protocol;
using System.Globalization;
using ControlsBase;
using KindOf = CanUserFilter.CanOpenInfo.KindOf;

namespace CanOpenProtocol
{
  /// <summary>
  /// SDO upload (server to client) as a stream: the client's initiate request starts it, the
  /// server's initiate response carries the data (expedited) or the size, then segment requests
  /// and responses follow until the response with c set. The nested classes decode the single
  /// messages; Abort is shared with the download.
  /// </summary>
  public class SdoUpload : ISdo, ISdoPackage, ICanOpenPackage, IPackage, IStream, ISdoProperty
  {
    #region Index / Subindex of any initiate message
    /// <summary>
    /// Index of an initiate or abort message: bytes 1 (low) and 2 (high).
    /// </summary>
    public static int GetIndex(ICanPackage canPackage)
    {
      // Little-endian: with Data[1] = 0x18 and Data[2] = 0x10 the index is 0x1018. The
      // stream-matching Check overloads test Data.Length < 4 before calling this, because it reads
      // the bytes without a bound check.
      return canPackage.Data[1] | (canPackage.Data[2] << 8);
    }

    /// <summary>
    /// Subindex of an initiate or abort message: byte 3.
    /// </summary>
    public static int GetSubindex(ICanPackage canPackage)
    {
      // Reads byte 3 directly, so a frame must hold at least 4 bytes; Make enforces that through
      // CheckSdoLen(4) before any property is read.
      return canPackage.Data[3];
    }

    /// <summary>
    /// Reserved bytes from 'from' up to 8, padded with zeros.
    /// </summary>
    private static byte[] Rest(ICanPackage canPackage, int from)
    {
      // The result always has 8 - from bytes, however long the frame is. Example: a 6-byte frame
      // with from = 4 gives 4 bytes, the first two copied from Data[4] and Data[5] and the last
      // two left zero. A frame of 4 bytes or fewer gives all zeros.
      byte[] data = new byte[8 - from];
      if (canPackage.Data.Length > from)
        Array.Copy(canPackage.Data, from, data, 0, Math.Min(canPackage.Data.Length - from, data.Length));
      return data;
    }
    #endregion

    #region Child Classes
    /// <summary>
    /// Decodes the server's initiate-upload response of a normal upload. Inside a stream it takes
    /// its SDO number and node from the stream; alone, it takes them from the device info and
    /// Stream stays null. Index and subindex are always read from the frame itself, which is how
    /// StreamSegment matches the response to its request.
    /// </summary>
    internal class InitiateUplResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      /// <summary>
      /// Null when decoded without a stream; Stream then returns null.
      /// </summary>
      private SdoUpload stream;
      private ICanPackage canPackage;
      private int node;
      private int sdoNumber = -1;

      public int Index { get { return GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoUploadInitiateConfirm; } }
      public int Subindex { get { return GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      /// <summary>
      /// Checks the minimum length first and returns an invalid-SDO package if it fails. It then
      /// builds the message and lets CheckError compare the frame length with the number of bytes
      /// this form actually uses.
      /// </summary>
      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, ref IError[] error)
      {
        // 4 bytes cover the command byte, index and subindex; the d bytes are read through Rest,
        // which zero-pads a shorter frame.
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
        // With a stream the response inherits its SDO number and node; without one they come from
        // the device info and the frame's COB-ID.
        IPackage package = stream == null ? new InitiateUplResponse(canPackage, deviceInfo) :
            new InitiateUplResponse(canPackage, stream);
        // The cast holds because both branches above construct an InitiateUplResponse. Example for
        // the length below: command 0x4B (e and s set, n = 2) expects 6 bytes, while 0x41
        // (segmented with size) expects all 8.
        InitiateUplResponse r = (InitiateUplResponse)package;
        // An expedited response with a size uses 8 - n bytes; any other form uses all 8.
        AnySdo.CheckError(ref package, (r.E && r.S) ? 8 - r.N : 8, ref error, ok);
        return package;
      }
      private InitiateUplResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        // The response travels from server to client, so the SDO number is looked up among the
        // transmit SDOs by COB-ID.
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private InitiateUplResponse(ICanPackage canPackage, SdoUpload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// scs 2 in the top three bits identifies the initiate-upload response.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        // Example: 0x43 & 0xE0 = 0x40 matches; 0x60, a segment request, does not. The client's
        // initiate request uses the same top bits, so StreamSegment tells the two apart by COB-ID.
        return (canPackage.Data[0] & 0xE0) == 0x40;
      }
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        // Too-short frames are rejected before index and subindex are read. A response naming
        // another object on the same SDO channel fails the comparison and is not taken into this
        // stream.
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == GetIndex(canPackage) &&
               pkg.Subindex == GetSubindex(canPackage);
      }
      /// <summary>
      /// Bit 4 of the command byte, shown as the unused X field.
      /// </summary>
      public int X { get { return (canPackage.Data[0] & 0x10) >> 4; } }
      /// <summary>
      /// Number of bytes in d that hold no data; valid only if e and s are set.
      /// </summary>
      public int N { get { return (canPackage.Data[0] >> 2) & 3; } }
      /// <summary>
      /// Expedited transfer: the data is in d.
      /// </summary>
      public bool E { get { return (canPackage.Data[0] & 2) == 2; } }
      /// <summary>
      /// Size indicated: the byte count is in n (expedited) or in d (segmented).
      /// </summary>
      public bool S { get { return (canPackage.Data[0] & 1) == 1; } }
      /// <summary>
      /// Always 4 bytes, taken from frame bytes 4 to 7 and zero-padded when the frame is shorter.
      /// </summary>
      public byte[] D { get { return Rest(canPackage, 4); } }
      /// <summary>
      /// The data bytes of an expedited response, or the size of a segmented one; -1 when no
      /// size is indicated.
      /// </summary>
      public int Size
      {
        get
        {
          // Examples: 0x4F (e, s, n = 3) gives 1 byte, 0x4B (n = 2) gives 2 and 0x43 (n = 0) gives
          // 4. 0x42 (e without s) counts all 4 bytes of d.
          if (E)
            return S ? 4 - N : 4;
          if (!S)
            return -1;
          byte[] d = D;
          // Segmented with size: d holds a little-endian 32-bit count, so the bytes 00 01 00 00
          // give 256.
          return d[0] | (d[1] << 8) | (d[2] << 16) | (d[3] << 24);
        }
      }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      public string Object { get { return "SDO Init Upload Response"; } }
      public string Description
      {
        // Expedited: the data bytes in hex, limited to Size. Segmented with size: the formatted
        // byte count. Otherwise empty.
        get { return E ? StringToBinary.ToString(D.Take(Size).ToArray()) : (S ? string.Format(RM.GetString("cntBytes"), Size) : string.Empty); }
      }

      public IField[] GetFields()
      {
        // Each Field mask is a 64-bit view of the 8 frame bytes with byte 0 in the top byte. So
        // 0x00FFFF0000000000 covers bytes 1 and 2 (index), 0xff00000000 covers byte 3 (subindex)
        // and 0xffffffff covers bytes 4 to 7 (d).
        IField[] fields = new IField[8];
        fields[0] = new Field(0xE000000000000000, "scs", "2", RM.GetString("field.desc.serverCommandSpecifier"));
        fields[1] = new Field(0x1000000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x0C00000000000000, "n", N.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.onlyValidIf"));
        fields[3] = new Field(0x0200000000000000, "e", E ? "1" : "0", RM.GetString("field.desc.transferType"));
        fields[4] = new Field(0x0100000000000000, "s", S ? "1" : "0", RM.GetString("field.desc.sizeIndicator"));
        fields[5] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[6] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        fields[7] = new Field(0xffffffff, "d (hex)", StringToBinary.ToString(D), RM.GetString("field.data"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// Decodes the client's upload segment request, which asks the server for the next segment. It
    /// carries only the command byte with the toggle bit; index and subindex come from the stream,
    /// or are -1 without one.
    /// </summary>
    internal class SegmentRequest : ISegSdoPackage, ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoUpload stream;
      private ICanPackage canPackage;
      private int node;
      private int sdoNumber = -1;

      public KindOf KindOf { get { return KindOf.SdoUploadSegmentRequest; } }
      public int SdoNumber { get { return sdoNumber; } }
      public int Index { get { return stream == null ? -1 : stream.Index; } }
      public int Subindex { get { return stream == null ? -1 : stream.Subindex; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, ref IError[] error)
      {
        // Only the command byte is required.
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        IPackage package = stream == null ? new SegmentRequest(canPackage, deviceInfo) : new SegmentRequest(canPackage, stream);
        // The message uses only its command byte, so CheckError is given 1 as the used length.
        AnySdo.CheckError(ref package, 1, ref error, ok);
        return package;
      }
      private SegmentRequest(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        // The request travels from client to server, so the SDO number is looked up among the
        // receive SDOs.
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private SegmentRequest(ICanPackage canPackage, SdoUpload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// ccs 3 in the top three bits selects an upload segment request.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        // Example: 0x60 and 0x70 match (toggle 0 and 1); 0x40 does not.
        return (canPackage.Data[0] & 0xE0) == 0x60;
      }

      /// <summary>
      /// Bit 4 of the command byte; AddPackage compares it with the stream's expected toggle
      /// through CheckToggle.
      /// </summary>
      bool ISegSdoPackage.T { get { return (canPackage.Data[0] & 0x10) == 0x10; } }
      public int X { get { return canPackage.Data[0] & 0x0F; } }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      public string Object { get { return "Upload SDO-Segment Request"; } }
      public string Description { get { return string.Empty; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[4];
        fields[0] = new Field(0xE000000000000000, "ccs", "3", RM.GetString("field.desc.clientCommandSpecifier"));
        fields[1] = new Field(0x1000000000000000, "t", ((ISegSdoPackage)this).T ? "1" : "0", RM.GetString("field.desc.toggleBit"));
        fields[2] = new Field(0x0F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        // Bytes 1 to 7 are shown as reserved, zero-padded if the frame is shorter.
        fields[3] = new Field(0xffffffffffffff, RM.GetString("field.reserved(hex)"), StringToBinary.ToString(Rest(canPackage, 1)), RM.GetString("field.desc.reservedForFurther"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// Decodes the server's upload segment response: up to 7 data bytes, the toggle bit, the count
    /// n of unused bytes and the last-segment flag c.
    /// </summary>
    internal class SegmentResponse : ISegSdoPackage, ISdoPackage, ICanOpenPackage, IPackage
    {
      private SdoUpload stream;
      private ICanPackage canPackage;
      private int node;
      private int sdoNumber = -1;

      public KindOf KindOf { get { return KindOf.SdoUploadSegmentConfirm; } }
      public int SdoNumber { get { return sdoNumber; } }
      public int Index { get { return stream == null ? -1 : stream.Index; } }
      public int Subindex { get { return stream == null ? -1 : stream.Subindex; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, ref IError[] error)
      {
        // Only the command byte is required; the length this response should have depends on n and
        // is checked just below.
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        IPackage package = stream == null ? new SegmentResponse(canPackage, deviceInfo) : new SegmentResponse(canPackage, stream);
        // n counts the unused data bytes, so the frame uses 1 command byte plus 7 - n data bytes.
        AnySdo.CheckError(ref package, 8 - ((SegmentResponse)package).N, ref error, ok);
        return package;
      }
      private SegmentResponse(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        // The frame travels from server to client, so the SDO number comes from the transmit SDOs.
        sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private SegmentResponse(ICanPackage canPackage, SdoUpload stream)
      {
        sdoNumber = stream.SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// scs 0 in the top three bits selects an upload segment response.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        // Any command byte from 0x00 to 0x1F matches. StreamSegment therefore tries this only on
        // the server COB-ID, after the initiate-response check has failed.
        return (canPackage.Data[0] & 0xE0) == 0;
      }

      bool ISegSdoPackage.T { get { return (canPackage.Data[0] & 0x10) == 0x10; } }
      /// <summary>
      /// Bits 1 to 3 give the number of unused bytes among the 7 data bytes.
      /// </summary>
      private int N { get { return (canPackage.Data[0] >> 1) & 7; } }
      /// <summary>
      /// c is set on the last segment of the transfer.
      /// </summary>
      public bool C { get { return (canPackage.Data[0] & 1) == 1; } }
      /// <summary>
      /// No unused bits remain in this command byte, so X is fixed at 0.
      /// </summary>
      public int X { get { return 0; } }
      /// <summary>
      /// Example: command byte 0x0B gives n = 5, so Length is 2, c is set and the toggle is 0.
      /// </summary>
      public int Length { get { return 7 - N; } }
      /// <summary>
      /// Rest pads to 7 bytes, so Data always has exactly Length bytes, even when the frame is
      /// short.
      /// </summary>
      public byte[] Data { get { return Rest(canPackage, 1).Take(Length).ToArray(); } }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      public string Object { get { return "Upload SDO-Segment"; } }
      /// <summary>
      /// Shows the byte count derived from n, not the frame length.
      /// </summary>
      public string Description { get { return string.Format(RM.GetString("cntBytes"), Length); } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[5];
        fields[0] = new Field(0xE000000000000000, "scs", "0", RM.GetString("field.desc.serverCommandSpecifier"));
        fields[1] = new Field(0x1000000000000000, "t", ((ISegSdoPackage)this).T ? "1" : "0", RM.GetString("field.desc.toggleBit2"));
        fields[2] = new Field(0x0E00000000000000, "n", N.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.indicatesByteCnt"));
        fields[3] = new Field(0x0100000000000000, "c", C ? "1" : "0", RM.GetString("field.desc.indicatesUploadSegments"));
        // Shows all 7 bytes after the command byte, including the unused ones that Data leaves
        // out.
        fields[4] = new Field(0xffffffffffffff, RM.GetString("field.segData"), StringToBinary.ToString(Rest(canPackage, 1)), RM.GetString("field.desc.atmost7Bytes"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// Abort of an SDO transfer, sent by client or server, for upload and download alike.
    /// </summary>
    internal class Abort : ISdoPackage, ICanOpenPackage, IPackage
    {
      /// <summary>
      /// Typed IStream rather than SdoUpload, so an abort can belong to a download stream as well.
      /// </summary>
      private IStream stream;
      private ICanPackage canPackage;
      private int node;
      private int sdoNumber = -1;

      public int Index { get { return GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoAbortTransfer; } }
      public int Subindex { get { return GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, IStream stream, ref IError[] error)
      {
        // An abort carries the command byte, index, subindex and a 4-byte abort code, so all 8
        // bytes are required.
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(8, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        // With a stream, the SDO number and node come from it; the constructor casts the stream to
        // ISdoPackage, so any stream passed here must implement it.
        IPackage package = stream == null ? new Abort(canPackage, deviceInfo) : new Abort(canPackage, deviceInfo, stream);
        AnySdo.CheckError(ref package, 8, ref error, ok);
        return package;
      }
      private Abort(ICanPackage canPackage, IDeviceInfo deviceInfo)
      {
        // An abort may come from either side.
        sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
        // A result of -1 from the receive-SDO lookup means the COB-ID is no client-to-server SDO,
        // so the transmit SDOs are tried next.
        if (sdoNumber == -1)
          sdoNumber = deviceInfo.GetTSdoFromCobID(canPackage.COBID);
        this.canPackage = canPackage;
        this.node = deviceInfo.Node;
      }
      private Abort(ICanPackage canPackage, IDeviceInfo deviceInfo, IStream stream)
      {
        sdoNumber = ((ISdoPackage)stream).SdoNumber;
        this.stream = stream;
        this.canPackage = canPackage;
        this.node = stream.Node;
      }
      /// <summary>
      /// cs 4 in the top three bits is an abort, from client or server.
      /// </summary>
      public static bool Check(ICanPackage canPackage)
      {
        // Matches command bytes 0x80 to 0x9F; the low five bits are X.
        return (canPackage.Data[0] & 0xE0) == 0x80;
      }
      /// <summary>
      /// An abort belongs to a stream when it names the stream's index and subindex.
      /// </summary>
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        // Same matching as InitiateUplResponse.Check: at least 4 bytes, then index and subindex
        // equal to the stream's.
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == GetIndex(canPackage) &&
               pkg.Subindex == GetSubindex(canPackage);
      }
      public int X { get { return canPackage.Data[0] & 0x1F; } }
      /// <summary>
      /// The abort code, little-endian in bytes 4 to 7.
      /// </summary>
      public uint AbortCode
      {
        get
        {
          byte[] d = Rest(canPackage, 4);
          // Little-endian over bytes 4 to 7: the bytes 01 02 03 04 give 0x04030201. Missing bytes
          // of a short frame read as zero through Rest.
          return (uint)(d[0] | (d[1] << 8) | (d[2] << 16) | (d[3] << 24));
        }
      }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      public string Object { get { return "SDO Abort"; } }
      /// <summary>
      /// The text comes from the shared ErrorCodes table, looked up by the 32-bit abort code.
      /// </summary>
      public string Description { get { return ErrorCodes.Instance.Text(AbortCode); } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[5];
        fields[0] = new Field(0xE000000000000000, "cs", "4", RM.GetString("field.desc.clientCommandSpecifier"));
        fields[1] = new Field(0x1F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[3] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        fields[4] = new Field(0xffffffff, RM.GetString("field.abortCode"), AbortCode.ToString("X8", CultureInfo.CurrentUICulture), RM.GetString("field.desc.abortCode"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// The server's answer to a block upload initiate request: scs 6, sc (CRC supported), s (size
    /// indicated), ss 0, index, subindex and the size.
    /// </summary>
    public class InitiateBlockUploadResponse : ISdoPackage, ICanOpenPackage, IPackage
    {
      private ICanPackage canPackage;
      /// <summary>
      /// Stays -1 for frames built by MakeLoose, as does the SDO number, and such frames have no
      /// stream; Make overwrites both.
      /// </summary>
      private int node = -1;
      private int sdoNumber = -1;

      public int Index { get { return GetIndex(canPackage); } }
      public KindOf KindOf { get { return KindOf.SdoUploadInitiateConfirm; } }
      public int Subindex { get { return GetSubindex(canPackage); } }
      public int SdoNumber { get { return sdoNumber; } }

      private SdoUpload stream;

      /// <summary>
      /// Decodes the frame without a device or stream, as a waiter that already matched it needs.
      /// </summary>
      public static InitiateBlockUploadResponse MakeLoose(ICanPackage canPackage)
      {
        return new InitiateBlockUploadResponse(canPackage);
      }
      /// <summary>
      /// Unlike the other Make methods, this one dereferences stream, so it must be called with a
      /// stream, as StreamSegment does.
      /// </summary>
      internal static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        // The object initializer runs after the private constructor and copies stream, node and
        // SDO number over the loose defaults.
        IPackage package = new InitiateBlockUploadResponse(canPackage) { stream = stream, node = stream.Node, sdoNumber = stream.SdoNumber };
        // 8 bytes are expected because Size reads bytes 4 to 7.
        AnySdo.CheckError(ref package, 8, ref error, ok);
        return package;
      }
      /// <summary>
      /// A block upload response belongs to a stream when it names the stream's index and
      /// subindex.
      /// </summary>
      public static bool Check(ICanPackage canPackage, IStream stream)
      {
        // Uses the one-argument Check below, which requires scs 6 with bit 0 clear.
        if ((!Check(canPackage)) || (canPackage.Data.Length < 4)) return false;
        ISdoPackage pkg = (ISdoPackage)stream;
        return pkg.Index == GetIndex(canPackage) &&
               pkg.Subindex == GetSubindex(canPackage);
      }
      private InitiateBlockUploadResponse(ICanPackage canPackage)
      {
        this.canPackage = canPackage;
      }
      public static bool Check(ICanPackage canPackage)
      {
        // Example: 0xC6 (scs 6, sc and s set, bit 0 clear) matches. 0xC1 has bit 0 set and is the
        // end request instead, which BlockUplControl.CheckEndRequest matches.
        return (canPackage.Data[0] >> 5) == 6 &&
               (canPackage.Data[0] & 1) == 0;
      }
      /// <summary>
      /// Bits 3 and 4 of the command byte.
      /// </summary>
      public int X { get { return (canPackage.Data[0] & 0x18) >> 3; } }
      /// <summary>
      /// The server computes a CRC over the data.
      /// </summary>
      public bool SC { get { return (canPackage.Data[0] & 4) > 0; } }
      public bool S { get { return (canPackage.Data[0] & 2) > 0; } }
      public int Size
      {
        get
        {
          byte[] d = Rest(canPackage, 4);
          // A little-endian count in bytes 4 to 7, or -1 when s is clear; StreamSegment copies it
          // into expectedBytes.
          return S ? d[0] | (d[1] << 8) | (d[2] << 16) | (d[3] << 24) : -1;
        }
      }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      public string Object { get { return "SDO Block Upload Init Response"; } }
      public string Description { get { return S ? string.Format(RM.GetString("cntBytes"), Size) : string.Empty; } }

      public IField[] GetFields()
      {
        IField[] fields = new IField[7];
        fields[0] = new Field(0xE000000000000000, "scs", "6", RM.GetString("field.desc.serverCommandSpecifier"));
        fields[1] = new Field(0x1800000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("field.desc.notUsed"));
        fields[2] = new Field(0x0400000000000000, "SC", SC ? "1" : "0", RM.GetString("field.desc.crc"));
        fields[3] = new Field(0x0200000000000000, "s", S ? "1" : "0", RM.GetString("field.desc.sizeIndicator"));
        fields[4] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), Index.ToString("X4", CultureInfo.CurrentUICulture)
          , RM.GetString("field.desc.objectIndex2"));
        fields[5] = new Field(0xff00000000, RM.GetString("field.subindex(hex)"), Subindex.ToString("X2", CultureInfo.CurrentUICulture),
          RM.GetString("field.desc.objectSubindex2"));
        // Shows -1 when no size was indicated.
        fields[6] = new Field(0xffffffff, "size", Size.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.sizeIndicator"));
        return fields;
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// The block upload messages after the initiation: the client's start (cs 3), sub-block
    /// acknowledge (cs 2) and end response (cs 1), and the server's end request (scs 6, ss 1)
    /// with the unused bytes of the last segment and the CRC.
    /// </summary>
    internal class BlockUplControl : ISdoPackage, ICanOpenPackage, IPackage
    {
      /// <summary>
      /// Start, SubBlockAck and EndResponse are client messages on the request COB-ID; EndRequest
      /// is the server's message on tcob.
      /// </summary>
      public enum Kind { Start, SubBlockAck, EndRequest, EndResponse }

      private SdoUpload stream;
      private ICanPackage canPackage;
      private Kind kind;

      /// <summary>
      /// Performs no length check; Make is the path that validates the frame before constructing.
      /// </summary>
      public BlockUplControl(ICanPackage canPackage, SdoUpload stream, Kind kind)
      {
        this.canPackage = canPackage;
        this.stream = stream;
        this.kind = kind;
      }

      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, Kind kind, ref IError[] error)
      {
        // The acknowledge and the end request need 3 bytes (command plus AckSeq and BlockSize, or
        // the two CRC bytes); start and end response need only the command byte. The same count is
        // passed to CheckError below.
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(kind == Kind.SubBlockAck ? 3 : (kind == Kind.EndRequest ? 3 : 1), canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        IPackage package = new BlockUplControl(canPackage, stream, kind);
        AnySdo.CheckError(ref package, kind == Kind.SubBlockAck ? 3 : (kind == Kind.EndRequest ? 3 : 1), ref error, ok);
        return package;
      }

      /// <summary>
      /// ccs 5 from the client with the given client subcommand (bits 0-1).
      /// </summary>
      public static bool CheckClient(ICanPackage canPackage, int cs)
      {
        // Examples: 0xA0 gives cs 0 (initiate), 0xA3 cs 3 (start), 0xA2 cs 2 (acknowledge) and
        // 0xA1 cs 1 (end response).
        return (canPackage.Data[0] >> 5) == 5 && (canPackage.Data[0] & 3) == cs;
      }

      /// <summary>
      /// scs 6, ss 1: the server ends the block upload.
      /// </summary>
      public static bool CheckEndRequest(ICanPackage canPackage)
      {
        // Example: 0xC1 matches with n = 0, and 0xD5 also matches with n = 5.
        return (canPackage.Data[0] >> 5) == 6 && (canPackage.Data[0] & 3) == 1;
      }

      public Kind Type { get { return kind; } }
      /// <summary>
      /// The server's end request is classed with the segment confirms, the client messages with
      /// the segment requests.
      /// </summary>
      public KindOf KindOf { get { return kind == Kind.EndRequest ? KindOf.SdoUploadSegmentConfirm : KindOf.SdoUploadSegmentRequest; } }
      /// <summary>
      /// Index, subindex, SDO number and node all come from the stream, so every BlockUplControl
      /// needs a non-null stream.
      /// </summary>
      public int SdoNumber { get { return stream.SdoNumber; } }
      public int Index { get { return stream.Index; } }
      public int Subindex { get { return stream.Subindex; } }
      /// <summary>
      /// For the end request X is bit 1; for the client messages it is bits 2 to 4.
      /// </summary>
      public int X { get { return kind == Kind.EndRequest ? (canPackage.Data[0] >> 1) & 1 : (canPackage.Data[0] >> 2) & 7; } }
      /// <summary>
      /// Sequence number of the last segment received correctly (sub-block acknowledge).
      /// </summary>
      public int AckSeq { get { return canPackage.Data[1]; } }
      /// <summary>
      /// Number of segments of the next block (sub-block acknowledge).
      /// </summary>
      public int BlockSize { get { return canPackage.Data[2]; } }
      /// <summary>
      /// Number of bytes in the last segment that hold no data (end request).
      /// </summary>
      public int N { get { return (canPackage.Data[0] >> 2) & 7; } }
      /// <summary>
      /// CRC over the whole data, little-endian in bytes 1 and 2 (end request).
      /// </summary>
      public int CRC { get { return canPackage.Data[1] | (canPackage.Data[2] << 8); } }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return stream.Node; } }
      public ICommPackage CommPackage { get { return canPackage; } }

      public string Object
      {
        get
        {
          // The default branch covers EndResponse, the only kind not listed.
          switch (kind)
          {
            case Kind.Start: return "SDO Block Upload Start";
            case Kind.SubBlockAck: return "SDO Block Upload Sub Block Ack";
            case Kind.EndRequest: return "SDO Block Upload End Request";
            default: return "SDO Block Upload End Response";
          }
        }
      }

      public string Description
      {
        get
        {
          switch (kind)
          {
            // Example: an acknowledge with the bytes A2 05 7F reads "AckSeq: 5, BlockSize: 127".
            case Kind.SubBlockAck: return string.Format("AckSeq: {0}, BlockSize: {1}", AckSeq, BlockSize);
            case Kind.EndRequest: return string.Format("CRC: {0:X4}", CRC);
            default: return string.Empty;
          }
        }
      }

      public IField[] GetFields()
      {
        // Each kind gets its own field layout, since the bits after the command specifier mean
        // different things.
        switch (kind)
        {
          case Kind.SubBlockAck:
            return new IField[] {
              new Field(0xE000000000000000, "ccs", "5", RM.GetString("field.desc.clientCommandSpecifier")),
              new Field(0x0300000000000000, "cs", "2", RM.GetString("field.desc.clientCommandSpecifier")),
              new Field(0x00FF000000000000, "AckSeq", AckSeq.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.ackSeq")),
              new Field(0x0000FF0000000000, "BlockSize", BlockSize.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.blockSize")) };
          case Kind.EndRequest:
            return new IField[] {
              new Field(0xE000000000000000, "scs", "6", RM.GetString("field.desc.serverCommandSpecifier")),
              new Field(0x1C00000000000000, "n", N.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.cntBytesInLastSegment")),
              new Field(0x0300000000000000, "ss", "1", RM.GetString("field.desc.dataserverSubCommandSpecifier")),
              new Field(0x00FFFF0000000000, "CRC", CRC.ToString("X4", CultureInfo.CurrentUICulture), "CRC") };
          default:
            // Start and end response share this layout; the cs value shown is read from the frame
            // rather than fixed.
            return new IField[] {
              new Field(0xE000000000000000, "ccs", "5", RM.GetString("field.desc.clientCommandSpecifier")),
              new Field(0x0300000000000000, "cs", (canPackage.Data[0] & 3).ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.clientCommandSpecifier")) };
        }
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }

    /// <summary>
    /// One data segment of a block upload: sequence number in bits 0-6, bit 7 set on the last
    /// segment of the transfer, 7 bytes of data.
    /// </summary>
    internal class BlockUplSegment : ISdoPackage, ICanOpenPackage, IPackage
    {
      /// <summary>
      /// Set from the stream StreamSegment passes in; Index, Subindex, SdoNumber and Node all read
      /// through it.
      /// </summary>
      private SdoUpload stream;
      private ICanPackage canPackage;

      /// <summary>
      /// Only the minimum length of 1 byte is checked; missing data bytes of a shorter segment read
      /// as zero through Rest.
      /// </summary>
      public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, SdoUpload stream, ref IError[] error)
      {
        AnySdo.LenChk ok = AnySdo.CheckSdoLen(1, canPackage, deviceInfo, ref error);
        if (ok == AnySdo.LenChk.Nok)
          return AnySdo.MakeInvalidSdo(canPackage, stream, AnySdo.Type.Length, ref error);
        return new BlockUplSegment(canPackage, stream);
      }
      private BlockUplSegment(ICanPackage canPackage, SdoUpload stream)
      {
        this.canPackage = canPackage;
        this.stream = stream;
      }

      public KindOf KindOf { get { return KindOf.SdoUploadSegmentConfirm; } }
      public int SdoNumber { get { return stream.SdoNumber; } }
      public int Index { get { return stream.Index; } }
      public int Subindex { get { return stream.Subindex; } }
      public int X { get { return 0; } }
      /// <summary>
      /// Example: 0x85 gives sequence number 5 with the last-segment flag; 0x05 is segment 5
      /// without it.
      /// </summary>
      public int SequenceNo { get { return canPackage.Data[0] & 0x7F; } }
      public bool IsLastSegment { get { return (canPackage.Data[0] & 0x80) > 0; } }
      /// <summary>
      /// Set when the client acknowledged the segment.
      /// </summary>
      public bool IsAcked { get; set; }
      /// <summary>
      /// 7 until the end request tells how many bytes of the last segment hold data.
      /// </summary>
      public int Length { get; set; } = 7;
      /// <summary>
      /// Length starts at 7 and is lowered only for the latest acknowledged segment, by
      /// EndBlockUpload, so Data is exactly what GetData concatenates.
      /// </summary>
      public byte[] Data { get { return Rest(canPackage, 1).Take(Length).ToArray(); } }

      #region IPackage Members
      public IStream Stream { get { return stream; } }
      public int Node { get { return stream.Node; } }
      public ICommPackage CommPackage { get { return canPackage; } }
      /// <summary>
      /// Example: "SDO Block Upload Segment (5) - Last".
      /// </summary>
      public string Object { get { return $"SDO Block Upload Segment ({SequenceNo})" + (IsLastSegment ? " - Last" : ""); } }
      /// <summary>
      /// The byte count shown is Length, so it reads 7 until the end request trims the last
      /// acknowledged segment.
      /// </summary>
      public string Description { get { return string.Format(RM.GetString("cntBytes"), Length) + (IsAcked ? " - Acked" : ""); } }

      public IField[] GetFields()
      {
        return new IField[] {
          new Field(0x8000000000000000, "c", IsLastSegment ? "1" : "0", RM.GetString("field.desc.indicatesUploadSegments")),
          new Field(0x7F00000000000000, "seqno", SequenceNo.ToString(CultureInfo.CurrentUICulture), RM.GetString("field.desc.ackSeq")),
          new Field(0xffffffffffffff, RM.GetString("field.segData"), StringToBinary.ToString(Rest(canPackage, 1)), RM.GetString("field.desc.atmost7Bytes")) };
      }

      public object Properties
      {
        get { return new PackagePropertyBag(this); }
      }
      #endregion
    }
    #endregion

    /// <summary>
    /// The initiate request that opened the stream; its COB-ID identifies the client-to-server
    /// frames, and its bytes give Index and Subindex.
    /// </summary>
    private ICanPackage canPackage;
    private IDeviceInfo deviceInfo;
    private int node;
    /// <summary>
    /// Milliseconds measured from lastPackageTime before StreamSegment sets the status to Timeout.
    /// </summary>
    private const int Timeout = 5000;
    /// <summary>
    /// Expected toggle bit of the next segment request and response; it starts false and flips
    /// after each segment response accepted in order.
    /// </summary>
    private bool toggle;
    private int sdoNumber = -1;
    /// <summary>
    /// COB-ID of the server's replies, derived from the SDO number of the request.
    /// </summary>
    private int tcob;
    /// <summary>
    /// Byte count announced by the server, or -1 when no size was given.
    /// </summary>
    private int expectedBytes = -1;
    /// <summary>
    /// Bytes credited so far: the lengths of segment responses accepted in order, the acknowledged
    /// block segments, or the expedited size.
    /// </summary>
    private int transmitedBytes = 0;
    /// <summary>
    /// Set by an expedited initiate response; makes GetData read that response instead of segments.
    /// </summary>
    private bool expedited;
    /// <summary>
    /// Fixed at construction from the request's command specifier; selects the block or the normal
    /// routing in StreamSegment.
    /// </summary>
    private bool isBlockTransfer;
    /// <summary>
    /// Null while no CRC has been checked; true or false after the end request if the server
    /// announced CRC support.
    /// </summary>
    private bool? blockTransferCrcOk;
    /// <summary>
    /// The next expected message kind; AddPackage compares each message with it and advances it.
    /// </summary>
    private AnySdo.Sequence sequence = AnySdo.Sequence.InitResponse;
    /// <summary>
    /// Moves from Pending to Completed, Aborted or Timeout in StreamSegment.
    /// </summary>
    private Status status = Status.Pending;
    /// <summary>
    /// Every message AddPackage handled, in arrival order, including out-of-sequence ones. The
    /// acknowledge walk and GetData depend on this order.
    /// </summary>
    private List<IPackage> packages = new List<IPackage>();
    /// <summary>
    /// All reads and writes of packages go through this lock.
    /// </summary>
    private object packagesLocker = new object();
    /// <summary>
    /// Updated by AddPackage; the timeout is measured from it.
    /// </summary>
    private DateTime lastPackageTime = DateTime.Now;

    #region ISdo
    /// <summary>
    /// Read from the stored request frame, bytes 1 to 3.
    /// </summary>
    public int Index { get { return GetIndex(canPackage); } }
    public int Subindex { get { return GetSubindex(canPackage); } }
    public KindOf KindOf { get { return KindOf.SdoUploadInitiateRequest; } }
    public int SdoNumber { get { return sdoNumber; } }
    /// <summary>
    /// COB-IDs for this SDO number in both directions, looked up in the device info on each read.
    /// </summary>
    public int RSdoID { get { return deviceInfo.GetCobIDForRSdo(SdoNumber); } }
    public int TSdoID { get { return deviceInfo.GetCobIDForTSdo(SdoNumber); } }
    #endregion

    /// <summary>
    /// The five bits after the command specifier of the request.
    /// </summary>
    public int X { get { return canPackage.Data[0] & 0x1F; } }

    /// <summary>
    /// A client's initiate-upload request (ccs 2) starts an upload stream.
    /// </summary>
    public static bool Check(ICanPackage canPackage)
    {
      // Also starts a stream on a block upload initiate request, ccs 5 with cs 0, such as 0xA0 or
      // 0xA4.
      return (canPackage.Data[0] & 0xE0) == 0x40 || BlockUplControl.CheckClient(canPackage, 0);
    }

    /// <summary>
    /// Requires the command byte, index and subindex; a shorter frame yields an invalid-SDO package
    /// instead of a stream.
    /// </summary>
    public static IPackage Make(ICanPackage canPackage, IDeviceInfo deviceInfo, ref IError[] error)
    {
      AnySdo.LenChk ok = AnySdo.CheckSdoLen(4, canPackage, deviceInfo, ref error);
      if (ok == AnySdo.LenChk.Nok)
        return AnySdo.MakeInvalidSdo(canPackage, null, AnySdo.Type.Length, ref error);
      IPackage package = new SdoUpload(canPackage, deviceInfo);
      AnySdo.CheckError(ref package, 4, ref error, ok);
      return package;
    }

    private SdoUpload(ICanPackage canPackage, IDeviceInfo deviceInfo)
    {
      this.canPackage = canPackage;
      this.deviceInfo = deviceInfo;
      node = deviceInfo.Node;
      // The request arrives on a receive-SDO COB-ID; tcob is then the transmit COB-ID of the same
      // SDO number, where the server's answers appear.
      sdoNumber = deviceInfo.GetRSdoFromCobID(canPackage.COBID);
      tcob = deviceInfo.GetCobIDForTSdo(sdoNumber);
      // A block upload request (ccs 5) starts a block transfer.
      isBlockTransfer = BlockUplControl.CheckClient(canPackage, 0);
    }

    #region ISdoProperty
    /// <summary>
    /// Stays -1 until the server announces a size.
    /// </summary>
    int ISdoProperty.ExpectedBytes
    {
      get { return expectedBytes; }
    }

    int ISdoProperty.TransferedBytes
    {
      get { return transmitedBytes; }
    }

    /// <summary>
    /// Only the pending case looks at the package list, under the lock.
    /// </summary>
    string ISdoProperty.GetStatusText()
    {
      switch (status)
      {
        case Status.Pending:
          lock (packagesLocker)
          {
            // Pending with stored messages means the transfer has begun; with none, the server has
            // not answered yet.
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
    /// The uploaded data: the d bytes of an expedited response, else the valid bytes of the
    /// segment responses accepted in sequence.
    /// </summary>
    byte[] ISdoProperty.GetData()
    {
      // Works on a snapshot, so the lock is not held while concatenating.
      IPackage[] pkgs = GetPackages();
      if (expedited)
      {
        // expedited is set only after an InitiateUplResponse was stored, so First finds one; its
        // Size already leaves out the n unused bytes.
        InitiateUplResponse r = (InitiateUplResponse)pkgs.First(p => p is InitiateUplResponse);
        return r.D.Take(r.Size).ToArray();
      }
      // Segments are joined in list order. Block segments count only once an acknowledge marked
      // them, so unacknowledged copies the server sent again are skipped.
      List<byte> data = new List<byte>();
      foreach (IPackage pkg in pkgs)
        if (pkg is SegmentResponse)
          data.AddRange(((SegmentResponse)pkg).Data);
        else if (pkg is BlockUplSegment && ((BlockUplSegment)pkg).IsAcked)
          data.AddRange(((BlockUplSegment)pkg).Data);
      return data.ToArray();
    }
    #endregion

    /// <summary>
    /// Advances the transfer state machine for one decoded message and stores it, also when it is
    /// out of order (then flagged with a sequence error). Returns true for messages accepted in
    /// order; types not handled here are rejected with false and not stored.
    /// </summary>
    private bool AddPackage(IPackage package, ref IError[] error)
    {
      // error_sequence marks a message out of order; add_package becomes the return value and is
      // true only for messages accepted in order.
      bool error_sequence = false, add_package = false;
      if (package is InitiateUplResponse)
      {
        if (sequence != AnySdo.Sequence.InitResponse)
          error_sequence = true;
        else
        {
          add_package = true;
          sequence = AnySdo.Sequence.SegmentRequest;
        }
      }
      else if (package is SegmentRequest)
      {
        if (sequence != AnySdo.Sequence.SegmentRequest)
          error_sequence = true;
        else
        {
          add_package = true;
          this.CheckToggle(package, ref error);
        }
        // The expected sequence moves on even after an out-of-order request or response, so the
        // next message is judged against the new state.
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
        sequence = AnySdo.Sequence.SegmentRequest;
      }
      else if (package is InitiateBlockUploadResponse)
      {
        if (sequence != AnySdo.Sequence.InitResponse)
          error_sequence = true;
        else
        {
          add_package = true;
          sequence = AnySdo.Sequence.BlockTransferSegmentRequest;
        }
      }
      else if (package is BlockUplControl)
      {
        // start -> segments -> acknowledge -> ... -> end request -> end response
        switch (((BlockUplControl)package).Type)
        {
          case BlockUplControl.Kind.Start:
            error_sequence = sequence != AnySdo.Sequence.BlockTransferSegmentRequest;
            sequence = AnySdo.Sequence.BlockTransferSegment;
            break;
          case BlockUplControl.Kind.SubBlockAck:
            // An acknowledge may follow segments or the sub-block response state; it reopens the
            // segment phase for the next sub-block.
            error_sequence = sequence != AnySdo.Sequence.BlockTransferSegment && sequence != AnySdo.Sequence.BlockTransferSubBlockResponse;
            sequence = AnySdo.Sequence.BlockTransferSegment;
            break;
          case BlockUplControl.Kind.EndRequest:
            // The end request is only in order during the segment phase.
            error_sequence = sequence != AnySdo.Sequence.BlockTransferSegment;
            sequence = AnySdo.Sequence.BlockTransferEndRequest;
            break;
          default:
            // The end response must follow the end request, and it leaves sequence unchanged.
            error_sequence = sequence != AnySdo.Sequence.BlockTransferEndRequest;
            break;
        }
        // Block control messages return true only when in order, which gates the acknowledge and
        // end handling in StreamSegment.
        add_package = !error_sequence;
      }
      else if (package is BlockUplSegment)
      {
        if (sequence != AnySdo.Sequence.BlockTransferSegment)
          error_sequence = true;
        else
          add_package = true;
      }
      else if (package is Abort)
      {
        // An abort is accepted in any state and moves the sequence to Abort.
        sequence = AnySdo.Sequence.Abort;
        add_package = true;
      }
      else
        return false;
      // The sequence error is reported, yet the message is still stored below, so it appears in
      // the package list.
      if (error_sequence)
      {
        error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Error,
          RM.GetString("cao.analyze.error.sdo.sequence"), package, this, string.Empty));
      }
      lock (packagesLocker)
      {
        packages.Add(package);
      }
      // Any handled message, in order or not, restarts the timeout clock.
      this.lastPackageTime = DateTime.Now;
      return add_package;
    }

    /// <summary>
    /// A segment whose toggle bit differs from the expected one is recorded as an error but still
    /// accepted.
    /// </summary>
    private void CheckToggle(IPackage canPackage, ref IError[] error)
    {
      // Only segment messages carry a toggle bit; other packages are ignored.
      if (!(canPackage is ISegSdoPackage)) return;
      // The expected toggle is the same for a request and the response after it, because it flips
      // only after the response: the first pair expects 0, the second 1.
      if (((ISegSdoPackage)canPackage).T != this.toggle)
        error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Error,
          RM.GetString("cao.analyze.error.sdo.toggle"), canPackage, this, string.Empty));
    }

    /// <summary>
    /// The server ends the block upload only after the segment with the last flag was
    /// acknowledged.
    /// </summary>
    private bool LastSegmentAcked()
    {
      // Used by StreamSegment to decide whether a server frame may be read as the end request.
      lock (packagesLocker)
      {
        return packages.Any(p => p is BlockUplSegment && ((BlockUplSegment)p).IsLastSegment && ((BlockUplSegment)p).IsAcked);
      }
    }

    /// <summary>
    /// The end request tells how many bytes of the last segment hold no data; the CRC is checked
    /// when the server announced it in its initiate response.
    /// </summary>
    private void EndBlockUpload(BlockUplControl end)
    {
      BlockUplSegment last;
      InitiateBlockUploadResponse response;
      lock (packagesLocker)
      {
        // The latest acknowledged segment in the list is the one whose length shrinks; later
        // unacknowledged copies are ignored.
        last = packages.LastOrDefault(p => p is BlockUplSegment && ((BlockUplSegment)p).IsAcked) as BlockUplSegment;
        response = packages.FirstOrDefault(p => p is InitiateBlockUploadResponse) as InitiateBlockUploadResponse;
      }
      if (last != null)
      {
        // Example: n = 3 gives a last segment of 4 bytes; the acknowledge had credited 7, so 3 are
        // taken back from transmitedBytes.
        last.Length = 7 - end.N;
        transmitedBytes -= end.N;
      }
      // The trim above must come first, because GetData reads the segment lengths. Without SC in
      // the initiate response the CRC is not checked and blockTransferCrcOk stays null.
      if (response != null && response.SC)
        blockTransferCrcOk = Tools.Crc.CalcCrc16(((ISdoProperty)this).GetData(), 0, 0x1021) == end.CRC;
    }

    /// <summary>
    /// Routes one CAN frame into this transfer by COB-ID: request COB-ID client to server, tcob
    /// server to client; any other frame only drives the timeout check. Returns null when the
    /// frame does not belong to this transfer.
    /// </summary>
    public IPackage StreamSegment(CommBase.ICommPackage commPackage, out IError[] error)
    {
      // error starts null; the decoders append to it through their ref parameters.
      IPackage package = null;
      error = null;
      // Only CAN frames are expected here; another ICommPackage type fails this cast.
      ICanPackage cpkg = (ICanPackage)commPackage;

      // Client --> server
      if (cpkg.COBID == canPackage.COBID)
      {
        // A frame that fails the general SDO length check is returned as invalid and not stored.
        if (!AnySdo.CheckSdoLen(cpkg))
          return AnySdo.MakeInvalidSdo(cpkg, this, AnySdo.Type.Length, ref error);
        // A normal upload expects only segment requests from the client here; anything else falls
        // through to the abort check at the end.
        if (!isBlockTransfer && SegmentRequest.Check(cpkg))
        {
          package = SegmentRequest.Make(cpkg, deviceInfo, this, ref error);
          this.AddPackage(package, ref error);
          return package;
        }
        else if (isBlockTransfer && !Abort.Check(cpkg, this))
        {
          // cs 3, 2 and 1 are start, acknowledge and end response; an unknown client command
          // returns null and is not stored.
          if (BlockUplControl.CheckClient(cpkg, 3))
            package = BlockUplControl.Make(cpkg, deviceInfo, this, BlockUplControl.Kind.Start, ref error);
          else if (BlockUplControl.CheckClient(cpkg, 2))
            package = BlockUplControl.Make(cpkg, deviceInfo, this, BlockUplControl.Kind.SubBlockAck, ref error);
          else if (BlockUplControl.CheckClient(cpkg, 1))
            package = BlockUplControl.Make(cpkg, deviceInfo, this, BlockUplControl.Kind.EndResponse, ref error);
          else
            return null;
          // Only control messages accepted in order update the transfer.
          if (this.AddPackage(package, ref error) && package is BlockUplControl)
          {
            BlockUplControl control = (BlockUplControl)package;
            if (control.Type == BlockUplControl.Kind.SubBlockAck)
            {
              // The acknowledge confirms the segments of the last block up to AckSeq; the
              // segments after it are sent again by the server.
              List<BlockUplSegment> block = new List<BlockUplSegment>();
              // The walk starts just before the acknowledge and stops at the previous control
              // message (start or an earlier acknowledge), so only this sub-block is collected;
              // Insert(0) restores arrival order.
              lock (packagesLocker)
              {
                // The acknowledge itself was just added last.
                for (int i = packages.Count - 2; i >= 0 && !(packages[i] is BlockUplControl); i--)
                  if (packages[i] is BlockUplSegment)
                    block.Insert(0, (BlockUplSegment)packages[i]);
              }
              // Example: segments 1 to 4 of 7 bytes each with AckSeq 3 mark 1 to 3 acknowledged
              // and add 21 bytes; segment 4 stays unacknowledged. A segment already acknowledged
              // is not counted twice.
              foreach (BlockUplSegment segment in block)
                if (segment.SequenceNo <= control.AckSeq && !segment.IsAcked)
                {
                  segment.IsAcked = true;
                  transmitedBytes += segment.Length;
                }
            }
            else if (control.Type == BlockUplControl.Kind.EndResponse)
              status = Status.Completed;
          }
          // Start and end response, and out-of-order control messages, are returned after being
          // stored, without further effect.
          return package;
        }
      }
      // Server --> client
      else if (cpkg.COBID == this.tcob)
      {
        // Same length gate as on the client side: a failing frame is returned as invalid and not
        // stored.
        if (!AnySdo.CheckSdoLen(cpkg))
          return AnySdo.MakeInvalidSdo(cpkg, this, AnySdo.Type.Length, ref error);
        // A last segment may start with 0x80 to 0x9F like an abort, so only an abort naming this
        // transfer's object counts as one.
        if (isBlockTransfer && !Abort.Check(cpkg, this))
        {
          // In block mode the branches follow the sequence: the initiate response only while it is
          // awaited, then in the segment phase the end request before any segment.
          if (sequence == AnySdo.Sequence.InitResponse && InitiateBlockUploadResponse.Check(cpkg, this))
          {
            package = InitiateBlockUploadResponse.Make(cpkg, deviceInfo, this, ref error);
            if (this.AddPackage(package, ref error) && package is InitiateBlockUploadResponse)
              expectedBytes = ((InitiateBlockUploadResponse)package).Size;
          }
          else if (sequence == AnySdo.Sequence.BlockTransferSegment && BlockUplControl.CheckEndRequest(cpkg)
                   && LastSegmentAcked())
          {
            package = BlockUplControl.Make(cpkg, deviceInfo, this, BlockUplControl.Kind.EndRequest, ref error);
            // A last segment with sequence number 65 has the command byte 0xC1, the same as an end
            // request. So the end request is only recognised once the segment flagged last has
            // been acknowledged.
            if (this.AddPackage(package, ref error) && package is BlockUplControl)
              EndBlockUpload((BlockUplControl)package);
          }
          else if (sequence == AnySdo.Sequence.BlockTransferSegment)
          {
            package = BlockUplSegment.Make(cpkg, deviceInfo, this, ref error);
            // Segments are stored unacknowledged with length 7; the next acknowledge decides
            // whether they count.
            this.AddPackage(package, ref error);
          }
          else
            return null;
          return package;
        }
        // The response must name the stream's index and subindex.
        if (InitiateUplResponse.Check(cpkg, this))
        {
          package = InitiateUplResponse.Make(cpkg, deviceInfo, this, ref error);
          // The announced size becomes expectedBytes only when the response came in order.
          if (this.AddPackage(package, ref error) && package is InitiateUplResponse)
          {
            InitiateUplResponse r = (InitiateUplResponse)package;
            // Expedited sizes are 1 to 4, segmented ones the count in d, and -1 when s is clear.
            expectedBytes = r.Size;
            // An expedited upload carries all its data in the response, so it completes here.
            if (r.E)
            {
              expedited = true;
              transmitedBytes = expectedBytes;
              status = Status.Completed;
            }
          }
          return package;
        }
        else if (SegmentResponse.Check(cpkg))
        {
          package = SegmentResponse.Make(cpkg, deviceInfo, this, ref error);
          // Bytes are only credited when the response came in sequence.
          if (this.AddPackage(package, ref error) && package is SegmentResponse)
          {
            SegmentResponse pkg = (SegmentResponse)package;
            // Example: responses of 7, 7 and 3 bytes give 17. If the initiate response announced
            // 20, the last one, with c set, raises the length warning.
            transmitedBytes += pkg.Length;
            if (pkg.C)
            {
              status = Status.Completed;
              // No warning is given when no size was indicated (-1).
              if ((expectedBytes != -1) && (expectedBytes != transmitedBytes))
              {
                string err_msg = string.Format(RM.GetString("cao.analyze.warn.up.len"), transmitedBytes, expectedBytes);
                error = ErrorPackage.Add(
                  error, new ErrorPackage(ErrorLevel.Warning, err_msg, package, this, string.Empty));
              }
            }
            // The toggle flips after each response in sequence.
            toggle = !toggle;
          }
          return package;
        }
      }
      else
      {
        // Measured from the last frame of this transfer; other traffic advances the clock.
        if (DateTime.Now - lastPackageTime > new TimeSpan(0, 0, 0, 0, Timeout))
          status = Status.Timeout;
        // Frames on other COB-IDs are never part of this transfer and are not stored.
        return null;
      }
      // An abort is recognised from either side.
      if (Abort.Check(cpkg, this))
      {
        // Abort.Make gets this stream, so the abort takes its SDO number and node from it.
        // AddPackage accepts aborts in any state, so the status becomes Aborted.
        if (this.AddPackage(package = Abort.Make(cpkg, deviceInfo, this, ref error), ref error))
          status = Status.Aborted;
        return package;
      }
      // A frame on one of this transfer's COB-IDs that matches no expected message returns null
      // and is not stored.
      return null;
    }

    /// <summary>
    /// Returns a copy, so callers can enumerate it while new messages are added.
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
      // Counted under the lock, like every other access to the list.
      get { lock (packagesLocker) { return packages.Count; } }
    }

    public Status Status
    {
      get { return status; }
    }

    #region IPackage Members
    /// <summary>
    /// The initiate request opens the stream, so it belongs to no other stream.
    /// </summary>
    public IStream Stream { get { return null; } }
    public int Node { get { return node; } }
    public ICommPackage CommPackage { get { return canPackage; } }
    /// <summary>
    /// The choice between the two names follows isBlockTransfer, fixed at construction.
    /// </summary>
    public string Object { get { return isBlockTransfer ? "Initiate SDO Block Upload" : "Initiate SDO-Upload"; } }
    public string Description
    {
      // Formats the object's index and subindex with the localized desc.sub template.
      get { return String.Format(RM.GetString("desc.sub"), Index, Subindex); }
    }

    public IField[] GetFields()
    {
      IField[] fields = new IField[5];
      fields[0] = new Field(0xE000000000000000, "ccs", "2", RM.GetString("clientCommandSpecifier"));
      fields[1] = new Field(0x1F00000000000000, "X", X.ToString("X", CultureInfo.CurrentUICulture), RM.GetString("notUsed"));
      fields[2] = new Field(0x00FFFF0000000000, RM.GetString("field.index"), string.Empty, string.Empty);
      fields[3] = new Field(0xFF00000000, RM.GetString("field.subindex(hex)"), string.Empty, string.Empty);
      // Bytes 4 to 7 of the request are reserved; Rest zero-pads a 4-byte frame.
      fields[4] = new Field(0xffffffff, RM.GetString("field.reserved"), StringToBinary.ToString(Rest(canPackage, 4)), RM.GetString("field.desc.reservedForFurther"));
      // Index and subindex are filled in by SdoPropertyBag.
      return new SdoPropertyBag(this.deviceInfo, this).GetFields(fields, 2, 3);
    }

    public object Properties
    {
      // The request exposes the SDO property bag, built from the stream and the device info.
      get { return new SdoPropertyBag(this, this.deviceInfo); }
    }
    #endregion

    string IStream.Object
    {
      // The stream-level name is the same for normal and block uploads, unlike Object above.
      get { return "SDO-Upload"; }
    }

    string IStream.Description
    {
      // The shared AnySdo helper builds the stream text from this stream and the device info.
      get { return AnySdo.GetStreamDescription(this, deviceInfo); }
    }
  }
}
