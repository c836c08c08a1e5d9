namespace EvraRel.FileManager
{
    partial class FileBrowserForm
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileBrowserForm));
            this.mainSplitContainer = new System.Windows.Forms.SplitContainer();
            this.tvFolders = new System.Windows.Forms.TreeView();
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.lvFiles = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonCreateDirectory = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDeleteDirectory = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonFormatMmc = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonDeleteFile = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonDownloadToDestination = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUploadFromSource = new System.Windows.Forms.ToolStripButton();
            this.cbWriteMD5 = new SelveRel.Visuals.ToolStripCheckBox();
            this.cbOverwrite = new SelveRel.Visuals.ToolStripCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).BeginInit();
            this.mainSplitContainer.Panel1.SuspendLayout();
            this.mainSplitContainer.Panel2.SuspendLayout();
            this.mainSplitContainer.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // icons16x16
            // 
            this.icons16x16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons16x16.ImageStream")));
            this.icons16x16.Images.SetKeyName(0, "Refresh");
            this.icons16x16.Images.SetKeyName(1, "Undo");
            this.icons16x16.Images.SetKeyName(2, "Redo");
            this.icons16x16.Images.SetKeyName(3, "NewFile");
            this.icons16x16.Images.SetKeyName(4, "Folder");
            this.icons16x16.Images.SetKeyName(5, "OpenFile");
            this.icons16x16.Images.SetKeyName(6, "OpenFolder");
            this.icons16x16.Images.SetKeyName(7, "Copy");
            this.icons16x16.Images.SetKeyName(8, "Save");
            this.icons16x16.Images.SetKeyName(9, "Delete");
            this.icons16x16.Images.SetKeyName(10, "Calendar");
            this.icons16x16.Images.SetKeyName(11, "ClipboardRed");
            this.icons16x16.Images.SetKeyName(12, "ClipboardGreen");
            this.icons16x16.Images.SetKeyName(13, "Database");
            this.icons16x16.Images.SetKeyName(14, "Print");
            this.icons16x16.Images.SetKeyName(15, "PrintPreview");
            this.icons16x16.Images.SetKeyName(16, "Stop");
            this.icons16x16.Images.SetKeyName(17, "Upload");
            this.icons16x16.Images.SetKeyName(18, "Function");
            this.icons16x16.Images.SetKeyName(19, "Resource");
            this.icons16x16.Images.SetKeyName(20, "Settings");
            this.icons16x16.Images.SetKeyName(21, "Letter");
            this.icons16x16.Images.SetKeyName(22, "Keys");
            this.icons16x16.Images.SetKeyName(23, "Compile");
            this.icons16x16.Images.SetKeyName(24, "Properties");
            this.icons16x16.Images.SetKeyName(25, "User");
            this.icons16x16.Images.SetKeyName(26, "Group");
            this.icons16x16.Images.SetKeyName(27, "ListView");
            this.icons16x16.Images.SetKeyName(28, "SheetLeft");
            this.icons16x16.Images.SetKeyName(29, "SheetRight");
            this.icons16x16.Images.SetKeyName(30, "XLS");
            this.icons16x16.Images.SetKeyName(31, "ArrowDownBlue");
            this.icons16x16.Images.SetKeyName(32, "ArrowUpBlue");
            // 
            // icons32x32
            // 
            this.icons32x32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("icons32x32.ImageStream")));
            this.icons32x32.Images.SetKeyName(0, "Refresh");
            this.icons32x32.Images.SetKeyName(1, "Undo");
            this.icons32x32.Images.SetKeyName(2, "Redo");
            this.icons32x32.Images.SetKeyName(3, "NewFile");
            this.icons32x32.Images.SetKeyName(4, "Folder");
            this.icons32x32.Images.SetKeyName(5, "OpenFile");
            this.icons32x32.Images.SetKeyName(6, "OpenFolder");
            this.icons32x32.Images.SetKeyName(7, "Copy");
            this.icons32x32.Images.SetKeyName(8, "Save");
            this.icons32x32.Images.SetKeyName(9, "Delete");
            this.icons32x32.Images.SetKeyName(10, "Calendar");
            this.icons32x32.Images.SetKeyName(11, "ClipboardRed");
            this.icons32x32.Images.SetKeyName(12, "ClipboardGreen");
            this.icons32x32.Images.SetKeyName(13, "Database");
            this.icons32x32.Images.SetKeyName(14, "Print");
            this.icons32x32.Images.SetKeyName(15, "PrintPreview");
            this.icons32x32.Images.SetKeyName(16, "Stop");
            this.icons32x32.Images.SetKeyName(17, "Upload");
            this.icons32x32.Images.SetKeyName(18, "Function");
            this.icons32x32.Images.SetKeyName(19, "Resource");
            this.icons32x32.Images.SetKeyName(20, "Settings");
            this.icons32x32.Images.SetKeyName(21, "Letter");
            this.icons32x32.Images.SetKeyName(22, "Keys");
            this.icons32x32.Images.SetKeyName(23, "Compile");
            this.icons32x32.Images.SetKeyName(24, "Properties");
            this.icons32x32.Images.SetKeyName(25, "User");
            this.icons32x32.Images.SetKeyName(26, "Group");
            this.icons32x32.Images.SetKeyName(27, "ListView");
            this.icons32x32.Images.SetKeyName(28, "SheetLeft");
            this.icons32x32.Images.SetKeyName(29, "SheetRight");
            this.icons32x32.Images.SetKeyName(30, "XLS");
            this.icons32x32.Images.SetKeyName(31, "ArrowDownBlue");
            this.icons32x32.Images.SetKeyName(32, "ArrowUpBlue");
            // 
            // mainSplitContainer
            // 
            this.mainSplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainSplitContainer.Location = new System.Drawing.Point(12, 28);
            this.mainSplitContainer.Name = "mainSplitContainer";
            // 
            // mainSplitContainer.Panel1
            // 
            this.mainSplitContainer.Panel1.Controls.Add(this.tvFolders);
            // 
            // mainSplitContainer.Panel2
            // 
            this.mainSplitContainer.Panel2.Controls.Add(this.lvFiles);
            this.mainSplitContainer.Size = new System.Drawing.Size(868, 335);
            this.mainSplitContainer.SplitterDistance = 314;
            this.mainSplitContainer.TabIndex = 0;
            // 
            // tvFolders
            // 
            this.tvFolders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvFolders.HideSelection = false;
            this.tvFolders.ImageIndex = 0;
            this.tvFolders.ImageList = this.imageList16;
            this.tvFolders.Location = new System.Drawing.Point(0, 0);
            this.tvFolders.Name = "tvFolders";
            this.tvFolders.SelectedImageIndex = 0;
            this.tvFolders.Size = new System.Drawing.Size(314, 335);
            this.tvFolders.TabIndex = 0;
            this.tvFolders.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TvFolders_AfterSelect);
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "FolderClosed.png");
            this.imageList16.Images.SetKeyName(1, "FolderOpen.png");
            this.imageList16.Images.SetKeyName(2, "file-icon-md.png");
            this.imageList16.Images.SetKeyName(3, "DownloadFile.png");
            this.imageList16.Images.SetKeyName(4, "UploadFile.png");
            this.imageList16.Images.SetKeyName(5, "newFolder.PNG");
            this.imageList16.Images.SetKeyName(6, "DeleteFolder_16x.png");
            this.imageList16.Images.SetKeyName(7, "delItem.png");
            this.imageList16.Images.SetKeyName(8, "Eraser_16x.png");
            // 
            // lvFiles
            // 
            this.lvFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderSize});
            this.lvFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvFiles.HideSelection = false;
            this.lvFiles.LargeImageList = this.imageList32;
            this.lvFiles.Location = new System.Drawing.Point(0, 0);
            this.lvFiles.MultiSelect = false;
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.Size = new System.Drawing.Size(550, 335);
            this.lvFiles.SmallImageList = this.imageList16;
            this.lvFiles.TabIndex = 1;
            this.lvFiles.UseCompatibleStateImageBehavior = false;
            this.lvFiles.View = System.Windows.Forms.View.Details;
            this.lvFiles.SelectedIndexChanged += new System.EventHandler(this.LvFiles_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 240;
            // 
            // columnHeaderSize
            // 
            this.columnHeaderSize.Text = "size";
            this.columnHeaderSize.Width = 120;
            // 
            // imageList32
            // 
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "folder_Closed_32xLG.png");
            this.imageList32.Images.SetKeyName(1, "folder_Open_32xLG.png");
            this.imageList32.Images.SetKeyName(2, "file-icon-md.png");
            this.imageList32.Images.SetKeyName(3, "DownloadFile.png");
            this.imageList32.Images.SetKeyName(4, "UploadFile.png");
            this.imageList32.Images.SetKeyName(5, "newFolder.png");
            this.imageList32.Images.SetKeyName(6, "DeleteFolder.png");
            this.imageList32.Images.SetKeyName(7, "icon_delete.png");
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.progressBar,
            this.toolStripStatusLabel});
            this.statusStrip1.Location = new System.Drawing.Point(0, 366);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(892, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // progressBar
            // 
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(100, 16);
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel.Text = "toolStripStatusLabel1";
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonRefresh,
            this.toolStripSeparator1,
            this.toolStripButtonCreateDirectory,
            this.toolStripButtonDeleteDirectory,
            this.toolStripSeparator5,
            this.toolStripButtonFormatMmc,
            this.toolStripSeparator2,
            this.toolStripButtonDeleteFile,
            this.toolStripSeparator3,
            this.toolStripButtonDownloadToDestination,
            this.toolStripSeparator4,
            this.toolStripButtonUploadFromSource,
            this.cbWriteMD5,
            this.cbOverwrite});
            this.mainToolStrip.Location = new System.Drawing.Point(0, 0);
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.Size = new System.Drawing.Size(892, 25);
            this.mainToolStrip.TabIndex = 3;
            this.mainToolStrip.Text = "toolStrip1";
            // 
            // toolStripButtonRefresh
            // 
            this.toolStripButtonRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRefresh.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRefresh.Image")));
            this.toolStripButtonRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRefresh.Name = "toolStripButtonRefresh";
            this.toolStripButtonRefresh.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonRefresh.Text = "toolStripButton1";
            this.toolStripButtonRefresh.ToolTipText = "Refresh";
            this.toolStripButtonRefresh.Click += new System.EventHandler(this.ToolStripButtonRefresh_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonCreateDirectory
            // 
            this.toolStripButtonCreateDirectory.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonCreateDirectory.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonCreateDirectory.Image")));
            this.toolStripButtonCreateDirectory.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCreateDirectory.Name = "toolStripButtonCreateDirectory";
            this.toolStripButtonCreateDirectory.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonCreateDirectory.Text = "toolStripButtonCreateDirectory";
            this.toolStripButtonCreateDirectory.ToolTipText = "create directory";
            this.toolStripButtonCreateDirectory.Click += new System.EventHandler(this.ToolStripButtonCreateDirectory_Click);
            // 
            // toolStripButtonDeleteDirectory
            // 
            this.toolStripButtonDeleteDirectory.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDeleteDirectory.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDeleteDirectory.Image")));
            this.toolStripButtonDeleteDirectory.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteDirectory.Name = "toolStripButtonDeleteDirectory";
            this.toolStripButtonDeleteDirectory.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDeleteDirectory.Text = "toolStripButtonDeleteDirectory";
            this.toolStripButtonDeleteDirectory.ToolTipText = "delete directory";
            this.toolStripButtonDeleteDirectory.Click += new System.EventHandler(this.ToolStripButtonDeleteDirectory_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonFormatMmc
            // 
            this.toolStripButtonFormatMmc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonFormatMmc.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonFormatMmc.Image")));
            this.toolStripButtonFormatMmc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonFormatMmc.Name = "toolStripButtonFormatMmc";
            this.toolStripButtonFormatMmc.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonFormatMmc.ToolTipText = "format the MMC-card";
            this.toolStripButtonFormatMmc.Click += new System.EventHandler(this.ToolStripButtonFormatMmc_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonDeleteFile
            // 
            this.toolStripButtonDeleteFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDeleteFile.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDeleteFile.Image")));
            this.toolStripButtonDeleteFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDeleteFile.Name = "toolStripButtonDeleteFile";
            this.toolStripButtonDeleteFile.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDeleteFile.Text = "toolStripButtonDeleteFile";
            this.toolStripButtonDeleteFile.ToolTipText = "delete file";
            this.toolStripButtonDeleteFile.Click += new System.EventHandler(this.ToolStripButtonDeleteFile_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonDownloadToDestination
            // 
            this.toolStripButtonDownloadToDestination.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonDownloadToDestination.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDownloadToDestination.Image")));
            this.toolStripButtonDownloadToDestination.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDownloadToDestination.Name = "toolStripButtonDownloadToDestination";
            this.toolStripButtonDownloadToDestination.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonDownloadToDestination.Text = "toolStripButtonDownloadToDestination";
            this.toolStripButtonDownloadToDestination.ToolTipText = "Download from hardware to destination";
            this.toolStripButtonDownloadToDestination.Click += new System.EventHandler(this.ToolStripButtonDownloadToDestination_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonUploadFromSource
            // 
            this.toolStripButtonUploadFromSource.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUploadFromSource.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonUploadFromSource.Image")));
            this.toolStripButtonUploadFromSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUploadFromSource.Name = "toolStripButtonUploadFromSource";
            this.toolStripButtonUploadFromSource.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonUploadFromSource.Text = "toolStripButtonUpload";
            this.toolStripButtonUploadFromSource.ToolTipText = "Upload to hardware from source";
            this.toolStripButtonUploadFromSource.Click += new System.EventHandler(this.ToolStripButtonUploadFromSource_Click);
            // 
            // cbWriteMD5
            // 
            this.cbWriteMD5.AutoSize = false;
            this.cbWriteMD5.BackColor = System.Drawing.Color.Transparent;
            this.cbWriteMD5.Checked = false;
            this.cbWriteMD5.Name = "cbWriteMD5";
            this.cbWriteMD5.Size = new System.Drawing.Size(60, 22);
            this.cbWriteMD5.Text = "MD5";
            this.cbWriteMD5.ToolTipText = "hardware calculate MD5 sum during upload";
            // 
            // cbOverwrite
            // 
            this.cbOverwrite.AutoSize = false;
            this.cbOverwrite.BackColor = System.Drawing.Color.Transparent;
            this.cbOverwrite.Checked = false;
            this.cbOverwrite.Name = "cbOverwrite";
            this.cbOverwrite.Size = new System.Drawing.Size(80, 22);
            this.cbOverwrite.Text = "overwrite";
            this.cbOverwrite.ToolTipText = "overwrite existing file during upload";
            // 
            // FileBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(892, 388);
            this.Controls.Add(this.mainToolStrip);
            this.Controls.Add(this.mainSplitContainer);
            this.Controls.Add(this.statusStrip1);
            this.MinimumSize = new System.Drawing.Size(908, 427);
            this.Name = "FileBrowserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Browser";
            this.mainSplitContainer.Panel1.ResumeLayout(false);
            this.mainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainSplitContainer)).EndInit();
            this.mainSplitContainer.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.SplitContainer mainSplitContainer;
        private System.Windows.Forms.TreeView tvFolders;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.ToolStripProgressBar progressBar;
        private System.Windows.Forms.ListView lvFiles;
        private System.Windows.Forms.ToolStripButton toolStripButtonRefresh;
        private System.Windows.Forms.ImageList imageList16;
        private System.Windows.Forms.ImageList imageList32;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderSize;
        private System.Windows.Forms.ToolStripButton toolStripButtonCreateDirectory;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonDownloadToDestination;
        private System.Windows.Forms.ToolStripButton toolStripButtonUploadFromSource;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteDirectory;
        private System.Windows.Forms.ToolStripButton toolStripButtonDeleteFile;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private SelveRel.Visuals.ToolStripCheckBox cbWriteMD5;
        private SelveRel.Visuals.ToolStripCheckBox cbOverwrite;
        private System.Windows.Forms.ToolStripButton toolStripButtonFormatMmc;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
    }
}
