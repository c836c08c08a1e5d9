/*
 * Wraps an object dictionary tree and a CODB browser into one WinForms document control. The tree
 * fills the window, and the browser is docked on the right behind a splitter. Document, clipboard,
 * CAN interface and command calls are mostly forwarded to the tree, and the tree's modified, node
 * number and SDO block transfer events are raised again with this control as sender. The Codb
 * built from a device profile is handed by SetCODB to the tree, the browser, the EDS checker and
 * the output generator; Load chooses that profile from object 0x1000. Undo and redo go through one
 * command processor that the tree also uses, and afterwards the selection moves to the object a
 * command touched.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ControlsBase;
using CanOpenProtocol;
using CommBase;
using Command;
using Eds.CODB;
using Eds.ObjDir;
using SysaTix.CODB;
using SysaTix.ChkEDS;
using SysaTix.ObjDir.SelveRelODConverter;

namespace SysaTix.ObjDir
{
    public class ObjDirWindow : Control, IDocument, IUseCanInterface, IExtendMenu, Command.ICommandProcessor
    {
        /// <summary>
        /// Main editing pane. Almost every document and CAN member below delegates to it.
        /// </summary>
        private ObjDirTree              objDirTree;

        public ObjDirTree ObjDirTree
        {
            get { return objDirTree; }
        }

        /// <summary>
        /// Right-hand pane. Its ExportTo is set to the tree in the constructor.
        /// </summary>
        private CODBBrowser	            codbBrowser     = new CODBBrowser();
        private Splitter                splitter        = new Splitter();
        /// <summary>
        /// Profiles offered by SelectDeviceProfile and searched by Load, where entry 0 is the
        /// fallback.
        /// </summary>
        private DeviceProfiles          deviceProfiles  = new DeviceProfiles();
        private IPropertyEditor         propertyEditor;
        private IMessageWindow          messageWindow;
        /// <summary>
        /// Stays null until SetCODB runs from Load or SelectDeviceProfile. InitNew and the output
        /// generator read it.
        /// </summary>
        private Codb                    codb;
        /// <summary>
        /// Makes Dispose release the child controls only once, even if Dispose is called
        /// repeatedly.
        /// </summary>
        private bool                    disposed        = false;
        /// <summary>
        /// The same instance goes to the tree, so edits made in the tree land on the stacks that
        /// Undo, Redo and UpdateUI read.
        /// </summary>
        private CommandProcessor        commandProcessor= new CommandProcessor();

        public ObjDirWindow(IPropertyEditor propertyEditor, IMessageWindow messageWindow, CanComm.ActiveCanInterface canInterface, LogWindow.CurveWindow curveWindow = null)
        {
            this.propertyEditor = propertyEditor;
            this.messageWindow = messageWindow;

            // curveWindow is passed through as given and may be null, its default.
            objDirTree = new ObjDirTree(commandProcessor, propertyEditor, messageWindow, canInterface, curveWindow);

            objDirTree.EnableDrops(true);

            // These subscriptions let the window re-raise the tree's CAN setting changes to
            // whoever listens on the document.
            objDirTree.NodeNumberChanged += new EventHandler(objDirTree_NodeNumberChanged);

            objDirTree.UseSdoBlockTransferChanged += ObjDirTree_UseSdoBlockTransferChanged;
            objDirTree.SdoBlockTransferSizeChanged += ObjDirTree_SdoBlockTransferSizeChanged;
            objDirTree.UseSdoBlockTransferFallbackChanged += ObjDirTree_UseSdoBlockTransferFallbackChanged;

            

            objDirTree.SmallImageList = MainFrame.Images;

            // The object directory is created with this window as its constructor argument.
            objDirTree.ObjectDirectory = new Eds.ObjDir.ObjectDirectory(this); 

            codbBrowser.SmallImageList = MainFrame.Images;
            // The browser exports entries into the tree.
            codbBrowser.ExportTo = objDirTree;

            Controls.AddRange(new Control[] { splitter, objDirTree, codbBrowser });

            // The browser and the splitter dock on the right, and the tree fills the remaining
            // area. Dragging the splitter resizes the browser from its initial 250 pixels.
            codbBrowser.Dock = DockStyle.Right;
            splitter.Dock = DockStyle.Right;
            objDirTree.Dock = DockStyle.Fill;

            codbBrowser.Width = 250;

            // Forwards the tree's modified state changes through RaiseModifiedChanged to the
            // document's ModifiedChanged event.
            objDirTree.ModifiedChanged += new EventHandler(objDirTree_ModifiedChanged);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Unsubscribing with a new delegate instance works because delegates compare equal
                // when target and method match.
                objDirTree.ModifiedChanged -= new EventHandler(objDirTree_ModifiedChanged);
  
                splitter.Dispose();
                objDirTree.Dispose();
                codbBrowser.Dispose();

                disposed = true;
            }

            base.Dispose (disposing);
        }

        public void EditCut()
        {
            objDirTree.EditCut();
        }

        public void EditCopy()
        {
            objDirTree.EditCopy();
        }

        public void EditPaste()
        {
            objDirTree.EditPaste();
        }

        #region IDocument Members

        public event EventHandler ModifiedChanged;

        public string FileName
        {
            get
            {
                return objDirTree.FileName;
            }
        }

        public string SaveFilter
        {
            get { return objDirTree.SaveFilter; }
        }

        public bool Modified
        {
            get
            {
                return objDirTree.Modified;
            }

            set
            {
                objDirTree.Modified = value;
            }
        }

        /// <summary>
        /// Returns the tree's load result, but a new Codb is set even when loading failed.
        /// </summary>
        public bool Load(string filename)
        {
            bool success = objDirTree.Load(filename);
            
            
            // Set Codb according to CANopen device type
            DeviceProfile profile = null;
            
            // Object 0x1000 is the CANopen device type, and its low 16 bits hold the device
            // profile number. For example, a default of "0x00020192" converts to 0x00020192, and
            // masking gives 0x0192 (402), which is passed to Find.
            ObjectInfo oi = objDirTree.ObjectDirectory.FindObject(0x1000);
            if (oi != null)
            {
                if (oi.DefaultValue != string.Empty)
                {
                    // A default value that is not hexadecimal or does not fit 32 bits throws here
                    // and leaves profile null.
                    try
                    {
                        UInt32 val = Convert.ToUInt32(oi.DefaultValue, 16);
                        profile = deviceProfiles.Find((ushort)(val & 0x0000ffff));
                    }
                    catch (Exception)
                    {
                        // Ignore any conversion error, default profile is set below
                    }
                }
            }
            
            // Set to default profile if required profile does not exist
            if (profile == null) profile = deviceProfiles.profiles[0];
            
            // Every load replaces the Codb in the tree, the browser and this window.
            SetCODB(new Codb(messageWindow, profile));
            return success;
            
        }


        public bool Save(string filename)
        {
            return objDirTree.Save(filename);
        }

        /// <summary>
        /// The column argument is dropped, and -1 is passed to the tree instead.
        /// </summary>
        public void ShowError(int line, int column, string message)
        {
            objDirTree.ShowError(line, -1, message);
        }

        #endregion

        /// <summary>
        /// Maps a menu element's text to its state, and any text not listed is disabled. The EDS
        /// menu entries match because their Tag strings in ExtendVersatileMenu equal these cases.
        /// </summary>
        public ControlsBase.UI.Status UpdateUI(string UIElement)
        {
            switch (UIElement)
            {
                case "&Save":
                    // Save is offered only while the tree reports unsaved changes.
                    return Modified ? ControlsBase.UI.Status.Enabled : ControlsBase.UI.Status.Disabled;

				case "Save All":
					return ControlsBase.UI.Status.Enabled;
				case "New Folder":
                    return ControlsBase.UI.Status.Disabled;
                case "New Item":
                case "Delete Item":
                case "P&roperties":
                case "&Select Device Profile...":
                case "&Check EDS-File":
                case "&Generate output files":
                case "SD&O Configuration...":
                    return ControlsBase.UI.Status.Enabled;

                case "Undo":
                    // Undo and Redo are enabled only while the shared processor's matching stack
                    // is not empty.
                    return commandProcessor.UndoStack.Length > 0 ? ControlsBase.UI.Status.Enabled : ControlsBase.UI.Status.Disabled;

                case "Redo":
                    return commandProcessor.RedoStack.Length > 0 ? ControlsBase.UI.Status.Enabled : ControlsBase.UI.Status.Disabled;

                case "C&ut":
                case "&Copy":
                case "&Paste":
                    // Clipboard commands are decided by the tree, but only while the tree itself
                    // has focus.
                    return objDirTree.Focused ? objDirTree.UpdateUI(UIElement) : ControlsBase.UI.Status.Disabled;
            }
            return ControlsBase.UI.Status.Disabled;
        }


        public void UpdatePropertyEditor()
        {
            objDirTree.UpdatePropertyEditor();
        }
        
        /// <summary>
        /// The document counts as focused when the window, the tree or the browser has focus.
        /// </summary>
        bool IDocument.Focused
        {
            get { return Focused || objDirTree.Focused || codbBrowser.Focused; }
        }

        public DocumentType Type
        {
            get { return objDirTree.Type; }
        }
        #region IUseCanInterface Members

        public CanComm.ICanInterface CanInterface
        {
            get { return objDirTree.CanInterface; }
        }

        public int NodeNumber
        {
            get { return objDirTree.NodeNumber; }
            set { objDirTree.NodeNumber = value; }
        }

        public bool UseSdoBlockTransfer
        {
            get => objDirTree.UseSdoBlockTransfer;
            set => objDirTree.UseSdoBlockTransfer = value;
        }

        public int SdoBlockTransferSize
        {
            get => objDirTree.SdoBlockTransferSize;
            set => objDirTree.SdoBlockTransferSize = value;
        }

        public bool UseSdoBlockTransferFallback
        {
            get => objDirTree.UseSdoBlockTransferFallback;
            set => objDirTree.UseSdoBlockTransferFallback = value;
        }

        public event EventHandler NodeNumberChanged;

        public event EventHandler<EventArgs> UseSdoBlockTransferChanged;
        public event EventHandler<EventArgs> SdoBlockTransferSizeChanged;
        public event EventHandler<EventArgs> UseSdoBlockTransferFallbackChanged;

        private void RaiseNodeNumberChanged()
        {
            // Unlike the other raise methods, this one passes null event arguments.
            if (NodeNumberChanged != null) NodeNumberChanged(this, null);
        }

        private void RaiseUseSdoBlockTransferChanged()
        {
            UseSdoBlockTransferChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseSdoBlockTransferSizeChanged()
        {
            SdoBlockTransferSizeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseUseSdoBlockTransferFallbackChanged()
        {
            UseSdoBlockTransferFallbackChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IExtendMenu Members

        public string GetVersatileMenuText()
        {
            return "E&DS";
        }

        /// <summary>
        /// Adds four entries separated into three groups. Each entry's Tag equals a case in
        /// UpdateUI that returns Enabled.
        /// </summary>
        public void ExtendVersatileMenu(ToolStripMenuItem item)
        {
            var selectDeviceProfile = new ToolStripMenuItem(RM.GetString("menu.eds.SelectDeviceProfile"));
            selectDeviceProfile.Tag = "&Select Device Profile...";
            selectDeviceProfile.Click += new EventHandler(OnDeviceProfile);

            var checkEDSMenu = new ToolStripMenuItem(RM.GetString("menu.eds.CheckEDSFile"));
            checkEDSMenu.Tag = "&Check EDS-File";
            checkEDSMenu.Click += new EventHandler(OnCheckEDS);
            
            var generateOutput = new ToolStripMenuItem(RM.GetString("menu.eds.GenerateOutputFiles"));
            generateOutput.Tag = "&Generate output files";
            generateOutput.Click += new EventHandler(OnGenerateOutput);

            var sdoConfig = new ToolStripMenuItem(RM.GetString("menu.eds.sdoConfiguration"));
            sdoConfig.Tag = "SD&O Configuration...";
            sdoConfig.Click += new EventHandler(OnSdoConfig);

            item.DropDownItems.AddRange(new ToolStripItem[] {selectDeviceProfile, checkEDSMenu, new ToolStripSeparator(), generateOutput,  new ToolStripSeparator(), sdoConfig} );
            
        }

        private void OnDeviceProfile(object sender, EventArgs e)
        {
            SelectDeviceProfile();
        }
        
        /// <summary>
        /// Returns false when the dialog is cancelled or nothing is selected, and true otherwise.
        /// The Codb is rebuilt and the EDS check rerun only when the chosen profile is a different
        /// object from the current one.
        /// </summary>
        public bool SelectDeviceProfile()
        {
            DeviceProfile selectedProfile = null;
            // With no Codb yet, the dialog opens with no preselected profile.
            if (codb != null) selectedProfile = codb.Profile;
            using (var selectDeviceProfile = new SelectDeviceProfile(deviceProfiles, selectedProfile))
            {
                if (selectDeviceProfile.ShowDialog(this) != DialogResult.OK) return false;

                if (selectDeviceProfile.SelectedProfile == null)
                    return false;

                if (selectDeviceProfile.SelectedProfile != selectedProfile)
                {
                    Cursor currentCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    // Old messages are cleared so that only the new check's findings are shown.
                    messageWindow.ClearAllMessages();
                    SetCODB(new Codb(messageWindow, selectDeviceProfile.SelectedProfile));
                    CheckEDS();
                    Cursor.Current = currentCursor;
                    return true;
                }

                return true;
            }
        }

        private void OnCheckEDS(object sender, EventArgs e)
        {
            // The wait cursor is shown while the check runs, and the previous cursor is put back
            // afterwards.
            Cursor currentCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				messageWindow.ClearAllMessages();
            CheckEDS();
				Cursor.Current = currentCursor;
        }

        /// <summary>
        /// Cuts the file name at the first ".edd", in any letter case, and appends ".eds". For
        /// example, "Drive.edd" becomes "Drive.eds", and "Drive.xml" becomes "Drive.xml.eds".
        /// </summary>
        private string EDSFileName
        {
            get
            {
                int i = -1;
                if	((i = FileName.ToLower().IndexOf(".edd")) == -1) return FileName+".eds";
                else															 return FileName.Substring(0, i)+".eds";
            }
        }

        private void OnGenerateOutput(object sender, EventArgs e)
        {
            // Does nothing for a document that has no file name.
            if (FileName == string.Empty) return;

            // The first dialog supplies the index range IdxStart to IdxEnd, which is passed with
            // the current Codb and the derived EDS name to the generator form.
            var widthForm = new ODExportForm();
            if (widthForm.ShowDialog() != DialogResult.OK) return;

            var form = new GenerateOutputForm(objDirTree.ObjectDirectory, codb, messageWindow, this.EDSFileName, widthForm.IdxStart, widthForm.IdxEnd);
            form.ShowDialog();
        }

        private void CheckEDS()
        {
            // Creates a new checker for each run, which reports into the message window. Both
            // callers clear that window first.
            var checkEDS = new ChkEDS.ChkEDS(messageWindow);
            checkEDS.Check(FileName, objDirTree.ObjectDirectory, codb);
        }
        
        /// <summary>
        /// Sets all three references together so that the tree and the browser always work against
        /// the same Codb as this window.
        /// </summary>
        public void SetCODB(Codb codb)
        {
            this.codb                               = codb;
            objDirTree.Codb = codb;
            codbBrowser.Codb    = codb;
        }
        
        #endregion

        private void OnSdoConfig(object sender, EventArgs e)
        {
            objDirTree.ShowSdoConfigDlg();
        }

        private void RaiseModifiedChanged()
        {
            if (ModifiedChanged != null) ModifiedChanged(this, new EventArgs());
        }



        #region Event handling
        private void objDirTree_ModifiedChanged(object sender, EventArgs e)
        {
            RaiseModifiedChanged();
        }
        #endregion

        #region ICommandHandler Members

        public void OnNew(Object sender, EventArgs e)
        {
            objDirTree.OnNew(sender, e);
        }

        public void OnDelete(Object sender, EventArgs e)
        {
            objDirTree.OnDelete(sender, e);
        }



        /// <summary>
        /// Fills a new dictionary with every mandatory object of the current Codb. SetCODB must
        /// have run first, because ImportAllMandatory dereferences codb.
        /// </summary>
        public void InitNew()
        {
            ImportAllMandatory();
        }

        private void ImportAllMandatory()
        {
            // An empty subindex array is passed, so only the mandatory objects from the Codb are
            // imported.
            objDirTree.Import(codb.GetAllMandatory(),new ImportSubindexEntry[]{});
        }

        #endregion

        #region Command Processor region

        public ICommand[] UndoStack
        {
            get
            {
                return commandProcessor.UndoStack;
            }
        }

        public ICommand[] RedoStack
        {
            get
            {
                return commandProcessor.RedoStack;
            }
        }

        public bool Do(ICommand command)
        {
            return commandProcessor.Do(command);
        }

        /// <summary>
        /// Marks the document modified after undoing, whatever was undone, and then selects what
        /// the undone commands touched.
        /// </summary>
        public ICommand[] Undo(int commands)
        {
            ICommand[] cmds = commandProcessor.Undo(commands);
            Modified = true;
            SetSelectionToModified(cmds);
            return cmds;
        }

        public ICommand[] Redo(int commands)
        {
            ICommand[] cmds = commandProcessor.Redo(commands);
            Modified = true;
            SetSelectionToModified(cmds);
            return cmds;
        }

        /// <summary>
        /// Walks the commands from last to first and stops at the first one whose target can be
        /// selected in the tree. Commands that are not IObjDirCommand, or whose object or subindex
        /// item cannot be found, are skipped. For example, with [A selecting object 0x1018, B a
        /// plain command], B is skipped and A's object is selected.
        /// </summary>
        private void SetSelectionToModified(ICommand[] commands)
        {
            for (int i=commands.Length-1; i >= 0; i--)
            {
                if (commands[i] is IObjDirCommand == false)continue;
                IObjDirCommand command = (IObjDirCommand)commands[i];
                if (command.SelectObject != null)
                {
                    ObjectInfoBase objectInfo = command.SelectObject;
                    ObjectInfo oi = null;
                    if (objectInfo is ObjectInfo) oi = (ObjectInfo)objectInfo;
                    else if (objectInfo is SubindexInfo)
                    {
                        // A subindex is located through its parent object, so that the object's
                        // tree item can be found first.
                        oi = ((SubindexInfo)objectInfo).ObjectInfo;
                        if (oi == null) continue;
                    }
                    ObjectItem oItem = objDirTree.GetObjectItem(oi, true);
                    if (oItem == null) continue;

                    if (command.SelectObject is SubindexInfo)
                    {
                        SubindexItem item = oItem.GetSubindexItem((SubindexInfo)command.SelectObject, true);
                        if (item == null) continue;
                        // The subindex row is selected instead of its parent object.
                        objDirTree.SingleSelect(item.Index);
                    }
                    else objDirTree.SingleSelect(oItem.Index);
                    return;
                }
                else if (command.SelectItem != CommandSelect.None)
                {
                    switch (command.SelectItem)
                    {
                        case CommandSelect.FileInfo:
                            objDirTree.SingleSelect(objDirTree.FileInfoItem.Index);
                            break;
                        case CommandSelect.DeviceInfo:
                            objDirTree.SingleSelect(objDirTree.DeviceInfoItem.Index);
                            break;
                        case CommandSelect.DummyUsageInfo:
                            objDirTree.SingleSelect(objDirTree.DummyUsageInfoItem.Index);
                            break;
                        // Here continue moves the loop on to the next earlier command, not out of
                        // the switch.
                        default:
                            continue;
                    }
                    return;
                }
            }
        }

        #endregion

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus (e);
            // Passes focus to the tree so that keyboard input goes to the editing pane.
            objDirTree.Focus();
        }

        private void objDirTree_NodeNumberChanged(object sender, EventArgs e)
        {
            // Re-raises the tree's node number change with this window as sender.
            RaiseNodeNumberChanged();
        }


        #region CAN Access thru CanControl File dialog

        /// <summary>
        /// These three handlers forward the tree's SDO block transfer setting changes to the
        /// window's matching events.
        /// </summary>
        private void ObjDirTree_UseSdoBlockTransferChanged(object sender, EventArgs e)
        {
            RaiseUseSdoBlockTransferChanged();
        }

        private void ObjDirTree_SdoBlockTransferSizeChanged(object sender, EventArgs e)
        {
            RaiseSdoBlockTransferSizeChanged();
        }

        private void ObjDirTree_UseSdoBlockTransferFallbackChanged(object sender, EventArgs e)
        {
            RaiseUseSdoBlockTransferFallbackChanged();
        }

        #endregion
    }
}
