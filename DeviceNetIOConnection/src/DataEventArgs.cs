/*
 * Event arguments carrying a byte array; GetData returns the same array the constructor stored.
 */
using System;

namespace DeviceNetIOConnection
{
    class DataEventArgs: EventArgs
    {
        private byte[] data;
 
        public byte[] GetData()
        {
            return data;
        }
 
        public DataEventArgs(byte[] data)
        {
            this.data = data;
        } 
    }    
}
