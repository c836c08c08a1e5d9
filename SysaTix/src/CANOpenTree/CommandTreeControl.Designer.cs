namespace SysaTix.CANOpenTree
{
	partial class CommandTreeControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer1 = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
			this.mainContainer = new System.Windows.Forms.SplitContainer();
			this.mainToolStrip = new System.Windows.Forms.ToolStrip();
			this.buttonInfo = new System.Windows.Forms.ToolStripButton();
			this.buttonViewmode = new System.Windows.Forms.ToolStripDropDownButton();
			this.splitContainerInterpreter = new System.Windows.Forms.SplitContainer();
			this.splitContainerInterpreterListAndSettings = new System.Windows.Forms.SplitContainer();
			this.lvSymbolInterpreter = new SymbolInterpreterListView();
			this.dtpDuration = new System.Windows.Forms.DateTimePicker();
			this.lbVisibleTimespan = new System.Windows.Forms.Label();
			this.curve = new Curve.CCurve();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonAdd = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonRemove = new System.Windows.Forms.ToolStripButton();
			((System.ComponentModel.ISupportInitialize)(this.mainContainer)).BeginInit();
			this.mainContainer.Panel1.SuspendLayout();
			this.mainContainer.Panel2.SuspendLayout();
			this.mainContainer.SuspendLayout();
			this.mainToolStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterpreter)).BeginInit();
			this.splitContainerInterpreter.Panel1.SuspendLayout();
			this.splitContainerInterpreter.Panel2.SuspendLayout();
			this.splitContainerInterpreter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterpreterListAndSettings)).BeginInit();
			this.splitContainerInterpreterListAndSettings.Panel1.SuspendLayout();
			this.splitContainerInterpreterListAndSettings.Panel2.SuspendLayout();
			this.splitContainerInterpreterListAndSettings.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainContainer
			// 
			this.mainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.mainContainer.Location = new System.Drawing.Point(0, 0);
			this.mainContainer.Margin = new System.Windows.Forms.Padding(4);
			this.mainContainer.Name = "mainContainer";
			this.mainContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.mainContainer.Panel1.Controls.Add(this.mainToolStrip);
			this.mainContainer.Panel2.Controls.Add(this.splitContainerInterpreter);
			this.mainContainer.Panel2.Controls.Add(this.toolStrip1);
			this.mainContainer.Size = new System.Drawing.Size(868, 647);
			this.mainContainer.SplitterDistance = 377;
			this.mainContainer.SplitterWidth = 5;
			this.mainContainer.TabIndex = 7;
			this.mainContainer.TabStop = false;
			// 
			// mainToolStrip
			// 
			this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.buttonInfo,
			this.buttonViewmode});
			this.mainToolStrip.Location = new System.Drawing.Point(0, 0);
			this.mainToolStrip.Name = "mainToolStrip";
			this.mainToolStrip.Size = new System.Drawing.Size(868, 25);
			this.mainToolStrip.TabIndex = 0;
			this.mainToolStrip.Text = "mainToolStrip";
			// 
			// buttonInfo
			// 
			this.buttonInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonInfo.Image = global::SysaTix.Properties.Resources.comment;
			this.buttonInfo.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonInfo.Name = "buttonInfo";
			this.buttonInfo.Size = new System.Drawing.Size(23, 22);
			this.buttonInfo.Text = "toolStripButton1";
			this.buttonInfo.Click += new System.EventHandler(this.buttonInfo_Click);
			// 
			// buttonViewmode
			// 
			this.buttonViewmode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonViewmode.Image = global::SysaTix.Properties.Resources.View_32x;
			this.buttonViewmode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonViewmode.Name = "buttonViewmode";
			this.buttonViewmode.Size = new System.Drawing.Size(29, 22);
			this.buttonViewmode.Text = "x";
			this.buttonViewmode.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.ButtonViewmode_DropDownItemClicked);
			// 
			// splitContainerInterpreter
			// 
			this.splitContainerInterpreter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerInterpreter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainerInterpreter.Location = new System.Drawing.Point(0, 25);
			this.splitContainerInterpreter.Margin = new System.Windows.Forms.Padding(4);
			this.splitContainerInterpreter.Name = "splitContainerInterpreter";
			this.splitContainerInterpreter.Panel1.Controls.Add(this.splitContainerInterpreterListAndSettings);
			this.splitContainerInterpreter.Panel2.Controls.Add(this.curve);
			this.splitContainerInterpreter.Size = new System.Drawing.Size(868, 240);
			this.splitContainerInterpreter.SplitterDistance = 375;
			this.splitContainerInterpreter.SplitterWidth = 5;
			this.splitContainerInterpreter.TabIndex = 2;
			// 
			// splitContainerInterpreterListAndSettings
			// 
			this.splitContainerInterpreterListAndSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerInterpreterListAndSettings.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainerInterpreterListAndSettings.Location = new System.Drawing.Point(0, 0);
			this.splitContainerInterpreterListAndSettings.Name = "splitContainerInterpreterListAndSettings";
			this.splitContainerInterpreterListAndSettings.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainerInterpreterListAndSettings.Panel1.Controls.Add(this.lvSymbolInterpreter);
			this.splitContainerInterpreterListAndSettings.Panel1MinSize = 1;
			this.splitContainerInterpreterListAndSettings.Panel2.Controls.Add(this.dtpDuration);
			this.splitContainerInterpreterListAndSettings.Panel2.Controls.Add(this.lbVisibleTimespan);
			this.splitContainerInterpreterListAndSettings.Panel2MinSize = 22;
			this.splitContainerInterpreterListAndSettings.Size = new System.Drawing.Size(375, 240);
			this.splitContainerInterpreterListAndSettings.SplitterDistance = 211;
			this.splitContainerInterpreterListAndSettings.TabIndex = 0;
			// 
			// lvSymbolInterpreter
			// 
			this.lvSymbolInterpreter.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lvSymbolInterpreter.CommandTree = null;
			treeListViewItemCollectionComparer1.Column = 0;
			treeListViewItemCollectionComparer1.SortOrder = System.Windows.Forms.SortOrder.None;
			this.lvSymbolInterpreter.Comparer = treeListViewItemCollectionComparer1;
			this.lvSymbolInterpreter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvSymbolInterpreter.ExpandMethod = System.Windows.Forms.TreeListViewExpandMethod.EntireItemDbleClick;
			this.lvSymbolInterpreter.FullRowSelect = true;
			this.lvSymbolInterpreter.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvSymbolInterpreter.HideSelection = false;
			this.lvSymbolInterpreter.Location = new System.Drawing.Point(0, 0);
			this.lvSymbolInterpreter.Margin = new System.Windows.Forms.Padding(4);
			this.lvSymbolInterpreter.Name = "lvSymbolInterpreter";
			this.lvSymbolInterpreter.PropertyEditor = null;
			this.lvSymbolInterpreter.Size = new System.Drawing.Size(375, 211);
			this.lvSymbolInterpreter.TabIndex = 1;
			this.lvSymbolInterpreter.UseCompatibleStateImageBehavior = false;
			// 
			// dtpDuration
			// 
			this.dtpDuration.CustomFormat = "mm:ss";
			this.dtpDuration.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpDuration.Location = new System.Drawing.Point(167, 2);
			this.dtpDuration.Margin = new System.Windows.Forms.Padding(4);
			this.dtpDuration.Name = "dtpDuration";
			this.dtpDuration.ShowUpDown = true;
			this.dtpDuration.Size = new System.Drawing.Size(67, 22);
			this.dtpDuration.TabIndex = 6;
			this.dtpDuration.Value = new System.DateTime(2017, 5, 17, 0, 0, 10, 0);
			this.dtpDuration.ValueChanged += new System.EventHandler(this.DtpDuration_ValueChanged);
			// 
			// lbVisibleTimespan
			// 
			this.lbVisibleTimespan.AutoSize = true;
			this.lbVisibleTimespan.Location = new System.Drawing.Point(4, 7);
			this.lbVisibleTimespan.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lbVisibleTimespan.Name = "lbVisibleTimespan";
			this.lbVisibleTimespan.Size = new System.Drawing.Size(155, 16);
			this.lbVisibleTimespan.TabIndex = 5;
			this.lbVisibleTimespan.Text = "visible timespan (mm:ss)";
			// 
			// curve
			// 
			this.curve.AllowPrint = true;
			this.curve.AllowZoom = false;
			this.curve.Dock = System.Windows.Forms.DockStyle.Fill;
			this.curve.Location = new System.Drawing.Point(0, 0);
			this.curve.Margin = new System.Windows.Forms.Padding(5);
			this.curve.Name = "curve";
			this.curve.Persistence = false;
			this.curve.PersistenceBuffer = null;
			this.curve.RealTimeEnabled = false;
			this.curve.RealTimeIntervall = ((uint)(1000u));
			this.curve.ShowLegend = false;
			this.curve.ShowRulerValuesToolboxesTopMost = false;
			this.curve.Size = new System.Drawing.Size(488, 240);
			this.curve.TabIndex = 0;
			this.curve.UseStandardUserPath = true;
			this.curve.Disposed += new System.EventHandler(this.Curve_Disposed);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonAdd,
			this.toolStripButtonRemove});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(868, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "interpreterToolStrip";
			// 
			// toolStripButtonAdd
			// 
			this.toolStripButtonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonAdd.Image = global::SysaTix.Properties.Resources.newTag_32x;
			this.toolStripButtonAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonAdd.Name = "toolStripButtonAdd";
			this.toolStripButtonAdd.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonAdd.Text = "toolStripButtonAdd";
			this.toolStripButtonAdd.ToolTipText = "symbol.interpreter.add";
			this.toolStripButtonAdd.Click += new System.EventHandler(this.ToolStripButtonAdd_Click);
			// 
			// toolStripButtonRemove
			// 
			this.toolStripButtonRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonRemove.Image = global::SysaTix.Properties.Resources.icon_delete;
			this.toolStripButtonRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonRemove.Name = "toolStripButtonRemove";
			this.toolStripButtonRemove.Size = new System.Drawing.Size(23, 22);
			this.toolStripButtonRemove.Text = "toolStripButtonRemove";
			this.toolStripButtonRemove.ToolTipText = "symbol.interpreter.remove";
			this.toolStripButtonRemove.Click += new System.EventHandler(this.ToolStripButtonRemove_Click);
			// 
			// CommandTreeControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mainContainer);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "CommandTreeControl";
			this.Size = new System.Drawing.Size(868, 647);
			this.mainContainer.Panel1.ResumeLayout(false);
			this.mainContainer.Panel1.PerformLayout();
			this.mainContainer.Panel2.ResumeLayout(false);
			this.mainContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.mainContainer)).EndInit();
			this.mainContainer.ResumeLayout(false);
			this.mainToolStrip.ResumeLayout(false);
			this.mainToolStrip.PerformLayout();
			this.splitContainerInterpreter.Panel1.ResumeLayout(false);
			this.splitContainerInterpreter.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterpreter)).EndInit();
			this.splitContainerInterpreter.ResumeLayout(false);
			this.splitContainerInterpreterListAndSettings.Panel1.ResumeLayout(false);
			this.splitContainerInterpreterListAndSettings.Panel2.ResumeLayout(false);
			this.splitContainerInterpreterListAndSettings.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterpreterListAndSettings)).EndInit();
			this.splitContainerInterpreterListAndSettings.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.SplitContainer mainContainer;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripButtonAdd;
		private System.Windows.Forms.ToolStripButton toolStripButtonRemove;
		private SymbolInterpreterListView lvSymbolInterpreter;
		private System.Windows.Forms.SplitContainer splitContainerInterpreter;
		private Curve.CCurve curve;
		private System.Windows.Forms.SplitContainer splitContainerInterpreterListAndSettings;
		private System.Windows.Forms.DateTimePicker dtpDuration;
		private System.Windows.Forms.Label lbVisibleTimespan;
		private System.Windows.Forms.ToolStrip mainToolStrip;
		private System.Windows.Forms.ToolStripButton buttonInfo;
		private System.Windows.Forms.ToolStripDropDownButton buttonViewmode;
	}
}
