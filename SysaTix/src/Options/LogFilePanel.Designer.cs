namespace SysaTix.Options
{
	partial class LogFilePanel
	{
		private SelveRel.Visuals.NumberTextBox maxLogTextBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox cbShowBusStatusChanges;
		private System.Windows.Forms.CheckBox cbShowCommentsInCanLog;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.maxLogTextBox = new SelveRel.Visuals.NumberTextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbShowBusStatusChanges = new System.Windows.Forms.CheckBox();
			this.cbShowCommentsInCanLog = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// maxLogTextBox
			// 
			this.maxLogTextBox.FormatProvider = null;
			this.maxLogTextBox.InputType = SelveRel.Visuals.NumberInputType.Integer;
			this.maxLogTextBox.Location = new System.Drawing.Point(106, 90);
			this.maxLogTextBox.MaxLength = 10;
			this.maxLogTextBox.MaxValue = 500000d;
			this.maxLogTextBox.MinMaxEnabled = true;
			this.maxLogTextBox.Name = "maxLogTextBox";
			this.maxLogTextBox.Size = new System.Drawing.Size(64, 20);
			this.maxLogTextBox.TabIndex = 1;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.cbShowBusStatusChanges);
			this.groupBox2.Controls.Add(this.cbShowCommentsInCanLog);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(416, 76);
			this.groupBox2.TabIndex = 4;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Enable / Disable";
			// 
			// cbShowBusStatusChanges
			// 
			this.cbShowBusStatusChanges.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbShowBusStatusChanges.Location = new System.Drawing.Point(22, 44);
			this.cbShowBusStatusChanges.Name = "cbShowBusStatusChanges";
			this.cbShowBusStatusChanges.Size = new System.Drawing.Size(199, 24);
			this.cbShowBusStatusChanges.TabIndex = 0;
			this.cbShowBusStatusChanges.Text = "Show BusStatus-changes in CAN-log";
			// 
			// cbShowCommentsInCanLog
			// 
			this.cbShowCommentsInCanLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cbShowCommentsInCanLog.Location = new System.Drawing.Point(6, 19);
			this.cbShowCommentsInCanLog.Name = "cbShowCommentsInCanLog";
			this.cbShowCommentsInCanLog.Size = new System.Drawing.Size(392, 24);
			this.cbShowCommentsInCanLog.TabIndex = 0;
			this.cbShowCommentsInCanLog.Text = "Show comments in CAN-log";
			this.cbShowCommentsInCanLog.CheckedChanged += new System.EventHandler(this.CbShowCommentsInCanLog_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 93);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(95, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Max no of packets";
			// 
			// LogFilePanel
			// 
			this.Controls.Add(this.maxLogTextBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox2);
			this.Name = "LogFilePanel";
			this.Size = new System.Drawing.Size(432, 296);
			this.Load += new System.EventHandler(this.LogFilePanel_Load);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
