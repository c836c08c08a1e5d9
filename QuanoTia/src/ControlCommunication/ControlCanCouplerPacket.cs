/*
 * Maps the ControlCanCoupler telegram onto the inherited data buffer: hardware serial number at
 * bytes 3–6, device byte at 7, control byte at 8, a 32-bit value at 9–12 and the checksum at
 * 13–14, all multi-byte fields little-endian. Device and Control are typed views over the raw
 * _Device and _Control bytes, so either form writes the same byte.
 */
using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// This packet is send from device to computer in idle mode
    /// </summary>
    public class ControlCanCouplerPacket : ControlPacket, IHaveCheckSum
    {
        public uint HwSerialNo
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 3);
            set => EndianHelpers.SetUInt32LittleEndian(data, 3, value);
        }

        public byte _Device
        {
            get => data[7];
            set => data[7] = value;
        }

        /// <summary>
        /// This field contains information about the state of the can controller
        /// </summary>
        public CanControllerInfoEnum Device
        {
            get => (CanControllerInfoEnum)_Device;
            set => _Device = (byte)value;
        }

        public byte _Control
        {
            get => data[8];
            set => data[8] = value;
        }

        public ControlEnum Control
        {
            get => (ControlEnum)_Control;
            set => _Control = (byte)value;
        }

        public uint Value
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 9);
            set => EndianHelpers.SetUInt32LittleEndian(data, 9, value);
        }

        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 13);
            set => EndianHelpers.SetUInt16LittleEndian(data, 13, value);
        }

        public ControlCanCouplerPacket() : base(PacketType.ControlCanCoupler) { }

        /// <summary>
        /// Copies the raw device and control bytes and the value from the
        /// QuanoTia.ControlCanCouplerPacket type; HwSerialNo is not copied, and a null argument
        /// throws NullReferenceException on first access.
        /// </summary>
        public ControlCanCouplerPacket(QuanoTia.ControlCanCouplerPacket packet) : this()
        {
            _Device = packet._Device;
            _Control = packet._Control;
            Value = packet.Value;
        }

        public override string ToString()
        {
            return "ControlCanCouplerPacket";
        }
    }
}
