/*
 * Edits CAN-log settings. Init stores the Settings reference, and the Load handler fills both
 * check boxes and the packet count from it. Apply parses the count, installs a new MemoryCanLog of
 * that size if the count changed, then writes all three values back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ApplicationSettings.Options;

namespace SysaTix.Options
{
	public partial class LogFilePanel : UserControl, IOptionsDlgPanel
	{
		#region Constructor
		public LogFilePanel()
		{
			InitializeComponent();
		}
		#endregion

		private void LogFilePanel_Load(object sender, EventArgs e)
		{
			this.cbShowCommentsInCanLog.Checked = settings.ShowCommentsInCanLog;
            this.cbShowBusStatusChanges.Checked = settings.ShowBusStatusChangesInCanLog;
			this.maxLogTextBox.Text = settings.CanLogCount.ToString();
		}


		#region IOptionsDlgPanel Member
		/// <summary>
		/// Reference to the Settings which shall be applied
		/// </summary>
		ApplicationSettings.Settings settings;
		/// <summary>
		/// Initialize Panel
		/// </summary>
		/// <param name="settings"></param>
		public void Init(ApplicationSettings.Settings settings)
		{
			this.settings = settings;
		}
		/// <summary>
		/// Write back settings to reference
		/// </summary>
		public void Apply()
		{
			int newLength;

			try
			{
				// Any parse failure, such as empty or non-numeric text, is rethrown as
				// FormatException before any setting or the log is changed.
				newLength = int.Parse(this.maxLogTextBox.Text);
			}
			catch
			{
				throw new FormatException("Maximum Log-Size invalid.");
			}
			// Change Size only if the currentSize is different
			if (this.settings.CanLogCount!=newLength)
			{
                // Reached only when the entered count differs from the stored one, which still
                // holds the old value because CanLogCount is written last. For example, changing
                // 1000 to 2000 installs a new MemoryCanLog(2000), while keeping 1000 leaves the
                // current log in place.
                CanInterfaceManager.Instance.CanLog = new CanComm.MemoryCanLog(newLength);
            }
            this.settings.ShowCommentsInCanLog = this.cbShowCommentsInCanLog.Checked;
			this.settings.ShowBusStatusChangesInCanLog = this.cbShowBusStatusChanges.Checked;
            this.settings.CanLogCount = newLength;
		}
		#endregion

		private void CbShowCommentsInCanLog_CheckedChanged(object sender, EventArgs e)
		{
			// Turning comments off also clears and disables the bus-status option; turning them
			// back on only re-enables it.
			if (!this.cbShowCommentsInCanLog.Checked)
			{
				cbShowBusStatusChanges.Checked = false;
				cbShowBusStatusChanges.Enabled=false;
			}
			else
				cbShowBusStatusChanges.Enabled = true;
		}
	}
}
