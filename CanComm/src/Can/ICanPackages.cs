using CanComm;
using CommBase;

namespace Can {
    /// <summary>
    /// A CAN frame received from the bus.
    /// </summary>
    public interface ICanIncoming : ICanPackage, IIncomingCommPackage {
    }

    /// <summary>
    /// A CAN frame sent by the local device.
    /// </summary>
    public interface ICanOutgoing : ICanPackage, IOutgoingCommPackage {
    }

    /// <summary>
    /// A CAN frame that could not be sent, with the error.
    /// </summary>
    public interface ICanOutgoingErr : ICanOutgoing, ICommOutgoingErr {
    }
}
