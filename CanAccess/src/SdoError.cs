/*
 * Sends an SDO abort frame. It carries the given index little-endian in bytes 1 and 2, the
 * subindex in byte 3 and the abort code little-endian in bytes 4 to 7, on the caller's COB-ID.
 */
using Can;
using CanOpenProtocol;
using CanComm;
using Tools;

namespace CanAccess
{
	public class SdoError
	{
		public SdoError()
		{
		}

		public static void SendAbort(ICanInterface canInterface,
			SdoErrorEnum     sdoError,
		    string           message,
		                        int           cobId,
		                        int           index,
		                        int           subIndex)
		{
			// Byte 0 of 0x80 has command bits 4, the value SDOWait.ErrorPackage treats as an
			// abort.
			byte[] abortPackageData = new byte[] {0x80, 0x00, 0x00, (byte)subIndex,
												  0x00, 0x00, 0x00, 0x00};
			EndianHelpers.SetUInt16LittleEndian(abortPackageData, 1, (ushort)index);
			EndianHelpers.SetUInt32LittleEndian(abortPackageData, 4, (uint)sdoError);
			CanOutgoing abortPackage = new CanOutgoing(message, cobId, abortPackageData);
			canInterface.Send(abortPackage);
		}
	}
}
