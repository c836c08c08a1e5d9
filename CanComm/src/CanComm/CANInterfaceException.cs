using System;
using CommBase;

namespace CanComm
{
    /// <summary>
    /// Exceptions that make sense for CAN
    /// </summary>
    public class CANInterfaceException:System.Exception, ICommException
    {
        /// <summary>
        /// The message is passed straight to System.Exception.
        /// </summary>
        public CANInterfaceException(string message)
            : base(message)
        {
        }
    }
}
