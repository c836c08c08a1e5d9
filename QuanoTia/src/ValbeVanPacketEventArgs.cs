/*
 * Wraps one packet for event handlers; the reference is fixed at construction and exposed
 * read-only.
 */
using System;

namespace QuanoTia
{
    public class ValbeVanPacketEventArgs : EventArgs
    {
        private ValbeVanPacket packet;

        public ValbeVanPacket Packet { get { return packet; } }

        [System.Diagnostics.DebuggerStepThrough]
        public ValbeVanPacketEventArgs(ValbeVanPacket packet)
        {
            this.packet = packet;
        }
    }
}
