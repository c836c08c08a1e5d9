/*
 * The main window builds its menus, tool bar and docking panel, then lets each part hook in
 * through the partial Join methods. The parts fill shared lists and events: tool windows with
 * default dock states, document kinds by extension, option page factories, and the UpdatingUI and
 * DocumentClosed handlers. Documents live as tabs in the document manager. File Open picks a
 * creator by extension, lets the document load itself and then hosts it in a tab. On each idle
 * pass, every tagged menu item and tool button takes its state from the active document. On
 * closing, every modified document is offered for saving; once closed, the parts' handlers run and
 * then the open files, the focused file and the window layout are written into the settings, which
 * are saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ApplicationSettings;
using Command;
using ControlsBase;
using log4net;
using WeifenLuo.WinFormsUI.Docking;

namespace SysaTix
{
    /// <summary>
    /// The main window: menus, tool bar, docking panel and status bar; it creates the common windows,
    /// the CAN interface manager and the documents, and saves the settings on exit.
    /// The parts that join it (interface, logs, documents) are in the MainFrame.*.cs files.
    /// </summary>
    public partial class MainFrame : Form, IDocumentContainer
    {
        /// <summary>
        /// Licence record read by Program's static constructor.
        /// </summary>
        public static Auth auth;
        /// <summary>
        /// Assigned as the first step of the constructor, so it is already set while the parts
        /// join.
        /// </summary>
        public static MainFrame instance;

        /// <summary>
        /// Pictures of menus, tool bars and trees, in the order of CommandTree.Images.
        /// </summary>
        private static readonly string[] ImageNames = {
            "FileSave", "FileOpen", "FolderClosed", "FolderOpened", "NewFolder", "NewCommand", "DelItem", "LogFreeze", "EditCut", "EditCopy", "EditPaste", "Undo", "Redo", "Help",
            "FilterDisplay", "FilterDiscard", "FilterFreezeLog",
            "Close", "Time", "TimeActive", "Action", "ActionActive", "TimeAction", "TimeActionActive", "TimeActionExecuting", "CanCommand", "ActionInvalid",
            "CycleStopped", "FilterDiscardAll",
            "Send", "NetInit", "SysaTixLogo", "ResetInterface", "NewFile", "FileSaveAll", "FilterDumpLog", "FilterDumpLogWhenMissing", "ColorPacket", "Options", "FileSaveAs",
            "Tag", "LogMessage", "LogMessageDisabled" };

        /// <summary>
        /// Static field initializers run in textual order, so ImageNames above is filled before
        /// CreateImages reads it; declared above ImageNames, this would meet a null array.
        /// </summary>
        public static ImageList Images = CreateImages();

        public delegate void InvokeUpdate();

        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(MainFrame));

        private MenuStrip mainMenu;
        private ToolStripMenuItem menuFile, menuFileNew, menuFileOpen, menuFileSave, menuFileSaveAs, menuFileSaveAll, menuFileExit;
        /// <summary>
        /// Marks where the recent-file entries start: the log part inserts its items just before
        /// it, and UpdateMruMenu rebuilds everything between it and menuFileExit.
        /// </summary>
        private ToolStripSeparator menuFileMruSeparator;
        private ToolStripMenuItem menuEdit, menuEditUndo, menuEditRedo, menuEditCut, menuEditCopy, menuEditPaste, menuEditProperties;
        private ToolStripMenuItem menuView, menuViewMessages, menuViewProperties, menuViewNextErr, menuViewPrevErr, menuViewResetWindows, menuViewOptions;
        /// <summary>
        /// Hidden until a document offering its own menu is active; its position is also the anchor
        /// before which AddMenu inserts the parts' menus.
        /// </summary>
        private ToolStripMenuItem menuVersatile;
        private ToolStripMenuItem menuHelp;
        private ToolStrip toolBar;
        private ToolStripButton toolSave, toolCut, toolCopy, toolPaste;
        private ToolStripSplitButton toolUndo, toolRedo;
        private DockPanel dockPanel;
        /// <summary>
        /// Enumerating it yields the tab containers, whose Control is the hosted document.
        /// </summary>
        private DocumentManager documents;

        private ObjDir.DorveVikMessageWindow messageWindow;
        private DockContainer messageContainer;
        private PropertyEditorControl propertyEditor;
        private DockContainer propertyContainer;

        public MainFrame(string[] args)
        {
            instance = this;

            // log4net is configured from the XML kept in the settings before anything else runs,
            // so later warnings reach the configured appenders.
            XmlDocument log4netConfig = new XmlDocument();
            log4netConfig.LoadXml(Settings.Instance.Log4NetConfig);
            log4net.Config.XmlConfigurator.Configure(log4netConfig.DocumentElement);
            SplashScreen.SetStatus(RM.GetString("splash.LoadSettings"));

            SplashScreen.SetStatus(RM.GetString("splash.CreateWindows"));
            // Must run before the Join calls, since the parts insert into menuFile, menuView,
            // mainMenu and toolBar, which are created here.
            InitializeComponent();

            // The message window and property editor exist and are registered before the parts
            // join, because the log part hands propertyEditor to its filter control and documents
            // read them from CommonWindows.
            messageWindow = new ObjDir.DorveVikMessageWindow(this);
            messageContainer = new DockContainer(messageWindow) { Text = StripMnemonic(RM.GetString("menu.view.messages")), HideOnClose = true };
            messageWindow.Content = messageContainer;
            propertyEditor = new PropertyEditorControl();
            propertyContainer = new DockContainer(propertyEditor) { Text = StripMnemonic(RM.GetString("menu.view.properties")), HideOnClose = true };
            CommonWindows.Instance.MessageWindow = messageWindow;
            CommonWindows.Instance.PropertyEditor = propertyEditor;

            // Call order shapes the menus: each AddToolWindow inserts directly after Properties in
            // the View menu, so a later part's window item appears above an earlier one.
            JoinInterface();
            JoinLogWindows();
            JoinCurves();
            JoinCanOpen();
            JoinDeviceNet();
            JoinObjectDirectory();
            JoinCommandTrees();
            JoinDeviceNetEds();

            // Fills the recent-file entries from the settings between the separator and Exit.
            UpdateMruMenu();
            this.args = args;
            // Unsubscribed in OnFormClosed, so idle updates stop once the window has closed.
            Application.Idle += Application_Idle;
        }

        private readonly string[] args;

        /// <summary>
        /// The window layout and the documents of the last run come back once the window exists.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load, so the log part's filters are loaded before the layout is
            // restored and documents reopen.
            base.OnLoad(e);
            RestoreLayout();
            // Files of the last run come first, then the command-line arguments; a file named in
            // both is found by OpenFile's GetDocument and only activated again, and files that no
            // longer exist are skipped without a message.
            foreach (string file in Settings.Instance.openDocuments.Concat(args).ToArray())
            {
                SplashScreen.SetStatus(string.Format(RM.GetString("splash.openDocument"), Path.GetFileName(file)));
                if (File.Exists(file))
                    OpenFile(file);
            }
            // Null when no file was focused, since GetDocument returns null for a null or empty
            // name.
            IDocument focused = GetDocument(Settings.Instance.focusedDocument);
            // Each reopened tab activates itself once the message loop runs (DocumentManager): the
            // focused one is activated after them.
            if (focused != null)
                BeginInvoke((MethodInvoker)(() => Activate(focused)));
            SplashScreen.CloseForm();
        }

        #region Components, menus and tool bar

        /// <summary>
        /// The tag strings ("&amp;Save", "Undo", "Save As", "Save All" and the like) are what
        /// Application_Idle passes to the active document's UpdateUI; untagged items are left
        /// enabled. Each split button gets one empty drop-down item so its arrow opens and raises
        /// DropDownOpening. Controls are added fill-first: WinForms docks the last-added control
        /// first, so the menu ends up on top, the tool bar below it, and the dock panel fills the
        /// rest.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Application.ProductName;
            ClientSize = new Size(1024, 700);
            Icon = Icon.FromHandle(((Bitmap)Picture("SysaTixLogo")).GetHicon());

            mainMenu = new MenuStrip();
            menuFile = MenuItem("menu.file", null);
            menuFileNew = MenuItem("menu.file.new", null);
            menuFileOpen = MenuItem("menu.file.Open", OnFileOpen, "FileOpen", Keys.Control | Keys.O);
            menuFileSave = MenuItem("menu.file.Save", OnFileSave, "FileSave", Keys.Control | Keys.S, "&Save");
            menuFileSaveAs = MenuItem("menu.file.SaveAs", OnFileSaveAs, "FileSaveAs", Keys.None, "Save As");
            menuFileSaveAll = MenuItem("menu.file.SaveAll", OnFileSaveAll, "FileSaveAll", Keys.None, "Save All");
            menuFileMruSeparator = new ToolStripSeparator();
            menuFileExit = MenuItem("menu.file.exit", (s, e) => Close());
            menuFile.DropDownItems.AddRange(new ToolStripItem[] { menuFileNew, menuFileOpen, menuFileSave, menuFileSaveAs, menuFileSaveAll, menuFileMruSeparator, menuFileExit });

            menuEdit = MenuItem("menu.edit", null);
            menuEditUndo = MenuItem("TTT.undo", (s, e) => UndoRedo(false, 1), "Undo", Keys.Control | Keys.Z, "Undo");
            menuEditRedo = MenuItem("TTT.redo", (s, e) => UndoRedo(true, 1), "Redo", Keys.Control | Keys.Y, "Redo");
            menuEditCut = MenuItem("menu.edit.cut", (s, e) => ActiveDocument()?.EditCut(), "EditCut", Keys.Control | Keys.X, "C&ut");
            menuEditCopy = MenuItem("menu.edit.copy", (s, e) => ActiveDocument()?.EditCopy(), "EditCopy", Keys.Control | Keys.C, "&Copy");
            menuEditPaste = MenuItem("menu.edit.paste", (s, e) => ActiveDocument()?.EditPaste(), "EditPaste", Keys.Control | Keys.V, "&Paste");
            menuEditProperties = MenuItem("menu.edit.porperties", OnEditProperties, null, Keys.Alt | Keys.Enter, "P&roperties");
            menuEdit.DropDownItems.AddRange(new ToolStripItem[] { menuEditUndo, menuEditRedo, new ToolStripSeparator(), menuEditCut, menuEditCopy, menuEditPaste, new ToolStripSeparator(), menuEditProperties });

            menuView = MenuItem("menu.view", null);
            menuViewMessages = MenuItem("menu.view.messages", (s, e) => ShowToolWindow(messageContainer, DockState.DockBottom));
            menuViewProperties = MenuItem("menu.view.properties", (s, e) => ShowToolWindow(propertyContainer, DockState.DockRight));
            menuViewNextErr = MenuItem("menu.view.NextErr", (s, e) => messageWindow.GotoNextError(), null, Keys.F4);
            menuViewPrevErr = MenuItem("menu.view.PrevErr", (s, e) => messageWindow.GotoPrevError(), null, Keys.Shift | Keys.F4);
            menuViewResetWindows = MenuItem("menu.view.ResetWindows", (s, e) => DefaultLayout());
            menuViewOptions = MenuItem("menu.view.options", OnViewOptions, "Options");
            menuView.DropDownItems.AddRange(new ToolStripItem[] { menuViewMessages, menuViewProperties, new ToolStripSeparator(), menuViewNextErr, menuViewPrevErr, new ToolStripSeparator(), menuViewResetWindows, new ToolStripSeparator(), menuViewOptions });

            menuVersatile = new ToolStripMenuItem { Visible = false };
            menuHelp = MenuItem("menu.help", null);
            menuHelp.DropDownItems.Add(MenuItem("menu.help.about", OnHelpAbout));
            mainMenu.Items.AddRange(new ToolStripItem[] { menuFile, menuEdit, menuView, menuVersatile, menuHelp });

            toolBar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
            toolSave = ToolButton("TTT.Save", OnFileSave, "FileSave", "&Save");
            toolCut = ToolButton("menu.edit.cut", (s, e) => ActiveDocument()?.EditCut(), "EditCut", "C&ut");
            toolCopy = ToolButton("menu.edit.copy", (s, e) => ActiveDocument()?.EditCopy(), "EditCopy", "&Copy");
            toolPaste = ToolButton("menu.edit.paste", (s, e) => ActiveDocument()?.EditPaste(), "EditPaste", "&Paste");
            toolUndo = new ToolStripSplitButton { ToolTipText = RM.GetString("TTT.undo"), Image = Picture("Undo"), Tag = "Undo" };
            toolUndo.ButtonClick += (s, e) => UndoRedo(false, 1);
            toolUndo.DropDownOpening += (s, e) => UndoRedoList(false);
            toolUndo.DropDownItems.Add(new ToolStripMenuItem());
            toolRedo = new ToolStripSplitButton { ToolTipText = RM.GetString("TTT.redo"), Image = Picture("Redo"), Tag = "Redo" };
            toolRedo.ButtonClick += (s, e) => UndoRedo(true, 1);
            toolRedo.DropDownOpening += (s, e) => UndoRedoList(true);
            toolRedo.DropDownItems.Add(new ToolStripMenuItem());
            toolBar.Items.AddRange(new ToolStripItem[] { toolSave, new ToolStripSeparator(), toolCut, toolCopy, toolPaste, new ToolStripSeparator(), toolUndo, toolRedo });

            dockPanel = new DockPanel { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.DockingWindow };
            dockPanel.Theme = new DockTheme.PlainTheme();
            documents = new DocumentManager(dockPanel);
            documents.DocumentClosing += Documents_DocumentClosing;
            documents.DocumentClosed += (s, e) => Documents_DocumentClosed(s as IDocument);

            Controls.Add(dockPanel);
            Controls.Add(toolBar);
            Controls.Add(mainMenu);
            MainMenuStrip = mainMenu;
        }


        /// <summary>
        /// A name missing from ImageNames gives index -1, which the ImageList indexer rejects with
        /// an exception, so every picture name passed in must appear in that array.
        /// </summary>
        private static Image Picture(string name)
        {
            return Images.Images[Array.IndexOf(ImageNames, name)];
        }

        /// <summary>
        /// One bitmap is added per name in array order, so a name's index in ImageNames is its
        /// index in the ImageList.
        /// </summary>
        private static ImageList CreateImages()
        {
            // Placeholder pictures: each a framed square with the first letters of its name.
            ImageList images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            // The font is needed only while drawing; the bitmaps keep the rendered pixels after it
            // is disposed.
            using (Font font = new Font(FontFamily.GenericSansSerif, 6f))
            {
                foreach (string name in ImageNames)
                {
                    Bitmap bitmap = new Bitmap(16, 16);
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // A rectangle of width and height 15 from (0,0) covers pixels 0 through
                        // 15, the full edge of the 16×16 bitmap.
                        g.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
                        // Takes the first two characters, for example "FileSave" → "Fi"; names
                        // sharing a prefix, such as "FileSave" and "FileOpen", therefore get alike
                        // pictures.
                        g.DrawString(name.Substring(0, 2), font, Brushes.Black, 1, 3);
                    }
                    images.Images.Add(bitmap);
                }
            }
            return images;
        }

        /// <summary>
        /// Removes every ampersand, for example "C&amp;ut" → "Cut", so tooltips and window titles
        /// don't show the mnemonic marker.
        /// </summary>
        private static string StripMnemonic(string text)
        {
            return text.Replace("&", "");
        }

        /// <summary>
        /// A menu item with its text from the resources; tag names the element the active document
        /// decides on (IDocument.UpdateUI).
        /// </summary>
        private ToolStripMenuItem MenuItem(string key, EventHandler click, string image = null, Keys keys = Keys.None, string tag = null)
        {
            // A null image name gives an item without a picture, and a null click handler gives a
            // submenu header with no action of its own.
            ToolStripMenuItem item = new ToolStripMenuItem(RM.GetString(key), image == null ? null : Picture(image), click);
            item.ShortcutKeys = keys;
            // A null tag makes Application_Idle skip the item, so its state is left to whoever
            // owns it.
            item.Tag = tag;
            return item;
        }

        /// <summary>
        /// The tag matches the corresponding menu item's tag, so the button and the menu item
        /// receive the same status on each idle pass.
        /// </summary>
        private ToolStripButton ToolButton(string key, EventHandler click, string image, string tag)
        {
            ToolStripButton button = new ToolStripButton { ToolTipText = StripMnemonic(RM.GetString(key)), Image = Picture(image), Tag = tag };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The Edit menu's and tool bar's New Item and Delete Item go to the active document when
        /// it is a T.
        /// </summary>
        private void NewAndDeleteItem<T>(Func<T, EventHandler> onNew, Func<T, EventHandler> onDelete) where T : class
        {
            // One handler serves both the Edit menu and the tool bar and chooses by tag; the
            // handler is taken from the active document on each click, so it always acts on the
            // current tab.
            ToolStripItemClickedEventHandler clicked = (s, e) =>
            {
                T document = ActiveDocument() as T;
                // The cast gives null when no document is active or it isn't a T, so the click
                // does nothing; each call of this method adds its own handler, and each one checks
                // its own type.
                if (document != null && e.ClickedItem.Tag as string == "New Item")
                    onNew(document)(e.ClickedItem, EventArgs.Empty);
                else if (document != null && e.ClickedItem.Tag as string == "Delete Item")
                    onDelete(document)(e.ClickedItem, EventArgs.Empty);
            };
            menuEdit.DropDownItemClicked += clicked;
            toolBar.ItemClicked += clicked;
        }

        #endregion

        #region Docking and window layout

        /// <summary>
        /// A container never docked needs a dock state; one already in the panel was only hidden
        /// (HideOnClose) and reappears where it was.
        /// </summary>
        private void ShowToolWindow(DockContainer container, DockState state)
        {
            if (container.DockPanel == null)
                container.Show(dockPanel, state);
            else
                container.Show(dockPanel);
        }

        /// <summary>
        /// Tool windows by the name the layout file gives them.
        /// </summary>
        private IEnumerable<DockContainer> ToolWindows()
        {
            // The two common windows come first, then the parts' windows in the order they joined.
            return new[] { messageContainer, propertyContainer }.Concat(MoreToolWindows());
        }

        private void RestoreLayout()
        {
            string file = Settings.Instance.WindowLayoutConfigFile;
            if (File.Exists(file))
            {
                try
                {
                    // A window is matched when its control's type name equals the stored persist
                    // string; an unknown string yields null, and if two windows share a control
                    // type the first in ToolWindows wins.
                    dockPanel.LoadFromXml(file, persistString => ToolWindows().FirstOrDefault(w => w.Control.GetType().ToString() == persistString));
                    // Windows the file doesn't name (of a part new since) take their default places.
                    if (messageContainer.DockPanel == null)
                        messageContainer.Show(dockPanel, DockState.DockBottom);
                    // Windows whose default state is Hidden or Unknown stay closed until opened
                    // from the View menu.
                    if (propertyContainer.DockPanel == null)
                        propertyContainer.Show(dockPanel, DockState.DockRight);
                    foreach (Tuple<DockContainer, DockState> window in toolWindows)
                        if (window.Item1.DockPanel == null && window.Item2 != DockState.Hidden && window.Item2 != DockState.Unknown)
                            window.Item1.Show(dockPanel, window.Item2);
                    // Returning here skips DefaultLayout; a missing file or a failed load falls
                    // through to it.
                    return;
                }
                catch (Exception e)
                {
                    // The failure is only logged, and the default layout is applied below.
                    log.Warn("window layout", e);
                }
            }
            DefaultLayout();
        }

        private void DefaultLayout()
        {
            // Every docked tool window is first taken out of the panel, so Reset Windows rebuilds
            // the positions from scratch rather than stacking onto the current layout.
            foreach (DockContainer window in ToolWindows())
                if (window.DockPanel != null)
                    window.DockHandler.DockPanel = null;
            messageContainer.Show(dockPanel, DockState.DockBottom);
            propertyContainer.Show(dockPanel, DockState.DockRight);
            DefaultLayoutMore();
        }

        #endregion

        #region Documents (IDocumentContainer)

        private IEnumerable<IDocument> Documents()
        {
            // Only tab controls implementing IDocument count as documents.
            return documents.Select(c => c.Control).OfType<IDocument>();
        }

        private DockContainer ContainerOf(IDocument document)
        {
            // Null when the document isn't hosted in any tab.
            return documents.FirstOrDefault(c => c.Control == document);
        }

        public IDocument ActiveDocument()
        {
            // Null when no tab is selected or its control isn't a document.
            return documents.SelectedTab?.Control as IDocument;
        }

        public IDocument Active
        {
            get { return ActiveDocument(); }
        }

        /// <summary>
        /// Does nothing for a document that isn't hosted.
        /// </summary>
        public void Activate(IDocument document)
        {
            DockContainer container = ContainerOf(document);
            if (container != null)
                documents.SelectedTab = container;
        }

        public IDocument GetDocument(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            // Paths are compared as full paths and case-insensitively, so a relative name and the
            // same file's absolute name match; documents without a file name, such as new unsaved
            // ones, never match.
            string full = Path.GetFullPath(fileName);
            return Documents().FirstOrDefault(d => !string.IsNullOrEmpty(d.FileName) && string.Compare(Path.GetFullPath(d.FileName), full, true) == 0);
        }

        public void OpenFile(string fileName)
        {
            // An already open file is not loaded again: it only moves to the front of the recent
            // list and is activated.
            IDocument document = GetDocument(fileName);
            if (document == null)
            {
                // The extension is lower-cased, for example "NODE.EDS" → ".eds", so it matches the
                // lower-case extensions of the document kinds; a name without an extension gives
                // "" and usually no kind.
                document = CreateDocument(Path.GetExtension(fileName).ToLowerInvariant());
                if (document == null)
                {
                    MessageBox.Show(this, RM.GetString("mb.unknownFileFormat"), RM.GetString("mb.error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // When loading fails, the control is disposed and no tab or recent entry is
                // created.
                if (!document.Load(fileName))
                {
                    ((Control)document).Dispose();
                    return;
                }
                AddDocument(document);
            }
            AddMru(fileName);
            Activate(document);
        }

        /// <summary>
        /// Hosts a new or loaded document in a tab.
        /// </summary>
        private void AddDocument(IDocument document)
        {
            DockContainer container = new DockContainer((Control)document);
            container.Text = DocumentTitle(document);
            // Keeps the tab title in step with the modified flag, adding or dropping the trailing
            // asterisk.
            document.ModifiedChanged += (s, e) => container.Text = DocumentTitle(document);
            documents.Add(container);
        }

        private static string DocumentTitle(IDocument document)
        {
            // For example, a modified "C:\eds\node.eds" shows as "node.eds*", while a new unsaved
            // document shows its control's Text.
            string title = string.IsNullOrEmpty(document.FileName) ? ((Control)document).Text : Path.GetFileName(document.FileName);
            return document.Modified ? title + "*" : title;
        }

        /// <summary>
        /// Returns true when the document isn't hosted or was closed, and false when the user
        /// cancels the save question or the save.
        /// </summary>
        public bool Close(IDocument document)
        {
            DockContainer container = ContainerOf(document);
            if (container == null)
                return true;
            if (!AskSave(document))
                return false;
            // The container is removed before Documents_DocumentClosed runs, so there ContainerOf
            // finds nothing and the removal isn't repeated; the parts are still notified.
            documents.Remove(container);
            Documents_DocumentClosed(document);
            container.Dispose();
            return true;
        }

        /// <summary>
        /// Asks to save a modified document; false when the user cancels.
        /// </summary>
        private bool AskSave(IDocument document)
        {
            // An unmodified document closes without a question.
            if (!document.Modified)
                return true;
            string name = string.IsNullOrEmpty(document.FileName) ? ((Control)document).Text : document.FileName;
            switch (MessageBox.Show(this, string.Format(RM.GetString("mb.saveChanges"), name), RM.GetString("mb.saveChanges.title"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    // A cancelled Save As dialog or a failed save returns false, so the close is
                    // cancelled as well.
                    return Save(document, false);
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Cancels closing a tab when the user cancels the save question or the save.
        /// </summary>
        private void Documents_DocumentClosing(object sender, FormClosingEventArgs e)
        {
            if (sender is IDocument document && !AskSave(document))
                e.Cancel = true;
        }

        /// <summary>
        /// Null arrives when the closing sender wasn't a document, and nothing happens.
        /// </summary>
        private void Documents_DocumentClosed(IDocument document)
        {
            if (document == null)
                return;
            DockContainer container = ContainerOf(document);
            if (container != null)
                documents.Remove(container);
            // Clears the property editor's selection, then tells the parts through DocumentClosed.
            propertyEditor.SelectProperties(null);
            DocumentClosedMore(document);
        }

        private bool Save(IDocument document, bool saveAs)
        {
            string fileName = document.FileName;
            // A name is asked for on Save As or when the document has never been saved; the dialog
            // starts from the current name.
            if (saveAs || string.IsNullOrEmpty(fileName))
            {
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = document.SaveFilter, FileName = fileName ?? string.Empty })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return false;
                    fileName = dialog.FileName;
                }
            }
            // When saving fails, the recent list and the title stay as they were.
            if (!document.Save(fileName))
                return false;
            AddMru(fileName);
            DockContainer container = ContainerOf(document);
            if (container != null)
                container.Text = DocumentTitle(document);
            return true;
        }

        private void OnFileOpen(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = OpenFilter(), Multiselect = true })
            {
                // Each selected file goes through OpenFile, so files already open are only
                // activated.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    foreach (string file in dialog.FileNames)
                        OpenFile(file);
            }
        }

        private void OnFileSave(object sender, EventArgs e)
        {
            IDocument document = ActiveDocument();
            if (document != null)
                Save(document, false);
        }

        private void OnFileSaveAs(object sender, EventArgs e)
        {
            IDocument document = ActiveDocument();
            if (document != null)
                Save(document, true);
        }

        private void OnFileSaveAll(object sender, EventArgs e)
        {
            // Works on a copy of the modified documents; each unnamed one opens a save dialog, and
            // cancelling it skips only that document.
            foreach (IDocument document in Documents().Where(d => d.Modified).ToArray())
                Save(document, false);
        }

        #endregion

        #region MRU list

        private void AddMru(string fileName)
        {
            // The settings hold a fixed-length array in which empty strings are free slots.
            string[] mru = Settings.Instance.mru;
            List<string> list = new List<string> { fileName };
            // Names are compared as given, case-insensitively, not as full paths. For example, mru
            // {"a","b","",""} with "B" opened gives the list {"B","a"}, written back as
            // {"B","a","",""}; when the array is full, the oldest entry drops off.
            list.AddRange(mru.Where(f => f != string.Empty && string.Compare(f, fileName, true) != 0));
            for (int i = 0; i < mru.Length; i++)
                mru[i] = i < list.Count ? list[i] : string.Empty;
            UpdateMruMenu();
        }

        private void UpdateMruMenu()
        {
            // Removes the old entries and their trailing separator, everything after the
            // recent-file separator up to Exit, so Exit must stay after that separator.
            int start = menuFile.DropDownItems.IndexOf(menuFileMruSeparator) + 1;
            while (menuFile.DropDownItems[start] != menuFileExit)
                menuFile.DropDownItems.RemoveAt(start);
            int n = 1;
            foreach (string file in Settings.Instance.mru.Where(f => f != string.Empty))
            {
                string name = file;
                // "&1 ", "&2 " and so on make the digits menu mnemonics; each entry's handler
                // opens its own file name.
                menuFile.DropDownItems.Insert(start++, new ToolStripMenuItem("&" + n++ + " " + name, null, (s, e) => OpenFile(name)));
            }
            // The separator before Exit is added only when at least one entry was inserted.
            if (n > 1)
                menuFile.DropDownItems.Insert(start, new ToolStripSeparator());
        }

        #endregion

        #region Edit: undo, redo, properties

        private void UndoRedo(bool redo, int count)
        {
            // Documents without a command processor ignore undo and redo.
            ICommandProcessor processor = ActiveDocument() as ICommandProcessor;
            if (processor == null)
                return;
            if (redo)
                processor.Redo(count);
            else
                processor.Undo(count);
        }

        /// <summary>
        /// The drop-down of the undo and redo buttons picks how many steps to take.
        /// </summary>
        private void UndoRedoList(bool redo)
        {
            ICommandProcessor processor = ActiveDocument() as ICommandProcessor;
            ToolStripSplitButton button = redo ? toolRedo : toolUndo;
            if (processor == null)
                return;
            // The stack is read now, while the drop-down is opening, and shown once the event has
            // returned.
            ICommand[] commands = redo ? processor.RedoStack : processor.UndoStack;
            // Deferred through BeginInvoke: the split button's own drop-down, with its single
            // placeholder item, is hidden and the list dialog shown in its place.
            BeginInvoke((MethodInvoker)delegate
            {
                button.HideDropDown();
                if (commands.Length == 0)
                    return;
                using (UndoDropdownList list = new UndoDropdownList(commands, redo))
                {
                    list.StartPosition = FormStartPosition.Manual;
                    // Places the list right below the button, in screen coordinates.
                    list.Location = toolBar.PointToScreen(new Point(button.Bounds.Left, button.Bounds.Bottom));
                    // A cancelled list or a count of zero leaves the document unchanged.
                    if (list.ShowDialog(this) == DialogResult.OK && list.GetUndoCount() > 0)
                        UndoRedo(redo, list.GetUndoCount());
                }
            });
        }

        private void OnEditProperties(object sender, EventArgs e)
        {
            ShowToolWindow(propertyContainer, DockState.DockRight);
            // The active document fills the property editor with its current selection before the
            // editor takes the focus.
            ActiveDocument()?.UpdatePropertyEditor();
            propertyEditor.Focus();
        }

        private void OnViewOptions(object sender, EventArgs e)
        {
            using (Options.OptionsDlg dialog = new Options.OptionsDlg(Settings.Instance, OptionPages()))
                dialog.ShowDialog(this);
        }

        private Tuple<string, ApplicationSettings.Options.IOptionsDlgPanel>[] OptionPages()
        {
            // Three fixed pages come first, then the parts' pages; each part page is created fresh
            // by its factory whenever Options opens.
            return new[]
            {
                Tuple.Create(RM.GetString("options.advanced"), (ApplicationSettings.Options.IOptionsDlgPanel)new Options.AdvancedOptionsPanel()),
                Tuple.Create(RM.GetString("options.logFile"), (ApplicationSettings.Options.IOptionsDlgPanel)new Options.LogFilePanel()),
                Tuple.Create(RM.GetString("options.logDump"), (ApplicationSettings.Options.IOptionsDlgPanel)new Options.LogDumpPanel()),
            }.Concat(optionPages.Select(p => p())).ToArray();
        }

        private void OnHelpAbout(object sender, EventArgs e)
        {
            MessageBox.Show(this, Application.ProductName + " " + Application.ProductVersion, StripMnemonic(RM.GetString("menu.help.about")));
        }

        #endregion

        #region Menu and tool bar state

        private void Application_Idle(object sender, EventArgs e)
        {
            // Mono raises Idle in the message loop of every thread (a dialog of a worker thread too),
            // .NET only in the subscriber's: the menus belong to the UI thread.
            if (InvokeRequired)
                return;
            IDocument document = ActiveDocument();
            foreach (ToolStripItem item in AllItems(mainMenu.Items).Concat(AllItems(toolBar.Items)))
            {
                string tag = item.Tag as string;
                if (tag == null)
                    continue;
                // No active document disables every tagged item; with one, "Save As" is always
                // enabled and every other tag asks the document. For example, Enabled|Checked
                // gives an enabled, visible, checked item.
                UI.Status status = document == null ? UI.Status.Disabled : tag == "Save As" ? UI.Status.Enabled : document.UpdateUI(tag);
                // Overrides the rule above, even without an active document: Save All is enabled
                // while any document is modified.
                if (tag == "Save All")
                    status = Documents().Any(d => d.Modified) ? UI.Status.Enabled : UI.Status.Disabled;
                item.Enabled = (status & UI.Status.Enabled) != 0;
                item.Visible = (status & UI.Status.Invisible) == 0;
                if (item is ToolStripMenuItem menuItem)
                    menuItem.Checked = (status & UI.Status.Checked) != 0;
                else if (item is ToolStripButton button)
                    button.Checked = (status & UI.Status.Checked) != 0;
            }
            // The parts' handlers run last; their untagged items, such as the log save item, are
            // skipped by the loop above and set there.
            UpdateVersatileMenu(document);
            UpdateUIMore(document);
        }

        /// <summary>
        /// Depth-first, each parent before its children; split buttons' drop-downs are not entered,
        /// so the undo and redo placeholders never get a status.
        /// </summary>
        private static IEnumerable<ToolStripItem> AllItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripDropDownItem dropDown && !(item is ToolStripSplitButton))
                    foreach (ToolStripItem sub in AllItems(dropDown.DropDownItems))
                        yield return sub;
            }
        }

        /// <summary>
        /// The document whose menu is currently built; the initial null matches the no-document
        /// case, so the first idle pass with no document leaves the menu hidden.
        /// </summary>
        private object versatileOwner;

        /// <summary>
        /// The active document's own menu (IExtendMenu) between View and Help.
        /// </summary>
        private void UpdateVersatileMenu(IDocument document)
        {
            // The menu is rebuilt only when the active document changes, not on every idle pass.
            if (document == versatileOwner)
                return;
            versatileOwner = document;
            // The previous document's items are removed before the new document adds its own.
            menuVersatile.DropDownItems.Clear();
            IExtendMenu extend = document as IExtendMenu;
            menuVersatile.Visible = extend != null;
            if (extend != null)
            {
                menuVersatile.Text = extend.GetVersatileMenuText();
                extend.ExtendVersatileMenu(menuVersatile);
            }
        }

        #endregion

        #region Parts that join the main window (MainFrame.*.cs)

        // Each part joins in its own MainFrame.<Part>.cs, in the order the constructor calls them:
        // it adds its menus, tool windows, document kinds and option pages to the lists below.
        partial void JoinInterface();
        partial void JoinLogWindows();
        partial void JoinCurves();
        partial void JoinCanOpen();
        partial void JoinDeviceNet();
        partial void JoinObjectDirectory();
        partial void JoinCommandTrees();
        partial void JoinDeviceNetEds();

        /// <summary>
        /// A tool window and the place it docks to by default.
        /// </summary>
        private readonly List<Tuple<DockContainer, DockState>> toolWindows = new List<Tuple<DockContainer, DockState>>();

        /// <summary>
        /// A kind of document that File Open knows: filter text, extensions (".ccd") and its creator.
        /// </summary>
        private readonly List<Tuple<string, string[], Func<IDocument>>> documentKinds = new List<Tuple<string, string[], Func<IDocument>>>();

        /// <summary>
        /// Factories, called each time the Options dialog opens.
        /// </summary>
        private readonly List<Func<Tuple<string, ApplicationSettings.Options.IOptionsDlgPanel>>> optionPages = new List<Func<Tuple<string, ApplicationSettings.Options.IOptionsDlgPanel>>>();

        /// <summary>
        /// Raised on idle with the active document, so parts can set their menu items.
        /// </summary>
        private event Action<IDocument> UpdatingUI;

        /// <summary>
        /// Raised when a document was closed.
        /// </summary>
        private event Action<IDocument> DocumentClosed;

        /// <summary>
        /// A part's own top-level menu, before the active document's menu and Help.
        /// </summary>
        private void AddMenu(ToolStripMenuItem menu)
        {
            // Each menu goes just before the document's menu, so several part menus keep the order
            // in which they were added.
            mainMenu.Items.Insert(mainMenu.Items.IndexOf(menuVersatile), menu);
        }

        /// <summary>
        /// Hosts a part's tool window, docked to state by default, with its item in the View menu
        /// (text from the resource key).
        /// </summary>
        private DockContainer AddToolWindow(string key, Control control, DockState state)
        {
            // HideOnClose makes closing only hide the window, so its View item can show it again.
            DockContainer container = new DockContainer(control) { Text = StripMnemonic(RM.GetString(key)), HideOnClose = true };
            toolWindows.Add(Tuple.Create(container, state));
            // A window whose default is Hidden opens docked at the bottom when chosen from the
            // View menu.
            menuView.DropDownItems.Insert(menuView.DropDownItems.IndexOf(menuViewProperties) + 1, MenuItem(key, (s, e) => ShowToolWindow(container, state == DockState.Hidden ? DockState.DockBottom : state)));
            return container;
        }

        private IEnumerable<DockContainer> MoreToolWindows()
        {
            return toolWindows.Select(w => w.Item1);
        }

        private void DefaultLayoutMore()
        {
            // Windows whose default is Hidden or Unknown are left closed by the default layout.
            foreach (Tuple<DockContainer, DockState> window in toolWindows)
                if (window.Item2 != DockState.Hidden && window.Item2 != DockState.Unknown)
                    window.Item1.Show(dockPanel, window.Item2);
        }

        private void DocumentClosedMore(IDocument document)
        {
            DocumentClosed?.Invoke(document);
        }

        private void UpdateUIMore(IDocument document)
        {
            UpdatingUI?.Invoke(document);
        }

        private string OpenFilter()
        {
            // For example, a kind ("Name", {".eds", ".edd", ".dcf"}) gives
            // "Name|*.eds;*.edd;*.dcf"; the catch-all "*.*|*.*" follows, and the pairs are joined
            // with "|".
            List<string> filters = documentKinds.Select(k => k.Item1 + "|" + string.Join(";", k.Item2.Select(e => "*" + e))).ToList();
            filters.Add("*.*|*.*");
            return string.Join("|", filters);
        }

        private IDocument CreateDocument(string extension)
        {
            // The first kind listing the extension wins; the comparison is exact, so kinds must
            // list their extensions in lower case to match what OpenFile passes.
            Tuple<string, string[], Func<IDocument>> kind = documentKinds.FirstOrDefault(k => k.Item2.Contains(extension));
            return kind == null ? null : kind.Item3();
        }

        #endregion

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // base runs first and raises FormClosing; then each document is asked in turn, and the
            // first cancel keeps the window open, while documents saved by earlier answers stay
            // saved.
            base.OnFormClosing(e);
            foreach (IDocument document in Documents().ToArray())
            {
                if (!AskSave(document))
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Set once FormClosed has run, so Dispose doesn't raise it a second time.
        /// </summary>
        private bool closed;

        /// <summary>
        /// Mono's Application.Exit (after the crash report) closes and disposes the window without
        /// raising FormClosed, which .NET raises: the parts then save their state and stop their threads here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Raises FormClosed itself when disposal comes without a preceding close.
            if (disposing && !closed)
                OnFormClosed(new FormClosedEventArgs(CloseReason.ApplicationExitCall));
            base.Dispose(disposing);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Set before the handlers run, so a Dispose that follows leaves them alone.
            closed = true;
            Application.Idle -= Application_Idle;
            // The parts' FormClosed handlers write their state into the settings before they are saved.
            base.OnFormClosed(e);
            Settings settings = Settings.Instance;
            settings.openDocuments.Clear();
            // Only documents with a file name are recorded; new unsaved documents are not reopened
            // on the next run.
            settings.openDocuments.AddRange(Documents().Select(d => d.FileName).Where(f => !string.IsNullOrEmpty(f)));
            // Null when no document is active, so nothing is focused on the next start.
            settings.focusedDocument = ActiveDocument()?.FileName;
            try
            {
                // A failed layout write is only logged, so the settings are still saved below.
                dockPanel.SaveAsXml(settings.WindowLayoutConfigFile);
            }
            catch (Exception ex)
            {
                log.Warn("window layout", ex);
            }
            settings.SaveAppSettings();
        }
    }
}
