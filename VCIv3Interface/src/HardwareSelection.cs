/*
 * Lets the user choose one IXXAT VCI device from the driver's device list and keeps that choice
 * valid as the list changes. The constructor connects the driver's list to an event and registers
 * a thread-pool wait on it. Each signal looks up the chosen device again by its unique hardware ID
 * string. Load fills the list box and shownDevices side by side, and OK maps the selected index
 * back to a device. SetDevice can set the choice before the dialog is shown.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using Ixxat.Vci3;

namespace VCIv3Interface
{
	/// <summary>
	/// Lists the VCI devices and lets the user choose the one the interface uses. It watches the
	/// driver's device list: when the list changes, Device is looked up again (null once the chosen
	/// device is gone) and HardwareChanged is raised, on a thread-pool thread.
	/// </summary>
	public class HardwareSelection : System.Windows.Forms.Form
	{
		public delegate void HardwareChangedDelegate();
		public event HardwareChangedDelegate HardwareChanged;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox deviceListBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private IVciDeviceList deviceList;
		/// <summary>
		/// Auto-reset, so each driver signal releases one callback run and the event rearms itself.
		/// </summary>
		private AutoResetEvent deviceListChanged= new AutoResetEvent(false);
		private RegisteredWaitHandle deviceListWatch;
		private IVciDevice device;
		/// <summary>The devices in the order of the list box's items.</summary>
		private ArrayList shownDevices= new ArrayList();

		public HardwareSelection()
		{
			InitializeComponent();

			deviceList= VciServer.GetDeviceManager().GetDeviceList();
			deviceList.AssignEvent(deviceListChanged);
			// Timeout -1 waits without limit, and executeOnlyOnce false keeps the wait registered,
			// so DeviceListChanged runs on every change until Dispose unregisters it.
			deviceListWatch= ThreadPool.RegisterWaitForSingleObject(deviceListChanged,new WaitOrTimerCallback(DeviceListChanged),null,-1,false);
		}

		/// <summary>The chosen device, or null.</summary>
		public IVciDevice Device
		{
			get {return device;}
		}

		/// <summary>The chosen device's description, or an empty string without a device.</summary>
		public string HardwareName
		{
			get {return device != null ? device.Description : string.Empty;}
		}

		public string HardwareManufacturer
		{
			get {return device != null ? device.Manufacturer : string.Empty;}
		}

		/// <summary>Chooses the device with the given unique hardware ID; none if it is not present.</summary>
		public void SetDevice(string uniqueHardwareId)
		{
			device= FindDevice(uniqueHardwareId);
		}

		private IVciDevice FindDevice(string uniqueHardwareId)
		{
			foreach (IVciDevice dev in deviceList)
			{
				if (dev.UniqueHardwareId.ToString() == uniqueHardwareId)
				{
					return dev;
				}
			}
			return null;
		}

		private void DeviceListChanged(object state, bool timedOut)
		{
			if (device != null)
			{
				device= FindDevice(device.UniqueHardwareId.ToString());
			}
			if (HardwareChanged != null) {HardwareChanged();}
		}

		private void HardwareSelection_Load(object sender, System.EventArgs e)
		{
			deviceListBox.Items.Clear();
			shownDevices.Clear();
			foreach (IVciDevice dev in deviceList)
			{
				shownDevices.Add(dev);
				deviceListBox.Items.Add(dev.Description + " (" + dev.UniqueHardwareId + ")");
				// Matching by ID string rather than by reference preselects the current choice
				// when the dialog opens.
				if (device != null && dev.UniqueHardwareId.ToString() == device.UniqueHardwareId.ToString())
				{
					deviceListBox.SelectedIndex= deviceListBox.Items.Count - 1;
				}
			}
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Only OK sets device, so Cancel keeps the previous choice; OK with no row selected
			// clears it.
			device= deviceListBox.SelectedIndex >= 0 ? (IVciDevice)shownDevices[deviceListBox.SelectedIndex] : null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				deviceListWatch.Unregister(null);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.deviceListBox = new System.Windows.Forms.ListBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(320, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Devices:";
			// 
			// deviceListBox
			// 
			this.deviceListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.deviceListBox.Location = new System.Drawing.Point(12, 32);
			this.deviceListBox.Name = "deviceListBox";
			this.deviceListBox.Size = new System.Drawing.Size(320, 121);
			this.deviceListBox.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(176, 164);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(257, 164);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// HardwareSelection
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(344, 199);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.deviceListBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HardwareSelection";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "IXXAT VCI hardware";
			this.Load += new System.EventHandler(this.HardwareSelection_Load);
			this.ResumeLayout(false);

		}
	}
}
