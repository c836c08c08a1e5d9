/*
 * Runs the main window inside a ProgramDomain and drives its menus as a user would. It checks that
 * Undo and Redo reach a command document, and that Cancel on the save prompt keeps a modified tab
 * open. Each test calls a static scenario method in that domain by name and compares the string it
 * returns. Menu items are found either by localized text, through the program's resource lookup,
 * or by Tag, with submenus searched recursively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SysaTix.CANOpenTree;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace SysaTix.Tests.Commands
{
    public class MainWindowCommandTests
    {
        static string Text(string key)
        {
            // Invokes GetString on the SysaTix.RM type by reflection, so menu items can be matched
            // by the text they display.
            return (string)typeof(MainFrame).Assembly.GetType("SysaTix.RM").GetMethod("GetString").Invoke(null, new object[] { key });
        }

        /// <summary>
        /// Yields each item before its drop-down items, depth first, so that nested menu entries
        /// can be found.
        /// </summary>
        static IEnumerable<ToolStripItem> All(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripMenuItem menu)
                    foreach (ToolStripItem sub in All(menu.DropDownItems))
                        yield return sub;
            }
        }

        static void Click(MainFrame frame, Func<ToolStripItem, bool> which)
        {
            // The menu's state follows the active document when the program is idle.
            Application.RaiseIdle(EventArgs.Empty);
            // First throws if no item matches, which fails the scenario.
            All(frame.MainMenuStrip.Items).First(which).PerformClick();
        }

        // In the main window: File > New > Command, Edit > New Item, then Undo and Redo of
        // the main window act on the document's command stack.
        [Fact]
        public void UndoAndRedoOfTheMainWindowActOnTheCommandDocument()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("newItem 1 0 1", program.Call(typeof(MainWindowCommandTests), nameof(NewItemUndoRedo)));
        }

        static string NewItemUndoRedo()
        {
            MainFrame frame = MainFrame.instance;
            Click(frame, i => i.Text == Text("menu.file.new.Command"));
            CommandTreeControl document = (CommandTreeControl)frame.ActiveDocument();
            CommandTree tree = FindTree(document);

            Click(frame, i => (string)i.Tag == "New Item");
            string result = (tree.CANRootFolder.Items[0].Name == Text("newCommand") ? "newItem " : "other ") + tree.CANRootFolder.Items.Count;
            Click(frame, i => (string)i.Tag == "Undo");
            result += " " + tree.Items.Count;
            Click(frame, i => (string)i.Tag == "Redo");
            result += " " + tree.Items.Count;
            document.Modified = false;
            return result;
        }

        // A modified document's tab closed with Cancel answered on the save prompt stays open
        // with its changes.
        [Fact]
        public void CancelOnTheSavePromptKeepsTheDocumentOpen()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("open modified", program.Call(typeof(MainWindowCommandTests), nameof(CloseTabCancel)));
        }

        static string CloseTabCancel()
        {
            MainFrame frame = MainFrame.instance;
            Click(frame, i => i.Text == Text("menu.file.new.Command"));
            CommandTreeControl document = (CommandTreeControl)frame.ActiveDocument();
            Click(frame, i => (string)i.Tag == "New Item");
            using (var cancel = new Timer { Interval = 100 })
            {
                // Every 100 ms, each modal form that is open, including the save prompt once it
                // appears, gets DialogResult Cancel.
                cancel.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                        form.DialogResult = DialogResult.Cancel;
                };
                cancel.Start();
                // the tab's close button
                ((DockContent)document.Parent).DockHandler.Pane.CloseActiveContent();
                // events delivered later come in
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            }
            // The result is "open" when the document is still the active one and not disposed,
            // with "modified" appended when its changes remain.
            string result = (frame.ActiveDocument() == document && !document.IsDisposed ? "open" : "closed") + (document.Modified ? " modified" : "");
            document.Modified = false;
            return result;
        }

        static CommandTree FindTree(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                // Checks each child control, then searches inside it, depth first; the first
                // CommandTree found is returned, or null if there is none.
                CommandTree tree = c as CommandTree ?? FindTree(c);
                if (tree != null)
                    return tree;
            }
            return null;
        }
    }
}
