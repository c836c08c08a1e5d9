/*
 * Wraps a VCI3 CanBitrate as an IBaudRate, keeping the bitrate, its name and bit time taken once
 * at construction, plus a scan order supplied by the caller.
 */
using CanComm;
using Ixxat.Vci3.Bal.Can;

namespace VCIv3Interface
{
    public class VCIv3BaudRate : IBaudRate
    {
        int bps;
        uint scanOrder;
        CanBitrate bitRate;
        string name = string.Empty;
        
        /// <summary>
        /// Name and Bps are copied here a single time, so they keep the values the bitrate had when
        /// this object was built.
        /// </summary>
        public VCIv3BaudRate(CanBitrate bitRate, uint scanOrder)
        {
            this.bitRate = bitRate;
            name = bitRate.Name;
            this.bps = bitRate.Bittime;
            this.scanOrder = scanOrder;
        }

        public CanBitrate Bitrate
        {
            get
            {
                return bitRate;
            }
        }

        public string Name
        {
            get { return name; }

        }
        /// <summary>
        /// Returns the bitrate's Bittime value stored by the constructor.
        /// </summary>
        public int Bps
        {
            get { return bps; }
            set { ; }
        }
        public uint ScanOrder
        {
            get
            {
                return scanOrder;
            }
        }
        /// <summary>
        /// Always false for this type.
        /// </summary>
        public bool IsUserDefined
        {
            get
            { return false; }
        }
        public void Select()
        {

        }
        public void Change()
        {

        }
    }
}
