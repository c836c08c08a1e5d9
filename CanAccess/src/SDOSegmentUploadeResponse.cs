/*
 * Recognizes a node's reply to one SDO segmented-upload request and pulls out that segment's
 * bytes. Expect rejects frames with the wrong COB-ID, length, specifier or toggle bit; on a match
 * it stores Data and sets SegmentsPending from the last-segment flag.
 */
using System;
using Cn = CanComm;
using Co = CanOpenProtocol;
using Ty = Tools;

namespace CanAccess
{
	class SDOSegmentUploadeResponse: SDOWait
	{
		#region Properties
		bool t, c;

		public bool SegmentsPending
		{
			get
			{
				return !c;
			}
		}

		byte[] data;

		public byte[] Data
		{
			get
			{
				return data;
			}
		}
		#endregion


		#region Constructors
		public SDOSegmentUploadeResponse(Cn.ICanInterface canInterface, int nodeNumber, ushort objectIndex, byte subindex, bool t): 
			 base(canInterface, nodeNumber, objectIndex, subindex)
		{
			this.t = t;
		}
		#endregion


		protected override bool Expect(Can.ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			if ((package.Data[0] >> 5 & 0x07) != 0)
				return false;

			if ((package.Data[0] & 0x10) == 0x10 != t) 
				return false;
			
			// Bits 1-3 count the unused trailing bytes, so a field of 3 yields 4 payload bytes.
			int n =  7 - (package.Data[0] >> 1 & 0x07);

			data = new byte[n];

			Array.Copy(package.Data, 1, data, 0, n);

			c = (package.Data[0] & 0x01) == 1;

			return true;			
		}
	}
}
