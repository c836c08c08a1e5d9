/*
 * Sorts SDO frames of a CAN trace into typed SDO packages, or into invalid packages that carry
 * error entries. TSdo and RSdo first match the frame's COB-ID against the device's SDO channels.
 * Their Make methods then try the upload, download and abort recognisers in a fixed order, and
 * fall back to an invalid package when none matches. AnySdo holds the shared length checks, the
 * error helpers and the text that describes a transfer. Errors pile up in the caller's IError
 * array, passed by ref, and RSdo also adds any stream package that SdoUpload.Make or
 * SdoDownload.Make returns to the caller's list.
 */
using System;
using System.Collections;
using System.Resources;

using CommBase;
using CommBase.Protocol;

namespace CanOpenProtocol
{
	/// <summary>
	/// SDO Kommando;
	/// </summary>
	internal class AnySdo
	{
		#region enums - Type, Sequence

		/// <summary>
		/// Ok means a full 8-byte frame and Nok a frame too short to decode. Warn means a short
		/// frame that is accepted only because the device's quirks allow it.
		/// </summary>
		public enum LenChk { Ok = 0, Nok = 1, Warn = 2 };

		/// <summary>
		/// A minimal test run before any decoding: the frame needs at least its first data byte. A
		/// null or empty Data array fails.
		/// </summary>
		public static bool CheckSdoLen(CanComm.ICanPackage canPackage)
		{
			return canPackage.Data != null && canPackage.Data.Length >= 1;
		}

		/// <summary>
		/// Grades a frame against the number of bytes a given SDO command needs. With minRequired
		/// 4: 8 bytes give Ok and 3 bytes give Nok. 6 bytes give Warn only if the device's quirks
		/// accept SDOs under 8 bytes, otherwise Nok. Frames longer than 8 bytes also count as Ok.
		/// </summary>
		public static LenChk CheckSdoLen(int minRequired, CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, ref IError[] error)
		{
			if (canPackage.Data.Length >= 8)
				return LenChk.Ok;
			else if (canPackage.Data.Length < minRequired)
				return LenChk.Nok;
			else
			{
				Quirks q = Quirks.GetQuirks(deviceInfo);
				// A null quirks result is treated the same as a device without the short-frame
				// allowance.
				return (q!=null && q.AcceptSdoLess8Bytes)?LenChk.Warn:LenChk.Nok;
			}
		}

		//--- some helper functions

