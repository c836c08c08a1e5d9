/*
 * Subclass of CANInterfaceException that only passes a message to its base.
 */
using Can;

namespace CanComm {
    public class CANInitInterfaceException : CANInterfaceException {
        public CANInitInterfaceException(string message) : base(message) { }
    }
}
