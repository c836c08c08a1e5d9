namespace ServiceCommons
{
    #region Using Directives

    using System;

    using QuanoTia.ControlCommunication;

    #endregion

    /// <summary>
    /// EventArgs wrapper for ControlPackets
    /// </summary>
    public class ControlPacketEventArgs : EventArgs
    {
        /// <summary>
        /// The packet being transferred.
        /// </summary>
        public ControlPacket Packet { get; private set; }

        /// <summary>
        /// Constructs a new ControlPacketEvent.
        /// </summary>
        /// <param name="packet"></param>
        public ControlPacketEventArgs(ControlPacket packet)
        {
            // The packet is stored as given; null is not checked.
            this.Packet = packet;
        }
    }
}
