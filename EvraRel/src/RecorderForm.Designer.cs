using System;
using System.Windows.Forms;

using SelveRel.Visuals;

namespace EvraRel
{
    partial class RecorderForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ToolStrip mainToolStrip;
        private ToolStripSeparator toolStripSeparator1;
        private ToolTip toolTip1;
        private System.Windows.Forms.DataGridView dgvRecorder;
        private ToolStripButton buttonDownloadConfiguration;
        private ToolStripButton buttonUploadConfiguration;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.DataGridViewComboBoxColumn Type;
        private System.Windows.Forms.DataGridViewComboBoxColumn CanController;
        private System.Windows.Forms.DataGridViewComboBoxColumn Baudrate;
        private System.Windows.Forms.DataGridViewComboBoxColumn StartCondition;
        private DataGridViewNumericTextBoxColumn Directory;
        private DataGridViewNumericTextBoxColumn File;
        private ImageList imageList16;
        private ToolStripButton buttonDeleteConfiguration;
        private ToolStripButton buttonValidateConfiguration;

        protected override void OnClosed(EventArgs e)
        {
            this.tools.Timeout -= Tools_Timeout;
            this.tools.FileReadToDestination -= Tools_FileReadToDestination;
            this.tools.Error -= Tools_Error;
            this.tools.DeleteFinished -= Tools_DeleteFinished;
            this.tools.FileWritten -= Tools_FileWritten;
            this.tools.FilesizeRead -= Tools_FilesizeRead;
            this.communicator.PacketReceived -= Communicator_PacketReceived;
            this.communicator.PacketTimedout -= Communicator_PacketTimedout;
            this.valbevanInterface.DeviceConnected -= ValbeVanInterface_DeviceConnected;
            this.valbevanInterface.DeviceDisconnected -= ValbeVanInterface_DeviceDisconnected;

            if (System.IO.File.Exists(this.LocalFilePathRecorderConfig))
            {
                System.IO.File.Delete(this.LocalFilePathRecorderConfig);
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (disposing)
            {
                this.tools.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecorderForm));
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonDownloadConfiguration = new System.Windows.Forms.ToolStripButton();
            this.buttonUploadConfiguration = new System.Windows.Forms.ToolStripButton();
            this.buttonDeleteConfiguration = new System.Windows.Forms.ToolStripButton();
            this.buttonValidateConfiguration = new System.Windows.Forms.ToolStripButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.dgvRecorder = new System.Windows.Forms.DataGridView();
            this.Type = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.CanController = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Baudrate = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.StartCondition = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Directory = new EvraRel.DataGridViewNumericTextBoxColumn();
            this.File = new EvraRel.DataGridViewNumericTextBoxColumn();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.mainToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecorder)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.buttonDownloadConfiguration,
            this.buttonUploadConfiguration,
            this.buttonDeleteConfiguration,
            this.buttonValidateConfiguration});
            this.mainToolStrip.Location = new System.Drawing.Point(0, 0);
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.Size = new System.Drawing.Size(717, 25);
            this.mainToolStrip.TabIndex = 11;
            this.mainToolStrip.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonDownloadConfiguration
            // 
            this.buttonDownloadConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDownloadConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("buttonDownloadConfiguration.Image")));
            this.buttonDownloadConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDownloadConfiguration.Name = "buttonDownloadConfiguration";
            this.buttonDownloadConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonDownloadConfiguration.Text = "Download Recorder Configuration";
            this.buttonDownloadConfiguration.Click += new System.EventHandler(this.ButtonDownloadConfiguration_Click);
            // 
            // buttonUploadConfiguration
            // 
            this.buttonUploadConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonUploadConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("buttonUploadConfiguration.Image")));
            this.buttonUploadConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonUploadConfiguration.Name = "buttonUploadConfiguration";
            this.buttonUploadConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonUploadConfiguration.Text = "Upload Recorder Configuration";
            this.buttonUploadConfiguration.Click += new System.EventHandler(this.ButtonUploadConfiguration_Click);
            // 
            // buttonDeleteConfiguration
            // 
            this.buttonDeleteConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonDeleteConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("buttonDeleteConfiguration.Image")));
            this.buttonDeleteConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDeleteConfiguration.Name = "buttonDeleteConfiguration";
            this.buttonDeleteConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonDeleteConfiguration.Text = "Delete Recorder Configuration";
            this.buttonDeleteConfiguration.Click += new System.EventHandler(this.ButtonDeleteConfiguration_Click);
            // 
            // buttonValidateConfiguration
            // 
            this.buttonValidateConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonValidateConfiguration.Image = ((System.Drawing.Image)(resources.GetObject("buttonValidateConfiguration.Image")));
            this.buttonValidateConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonValidateConfiguration.Name = "buttonValidateConfiguration";
            this.buttonValidateConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonValidateConfiguration.Text = "Validate Recorder Configuration";
            this.buttonValidateConfiguration.Click += new System.EventHandler(this.ButtonValidateConfiguration_Click);
            // 
            // dgvRecorder
            // 
            this.dgvRecorder.AllowUserToAddRows = false;
            this.dgvRecorder.AllowUserToDeleteRows = false;
            this.dgvRecorder.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvRecorder.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRecorder.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Type,
            this.CanController,
            this.Baudrate,
            this.StartCondition,
            this.Directory,
            this.File});
            this.dgvRecorder.Location = new System.Drawing.Point(12, 28);
            this.dgvRecorder.MultiSelect = false;
            this.dgvRecorder.Name = "dgvRecorder";
            this.dgvRecorder.Size = new System.Drawing.Size(693, 208);
            this.dgvRecorder.TabIndex = 10;
            this.dgvRecorder.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.DgvOperations_CellFormatting);
            this.dgvRecorder.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.DgvRecorder_DataError);
            // 
            // Type
            // 
            this.Type.DataPropertyName = "Type";
            this.Type.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Type.HeaderText = "Type";
            this.Type.Name = "Type";
            // 
            // CanController
            // 
            this.CanController.DataPropertyName = "CanController";
            this.CanController.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CanController.HeaderText = "CAN Controller";
            this.CanController.Name = "CanController";
            // 
            // Baudrate
            // 
            this.Baudrate.DataPropertyName = "Baudrate";
            this.Baudrate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Baudrate.HeaderText = "Baudrate";
            this.Baudrate.Name = "Baudrate";
            this.Baudrate.Width = 150;
            // 
            // StartCondition
            // 
            this.StartCondition.DataPropertyName = "StartCondition";
            this.StartCondition.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.StartCondition.HeaderText = "Start Condition";
            this.StartCondition.Name = "StartCondition";
            // 
            // Directory
            // 
            this.Directory.AllowEmpty = false;
            this.Directory.DataPropertyName = "Filesize";
            this.Directory.HeaderText = "Filesize";
            this.Directory.MaxValue = 0D;
            this.Directory.MinMaxEnabled = false;
            this.Directory.MinValue = 0D;
            this.Directory.Name = "Directory";
            this.Directory.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Directory.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // File
            // 
            this.File.AllowEmpty = false;
            this.File.DataPropertyName = "NrOfFiles";
            this.File.HeaderText = "No of files";
            this.File.MaxValue = 0D;
            this.File.MinMaxEnabled = false;
            this.File.MinValue = 0D;
            this.File.Name = "File";
            this.File.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.File.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 239);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(717, 22);
            this.statusStrip1.TabIndex = 13;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "DownloadFile.png");
            this.imageList16.Images.SetKeyName(1, "UploadFile.png");
            this.imageList16.Images.SetKeyName(2, "delItem.png");
            this.imageList16.Images.SetKeyName(3, "ValidateDocument_16x.png");
            // 
            // RecorderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 261);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.dgvRecorder);
            this.Controls.Add(this.mainToolStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(733, 300);
            this.Name = "RecorderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Recorder Configurator";
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecorder)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
