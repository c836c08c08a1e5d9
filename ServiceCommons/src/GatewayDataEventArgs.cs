namespace ServiceCommons;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Bytes read from a gateway's serial port.
/// </summary>
public class GatewayDataEventArgs : EventArgs
{
    public GatewayDataEventArgs(IEnumerable<byte> data)
    {
        this.Data = data.ToArray();
    }

    public byte[] Data { get; }
}
