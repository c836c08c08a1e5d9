/*
 * Event arguments carrying a byte array, stored as passed and exposed read-only through Data.
 */
using System;
using Cn = CanComm;
using Co = CanOpenProtocol;
using Ty = Tools;

namespace CanAccess
{
	public class ByteArrayEventArgs: EventArgs
	{
		#region Properties
		byte[] data; public byte[] Data { get { return data; } }
		#endregion


		public ByteArrayEventArgs(byte[] data)
		{
			this.data = data;
		}
	}
}
