/*
 * Edits four flags of an ApplicationSettings.Settings object. Init stores the reference, the Load
 * handler copies the flags into the check boxes, and Apply writes the boxes back. Init must come
 * before the panel loads, since Load reads this.settings.
 */
using System;
using System.Windows.Forms;

using ApplicationSettings.Options;
namespace SysaTix.Options
{
    public partial class AdvancedOptionsPanel : UserControl, IOptionsDlgPanel
    {
        #region Constructor
        public AdvancedOptionsPanel()
        {
            InitializeComponent();
        }
        #endregion

        private void AdvancedOptionsPanel_Load(object sender, EventArgs e)
        {
			this.cbSdoAutoRead.Checked = this.settings.SdoAutoRead;
			this.cbSdoAutoReadOnlyOnLeftMouseButton.Checked = this.settings.SdoAutoReadOnlyOnLeftMouseButton;
			this.cbPostfixEdsComments.Checked = this.settings.PostfixEdsComments;
			this.cbUseDeviceNet.Checked = this.settings.UseDeviceNet;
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
			// Writes all four flags unconditionally, including the left-button option while its
			// box is disabled.
			this.settings.SdoAutoRead = this.cbSdoAutoRead.Checked;
			this.settings.SdoAutoReadOnlyOnLeftMouseButton = this.cbSdoAutoReadOnlyOnLeftMouseButton.Checked;
			this.settings.PostfixEdsComments = this.cbPostfixEdsComments.Checked;
			this.settings.UseDeviceNet = this.cbUseDeviceNet.Checked;
		}
		#endregion

		private void cbSdoAutoRead_CheckedChanged(object sender, EventArgs e)
		{
			// The left-button option is usable only while SDO auto-read is checked; disabling it
			// keeps its checked state rather than clearing it.
			cbSdoAutoReadOnlyOnLeftMouseButton.Enabled = cbSdoAutoRead.Checked;
		}
	}
}
