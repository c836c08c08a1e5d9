namespace Can {
    /// <summary>
    /// Container for the callback signatures used by the CAN layer; the delegates are nested types
    /// and are referenced as Delegates.CanIncoming and so on.
    /// </summary>
    public class Delegates {

        /// <summary>
        /// Methods of this type are used to handle CAN-packages
        /// received by the CAN-bus, not including the CAN-packages
        /// transmitted by the local device
        /// </summary>
        public delegate void CanIncoming(ICanIncoming[] incoming);

        /// <summary>
        /// Methods of this type are used to handle CAN-packages
        /// transmitted by the local device.
        /// </summary>
        public delegate void CanOutgoing(ICanOutgoing outgoing);

        /// <summary>
        /// Methods of this type are used to handle CAN-packages
        /// transmit error.
        /// </summary>
        public delegate void CanOutgoingError(ICanOutgoingErr ougoingErr);
    
        /// <summary>
        /// Callback method for status changes to the CAN-bus.
        /// </summary>
        public delegate void CanStatusChanged(CanComm.CanStatus[] status);

        /// <summary>
        /// Methods of this type are used to handle textual communication
        /// from the CAN-API to the user.
        /// </summary>
        public delegate void Message(string message);
    }
}
