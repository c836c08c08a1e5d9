using Tools;

namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// The base fields are serial number and action. Subclasses put action-specific data from
    /// offset 9 onward, and the checksum stays at 29 whatever the action, so the packet is 31
    /// bytes.
    /// </summary>
    public class ConfigureGatewayPacket : ControlPacket, IHaveCheckSum, INeedAcknowledge
    {
        public uint HwSerialNo
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 3);
            set => EndianHelpers.SetUInt32LittleEndian(data, 3, value);
        }

        public ConfigureGatewayAction Action
        {
            // The action is a 16-bit value; undefined codes still cast without error.
            get => (ConfigureGatewayAction)EndianHelpers.GetUInt16LittleEndian(data, 7);
            set => EndianHelpers.SetUInt16LittleEndian(data, 7, (ushort)value);
        }

        /// <summary>
        /// This checksum consists of the sum of every byte in the packet,
        /// right before the 16-bit checksum field (i.e. the first 29 bytes).
        /// If the calculation results in a value that does not fit into 16 bits,
        /// the high byte of the sum should be ignored.
        /// </summary>
        public ushort CheckSum
        {
            get => EndianHelpers.GetUInt16LittleEndian(data, 29);
            set => EndianHelpers.SetUInt16LittleEndian(data, 29, value);
        }

        public ConfigureGatewayPacket() : base(PacketType.ConfigureGateway)
        {
        }
    }

    public class ChangePortsConfigureGatewayPacket : ConfigureGatewayPacket
    {
        public uint Port0
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 9);
            set => EndianHelpers.SetUInt32LittleEndian(data, 9, value);
        }

        public uint Port1
        {
            get => EndianHelpers.GetUInt32LittleEndian(data, 13);
            set => EndianHelpers.SetUInt32LittleEndian(data, 13, value);
        }

        /// <summary>
        /// The base constructor sets up the packet first, and only then does this tag it with its
        /// action, so the action is always set.
        /// </summary>
        public ChangePortsConfigureGatewayPacket()
        {
            Action = ConfigureGatewayAction.ChangePorts;
        }

        public void SetPorts(uint port0, uint port1)
        {
            Port0 = port0;
            Port1 = port1;
        }
    }

    public class ChangeActiveConfigureGatewayPacket : ConfigureGatewayPacket
    {
        public bool IsActive
        {
            // Only exactly 1 counts as active; any other nonzero byte reads as false.
            get => data[9] == 1;
            set => data[9] = (byte)(value ? 1 : 0);
        }

        public ChangeActiveConfigureGatewayPacket()
        {
            Action = ConfigureGatewayAction.ChangeActive;
        }

        public void SetActive(bool isActive)
        {
            IsActive = isActive;
        }

        public override string ToString()
        {
            return "ConfigureGatewayPacket";
        }
    }
}