		public static IPackage MakeInvalidSdo(CanComm.ICanPackage canPackage, IStream stream, Type data, ref IError[] error)
		{
			// Wraps the raw frame as an invalid package and records a Fatal error whose text
			// depends on data. Type.NoError returns the wrapper without adding any error, which
			// lets CheckError attach an entry of its own level.
			IError[] err;
			IPackage p = InvalidPackage.Make(canPackage, out err);

			string msg=null;
			switch (data)
			{
				case Type.TSDO: msg = "cao.analyze.error.tsdo.desc"; break;//"TSDO with invalid data"; 
				case Type.RSDO: msg = "cao.analyze.error.rsdo.desc"; break;//"RSDO with invalid data"; 
				case Type.Length: msg = "cao.analyze.error.sdo.length"; break;//"SDO with wrong length"; 
				case Type.NoError: return p;
				default: break;
			}
			// The entry is appended to the caller's array, so entries already recorded for the
			// frame are kept.
			error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Fatal, RM.GetString(msg), p, stream));
			return p;
		}

		/// <summary>
		/// Checks a decoded SDO package p against used, the number of bytes its command occupies.
		/// If the frame is shorter, p is replaced through ref by an invalid package with an Error.
		/// Otherwise a frame graded LenChk.Warn gets a warning, and the bytes past used are checked
		/// for reserved-area content. p must be an ISdoPackage when the frame is long enough,
		/// because of the cast below.
		/// </summary>
		public static void CheckError(ref IPackage p, int used, ref IError[] error, LenChk lc)
		{
			if (p.CommPackage.Data.Length < used)
			{
				// Type.NoError keeps a Fatal entry from being added here, so the Error below is
				// the only entry recorded for this case.
				p = MakeInvalidSdo(p.CommPackage as CanComm.ICanPackage, p.Stream, Type.NoError, ref error);
				error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Error,
					RM.GetString("cao.analyze.error.sdo.length"), p, p.Stream)); // "SDO with wrong length"
			}
			else
			{
				if (lc == LenChk.Warn)
					error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Warning,
						RM.GetString("cao.analyze.error.sdo.length"), p, p.Stream)); // "SDO with wrong length - padding"
				
				ISdoPackage sp = (ISdoPackage)p;
				bool rest_of_package_in_use = false;
				// Example with used 4 and data 40 00 10 01 00 00 00 00: every tail byte is zero,
				// so no warning is raised unless X is nonzero. A single nonzero byte at position 6
				// would set the flag.
				for (int i=used; i<sp.CommPackage.Data.Length; i++)
					if (sp.CommPackage.Data[i]!=0)
					{
						rest_of_package_in_use = true;
						break;
					}
				// A nonzero X raises the same single warning as a used tail.
				if (rest_of_package_in_use || sp.X!=0)
					error = ErrorPackage.Add(error, new ErrorPackage(ErrorLevel.Warning,
						RM.GetString("cao.analyze.error.reserved"), p, p.Stream)); // "There are violations to the reserved area"
			}
		}

		/// <summary>
		/// Only packages that also implement IStream are recorded, and all others are skipped.
		/// streams must be non-null by the time a stream package arrives.
		/// </summary>
		protected static void Add(ArrayList streams, IPackage canPackage, ref IError[] error)
		{
			if (!(canPackage is IStream))
				return;
			streams.Add(canPackage);
		}
		#endregion
		
		public enum Type { Length, RSDO, TSDO, NoError };

		/// <summary>
		/// The values are implicit from Init = 0, so inserting a member shifts every later value.
		/// </summary>
		public enum Sequence
		{
			Init = 0,
			InitResponse,
			SegmentRequest,
			SegmentResponse,
			Abort,
			BlockTransferSegmentRequest,
			BlockTransferSegment,
			BlockTransferSubBlockResponse,
			BlockTransferEndRequest,
		};

		/// <summary>
		/// Builds the display text for an SDO transfer. The index starts as four hex digits and the
		/// subindex as hex, which is left out when it is zero. Names from the device's object
		/// directory replace these when they are found. Example: index 0x1018 with subindex 2 and
		/// no directory gives "1018 [2]". The byte counts then fill a resource format, and a
		/// separate format is used when the total size is unknown.
		/// </summary>
		public static string GetStreamDescription(ISdoProperty sdo, IDeviceInfo deviceInfo)
		{	
			// Only the low byte of Subindex is used.
			byte subindex = (byte)((ISdoPackage)sdo).Subindex;
			string index = string.Format("{0:X4}",((ISdoPackage)sdo).Index);
			string subname = subindex>0?string.Format("{0:X}",subindex):null;
			if (deviceInfo!=null && deviceInfo.ObjectDirectory!=null)
			{
				IIndex ind=deviceInfo.ObjectDirectory[((ISdoPackage)sdo).Index];
				if (ind!=null)
				{
					index = ind.Name;
					// Subindex 0 is looked up only when the index has subentries (Length > 0), so
					// a plain object shows just its index name.
					if (subindex>0 || ind.Length > 0)
					{
						ISubIndex subind = ind[subindex];
						if (subind!=null)
							subname = subind.Name;
					}
				}
			}

			if (subname != null)
				index = index+" ["+subname+"]";

			// -1 marks an unknown total size.
			if (sdo.ExpectedBytes != -1)
				return String.Format(RM.GetString("istream.desc1"), index, sdo.TransferedBytes, sdo.ExpectedBytes, sdo.GetStatusText()); // "{0}: {1}/{2} Bytes {3}"
			else
				return String.Format(RM.GetString("istream.desc.2"), index, sdo.TransferedBytes, sdo.GetStatusText()); // "{0}: {1}/undefined Bytes {2}"
		}

	}

	/// <summary>
	/// SDO TSDO-Kommando;
	/// </summary>
	internal class TSdo: AnySdo
	{
		/// <summary>
		/// A frame counts as a TSDO when the device maps its COB-ID to a TSDO channel; -1 means
		/// there is no channel.
		/// </summary>
		public static bool Check(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo )
		{
			return deviceInfo.GetTSdoFromCobID(canPackage.COBID)!=-1;
		}

		/// <summary>
		/// Decodes a frame from the TSDO direction. The recognisers are tried in order and the
		/// first match wins: segment responses, then initiate responses, then abort. A frame that
		/// none of them accepts becomes an invalid package with a Fatal TSDO error.
		/// </summary>
		public static IPackage Make(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, out IError[] error)
		{
			error = null;

			// An empty frame is rejected before any recogniser reads its first byte.
			if (!CheckSdoLen(canPackage))
				return MakeInvalidSdo(canPackage, null, Type.Length, ref error);

			IPackage ret;
			if (SdoUpload.SegmentResponse.Check(canPackage))
				ret = SdoUpload.SegmentResponse.Make(canPackage, deviceInfo, null, ref error);
			else if (SdoDownload.SegmentResponse.Check(canPackage))
				ret = SdoDownload.SegmentResponse.Make(canPackage, deviceInfo, null, ref error);
			else if (SdoUpload.InitiateUplResponse.Check(canPackage))
				ret = SdoUpload.InitiateUplResponse.Make(canPackage, deviceInfo, null, ref error);
			else if (SdoDownload.InitiateDnlResponse.Check(canPackage))
				ret = SdoDownload.InitiateDnlResponse.Make(canPackage, deviceInfo, null, ref error);
			else if (SdoUpload.Abort.Check(canPackage))
				ret = SdoUpload.Abort.Make(canPackage, deviceInfo, null, ref error);
			else // case IsSDO == false
				return MakeInvalidSdo(canPackage, null, Type.TSDO, ref error);
			return ret;
		}
	}

	/// <summary>
	/// SDO RSDO-Kommando;
	/// </summary>
	internal class RSdo: AnySdo
	{
		public static bool Check(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo)
		{
			return deviceInfo.GetRSdoFromCobID(canPackage.COBID)!=-1;
		}

		/// <summary>
		/// Decodes a frame from the RSDO direction in a fixed order: segment requests, then
		/// SdoUpload and SdoDownload, then abort. Only the SdoUpload and SdoDownload branches add
		/// their result to streams, and only when it is an IStream. Frames that nothing recognises
		/// become an invalid package with a Fatal RSDO error.
		/// </summary>
		public static IPackage Make(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, ArrayList streams, out IError[] error)
		{
			error = null;

			if (!CheckSdoLen(canPackage))
				return MakeInvalidSdo(canPackage, null, Type.Length, ref error);
	
			if (SdoUpload.SegmentRequest.Check(canPackage))
				return SdoUpload.SegmentRequest.Make(canPackage, deviceInfo, null, ref error);
			if (SdoDownload.SegmentRequest.Check(canPackage))
				return SdoDownload.SegmentRequest.Make(canPackage, deviceInfo, null, ref error);

			// These run after the segment-request tests, so a frame that both would accept is
			// decoded as a segment request.
			if (SdoUpload.Check(canPackage))
			{
				IPackage p = SdoUpload.Make(canPackage, deviceInfo, ref error);
				Add(streams, p, ref error);
				return p;
			}
			if (SdoDownload.Check(canPackage))
			{
				IPackage p = SdoDownload.Make(canPackage, deviceInfo, ref error);
				Add(streams, p, ref error);
				return p;
			}
			if (SdoUpload.Abort.Check(canPackage))
				return SdoUpload.Abort.Make(canPackage, deviceInfo, null, ref error);
			return MakeInvalidSdo(canPackage, null, Type.RSDO, ref error);
		}
	}
}
