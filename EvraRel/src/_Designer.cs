/*
 * Builds the firmware form's layout. The "Hardware" group holds the Find Adapter button and
 * read-only fields for the values the device reports. The "UpdateFile" group holds the path box,
 * the browse button, and the file's hardware ID, versions and texts. Below them are the warning
 * label, the update button, the message label, three progress bars and Close. Clicks and tbFile's
 * TextChanged are wired here to the handlers in the form's main code.
 */
namespace EvraRel
{
  partial class SelectFirmwareForm
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFirmwareForm));
      this.buttonClose = new System.Windows.Forms.Button();
      this.tbFile = new System.Windows.Forms.TextBox();
      this.buttonSelectFile = new System.Windows.Forms.Button();
      this.gbHardware = new System.Windows.Forms.GroupBox();
      this.labelHardwareApplicationVersion = new System.Windows.Forms.Label();
      this.labelHardwareBootloaderVersion = new System.Windows.Forms.Label();
      this.labelHardwareSystemVersion = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.textApplicationText = new System.Windows.Forms.TextBox();
      this.textApplicationVersion = new System.Windows.Forms.TextBox();
      this.textBootloaderText = new System.Windows.Forms.TextBox();
      this.textBootloaderVersion = new System.Windows.Forms.TextBox();
      this.textSystemText = new System.Windows.Forms.TextBox();
      this.textSystemVersion = new System.Windows.Forms.TextBox();
      this.textHardwareID = new System.Windows.Forms.TextBox();
      this.progressBootloader = new System.Windows.Forms.ProgressBar();
      this.label1 = new System.Windows.Forms.Label();
      this.progressSystem = new System.Windows.Forms.ProgressBar();
      this.progressApplication = new System.Windows.Forms.ProgressBar();
      this.label2 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.buttonUpdate = new System.Windows.Forms.Button();
      this.labelMessage = new System.Windows.Forms.Label();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.buttonFindAdapter = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.label8 = new System.Windows.Forms.Label();
      this.label10 = new System.Windows.Forms.Label();
      this.label9 = new System.Windows.Forms.Label();
      this.textCurrentHardwareFwApplicationVersion = new System.Windows.Forms.TextBox();
      this.textCurrentHardwareFwBootVersion = new System.Windows.Forms.TextBox();
      this.textCurrentHardwareSystemVersion = new System.Windows.Forms.TextBox();
      this.textCurrentHardwareSerial = new System.Windows.Forms.TextBox();
      this.textCurrentHardwareID = new System.Windows.Forms.TextBox();
      this.textCurrentHardwareVersion = new System.Windows.Forms.TextBox();
      this.labelWarning = new System.Windows.Forms.Label();
      this.gbHardware.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonClose.Location = new System.Drawing.Point(359, 526);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new System.Drawing.Size(75, 23);
      this.buttonClose.TabIndex = 0;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // tbFile
      // 
      this.tbFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tbFile.Location = new System.Drawing.Point(6, 21);
      this.tbFile.Name = "tbFile";
      this.tbFile.Size = new System.Drawing.Size(376, 20);
      this.tbFile.TabIndex = 1;
      this.tbFile.TextChanged += new System.EventHandler(this.tbFile_TextChanged);
      // 
      // buttonSelectFile
      // 
      this.buttonSelectFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonSelectFile.Image = global::EvraRel.Properties.Resources.Find_56501;
      this.buttonSelectFile.Location = new System.Drawing.Point(388, 19);
      this.buttonSelectFile.Name = "buttonSelectFile";
      this.buttonSelectFile.Size = new System.Drawing.Size(28, 23);
      this.buttonSelectFile.TabIndex = 0;
      this.buttonSelectFile.UseVisualStyleBackColor = true;
      this.buttonSelectFile.Click += new System.EventHandler(this.buttonSelectFile_Click);
      // 
      // gbHardware
      // 
      this.gbHardware.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.gbHardware.Controls.Add(this.labelHardwareApplicationVersion);
      this.gbHardware.Controls.Add(this.labelHardwareBootloaderVersion);
      this.gbHardware.Controls.Add(this.labelHardwareSystemVersion);
      this.gbHardware.Controls.Add(this.label5);
      this.gbHardware.Controls.Add(this.textApplicationText);
      this.gbHardware.Controls.Add(this.textApplicationVersion);
      this.gbHardware.Controls.Add(this.textBootloaderText);
      this.gbHardware.Controls.Add(this.textBootloaderVersion);
      this.gbHardware.Controls.Add(this.textSystemText);
      this.gbHardware.Controls.Add(this.textSystemVersion);
      this.gbHardware.Controls.Add(this.buttonSelectFile);
      this.gbHardware.Controls.Add(this.tbFile);
      this.gbHardware.Controls.Add(this.textHardwareID);
      this.gbHardware.Location = new System.Drawing.Point(12, 151);
      this.gbHardware.Name = "gbHardware";
      this.gbHardware.Size = new System.Drawing.Size(422, 158);
      this.gbHardware.TabIndex = 6;
      this.gbHardware.TabStop = false;
      this.gbHardware.Text = "UpdateFile";
      // 
      // labelHardwareApplicationVersion
      // 
      this.labelHardwareApplicationVersion.AutoSize = true;
      this.labelHardwareApplicationVersion.Location = new System.Drawing.Point(6, 128);
      this.labelHardwareApplicationVersion.Name = "labelHardwareApplicationVersion";
      this.labelHardwareApplicationVersion.Size = new System.Drawing.Size(64, 13);
      this.labelHardwareApplicationVersion.TabIndex = 7;
      this.labelHardwareApplicationVersion.Text = "App Version";
      // 
      // labelHardwareBootloaderVersion
      // 
      this.labelHardwareBootloaderVersion.AutoSize = true;
      this.labelHardwareBootloaderVersion.Location = new System.Drawing.Point(6, 76);
      this.labelHardwareBootloaderVersion.Name = "labelHardwareBootloaderVersion";
      this.labelHardwareBootloaderVersion.Size = new System.Drawing.Size(58, 13);
      this.labelHardwareBootloaderVersion.TabIndex = 8;
      this.labelHardwareBootloaderVersion.Text = "BL Version";
      // 
      // labelHardwareSystemVersion
      // 
      this.labelHardwareSystemVersion.AutoSize = true;
      this.labelHardwareSystemVersion.Location = new System.Drawing.Point(6, 102);
      this.labelHardwareSystemVersion.Name = "labelHardwareSystemVersion";
      this.labelHardwareSystemVersion.Size = new System.Drawing.Size(79, 13);
      this.labelHardwareSystemVersion.TabIndex = 10;
      this.labelHardwareSystemVersion.Text = "System Version";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(6, 47);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(67, 13);
      this.label5.TabIndex = 10;
      this.label5.Text = "Hardware ID";
      // 
      // textApplicationText
      // 
      this.textApplicationText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.textApplicationText.Location = new System.Drawing.Point(172, 125);
      this.textApplicationText.Name = "textApplicationText";
      this.textApplicationText.ReadOnly = true;
      this.textApplicationText.Size = new System.Drawing.Size(244, 20);
      this.textApplicationText.TabIndex = 3;
      this.textApplicationText.TabStop = false;
      // 
      // textApplicationVersion
      // 
      this.textApplicationVersion.Location = new System.Drawing.Point(103, 125);
      this.textApplicationVersion.Name = "textApplicationVersion";
      this.textApplicationVersion.ReadOnly = true;
      this.textApplicationVersion.Size = new System.Drawing.Size(63, 20);
      this.textApplicationVersion.TabIndex = 3;
      this.textApplicationVersion.TabStop = false;
      // 
      // textBootloaderText
      // 
      this.textBootloaderText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.textBootloaderText.Location = new System.Drawing.Point(172, 73);
      this.textBootloaderText.Name = "textBootloaderText";
      this.textBootloaderText.ReadOnly = true;
      this.textBootloaderText.Size = new System.Drawing.Size(244, 20);
      this.textBootloaderText.TabIndex = 4;
      this.textBootloaderText.TabStop = false;
      // 
      // textBootloaderVersion
      // 
      this.textBootloaderVersion.Location = new System.Drawing.Point(103, 73);
      this.textBootloaderVersion.Name = "textBootloaderVersion";
      this.textBootloaderVersion.ReadOnly = true;
      this.textBootloaderVersion.Size = new System.Drawing.Size(63, 20);
      this.textBootloaderVersion.TabIndex = 4;
      this.textBootloaderVersion.TabStop = false;
      // 
      // textSystemText
      // 
      this.textSystemText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.textSystemText.Location = new System.Drawing.Point(172, 99);
      this.textSystemText.Name = "textSystemText";
      this.textSystemText.ReadOnly = true;
      this.textSystemText.Size = new System.Drawing.Size(244, 20);
      this.textSystemText.TabIndex = 5;
      this.textSystemText.TabStop = false;
      // 
      // textSystemVersion
      // 
      this.textSystemVersion.Location = new System.Drawing.Point(103, 99);
      this.textSystemVersion.Name = "textSystemVersion";
      this.textSystemVersion.ReadOnly = true;
      this.textSystemVersion.Size = new System.Drawing.Size(63, 20);
      this.textSystemVersion.TabIndex = 5;
      this.textSystemVersion.TabStop = false;
      // 
      // textHardwareID
      // 
      this.textHardwareID.Location = new System.Drawing.Point(82, 47);
      this.textHardwareID.Name = "textHardwareID";
      this.textHardwareID.ReadOnly = true;
      this.textHardwareID.Size = new System.Drawing.Size(84, 20);
      this.textHardwareID.TabIndex = 5;
      this.textHardwareID.TabStop = false;
      // 
      // progressBootloader
      // 
      this.progressBootloader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressBootloader.Location = new System.Drawing.Point(72, 423);
      this.progressBootloader.Name = "progressBootloader";
      this.progressBootloader.Size = new System.Drawing.Size(362, 23);
      this.progressBootloader.TabIndex = 7;
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(46, 430);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(20, 13);
      this.label1.TabIndex = 11;
      this.label1.Text = "BL";
      // 
      // progressSystem
      // 
      this.progressSystem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressSystem.Location = new System.Drawing.Point(72, 452);
      this.progressSystem.Name = "progressSystem";
      this.progressSystem.Size = new System.Drawing.Size(362, 23);
      this.progressSystem.TabIndex = 7;
      // 
      // progressApplication
      // 
      this.progressApplication.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressApplication.Location = new System.Drawing.Point(72, 481);
      this.progressApplication.Name = "progressApplication";
      this.progressApplication.Size = new System.Drawing.Size(362, 23);
      this.progressApplication.TabIndex = 7;
      // 
      // label2
      // 
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(25, 459);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(41, 13);
      this.label2.TabIndex = 11;
      this.label2.Text = "System";
      // 
      // label4
      // 
      this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(7, 488);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(59, 13);
      this.label4.TabIndex = 11;
      this.label4.Text = "Application";
      // 
      // buttonUpdate
      // 
      this.buttonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonUpdate.Image = global::EvraRel.Properties.Resources.networkCard;
      this.buttonUpdate.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonUpdate.Location = new System.Drawing.Point(12, 381);
      this.buttonUpdate.Name = "buttonUpdate";
      this.buttonUpdate.Size = new System.Drawing.Size(125, 36);
      this.buttonUpdate.TabIndex = 12;
      this.buttonUpdate.Text = "Update firmware";
      this.buttonUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.buttonUpdate.UseVisualStyleBackColor = true;
      this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
      // 
      // labelMessage
      // 
      this.labelMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelMessage.Location = new System.Drawing.Point(143, 388);
      this.labelMessage.Name = "labelMessage";
      this.labelMessage.Size = new System.Drawing.Size(291, 23);
      this.labelMessage.TabIndex = 13;
      this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.buttonFindAdapter);
      this.groupBox1.Controls.Add(this.label3);
      this.groupBox1.Controls.Add(this.label6);
      this.groupBox1.Controls.Add(this.label7);
      this.groupBox1.Controls.Add(this.label8);
      this.groupBox1.Controls.Add(this.label10);
      this.groupBox1.Controls.Add(this.label9);
      this.groupBox1.Controls.Add(this.textCurrentHardwareFwApplicationVersion);
      this.groupBox1.Controls.Add(this.textCurrentHardwareFwBootVersion);
      this.groupBox1.Controls.Add(this.textCurrentHardwareSystemVersion);
      this.groupBox1.Controls.Add(this.textCurrentHardwareSerial);
      this.groupBox1.Controls.Add(this.textCurrentHardwareID);
      this.groupBox1.Controls.Add(this.textCurrentHardwareVersion);
      this.groupBox1.Location = new System.Drawing.Point(12, 12);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(358, 133);
      this.groupBox1.TabIndex = 14;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Hardware";
      // 
      // buttonFindAdapter
      // 
      this.buttonFindAdapter.Image = global::EvraRel.Properties.Resources.Find_56501;
      this.buttonFindAdapter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.buttonFindAdapter.Location = new System.Drawing.Point(6, 19);
      this.buttonFindAdapter.Name = "buttonFindAdapter";
      this.buttonFindAdapter.Size = new System.Drawing.Size(95, 23);
      this.buttonFindAdapter.TabIndex = 15;
      this.buttonFindAdapter.Text = "Find Adapter";
      this.buttonFindAdapter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.buttonFindAdapter.UseVisualStyleBackColor = true;
      this.buttonFindAdapter.Click += new System.EventHandler(this.buttonFindAdapter_Click);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(186, 103);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(64, 13);
      this.label3.TabIndex = 7;
      this.label3.Text = "App Version";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(186, 51);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(58, 13);
      this.label6.TabIndex = 8;
      this.label6.Text = "BL Version";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(6, 77);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(89, 13);
      this.label7.TabIndex = 9;
      this.label7.Text = "Hardware Variant";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(186, 77);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(79, 13);
      this.label8.TabIndex = 10;
      this.label8.Text = "System Version";
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new System.Drawing.Point(6, 103);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(33, 13);
      this.label10.TabIndex = 10;
      this.label10.Text = "Serial";
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Location = new System.Drawing.Point(6, 51);
      this.label9.Name = "label9";
      this.label9.Size = new System.Drawing.Size(67, 13);
      this.label9.TabIndex = 10;
      this.label9.Text = "Hardware ID";
      // 
      // textCurrentHardwareFwApplicationVersion
      // 
      this.textCurrentHardwareFwApplicationVersion.Location = new System.Drawing.Point(283, 100);
      this.textCurrentHardwareFwApplicationVersion.Name = "textCurrentHardwareFwApplicationVersion";
      this.textCurrentHardwareFwApplicationVersion.ReadOnly = true;
      this.textCurrentHardwareFwApplicationVersion.Size = new System.Drawing.Size(63, 20);
      this.textCurrentHardwareFwApplicationVersion.TabIndex = 3;
      this.textCurrentHardwareFwApplicationVersion.TabStop = false;
      // 
      // textCurrentHardwareFwBootVersion
      // 
      this.textCurrentHardwareFwBootVersion.Location = new System.Drawing.Point(283, 48);
      this.textCurrentHardwareFwBootVersion.Name = "textCurrentHardwareFwBootVersion";
      this.textCurrentHardwareFwBootVersion.ReadOnly = true;
      this.textCurrentHardwareFwBootVersion.Size = new System.Drawing.Size(63, 20);
      this.textCurrentHardwareFwBootVersion.TabIndex = 4;
      this.textCurrentHardwareFwBootVersion.TabStop = false;
      // 
      // textCurrentHardwareSystemVersion
      // 
      this.textCurrentHardwareSystemVersion.Location = new System.Drawing.Point(283, 74);
      this.textCurrentHardwareSystemVersion.Name = "textCurrentHardwareSystemVersion";
      this.textCurrentHardwareSystemVersion.ReadOnly = true;
      this.textCurrentHardwareSystemVersion.Size = new System.Drawing.Size(63, 20);
      this.textCurrentHardwareSystemVersion.TabIndex = 5;
      this.textCurrentHardwareSystemVersion.TabStop = false;
      // 
      // textCurrentHardwareSerial
      // 
      this.textCurrentHardwareSerial.Location = new System.Drawing.Point(82, 100);
      this.textCurrentHardwareSerial.Name = "textCurrentHardwareSerial";
      this.textCurrentHardwareSerial.ReadOnly = true;
      this.textCurrentHardwareSerial.Size = new System.Drawing.Size(84, 20);
      this.textCurrentHardwareSerial.TabIndex = 5;
      this.textCurrentHardwareSerial.TabStop = false;
      // 
      // textCurrentHardwareID
      // 
      this.textCurrentHardwareID.Location = new System.Drawing.Point(82, 48);
      this.textCurrentHardwareID.Name = "textCurrentHardwareID";
      this.textCurrentHardwareID.ReadOnly = true;
      this.textCurrentHardwareID.Size = new System.Drawing.Size(84, 20);
      this.textCurrentHardwareID.TabIndex = 5;
      this.textCurrentHardwareID.TabStop = false;
      // 
      // textCurrentHardwareVersion
      // 
      this.textCurrentHardwareVersion.Location = new System.Drawing.Point(103, 74);
      this.textCurrentHardwareVersion.Name = "textCurrentHardwareVersion";
      this.textCurrentHardwareVersion.ReadOnly = true;
      this.textCurrentHardwareVersion.Size = new System.Drawing.Size(63, 20);
      this.textCurrentHardwareVersion.TabIndex = 6;
      this.textCurrentHardwareVersion.TabStop = false;
      // 
      // labelWarning
      // 
      this.labelWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.labelWarning.Location = new System.Drawing.Point(13, 316);
      this.labelWarning.Name = "labelWarning";
      this.labelWarning.Size = new System.Drawing.Size(421, 55);
      this.labelWarning.TabIndex = 15;
      this.labelWarning.Text = "labelWarning";
      // 
      // SelectFirmwareForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(446, 561);
      this.Controls.Add(this.labelWarning);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.labelMessage);
      this.Controls.Add(this.buttonUpdate);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.progressApplication);
      this.Controls.Add(this.progressSystem);
      this.Controls.Add(this.progressBootloader);
      this.Controls.Add(this.gbHardware);
      this.Controls.Add(this.buttonClose);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MinimumSize = new System.Drawing.Size(462, 600);
      this.Name = "SelectFirmwareForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Select Firmware";
      this.gbHardware.ResumeLayout(false);
      this.gbHardware.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button buttonClose;
    private System.Windows.Forms.TextBox tbFile;
    private System.Windows.Forms.Button buttonSelectFile;
    private System.Windows.Forms.GroupBox gbHardware;
    private System.Windows.Forms.Label labelHardwareApplicationVersion;
    private System.Windows.Forms.Label labelHardwareBootloaderVersion;
    private System.Windows.Forms.Label labelHardwareSystemVersion;
    private System.Windows.Forms.Label label5;
    /// <summary>
    /// These three fields are compared as text with the device's version fields after an update.
    /// </summary>
    private System.Windows.Forms.TextBox textApplicationVersion;
    private System.Windows.Forms.TextBox textBootloaderVersion;
    private System.Windows.Forms.TextBox textSystemVersion;
    /// <summary>
    /// ToggleButtons compares its text with textCurrentHardwareID to decide whether update is
    /// allowed.
    /// </summary>
    private System.Windows.Forms.TextBox textHardwareID;
    private System.Windows.Forms.ProgressBar progressBootloader;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ProgressBar progressSystem;
    private System.Windows.Forms.ProgressBar progressApplication;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button buttonUpdate;
    /// <summary>
    /// The only status output, colored green for info and red for errors.
    /// </summary>
    private System.Windows.Forms.Label labelMessage;
    private System.Windows.Forms.TextBox textApplicationText;
    private System.Windows.Forms.TextBox textBootloaderText;
    private System.Windows.Forms.TextBox textSystemText;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.TextBox textCurrentHardwareFwApplicationVersion;
    private System.Windows.Forms.TextBox textCurrentHardwareFwBootVersion;
    private System.Windows.Forms.TextBox textCurrentHardwareSystemVersion;
    private System.Windows.Forms.TextBox textCurrentHardwareSerial;
    private System.Windows.Forms.TextBox textCurrentHardwareID;
    private System.Windows.Forms.TextBox textCurrentHardwareVersion;
    private System.Windows.Forms.Button buttonFindAdapter;
    /// <summary>
    /// The constructor replaces its placeholder text with a resource string.
    /// </summary>
    private System.Windows.Forms.Label labelWarning;
  }
}
