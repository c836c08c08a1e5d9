using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ApplicationSettings;
using ControlsBase;
using SysaTix.CANOpenTree;

namespace SysaTix
{
    /// <summary>
    /// CAN command documents (.ccd): File > New, opening and saving, the tool bar and Edit menu
    /// items New Folder, New Item, New Symbol, Delete Item, Send and Stop (enabled by the active
    /// document's UpdateUI); the Commands menu is the document's own (IExtendMenu).
    /// </summary>
    public partial class MainFrame
    {
        /// <summary>
        /// The tree of each open command document.
        /// </summary>
        private readonly Dictionary<CommandTreeControl, CommandTree> commandTrees = new Dictionary<CommandTreeControl, CommandTree>();

        partial void JoinCommandTrees()
        {
            string filter = RM.GetString("saveFilter.cmdTree");
            documentKinds.Add(Tuple.Create(filter.Split('|')[0], new[] { ".ccd" }, (Func<IDocument>)(() => CreateCommandDocument())));

            menuFileNew.DropDownItems.Add(MenuItem("menu.file.new.Command", OnFileNewCommand, "NewFile"));

            menuEdit.DropDownItems.AddRange(new ToolStripItem[]
            {
                new ToolStripSeparator(),
                MenuItem("TTT.newFolder", (s, e) => ActiveCommandDocument()?.OnNewFolder(s, e), "NewFolder", Keys.None, "New Folder"),
                MenuItem("TTT.newCommand", (s, e) => ActiveCommandDocument()?.OnNewCommand(s, e), "NewCommand", Keys.None, "New Item"),
                MenuItem("newSymbol", (s, e) => ActiveCommandDocument()?.OnNewSymbol(s, e), "Tag", Keys.None, "New Symbol"),
                MenuItem("TTT.deleteItem", (s, e) => ActiveCommandDocument()?.OnDelete(s, e), "DelItem", Keys.None, "Delete Item"),
                new ToolStripSeparator(),
                MenuItem("menu.send", OnInterfaceSend, "Send", Keys.None, "Send"),
                MenuItem("menu.stop", OnInterfaceStop, "CycleStopped", Keys.None, "Stop"),
            });

            toolBar.Items.AddRange(new ToolStripItem[]
            {
                new ToolStripSeparator(),
                ToolButton("TTT.newFolder", (s, e) => ActiveCommandDocument()?.OnNewFolder(s, e), "NewFolder", "New Folder"),
                ToolButton("TTT.newCommand", (s, e) => ActiveCommandDocument()?.OnNewCommand(s, e), "NewCommand", "New Item"),
                ToolButton("newSymbol", (s, e) => ActiveCommandDocument()?.OnNewSymbol(s, e), "Tag", "New Symbol"),
                ToolButton("TTT.deleteItem", (s, e) => ActiveCommandDocument()?.OnDelete(s, e), "DelItem", "Delete Item"),
                new ToolStripSeparator(),
                ToolButton("menu.send", OnInterfaceSend, "Send", "Send"),
                ToolButton("menu.stop", OnInterfaceStop, "CycleStopped", "Stop"),
            });

            DocumentClosed += document =>
            {
                CommandTreeControl control = document as CommandTreeControl;
                if (control == null || !commandTrees.Remove(control))
                    return;
                logManager?.Remove(control);
            };
        }

        /// <summary>
        /// A command document: its tree edits with the common property editor and sends through
        /// the active interface; the document gets the frames of the log manager for its curve.
        /// </summary>
        private CommandTreeControl CreateCommandDocument()
        {
            CommandTree tree = new CommandTree(Settings.Instance.ShowASCIIColumn)
            {
                PropertyEditor = CommonWindows.Instance.PropertyEditor,
                CANInterface = InterfaceManager.GetActiveCanInterface(),
                SmallImageList = Images
            };
            CommandTreeControl control = new CommandTreeControl(tree);
            // Load hands the curve's update to the control's thread (BeginInvoke): that needs the
            // handle before the document is hosted.
            control.CreateControl();
            control.Text = StripMnemonic(RM.GetString("menu.file.new.Command"));
            commandTrees.Add(control, tree);
            logManager?.Add(control);
            return control;
        }

        private CommandTreeControl ActiveCommandDocument()
        {
            return ActiveDocument() as CommandTreeControl;
        }

        private void OnFileNewCommand(object sender, EventArgs e)
        {
            CommandTreeControl control = CreateCommandDocument();
            AddDocument(control);
            Activate(control);
        }

        /// <summary>
        /// Sends the selected commands of the active command document.
        /// </summary>
        public void OnInterfaceSend(object sender, EventArgs e)
        {
            ActiveCommandDocument()?.Send();
        }

        /// <summary>
        /// Stops the cyclic sending and the send actions of the selected commands.
        /// </summary>
        private void OnInterfaceStop(object sender, EventArgs e)
        {
            CommandTreeControl control = ActiveCommandDocument();
            if (control != null && commandTrees.TryGetValue(control, out CommandTree tree))
                tree.Stop();
        }
    }
}
