namespace ServiceCommons
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// EventArgs wrapper for XModemProgress.
    /// </summary>
    public class XModemProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The file name of the XModemProgress.
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// The total count of packets for the XModemProgress.
        /// </summary>
        public int PacketCount { get; private set; }
        /// <summary>
        /// The current packet being transfered in the XModemProgress.
        /// </summary>
        public int CurrentPacket { get; private set; }


        /// <summary>
        /// Constructs a new XModemProgressEvent.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="packetCount"></param>
        /// <param name="currentPacket"></param>
        public XModemProgressEventArgs(string fileName, int packetCount, int currentPacket)
        {
            // The values are stored unchecked, and nothing here ties CurrentPacket to the range of
            // PacketCount.
            this.FileName = fileName;
            // When it comes from CreatePackets, the count is file length / 1024 + 1.
            this.PacketCount = packetCount;
            this.CurrentPacket = currentPacket;
        }        
    }
}
