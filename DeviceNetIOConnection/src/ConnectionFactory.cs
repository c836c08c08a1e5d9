/*
 * Builds the connection object matching the connection type in the settings, bound to the given
 * CAN interface. ChangeOfState and Cyclic share CyclicConnection.
 */
using System;
using CanComm;

namespace DeviceNetIOConnection
{
    class ConnectionFactory
    {
        public static IConnection Create( ActiveCanInterface canInterface, IOConnectionSettings settings)
        {
            switch( settings.Type)
            {
                case IOConnectionSettings.ConnectionType.BitStrobe:
                    return new BitStrobeConnection( canInterface, settings);
                case IOConnectionSettings.ConnectionType.Poll:
                    return new PolledConnection( canInterface, settings);
                case IOConnectionSettings.ConnectionType.ChangeOfState:
                case IOConnectionSettings.ConnectionType.Cyclic:
                    return new CyclicConnection( canInterface, settings);
            }
            // A type outside the four handled cases gives null.
            return null;
        }
    }
}
