/*
 * Builds a read-only snapshot of one gateway from a gateway info packet and the CAN controller
 * line it was reached on, where the line decides which of the packet's two ports is kept and
 * whether the gateway can count as active. A second class carries a list of these snapshots in an
 * event, with a refresh flag fixed when the event is created.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace EvraRel
{
    public class GatewayInfo
    {
        #region Properties
        public UInt32 SerialNo { get; private set; }

        public UInt16 HardwareId { get; private set; }

        public UInt16 HardwareVariant { get; private set; }

        public UInt16 FirmwareVersionSystem { get; private set; }

        public UInt16 FirmwareVersionBootloader { get; private set; }

        public UInt16 FirmwareVersionApplication { get; private set; }

        public UInt32 Port { get; private set; }

        public bool IsActive { get; private set; }

        public bool HasError { get; private set; }

        public QuanoTia.CanControllerInfoEnum CanController { get; private set; }

        public String CommLine { get; private set; }

        public String Server { get { return "localhost"; } } //comm line in ValbeVan always on local host (!)
        #endregion // Properties

        #region Public Methods

        public GatewayInfo(QuanoTia.ControlCommunication.GatewayInfoPacket packet, QuanoTia.CanControllerInfoEnum line)
        {
            SerialNo = packet.HwSerialNo;

            HardwareId = packet.HwId;
            HardwareVariant = packet.HwVariant;

            FirmwareVersionSystem = packet.FwSystemVersion;
            FirmwareVersionBootloader = packet.FwBootloaderVersion;
            FirmwareVersionApplication = packet.FwAppVersion;

            IsActive = packet.IsActive;

            HasError = packet.HasError;

            this.CanController = line;
            // CAN0 takes Port1 and CAN1 takes Port2, so the same packet yields a different Port
            // depending on the line passed in.
            switch (line)
            {
                case QuanoTia.CanControllerInfoEnum.CAN0:
                    this.Port = packet.Port1;
                    break;
                case QuanoTia.CanControllerInfoEnum.CAN1:
                    this.Port = packet.Port2;
                    break;
                // Any line other than CAN0 or CAN1 leaves Port at zero and forces IsActive to
                // false, even if the packet reported the gateway active.
                default:
                    this.IsActive = false;
                    break;
            }

            // Holds the enum member's name, such as "CAN1"; for a value with no named member
            // GetName returns null.
            CommLine = System.Enum.GetName(typeof(QuanoTia.CanControllerInfoEnum), line);
        }

        public override string ToString()
        {
            // For example, serial 1234 on CAN0 gives "1234 - CAN0", while a serial of
            // UInt32.MaxValue is shown as "<invalid>" instead of its number.
            return (SerialNo == UInt32.MaxValue ? "<invalid>" : SerialNo.ToString(CultureInfo.CurrentCulture)) + " - " + CommLine;
        }
        #endregion // Public Methods        
    }

    public class GatewayListEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        public ReadOnlyCollection<GatewayInfo> Gateways { get; set; }

        /// <summary>
        /// Fixed by the constructor argument and read-only afterwards.
        /// </summary>
        public bool Refresh { get; private set; }
        #endregion // Properties

        public GatewayListEventArgs(bool refresh) : base()
        {
            Refresh = refresh;
        }
    }
}
