/*
 * Pairs a 32-bit little-endian hardware serial number at offset 3 with one info byte at 7, read as
 * a CanControllerInfoEnum, and ends with the checksum at 8.
 */
using System;
using Tools;

namespace QuanoTia.ControlCommunication
{
    public class RequestBusStatePacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public UInt32 HwSerialNo { get { return EndianHelpers.GetUInt32LittleEndian(data, 3); } set { EndianHelpers.SetUInt32LittleEndian(data, 3, value); } }
        public byte _Info { get { return data[7]; } set { data[7] = value; } }
        /// <summary>
        /// The byte is cast straight to the enum, so values without a named member pass through
        /// unchanged.
        /// </summary>
        public CanControllerInfoEnum Info { get { return (CanControllerInfoEnum)_Info; } set { _Info = (byte)value; } }
        public UInt16 CheckSum { get { return EndianHelpers.GetUInt16LittleEndian(data, 8); } set { EndianHelpers.SetUInt16LittleEndian(data, 8, value); } }

        public RequestBusStatePacket() : base(PacketType.RequestBusState) { }
        public override string ToString()
        {
            return "RequestBusStatePacket";
        }
    }
}
