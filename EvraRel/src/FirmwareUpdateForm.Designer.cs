using System.Drawing;
using System.Windows.Forms;

namespace EvraRel
{
    using EvraRel.Properties;

    partial class FirmwareUpdateForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (communicator != null))
            {
                this.communicator.PacketReceived -= this.communicator_PacketReceived;
                this.communicator.PacketTimedout -= this.communicator_PacketTimedout;
                this.communicator.Dispose();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpdateForm));
            this.tbFirmware = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.selectFirmwareButton = new System.Windows.Forms.Button();
            this.progressUpgrade = new System.Windows.Forms.ProgressBar();
            this.gbHardware = new System.Windows.Forms.GroupBox();
            this.labelHardwareApplicationVersion = new System.Windows.Forms.Label();
            this.labelHardwareBootloaderVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelHardwareSystemVersion = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.textHardwareFwApplicationVersion = new System.Windows.Forms.TextBox();
            this.textHardwareFwBootVersion = new System.Windows.Forms.TextBox();
            this.textHardwareSystemVersion = new System.Windows.Forms.TextBox();
            this.textHardwareSerial = new System.Windows.Forms.TextBox();
            this.textHardwareID = new System.Windows.Forms.TextBox();
            this.textHardwareVersion = new System.Windows.Forms.TextBox();
            this.gbFile = new System.Windows.Forms.GroupBox();
            this.textFileHwID = new System.Windows.Forms.TextBox();
            this.labelFileVersion = new System.Windows.Forms.Label();
            this.textFileHwVariant = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textFileVersion = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textFileBuildVersion = new System.Windows.Forms.TextBox();
            this.closeButton = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.timerCheckTimeout = new System.Windows.Forms.Timer(this.components);
            this.timerFirmwareRestart = new System.Windows.Forms.Timer(this.components);
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonFindAdapter = new System.Windows.Forms.Button();
            this.gbHardware.SuspendLayout();
            this.gbFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbFirmware
            // 
            this.tbFirmware.Location = new System.Drawing.Point(67, 14);
            this.tbFirmware.Name = "tbFirmware";
            this.tbFirmware.ReadOnly = true;
            this.tbFirmware.Size = new System.Drawing.Size(260, 20);
            this.tbFirmware.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Firmware";
            // 
            // selectFirmwareButton
            // 
            this.selectFirmwareButton.Location = new System.Drawing.Point(333, 12);
            this.selectFirmwareButton.Name = "selectFirmwareButton";
            this.selectFirmwareButton.Size = new System.Drawing.Size(30, 23);
            this.selectFirmwareButton.TabIndex = 2;
            this.selectFirmwareButton.Text = "...";
            this.selectFirmwareButton.UseVisualStyleBackColor = true;
            this.selectFirmwareButton.Click += new System.EventHandler(this.selectFirmwareButton_Click);
            // 
            // progressUpgrade
            // 
            this.progressUpgrade.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.progressUpgrade.Location = new System.Drawing.Point(12, 291);
            this.progressUpgrade.Name = "progressUpgrade";
            this.progressUpgrade.Size = new System.Drawing.Size(270, 23);
            this.progressUpgrade.TabIndex = 4;
            // 
            // gbHardware
            // 
            this.gbHardware.Controls.Add(this.labelHardwareApplicationVersion);
            this.gbHardware.Controls.Add(this.labelHardwareBootloaderVersion);
            this.gbHardware.Controls.Add(this.label3);
            this.gbHardware.Controls.Add(this.labelHardwareSystemVersion);
            this.gbHardware.Controls.Add(this.label10);
            this.gbHardware.Controls.Add(this.label5);
            this.gbHardware.Controls.Add(this.textHardwareFwApplicationVersion);
            this.gbHardware.Controls.Add(this.textHardwareFwBootVersion);
            this.gbHardware.Controls.Add(this.textHardwareSystemVersion);
            this.gbHardware.Controls.Add(this.textHardwareSerial);
            this.gbHardware.Controls.Add(this.textHardwareID);
            this.gbHardware.Controls.Add(this.textHardwareVersion);
            this.gbHardware.Location = new System.Drawing.Point(12, 67);
            this.gbHardware.Name = "gbHardware";
            this.gbHardware.Size = new System.Drawing.Size(172, 175);
            this.gbHardware.TabIndex = 5;
            this.gbHardware.TabStop = false;
            this.gbHardware.Text = "Hardware";
            // 
            // labelHardwareApplicationVersion
            // 
            this.labelHardwareApplicationVersion.AutoSize = true;
            this.labelHardwareApplicationVersion.Location = new System.Drawing.Point(6, 126);
            this.labelHardwareApplicationVersion.Name = "labelHardwareApplicationVersion";
            this.labelHardwareApplicationVersion.Size = new System.Drawing.Size(64, 13);
            this.labelHardwareApplicationVersion.TabIndex = 7;
            this.labelHardwareApplicationVersion.Text = "App Version";
            // 
            // labelHardwareBootloaderVersion
            // 
            this.labelHardwareBootloaderVersion.AutoSize = true;
            this.labelHardwareBootloaderVersion.Location = new System.Drawing.Point(6, 74);
            this.labelHardwareBootloaderVersion.Name = "labelHardwareBootloaderVersion";
            this.labelHardwareBootloaderVersion.Size = new System.Drawing.Size(58, 13);
            this.labelHardwareBootloaderVersion.TabIndex = 8;
            this.labelHardwareBootloaderVersion.Text = "BL Version";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(89, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Hardware Variant";
            // 
            // labelHardwareSystemVersion
            // 
            this.labelHardwareSystemVersion.AutoSize = true;
            this.labelHardwareSystemVersion.Location = new System.Drawing.Point(6, 100);
            this.labelHardwareSystemVersion.Name = "labelHardwareSystemVersion";
            this.labelHardwareSystemVersion.Size = new System.Drawing.Size(79, 13);
            this.labelHardwareSystemVersion.TabIndex = 10;
            this.labelHardwareSystemVersion.Text = "System Version";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 152);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(33, 13);
            this.label10.TabIndex = 10;
            this.label10.Text = "Serial";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 22);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Hardware ID";
            // 
            // textHardwareFwApplicationVersion
            // 
            this.textHardwareFwApplicationVersion.Location = new System.Drawing.Point(103, 123);
            this.textHardwareFwApplicationVersion.Name = "textHardwareFwApplicationVersion";
            this.textHardwareFwApplicationVersion.ReadOnly = true;
            this.textHardwareFwApplicationVersion.Size = new System.Drawing.Size(63, 20);
            this.textHardwareFwApplicationVersion.TabIndex = 3;
            this.textHardwareFwApplicationVersion.TabStop = false;
            // 
            // textHardwareFwBootVersion
            // 
            this.textHardwareFwBootVersion.Location = new System.Drawing.Point(103, 71);
            this.textHardwareFwBootVersion.Name = "textHardwareFwBootVersion";
            this.textHardwareFwBootVersion.ReadOnly = true;
            this.textHardwareFwBootVersion.Size = new System.Drawing.Size(63, 20);
            this.textHardwareFwBootVersion.TabIndex = 4;
            this.textHardwareFwBootVersion.TabStop = false;
            // 
            // textHardwareSystemVersion
            // 
            this.textHardwareSystemVersion.Location = new System.Drawing.Point(103, 97);
            this.textHardwareSystemVersion.Name = "textHardwareSystemVersion";
            this.textHardwareSystemVersion.ReadOnly = true;
            this.textHardwareSystemVersion.Size = new System.Drawing.Size(63, 20);
            this.textHardwareSystemVersion.TabIndex = 5;
            this.textHardwareSystemVersion.TabStop = false;
            // 
            // textHardwareSerial
            // 
            this.textHardwareSerial.Location = new System.Drawing.Point(82, 149);
            this.textHardwareSerial.Name = "textHardwareSerial";
            this.textHardwareSerial.ReadOnly = true;
            this.textHardwareSerial.Size = new System.Drawing.Size(84, 20);
            this.textHardwareSerial.TabIndex = 5;
            this.textHardwareSerial.TabStop = false;
            // 
            // textHardwareID
            // 
            this.textHardwareID.Location = new System.Drawing.Point(82, 22);
            this.textHardwareID.Name = "textHardwareID";
            this.textHardwareID.ReadOnly = true;
            this.textHardwareID.Size = new System.Drawing.Size(84, 20);
            this.textHardwareID.TabIndex = 5;
            this.textHardwareID.TabStop = false;
            // 
            // textHardwareVersion
            // 
            this.textHardwareVersion.Location = new System.Drawing.Point(103, 45);
            this.textHardwareVersion.Name = "textHardwareVersion";
            this.textHardwareVersion.ReadOnly = true;
            this.textHardwareVersion.Size = new System.Drawing.Size(63, 20);
            this.textHardwareVersion.TabIndex = 6;
            this.textHardwareVersion.TabStop = false;
            // 
            // gbFile
            // 
            this.gbFile.Controls.Add(this.textFileHwID);
            this.gbFile.Controls.Add(this.labelFileVersion);
            this.gbFile.Controls.Add(this.textFileHwVariant);
            this.gbFile.Controls.Add(this.label4);
            this.gbFile.Controls.Add(this.textFileVersion);
            this.gbFile.Controls.Add(this.label2);
            this.gbFile.Controls.Add(this.textFileBuildVersion);
            this.gbFile.Location = new System.Drawing.Point(190, 67);
            this.gbFile.Name = "gbFile";
            this.gbFile.Size = new System.Drawing.Size(173, 175);
            this.gbFile.TabIndex = 5;
            this.gbFile.TabStop = false;
            this.gbFile.Text = "File";
            // 
            // textFileHwID
            // 
            this.textFileHwID.Location = new System.Drawing.Point(83, 19);
            this.textFileHwID.Name = "textFileHwID";
            this.textFileHwID.ReadOnly = true;
            this.textFileHwID.Size = new System.Drawing.Size(84, 20);
            this.textFileHwID.TabIndex = 5;
            this.textFileHwID.TabStop = false;
            // 
            // labelFileVersion
            // 
            this.labelFileVersion.AutoSize = true;
            this.labelFileVersion.Location = new System.Drawing.Point(7, 74);
            this.labelFileVersion.Name = "labelFileVersion";
            this.labelFileVersion.Size = new System.Drawing.Size(42, 13);
            this.labelFileVersion.TabIndex = 8;
            this.labelFileVersion.Text = "Version";
            // 
            // textFileHwVariant
            // 
            this.textFileHwVariant.Location = new System.Drawing.Point(104, 45);
            this.textFileHwVariant.Name = "textFileHwVariant";
            this.textFileHwVariant.ReadOnly = true;
            this.textFileHwVariant.Size = new System.Drawing.Size(63, 20);
            this.textFileHwVariant.TabIndex = 6;
            this.textFileHwVariant.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(89, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Hardware Variant";
            // 
            // textFileVersion
            // 
            this.textFileVersion.Location = new System.Drawing.Point(104, 71);
            this.textFileVersion.Name = "textFileVersion";
            this.textFileVersion.ReadOnly = true;
            this.textFileVersion.Size = new System.Drawing.Size(63, 20);
            this.textFileVersion.TabIndex = 4;
            this.textFileVersion.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Hardware ID";
            // 
            // textFileBuildVersion
            // 
            this.textFileBuildVersion.Location = new System.Drawing.Point(6, 97);
            this.textFileBuildVersion.Multiline = true;
            this.textFileBuildVersion.Name = "textFileBuildVersion";
            this.textFileBuildVersion.ReadOnly = true;
            this.textFileBuildVersion.Size = new System.Drawing.Size(161, 72);
            this.textFileBuildVersion.TabIndex = 3;
            this.textFileBuildVersion.TabStop = false;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(288, 291);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 6;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.labelMessage.Location = new System.Drawing.Point(143, 256);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(220, 23);
            this.labelMessage.TabIndex = 7;
            this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timerCheckTimeout
            // 
            this.timerCheckTimeout.Interval = 10000;
            this.timerCheckTimeout.Tick += new System.EventHandler(this.timerCheckTimeout_Tick);
            // 
            // timerFirmwareRestart
            // 
            this.timerFirmwareRestart.Interval = 10000;
            this.timerFirmwareRestart.Tick += new System.EventHandler(this.timerFirmwareRestart_Tick);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.buttonUpdate.Image = Resources.networkCard;
            this.buttonUpdate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonUpdate.Location = new System.Drawing.Point(12, 249);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(125, 36);
            this.buttonUpdate.TabIndex = 3;
            this.buttonUpdate.Text = "Update firmware";
            this.buttonUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonFindAdapter
            // 
            this.buttonFindAdapter.Image = Resources.Find_56501;
            this.buttonFindAdapter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonFindAdapter.Location = new System.Drawing.Point(12, 38);
            this.buttonFindAdapter.Name = "buttonFindAdapter";
            this.buttonFindAdapter.Size = new System.Drawing.Size(95, 23);
            this.buttonFindAdapter.TabIndex = 3;
            this.buttonFindAdapter.Text = "Find Adapter";
            this.buttonFindAdapter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonFindAdapter.UseVisualStyleBackColor = true;
            this.buttonFindAdapter.Click += new System.EventHandler(this.buttonFindAdapter_Click);
            // 
            // FirmwareUpdateForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(375, 326);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.gbFile);
            this.Controls.Add(this.gbHardware);
            this.Controls.Add(this.progressUpgrade);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.buttonFindAdapter);
            this.Controls.Add(this.selectFirmwareButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbFirmware);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FirmwareUpdateForm";
            this.Text = "Firmware Update";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FirmwareUpdateForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FirmwareUpdateForm_DragEnter);
            this.gbHardware.ResumeLayout(false);
            this.gbHardware.PerformLayout();
            this.gbFile.ResumeLayout(false);
            this.gbFile.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private TextBox tbFirmware;
        private Label label1;
        private Button selectFirmwareButton;
        private Button buttonUpdate;
        private ProgressBar progressUpgrade;
        private GroupBox gbHardware;
        private GroupBox gbFile;
        private Label labelHardwareApplicationVersion;
        private Label labelHardwareBootloaderVersion;
        private Label label3;
        private Label label5;
        private TextBox textHardwareFwApplicationVersion;
        private TextBox textHardwareFwBootVersion;
        private TextBox textHardwareID;
        private TextBox textHardwareVersion;
        private TextBox textFileHwID;
        private Label labelFileVersion;
        private TextBox textFileHwVariant;
        private Label label4;
        private TextBox textFileVersion;
        private Label label2;
        private TextBox textFileBuildVersion;
        private Label label10;
        private TextBox textHardwareSerial;
        private Button buttonFindAdapter;
        private Button closeButton;
        private Label labelMessage;
        private Label labelHardwareSystemVersion;
        private TextBox textHardwareSystemVersion;
        private Timer timerCheckTimeout;
        private Timer timerFirmwareRestart;
    }
}
