/*
 * Carries HwSerialNo, fixed at construction, together with NettoBytesSent and NettoBytesReceived
 * totals that any holder of the args can set.
 */
using System;

namespace ValbeVanCommunication
{
    public class StatisticsRequestEventArgs : EventArgs
    {
        public UInt32 HwSerialNo { get; private set; }
        
        public UInt32 NettoBytesSent { get; set; }
        
        public UInt32 NettoBytesReceived { get; set; }
        
        public StatisticsRequestEventArgs(UInt32 hwSerialNo)
        {
            this.HwSerialNo = hwSerialNo;
        }
    }
}
