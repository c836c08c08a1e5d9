namespace EvraRel
{
    partial class SdoToolsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.TextBox tbMasterNode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Button buttonSetParameters;
        private System.Windows.Forms.TextBox tbLog;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.ToolStripButton buttonEnableMmc;
        private System.Windows.Forms.ToolStripButton buttonEnableUsb;
        private System.Windows.Forms.DataGridView dgvOperations;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SdoToolsForm));
            this.closeButton = new System.Windows.Forms.Button();
            this.tbMasterNode = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonEnableMmc = new System.Windows.Forms.ToolStripButton();
            this.buttonEnableUsb = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonLoadConfiguration = new System.Windows.Forms.ToolStripButton();
            this.buttonSaveConfiguration = new System.Windows.Forms.ToolStripButton();
            this.buttonSetParameters = new System.Windows.Forms.Button();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.dgvOperations = new System.Windows.Forms.DataGridView();
            this.Controller = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Channel = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Action = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.IsBlockTransferColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Directory = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.File = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TargetNode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TargetIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TargetSubIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColumnProgress = new EvraRel.DataGridViewProgressColumn();
            this.tbTimeout = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbRetries = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.dataGridViewProgressColumn1 = new EvraRel.DataGridViewProgressColumn();
            this.tbInhibitTime = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOperations)).BeginInit();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(712, 343);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 100;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // tbMasterNode
            // 
            this.tbMasterNode.Location = new System.Drawing.Point(21, 49);
            this.tbMasterNode.Name = "tbMasterNode";
            this.tbMasterNode.Size = new System.Drawing.Size(70, 20);
            this.tbMasterNode.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(18, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Master Node";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonEnableMmc,
            this.buttonEnableUsb,
            this.toolStripSeparator1,
            this.buttonLoadConfiguration,
            this.buttonSaveConfiguration});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(799, 25);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonEnableMmc
            // 
            this.buttonEnableMmc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonEnableMmc.Image = ((System.Drawing.Image)(resources.GetObject("buttonEnableMmc.Image")));
            this.buttonEnableMmc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonEnableMmc.Name = "buttonEnableMmc";
            this.buttonEnableMmc.Size = new System.Drawing.Size(23, 22);
            this.buttonEnableMmc.Text = "toolStripButton2";
            this.buttonEnableMmc.ToolTipText = "Enable MMC memory card";
            this.buttonEnableMmc.Click += new System.EventHandler(this.buttonEnableMmc_Click);
            // 
            // buttonEnableUsb
            // 
            this.buttonEnableUsb.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonEnableUsb.Image = ((System.Drawing.Image)(resources.GetObject("buttonEnableUsb.Image")));
            this.buttonEnableUsb.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonEnableUsb.Name = "buttonEnableUsb";
            this.buttonEnableUsb.Size = new System.Drawing.Size(23, 22);
            this.buttonEnableUsb.Text = "toolStripButton1";
            this.buttonEnableUsb.ToolTipText = "Enable USB-memory";
            this.buttonEnableUsb.Click += new System.EventHandler(this.buttonEnableUsb_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonLoadConfiguration
            // 
            this.buttonLoadConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonLoadConfiguration.Image = global::EvraRel.Properties.Resources.Open;
            this.buttonLoadConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonLoadConfiguration.Name = "buttonLoadConfiguration";
            this.buttonLoadConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonLoadConfiguration.Text = "toolStripButton1";
            this.buttonLoadConfiguration.ToolTipText = "Load configuration from file";
            this.buttonLoadConfiguration.Click += new System.EventHandler(this.buttonLoadConfiguration_Click);
            // 
            // buttonSaveConfiguration
            // 
            this.buttonSaveConfiguration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.buttonSaveConfiguration.Image = global::EvraRel.Properties.Resources.Save;
            this.buttonSaveConfiguration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSaveConfiguration.Name = "buttonSaveConfiguration";
            this.buttonSaveConfiguration.Size = new System.Drawing.Size(23, 22);
            this.buttonSaveConfiguration.Text = "toolStripButton2";
            this.buttonSaveConfiguration.ToolTipText = "Save configuration to file";
            this.buttonSaveConfiguration.Click += new System.EventHandler(this.buttonSaveConfiguration_Click);
            // 
            // buttonSetParameters
            // 
            this.buttonSetParameters.Location = new System.Drawing.Point(325, 47);
            this.buttonSetParameters.Name = "buttonSetParameters";
            this.buttonSetParameters.Size = new System.Drawing.Size(75, 23);
            this.buttonSetParameters.TabIndex = 5;
            this.buttonSetParameters.Text = "Write";
            this.buttonSetParameters.UseVisualStyleBackColor = true;
            this.buttonSetParameters.Click += new System.EventHandler(this.buttonSetParameters_Click);
            // 
            // tbLog
            // 
            this.tbLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbLog.Location = new System.Drawing.Point(12, 258);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.Size = new System.Drawing.Size(775, 79);
            this.tbLog.TabIndex = 14;
            // 
            // buttonStart
            // 
            this.buttonStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonStart.Location = new System.Drawing.Point(712, 229);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.TabIndex = 20;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // dgvOperations
            // 
            this.dgvOperations.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvOperations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOperations.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Controller,
            this.Channel,
            this.Action,
            this.IsBlockTransferColumn,
            this.Directory,
            this.File,
            this.TargetNode,
            this.TargetIndex,
            this.TargetSubIndex,
            this.ColumnProgress});
            this.dgvOperations.Location = new System.Drawing.Point(12, 75);
            this.dgvOperations.Name = "dgvOperations";
            this.dgvOperations.Size = new System.Drawing.Size(775, 148);
            this.dgvOperations.TabIndex = 10;
            // 
            // Controller
            // 
            this.Controller.DataPropertyName = "ControllerName";
            this.Controller.HeaderText = "Controller";
            this.Controller.Name = "Controller";
            // 
            // Channel
            // 
            this.Channel.DataPropertyName = "ChannelName";
            this.Channel.HeaderText = "SDO Channel";
            this.Channel.Name = "Channel";
            // 
            // Action
            // 
            this.Action.DataPropertyName = "ActionName";
            this.Action.HeaderText = "Action";
            this.Action.Name = "Action";
            // 
            // Directory
            // 
            this.Directory.DataPropertyName = "Directory";
            this.Directory.HeaderText = "Directory";
            this.Directory.MaxInputLength = 32;
            this.Directory.Name = "Directory";
            // 
            // File
            // 
            this.File.DataPropertyName = "File";
            this.File.HeaderText = "File";
            this.File.MaxInputLength = 32;
            this.File.Name = "File";
            // 
            // TargetNode
            // 
            this.TargetNode.DataPropertyName = "TargetNodeText";
            this.TargetNode.HeaderText = "Node";
            this.TargetNode.Name = "TargetNode";
            this.TargetNode.Width = 40;
            // 
            // TargetIndex
            // 
            this.TargetIndex.DataPropertyName = "TargetIndexText";
            this.TargetIndex.HeaderText = "Index";
            this.TargetIndex.Name = "TargetIndex";
            this.TargetIndex.Width = 60;
            // 
            // TargetSubIndex
            // 
            this.TargetSubIndex.DataPropertyName = "TargetSubIndexText";
            this.TargetSubIndex.HeaderText = "SubIndex";
            this.TargetSubIndex.Name = "TargetSubIndex";
            this.TargetSubIndex.Width = 50;
            // 
            // ColumnProgress
            // 
            this.ColumnProgress.DataPropertyName = "Progress";
            this.ColumnProgress.HeaderText = "Progress";
            this.ColumnProgress.Name = "ColumnProgress";
            this.ColumnProgress.ReadOnly = true;
            this.ColumnProgress.Width = 80;
            // 
            // tbTimeout
            // 
            this.tbTimeout.Location = new System.Drawing.Point(97, 49);
            this.tbTimeout.Name = "tbTimeout";
            this.tbTimeout.Size = new System.Drawing.Size(70, 20);
            this.tbTimeout.TabIndex = 2;
            this.tbTimeout.Text = "1200";
            this.toolTip1.SetToolTip(this.tbTimeout, "Timeout in ms");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(94, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Timeout";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip1.SetToolTip(this.label2, "Timeout in ms");
            // 
            // tbRetries
            // 
            this.tbRetries.Location = new System.Drawing.Point(173, 49);
            this.tbRetries.Name = "tbRetries";
            this.tbRetries.Size = new System.Drawing.Size(70, 20);
            this.tbRetries.TabIndex = 3;
            this.tbRetries.Text = "3";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(170, 33);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Retries";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // dataGridViewProgressColumn1
            // 
            this.dataGridViewProgressColumn1.DataPropertyName = "Progress";
            this.dataGridViewProgressColumn1.HeaderText = "Progress";
            this.dataGridViewProgressColumn1.Name = "dataGridViewProgressColumn1";
            this.dataGridViewProgressColumn1.ReadOnly = true;
            // 
            // tbInhibitTime
            // 
            this.tbInhibitTime.Location = new System.Drawing.Point(249, 49);
            this.tbInhibitTime.Name = "tbInhibitTime";
            this.tbInhibitTime.Size = new System.Drawing.Size(70, 20);
            this.tbInhibitTime.TabIndex = 4;
            this.tbInhibitTime.Text = "0";
            this.toolTip1.SetToolTip(this.tbInhibitTime, "Inhibit time in ms");
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(246, 33);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(70, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Inhibit time";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.toolTip1.SetToolTip(this.label4, "Inhibit time in ms");
            // 
            // IsBlockTransferColumn
            // 
            this.IsBlockTransferColumn.DataPropertyName = "IsBlockTransfer";
            this.IsBlockTransferColumn.HeaderText = "BlockTransfer";
            this.IsBlockTransferColumn.Name = "IsBlockTransferColumn";
            this.IsBlockTransferColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.IsBlockTransferColumn.Width = 80;
            // 
            // SdoToolsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(799, 378);
            this.Controls.Add(this.dgvOperations);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.tbLog);
            this.Controls.Add(this.buttonSetParameters);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbInhibitTime);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.tbRetries);
            this.Controls.Add(this.tbTimeout);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbMasterNode);
            this.Controls.Add(this.closeButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(815, 416);
            this.Name = "SdoToolsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SDO-Transfer";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOperations)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridViewComboBoxColumn Controller;
        private System.Windows.Forms.DataGridViewComboBoxColumn Channel;
        private System.Windows.Forms.DataGridViewComboBoxColumn Action;
        private System.Windows.Forms.DataGridViewCheckBoxColumn IsBlockTransferColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn Directory;
        private System.Windows.Forms.DataGridViewTextBoxColumn File;
        private System.Windows.Forms.DataGridViewTextBoxColumn TargetNode;
        private System.Windows.Forms.DataGridViewTextBoxColumn TargetIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn TargetSubIndex;
        private DataGridViewProgressColumn ColumnProgress;
        private System.Windows.Forms.TextBox tbTimeout;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbRetries;
        private System.Windows.Forms.Label label3;
        private DataGridViewProgressColumn dataGridViewProgressColumn1;
        private System.Windows.Forms.TextBox tbInhibitTime;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton buttonLoadConfiguration;
        private System.Windows.Forms.ToolStripButton buttonSaveConfiguration;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
