/*
 * Holds the settings for one SDO transfer: node number (-1 until set), a timeout defaulting to
 * 10000, a verify flag and the block-transfer options. Clone copies each field into a new
 * instance, so a caller can change the copy and leave the original as it was.
 */
using System;

namespace CanAccess
{
	public class SDOConfig : ICloneable
	{
		public SDOConfig()
		{
		}

		public int NodeNumber = -1;
		public int Timeout = 10000;
		public bool Verify = false;
		public bool UseSdoBlockTransfer;
		public int SdoBlockTransferSize;
		public bool UseSdoBlockTransferFallback;
		#region ICloneable Members
        
		public object Clone()
		{
			SDOConfig config = new SDOConfig();

            config.NodeNumber = NodeNumber;
            config.Timeout = Timeout;
            config.Verify = Verify;
            config.UseSdoBlockTransfer = UseSdoBlockTransfer;
            config.SdoBlockTransferSize = SdoBlockTransferSize;
            config.UseSdoBlockTransferFallback = UseSdoBlockTransferFallback;

			return config;
		}

		#endregion
	}
}
