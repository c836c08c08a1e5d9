using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ControlsBase;
using EvraRel.FileManager;
using QuanoTia;
using QuanoTia.ControlCommunication;
using ValbeVanCommunication;
using MenuItem = CanComm.MenuItem;
using OutputDataEnum = QuanoTia.SysaTixStatePacket.OutputDataEnum;

namespace EvraRel
{
	/// <summary>
	/// The USB-to-CAN gateway as a CAN interface, reached through the gateway service on this
	/// machine (control port ControlPorts.ValbeVanService). The constructor throws when the service
	/// is not running. Its menu opens the firmware update, the SDO tools, the file browser and the
	/// recorder configuration.
	/// </summary>
	public class ValbeVanInterface : ValbeVanInterfaceBase
	{
		private readonly MenuItem menuFirmwareUpdate;
		private readonly MenuItem menuSdoTools;
		private readonly MenuItem menuFileBrowser;
		private readonly MenuItem menuRecorder;

		public ValbeVanInterface(IMessageWindow messageWindow)
			: base(messageWindow, (int)ControlPorts.ValbeVanInterface, (int)ControlPorts.ValbeVanService)
		{
			Device = DeviceEnum.Usb2Can;
			name = "SelveRel USB to CAN";
			manufacturer = "Sample Devices Ltd";

			menuFirmwareUpdate = new InterfaceMenuItem(RM.GetString("menuFirmwareUpdate"));
			menuSdoTools = new InterfaceMenuItem(RM.GetString("menuSdoTools"));
			menuFileBrowser = new InterfaceMenuItem(RM.GetString("menuFileBrowser"));
			menuRecorder = new InterfaceMenuItem(RM.GetString("menuRecorder"));
			MenuItems = new List<MenuItem> { menuFirmwareUpdate, menuSdoTools, menuFileBrowser, menuRecorder };
		}

		/// <summary>
		/// The service answers a gateway request with one GatewayInfoPacket per gateway. Each
		/// gives an entry per CAN line of the gateway: CAN0, and CAN1 on a two-line coupler (the
		/// only hardware for which the service serves the second data port). An entry already
		/// listed for the same serial number and line is replaced. The list is created here when
		/// the answer comes before the list was first read.
		/// </summary>
		protected override void OnControlCommunicatorPacketReceived(object sender, ControlPacketEventArgs e)
		{
			var gatewayInfoPacket = e.Packet as GatewayInfoPacket;
			if (gatewayInfoPacket == null)
			{
				base.OnControlCommunicatorPacketReceived(sender, e);
				return;
			}

			var lines = new List<CanControllerInfoEnum> { CanControllerInfoEnum.CAN0 };
			if (gatewayInfoPacket.HwId == (ushort)HardwareIdEnum.SysaTixCoupler2)
			{
				lines.Add(CanControllerInfoEnum.CAN1);
			}

			lock (gatewayLocker)
			{
				if (gateways == null)
				{
					gateways = new List<GatewayInfo>();
				}

				foreach (var line in lines)
				{
					var gateway = new GatewayInfo(gatewayInfoPacket, line);
					gateways.RemoveAll(g => g.SerialNo == gateway.SerialNo && g.CanController == gateway.CanController);
					gateways.Add(gateway);
				}
			}
		}

		/// <summary>
		/// Runs every second: Output0 tells the gateway that SysaTix has it online, Output1 is set
		/// for one tick after SetIoState was called.
		/// </summary>
		protected override void SetIoStateTimerProc(object state)
		{
			var output = OutputDataEnum.Output0;
			if (IoWasSet)
			{
				IoWasSet = false;
				output |= OutputDataEnum.Output1;
			}

			SendIoState(output);
		}

		public override string GetMenuName()
		{
			return "USB-to-CAN";
		}

		/// <summary>
		/// Opens the form of the command as a dialog. The SDO tools and the recorder use the data
		/// channel, so they need the interface online.
		/// </summary>
		public override bool MenuItemSelected(MenuItem item)
		{
			if (item == menuFirmwareUpdate)
			{
				using (var form = new SelectFirmwareForm(ControlCommunicator))
				{
					form.UpdateFirmware += (sender, e) => RequestFirmwareUpdate(e.Message);
					form.ShowDialog();
				}
				return true;
			}

			if (item == menuFileBrowser)
			{
				using (var form = new FileBrowserForm(ControlCommunicator))
				{
					form.ShowDialog();
				}
				return true;
			}

			if (item == menuSdoTools || item == menuRecorder)
			{
				if (Communicator == null)
				{
					MessageBox.Show(RM.GetString("messageNotOnline"), Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return false;
				}

				using (Form form = item == menuSdoTools
					? (Form)new SdoToolsForm(Communicator, ControlCommunicator)
					: new RecorderForm(this, Communicator, ControlCommunicator))
				{
					form.ShowDialog();
				}
				return true;
			}

			return false;
		}
	}
}
