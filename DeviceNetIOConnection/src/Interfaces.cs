/*
 * Internal contract for an IO connection: start it, push output bytes, and receive events for
 * output changes, incoming data and aborts.
 */
using System;

namespace DeviceNetIOConnection
{
    internal delegate void AbortEventHandler(Object sender, AbortEventArgs args);
    internal delegate void DataEventHandler(Object sender, DataEventArgs args);

    internal interface IConnection : IDisposable
    {
        void Start();
        void SetOutputData(Byte[] data);

        event DataEventHandler OutputDataChanged;
        event DataEventHandler ReceivedData;

        event AbortEventHandler Aborted;
    }
}
