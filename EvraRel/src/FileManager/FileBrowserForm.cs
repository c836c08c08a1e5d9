/*
 * Browses and edits a remote file system through a Tools object built on a
 * ControlChannelCommunicator, showing a tree of Directory nodes on the left and the selected
 * directory's files on the right. A toolbar action that starts work disables the toolbar, tree and
 * list, starts an asynchronous Tools operation and returns at once. The matching Tools event
 * handler then reports the result in the status label and progress bar and enables the controls
 * again. File writes, deletions and directory creation end in RefreshDirectoryTree, which clears
 * the view and requests a new listing, remembering which directory to reselect when
 * Tools_DirectoryListingRead delivers it.
 */
using ValbeVanCommunication;
using QuanoTia;
using SelveRel.Visuals;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace EvraRel.FileManager
{
    public partial class FileBrowserForm : BaseForm
    {
        #region Private Fields
        /// <summary>
        /// Status label colour captured right after InitializeComponent, so SetInfoMessage can undo
        /// the orange or red set by warnings and errors.
        /// </summary>
        private Color originalToolstripTextBackground;
        /// <summary>
        /// Created only by the public constructor; its events feed every result handler below.
        /// </summary>
        private Tools tools;
        /// <summary>
        /// Set when a download or upload starts; the completion handlers subtract it from their own
        /// timestamp to report the duration.
        /// </summary>
        private DateTime fileActionStarted;
        /// <summary>
        /// Full name of the directory to reselect after the next listing arrives; written by
        /// RefreshDirectoryTree before the tree is cleared.
        /// </summary>
        private string lastSelectedDirectory;
        /// <summary>
        /// Folder last confirmed as a download target, so the folder dialog opens there next time;
        /// null until the first download goes ahead.
        /// </summary>
        private string lastSelectedDirectoryForDownload;
        #endregion

        #region Private Properties
        /// <summary>
        /// Empty, not null, when nothing is selected or the selected node is not a Directory, so
        /// callers test it with string.IsNullOrEmpty.
        /// </summary>
        private string SelectedDirectory => (tvFolders.SelectedNode as Directory)?.FullName ?? string.Empty;
        /// <summary>
        /// Plain concatenation, so directory full names are expected to end in the separator:
        /// "/data/" plus "log.txt" gives "/data/log.txt". Empty when either no directory or no list
        /// item is selected.
        /// </summary>
        private string SelectedFile => String.IsNullOrEmpty(SelectedDirectory) || lvFiles.SelectedItems.Count == 0 ? string.Empty : $"{SelectedDirectory}{lvFiles.SelectedItems[0].Text}";
        #endregion

        #region Ctors
        /// <summary>
        /// Designer setup plus toolbar images taken from the image lists by index; imageList16
        /// entries 3 to 8 hold the download, upload, new folder, delete folder, delete item and
        /// eraser images. The public constructor chains here first.
        /// </summary>
        private FileBrowserForm()
        {
            InitializeComponent();
            originalToolstripTextBackground = toolStripStatusLabel.BackColor;
            toolStripStatusLabel.Text = string.Empty;
            toolStripButtonRefresh.Image = icons16x16.Images[0];
            toolStripButtonDownloadToDestination.Image = imageList16.Images[3];
            toolStripButtonUploadFromSource.Image = imageList16.Images[4];
            toolStripButtonCreateDirectory.Image = imageList16.Images[5];
            toolStripButtonDeleteDirectory.Image = imageList16.Images[6];
            toolStripButtonDeleteFile.Image = imageList16.Images[7];
            toolStripButtonFormatMmc.Image = imageList16.Images[8];
        }

        public FileBrowserForm(ControlChannelCommunicator communicator)
            : this()
        {
            // Handlers are attached here, before the window handle exists, so the first listing
            // requested in OnHandleCreated already reaches them.
            tools = new Tools(communicator, this);
            tools.DirectoryListingRead += Tools_DirectoryListingRead;
            tools.Progress += Tools_Progress;
            tools.Timeout += Tools_Timeout;
            tools.FileRead += Tools_FileRead;
            tools.FileReadToDestination += Tools_FileReadToDestination;
            tools.FilesizeRead += Tools_FilesizeRead;
            tools.Error += Tools_Error;
            tools.DirectoryWriteFinished += Tools_DirectoryWriteFinished;
            tools.DeleteFinished += Tools_DeleteFinished;
            tools.FileWritten += Tools_FileWritten;
        }
        #endregion

        #region Overrides
        protected override void OnHandleCreated(EventArgs e)
        {
            // The first listing is requested only once the handle exists, because the listing
            // handler calls BeginInvoke, which needs a window handle.
            base.OnHandleCreated(e);
            RefreshDirectoryTree();
        }
        #endregion

        #region Private methods
        private void SetInfoMessage(string message)
        {
            toolStripStatusLabel.Text = message;
            toolStripStatusLabel.BackColor = originalToolstripTextBackground;
        }

        private void SetWarningMessage(string message)
        {
            toolStripStatusLabel.Text = message;
            toolStripStatusLabel.BackColor = Color.Orange;
        }

        private void SetErrorMessage(string message)
        {
            toolStripStatusLabel.Text = message;
            toolStripStatusLabel.BackColor = Color.Red;
        }

        /// <summary>
        /// Elapsed seconds with two decimals, e.g. an end 1.5 seconds after start gives "1.50"; the
        /// decimal separator follows the current culture.
        /// </summary>
        private static string FormatDuration(DateTime start, DateTime end)
        {
            return (end - start).TotalSeconds.ToString("N2");
        }

        /// <summary>
        /// Locks the whole UI while an operation runs; the completion, timeout and error handlers
        /// call it with true to unlock.
        /// </summary>
        private void ToggleControls(bool enabled)
        {
            mainToolStrip.Enabled = enabled;
            tvFolders.Enabled = enabled;
            lvFiles.Enabled = enabled;
        }

        /// <summary>
        /// Delete-file and download both need a file path, so both follow whether SelectedFile is
        /// empty.
        /// </summary>
        private void UpdateControls()
        {
            if (string.IsNullOrEmpty(SelectedFile))
            {
                toolStripButtonDeleteFile.Enabled = false;
                toolStripButtonDownloadToDestination.Enabled = false;
                return;
            }
            toolStripButtonDeleteFile.Enabled = true;
            toolStripButtonDownloadToDestination.Enabled = true;
        }

        /// <summary>
        /// Depth-first search from directory for the node whose FullName equals directoryName
        /// exactly; the first match is selected and true propagates up. Child nodes that are not
        /// Directory cast to null and stop at the null check.
        /// </summary>
        private bool SelectNode(Directory directory, string directoryName)
        {
            if (directory == null)
            {
                 return false;
            }
            if (directory.FullName == directoryName)
            {
                tvFolders.SelectedNode = directory;
                return true;
            }
            foreach (TreeNode node in directory.Nodes)
            {
                if (SelectNode(node as Directory, directoryName)) return true;
            }
            return false;
        }

        /// <summary>
        /// newDirectoryName lets a caller choose the directory to reselect, such as one just
        /// created; otherwise the current selection is kept. It is read before Nodes.Clear because
        /// clearing drops the selection. The bar stays a marquee until Tools_DirectoryListingRead
        /// or Tools_Timeout sets it back to continuous.
        /// </summary>
        private void RefreshDirectoryTree(string newDirectoryName = null)
        {
            lastSelectedDirectory = newDirectoryName ?? SelectedDirectory;
            SetInfoMessage("Refreshing");
            progressBar.Style = ProgressBarStyle.Marquee;
            tvFolders.Nodes.Clear();
            lvFiles.Items.Clear();
            tools.StartReadDirectoryTree();
        }
        #endregion

        #region UI Event Handler
        private void ToolStripButtonRefresh_Click(object sender, EventArgs e)
        {
            SetInfoMessage("refresh directory listing");
            ToggleControls(false);
            RefreshDirectoryTree();
        }

        /// <summary>
        /// Asks for a target folder and starts a device-to-disk copy of the selected file;
        /// completion arrives in Tools_FileReadToDestination.
        /// </summary>
        private void ToolStripButtonDownloadToDestination_Click(object sender, EventArgs e)
        {
            SetInfoMessage("download to destination");
            if (string.IsNullOrEmpty(SelectedFile))
            {
                SetWarningMessage("no file selected");
                return;
            }
            try
            {
                using (var destinationFolderDialog = new FolderBrowserDialog())
                {
                    destinationFolderDialog.SelectedPath = lastSelectedDirectoryForDownload;
                    destinationFolderDialog.Description = "save file to...";
                    destinationFolderDialog.ShowNewFolderButton = true;

                    if (destinationFolderDialog.ShowDialog() == DialogResult.OK)
                    {
                        var destinationFullPath = Path.Combine(destinationFolderDialog.SelectedPath, Path.GetFileName(SelectedFile));
                        // The overwrite prompt defaults to No, and any answer but Yes cancels
                        // before the controls are disabled.
                        if (System.IO.File.Exists(destinationFullPath) && MessageBox.Show($"{destinationFullPath} already exists.\r\nOverwrite?",
                            "File exists",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        {
                            SetWarningMessage("download cancelled");
                            return;
                        }

                        // Remembered only once the download is actually going ahead.
                        lastSelectedDirectoryForDownload = destinationFolderDialog.SelectedPath;
                        ToggleControls(false);
                        fileActionStarted = DateTime.Now;

                        // Only the chosen folder is passed, not destinationFullPath.
                        tools.StartReadFileToDestination(SelectedFile, destinationFolderDialog.SelectedPath);
                        SetWarningMessage($"download file {SelectedFile} to destination started");
                    }
                }
            }
            catch (InvalidParameterException exc)
            {
                MessageBox.Show(exc.Message, "Exception", MessageBoxButtons.OK,MessageBoxIcon.Hand);
            }
        }

        private void ToolStripButtonUploadFromSource_Click(object sender, EventArgs e)
        {
            // Status text lists the active options, e.g. both boxes ticked gives "upload from
            // source, MD5, Overwrite".
            SetInfoMessage($"upload from source{(cbWriteMD5.Checked ? ", MD5" : "")}{(cbOverwrite.Checked ? ", Overwrite" : "")}");
            if (string.IsNullOrEmpty(SelectedDirectory))
            {
                SetWarningMessage("no directory selected");
                return;
            }
            try
            {
                using (var loadFileDialog = new OpenFileDialog())
                {
                    loadFileDialog.CheckFileExists = true;
                    loadFileDialog.Multiselect = false;
                    loadFileDialog.RestoreDirectory = true;
                    if (loadFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        ToggleControls(false);
                        var filenameOnly = Path.GetFileName(loadFileDialog.FileName);
                        fileActionStarted = DateTime.Now;
                        // Sends the chosen local file into the selected remote directory with the
                        // MD5 and overwrite checkbox states; Tools_FileWritten handles completion.
                        tools.StartWriteFileFromSource(loadFileDialog.FileName, $"{SelectedDirectory ?? ""}", false, cbWriteMD5.Checked, cbOverwrite.Checked);
                        SetWarningMessage($"upload file {loadFileDialog.FileName} to {SelectedDirectory}{ filenameOnly } started");
                    }
                }
            }
            catch (InvalidParameterException exc)
            {
                MessageBox.Show(exc.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void ToolStripButtonCreateDirectory_Click(object sender, EventArgs e)
        {
            SetInfoMessage("create directory");
            if (string.IsNullOrEmpty(SelectedDirectory))
            {
                return;
            }
            using (var enterStringForm = new EnterStringForm())
            {
                // Prefilled with the selected directory's full name so the user types the new name
                // after it; the whole edited text is sent as the path.
                enterStringForm.Content = SelectedDirectory;
                enterStringForm.Text = "create directory";           
                if (enterStringForm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                ToggleControls(false);
                // Completion arrives in Tools_DirectoryWriteFinished, whose message becomes the
                // directory to reselect.
                tools.StartDirectoryWrite(enterStringForm.Content);
            }
        }

        private void ToolStripButtonDeleteDirectory_Click(object sender, EventArgs e)
        {
            SetInfoMessage("delete directory");
            if (string.IsNullOrEmpty(SelectedDirectory))
            {
                return;
            }
            ToggleControls(false);
            // Completion arrives in Tools_DeleteFinished, which works out the parent directory to
            // reselect.
            tools.StartDeleteDirectory(SelectedDirectory, true);
        }

        private void ToolStripButtonDeleteFile_Click(object sender, EventArgs e)
        {
            SetInfoMessage("delete file");
            if (string.IsNullOrEmpty(SelectedFile))
            {
                return;
            }
            ToggleControls(false);
            tools.StartDeleteFile(SelectedFile);
        }

        private void ToolStripButtonFormatMmc_Click(object sender, EventArgs e)
        {
            // The confirmation defaults to No; only an explicit Yes starts the format.
            if (MessageBox.Show($"All data on the MMC will be deleted!\r\n\r\nAre you really sure?", "Format", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            ToggleControls(false);
            tools.StartFormatMmc();
        }

        /// <summary>
        /// Fills the file list from the selected node's Files, ordered by name with
        /// StrCmpLogicalComparer; image index 2 is the file icon, and sizes are filled in later by
        /// Tools_FilesizeRead.
        /// </summary>
        private void TvFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            lvFiles.Items.Clear();
            var directory = tvFolders.SelectedNode as Directory;
            if (directory == null)
            {
                return;
            }
            foreach (var file in directory.Files.OrderBy(f => f.Name, new global::Tools.StrCmpLogicalComparer()))
            {
                lvFiles.Items.Add(file.Name, 2);
            }
            UpdateControls();
        }

        private void LvFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            try {
                // Only a single selection queries a size; with MultiSelect off, a count of zero
                // means the selection was just cleared.
                if (lvFiles.SelectedItems.Count != 1)
                {
                    return;
                }
                UpdateControls();
                // The reply lands in Tools_FilesizeRead, which also unlocks the controls.
                tools.StartGetFileSize(SelectedFile);
            } catch (InvalidParameterException exc)
            {
                MessageBox.Show(exc.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void Tools_Timeout(object sender, TimeoutEventArgs e)
        {
            // Resets the progress bar and unlocks the UI so the user can try again.
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Value = 0;
            SetErrorMessage(e.Info);
            ToggleControls(true);
        }

        private void Tools_DirectoryListingRead(object sender, DirectoryEventArgs e)
        {
            try
            {
                tvFolders.Nodes.Clear();
                // A null directory leaves the tree empty; the finally block still unlocks the UI.
                if (e.Directory == null)
                {
                    SetInfoMessage("no listing available");
                    return;
                }
                tvFolders.Nodes.Add(e.Directory);
                SetInfoMessage("listing read");
                // Selection is posted with BeginInvoke, so it runs after this handler and its
                // finally block; selecting fires TvFolders_AfterSelect, which fills the file list.
                // If the remembered directory no longer exists, SelectNode finds nothing and no
                // node is selected; the root is chosen only when nothing was remembered.
                BeginInvoke(new Action(() =>
                {
                    if (!string.IsNullOrEmpty(lastSelectedDirectory))
                    {
                        SelectNode(e.Directory, lastSelectedDirectory);
                        return;
                    }
                    tvFolders.SelectedNode = e.Directory;
                }));
                
            }
            finally
            {
                progressBar.Value = progressBar.Maximum;
                progressBar.Style = ProgressBarStyle.Continuous;
                ToggleControls(true);
            }
        }

        private void Tools_FileRead(object sender, StreamEventArgs e)
        {
            // Taken before the save dialog, so the reported time excludes how long the user spends
            // in it.
            var now = DateTime.Now;
            using (var saveFileDialog = new SaveFileDialog())
            {
                // The default file name is the last '/' segment of the remote name, e.g.
                // "/data/log.txt" gives "log.txt".
                var parts = e.Name.Split('/');
                if (parts.Any())
                {
                    saveFileDialog.FileName = parts.Last();
                }
                if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    SetWarningMessage("save cancelled");
                    ToggleControls(true);
                    return;
                }
                // The whole stream is copied through one buffer sized to its length.
                var buffer = new byte[e.Stream.Length];
                e.Stream.Read(buffer, 0, (int)e.Stream.Length);
                using (var fStream = System.IO.File.Create(saveFileDialog.FileName))
                {
                    fStream.Write(buffer, 0, (int)e.Stream.Length);
                }
                SetInfoMessage($"file saved to {saveFileDialog.FileName}. time: {FormatDuration(fileActionStarted, now)}s");
            }
            ToggleControls(true);
        }

        private void Tools_FileReadToDestination(object sender, FileEventArgs e)
        {
            var now = DateTime.Now;
            // Duration runs from the download click to this event.
            SetInfoMessage($"file saved to {e.Filename}. time: {FormatDuration(fileActionStarted, now)}s");
            progressBar.Value = progressBar.Maximum;
            ToggleControls(true);
        }

        private void Tools_FileWritten(object sender, FileEventArgs e)
        {
            var now = DateTime.Now;
            SetInfoMessage($"file {e.Filename} written. time: {FormatDuration(fileActionStarted, now)}s");
            progressBar.Value = progressBar.Maximum;

            // short waiting, so that the device can refresh the file system
            ThreadPool.QueueUserWorkItem((x) => {
                Thread.Sleep(3000);      
                // The wait runs on a pool thread, so the form may have closed meanwhile; the UI
                // work is then marshalled back with Invoke. The controls stay locked for the whole
                // delay.
                if (IsDisposed)
                {
                    return;
                }
                Invoke(new Action(() => {
                    ToggleControls(true);
                    RefreshDirectoryTree();
                }));
            });
        }

        private void Tools_FilesizeRead(object sender, FileEventArgs e)
        {
            // Matches list items by the last '/' segment of the reported name and fills the size
            // column: the second subitem is updated if present, else added. Only the first
            // matching item changes. {0:N0} groups digits, e.g. 1234567 becomes "1,234,567" in an
            // English culture.
            var fileParts = e.Filename.Split('/');
            var sizeText = string.Format("{0:N0}", e.Size);
            foreach (ListViewItem item in lvFiles.Items)
            {
                if (item.Text == fileParts.Last())
                {
                    if (item.SubItems.Count > 1)
                    {
                        item.SubItems[1].Text = sizeText;
                    }
                    else
                    {
                        item.SubItems.Add(sizeText);
                    }
                    break;
                }
            }
            ToggleControls(true);
        }

        private void Tools_Progress(object sender, ProgressEventArgs e)
        {
            progressBar.Style = ProgressBarStyle.Continuous;
            // Maximum is raised to at least Value so the assignment below cannot exceed it and
            // throw, e.g. Maximum 100 with Value 120 sets Maximum to 120.
            progressBar.Maximum = Math.Max(e.Maximum, e.Value);
            progressBar.Value = e.Value;
        }

        private void Tools_DirectoryWriteFinished(object sender, StringEventArgs e)
        {
            // The message is used as the directory name to reselect after the new listing.
            RefreshDirectoryTree(e.Message);
        }

        private void Tools_DeleteFinished(object sender, FileEventArgs e)
        {
            // A name ending in '/' is a directory, and its parent path is rebuilt for reselection:
            // "/data/logs/" splits into "", "data", "logs", ""; dropping the last two and
            // rejoining gives "/data" plus "/" = "/data/". With two or fewer parts, such as
            // "logs/", or for a file, the current selection is kept.
            if (e.Filename.EndsWith("/"))
            {
                var parts = e.Filename.Split('/');
                if (parts.Count() > 2)
                {
                    RefreshDirectoryTree(string.Join("/", parts.Take(parts.Count() - 2)) + "/");
                }
                else
                {
                    RefreshDirectoryTree();
                }
            }
            else
            {
                RefreshDirectoryTree();
            }           
        }

        private void Tools_Error(object sender, global::Tools.ErrorEventArgs e)
        {
            // A null message shows as an empty red label.
            SetErrorMessage(e.Message ?? "");
            ToggleControls(true);
        }
        #endregion

        #region Overrides
        protected override void Dispose(bool disposing)
        {
            // tools is disposed together with the designer components, and only when disposing is
            // true.
            if (disposing && (components != null))
            {
                components.Dispose();
                tools.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
