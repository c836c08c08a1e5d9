/*
 * Drives EDS/DCF documents in the program's main window from inside a ProgramDomain. Each fact
 * calls Run, which starts a fresh domain and invokes one static body by name. Bodies open sample
 * files that Temp writes from the Eds text, then work the menus, property editor, object database
 * browser and SDO handlers, reaching private handlers through Call's walk up the base types.
 * Dialogs starts a timer that answers the modal forms an action opens; the using around each body
 * disposes it. Idle is raised before menu items are clicked or checked so their enabled state is
 * current.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ControlsBase;
using Eds.CODB;
using Eds.ObjDir;
using SysaTix.CODB;
using SysaTix.ObjDir;
using Xunit;

namespace SysaTix.Tests.ObjDir
{
    /// <summary>
    /// CANopen EDS/DCF documents in the main window.
    /// </summary>
    public class ObjDirDocumentTests
    {
        /// <summary>
        /// Sample document shared with other test classes: two mandatory objects, 0x2000 and 0x2001
        /// as plain entries, and 0x2100 as an array with subindexes 0 and 1. There is no 0x1018,
        /// which the checker reports as missing.
        /// </summary>
        internal const string Eds =
@"[FileInfo]
FileName=node.eds
FileVersion=1
FileRevision=0
EDSVersion=4.0
Description=Test node
CreationTime=09:30AM
CreationDate=01-15-2021
CreatedBy=Tester
ModificationTime=02:15PM
ModificationDate=02-16-2021
ModifiedBy=Tester

[DeviceInfo]
VendorName=Test Vendor
VendorNumber=0x1A2
ProductName=Test Node
ProductNumber=7
RevisionNumber=1
OrderCode=TN-1
BaudRate_250=1

[MandatoryObjects]
SupportedObjects=2
1=0x1000
2=0x1001

[1000]
ParameterName=Device type
ObjectType=0x7
DataType=0x0007
AccessType=ro
DefaultValue=0x191

[1001]
ParameterName=Error register
ObjectType=0x7
DataType=0x0005
AccessType=ro
DefaultValue=0

[ManufacturerObjects]
SupportedObjects=3
1=0x2000
2=0x2001
3=0x2100

[2000]
ParameterName=Speed
ObjectType=0x7
DataType=0x0005
AccessType=rw
DefaultValue=300

[2001]
ParameterName=Label
ObjectType=0x7
DataType=0x0009
AccessType=rw

[2100]
ParameterName=Limits
ObjectType=0x8
SubNumber=2

[2100sub0]
ParameterName=Number of entries
ObjectType=0x7
DataType=0x0005
AccessType=ro
DefaultValue=1

[2100sub1]
ParameterName=Limit 1
ObjectType=0x7
DataType=0x0006
AccessType=rw
DefaultValue=10
";

        internal static string Temp(string name, string text = null)
        {
            // All files share one folder under the temp path and keep fixed names, so each run
            // overwrites the last one's files.
            string folder = Path.Combine(Path.GetTempPath(), "sysatix-objdir");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            // With no text, only the path is returned and any file there is left as it is; Save
            // writes it later.
            if (text != null)
                File.WriteAllText(file, text);
            return file;
        }

        internal static ToolStripMenuItem Item(ToolStripItemCollection items, string text)
        {
            // Matches the first item whose text, with & accelerator marks removed, contains the
            // given words.
            return items.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "").Contains(text));
        }

        internal static object Call(object target, string method, params object[] args)
        {
            // Each type in the chain is searched with DeclaredOnly, because GetMethod does not
            // return private methods declared in a base class. The most derived declaration wins,
            // and a name found nowhere throws MissingMethodException.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo m = type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m != null)
                    return m.Invoke(target, args);
            }
            throw new MissingMethodException(method);
        }

        internal static ObjDirWindow Open(string file)
        {
            // Opens the file the way the main frame does, then fetches the document it registered
            // under that path.
            MainFrame.instance.OpenFile(file);
            return (ObjDirWindow)MainFrame.instance.GetDocument(file);
        }

        /// <summary>
        /// Closes a document without the save prompt.
        /// </summary>
        static void Close(ObjDirWindow window)
        {
            // Clearing Modified first keeps the close from asking to save.
            window.Modified = false;
            MainFrame.instance.Close(window);
        }

        static object Run(string body, params object[] args)
        {
            // The body runs in a fresh program domain, disposed afterwards; its return value comes
            // back to the fact.
            using (var program = new ProgramDomain())
                return program.Call(typeof(ObjDirDocumentTests), body, args);
        }

        static ushort[] Indexes(ObjDirWindow window)
        {
            // Object indexes in the directory's own order, so comparisons check order too.
            return window.ObjDirTree.ObjectDirectory.Objects.Cast<ObjectInfo>().Select(o => o.ObjectID).ToArray();
        }

        // File > New gives an EDS with the profile's mandatory objects; saved and opened
        // again it is the same, but for the empty OrderCode, which reads back as its default 0.
        [Fact]
        public void NewEdsHoldsTheMandatoryObjectsAndComesBackEqual()
        {
            Run(nameof(NewSaveReopen));
        }

        static void NewSaveReopen()
        {
            MainFrame frame = MainFrame.instance;
            // The index range only matters to the export form; here the timer closes whatever
            // message boxes the actions raise.
            using (Dialogs("0", "0"))
            {
                ToolStripMenuItem fileNew = Item(((ToolStripMenuItem)frame.MainMenuStrip.Items[0]).DropDownItems, "New");
                Item(fileNew.DropDownItems, "EDS/DCF").PerformClick();
                ObjDirWindow window = (ObjDirWindow)frame.ActiveDocument();
                // A new document starts with 0x1000, 0x1001 and 0x1018, five items under 0x1018,
                // and counts as modified until saved.
                Assert.Equal(new ushort[] { 0x1000, 0x1001, 0x1018 }, Indexes(window));
                Assert.Equal(5, window.ObjDirTree.ObjectDirectory.FindObject(0x1018).Items.Count);
                Assert.True(window.Modified);

                string file = Temp("new.eds"), again = Temp("again.eds");
                Assert.True(window.Save(file));
                // Close returns true here, as the document was just saved.
                Assert.True(frame.Close(window));
                window = Open(file);
                // File > Save As is there for a document saved and unchanged
                Application.RaiseIdle(EventArgs.Empty);
                Assert.True(Item(((ToolStripMenuItem)frame.MainMenuStrip.Items[0]).DropDownItems, "Save as").Enabled);
                Assert.True(window.Save(again));
                // The first file has an empty OrderCode line, which reads 0 after one load and
                // save. Only that line is patched before the two files' texts are compared.
                Assert.Equal(File.ReadAllText(file).Replace("OrderCode=\r\n", "OrderCode=0\r\n"), File.ReadAllText(again));
                Close(window);
            }
        }

        // An opened EDS is a tree whose objects and subindexes show their value, limits and
        // flags in the property editor; an object's name edited there is undone and redone from
        // the Edit menu.
        [Fact]
        public void PropertyEditIsUndoneAndRedone()
        {
            Run(nameof(EditUndoRedo));
        }

        static void EditUndoRedo()
        {
            MainFrame frame = MainFrame.instance;
            using (Dialogs("0", "0"))
            {
                ObjDirWindow window = Open(Temp("edit.eds", Eds));
                SysaTix.ObjDir.ObjectItem item = window.ObjDirTree.GetObjectItem(0x2000, true);
                Assert.Equal("2000 - Speed", item.Text);

                // the property editor shows an object's and a subindex's value, limits and flags
                var editor = (PropertyEditorControl)CommonWindows.Instance.PropertyEditor;
                // Both an object item and the item of subindex 1 of 0x2100 are checked.
                foreach (ListViewItem selected in new ListViewItem[] { item, window.ObjDirTree.GetObjectItem(0x2100, true).GetSubindexItem(1, true) })
                {
                    window.ObjDirTree.Focus();
                    window.ObjDirTree.SingleSelect(selected.Index);
                    foreach (string row in new[] { "Value", "Low limit", "High limit", "Flags" })
                    {
                        editor.Select(row);
                        // Value, Low limit and High limit sit under the Value category and Flags
                        // under its own. The label is trimmed before comparing.
                        Assert.Equal(row == "Flags" ? "Flags" : "Value", editor.ParentGridItem?.Label.Trim());
                    }
                }

                // Sets Name through its TypeDescriptor, as the property grid does; the tree item's
                // text follows at once and the document becomes modified.
                TypeDescriptor.GetProperties(item.Property)["Name"].SetValue(item.Property, "Set speed");
                Assert.Equal("2000 - Set speed", item.Text);
                Assert.True(window.Modified);

                ToolStripItemCollection edit = ((ToolStripMenuItem)frame.MainMenuStrip.Items[1]).DropDownItems;
                // the menu items are enabled on idle
                Application.RaiseIdle(EventArgs.Empty);
                // Edit menu items are found by Tag. Undo puts back the old ParameterName and the
                // tree text, checked on the item looked up again.
                edit.Cast<ToolStripItem>().First(i => (string)i.Tag == "Undo").PerformClick();
                Assert.Equal("Speed", window.ObjDirTree.ObjectDirectory.FindObject(0x2000).ParameterName);
                Assert.Equal("2000 - Speed", window.ObjDirTree.GetObjectItem(0x2000, true).Text);
                // Idle is raised again so Redo is enabled after the undo.
                Application.RaiseIdle(EventArgs.Empty);
                edit.Cast<ToolStripItem>().First(i => (string)i.Tag == "Redo").PerformClick();
                Assert.Equal("Set speed", window.ObjDirTree.ObjectDirectory.FindObject(0x2000).ParameterName);
                Close(window);
            }
        }

        // A file that cannot be read (held locked) leaves an empty document naming no file, so
        // File > Save asks for a name and the file keeps its contents.
        [Fact]
        public void FailedLoadIsNotSavedOverTheFile()
        {
            Run(nameof(FailedLoadSave));
        }

        static void FailedLoadSave()
        {
            string file = Temp("locked.eds", Eds);
            using (Dialogs("0", "0"))
            {
                // The window comes from the frame's private factory and is loaded directly rather
                // than through OpenFile.
                var window = (ObjDirWindow)Call(MainFrame.instance, "CreateObjDirWindow");
                // Opening the file with FileShare.None makes Load fail and return false while the
                // stream is held.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.False(window.Load(file));
                Call(MainFrame.instance, "Save", window, false);
                // After the failed load the save must leave the file untouched: its text still
                // equals Eds exactly.
                Assert.Equal(Eds, File.ReadAllText(file));
                // Disposed here rather than closed through the frame.
                window.Dispose();
            }
        }

        // Edit > New Item and Delete Item add and delete a subindex; objects copied from the
        // Edit menu paste into the same and into a second document; closing a document clears
        // the property editor.
        [Fact]
        public void EditMenuItemsActOnTheEdsDocument()
        {
            Run(nameof(EditMenuItems));
        }

        static void EditMenuItems()
        {
            MainFrame frame = MainFrame.instance;
            ToolStripItemCollection edit = ((ToolStripMenuItem)frame.MainMenuStrip.Items[1]).DropDownItems;
            // Focuses the tree and selects the given item; null keeps the current selection. Idle
            // is raised so the item's Enabled state is current before it is found by Tag and
            // clicked.
            Action<ObjDirWindow, ListViewItem, string> click = (window, selected, tag) =>
            {
                window.ObjDirTree.Focus();
                if (selected != null)
                    window.ObjDirTree.SingleSelect(selected.Index);
                Application.RaiseIdle(EventArgs.Empty);
                edit.Cast<ToolStripItem>().First(i => (string)i.Tag == tag).PerformClick();
            };
            using (Dialogs("0", "0"))
            {
                ObjDirWindow first = Open(Temp("first.eds", Eds)), second = Open(Temp("second.eds", Eds));
                Func<ObjDirWindow, ushort, Eds.ObjDir.ObjectInfo> find = (window, index) => window.ObjDirTree.ObjectDirectory.FindObject(index);

                // New Item on 0x2100 adds a third subindex. The following Delete Item, given no
                // selection, brings the count back to two.
                click(second, second.ObjDirTree.GetObjectItem(0x2100, true), "New Item");
                Assert.Equal(3, find(second, 0x2100).Items.Count);
                click(second, null, "Delete Item");
                Assert.Equal(2, find(second, 0x2100).Items.Count);

                // 0x2001 is copied, deleted and pasted back here; the same copy is later pasted
                // into the first document after 0x2001 is deleted there.
                click(second, second.ObjDirTree.GetObjectItem(0x2001, true), "&Copy");
                click(second, null, "Delete Item");
                Assert.Null(find(second, 0x2001));
                click(second, null, "&Paste");
                Assert.Equal("Label", find(second, 0x2001)?.ParameterName);

                // Activate makes first the active document before its Edit actions.
                frame.Activate(first);
                click(first, first.ObjDirTree.GetObjectItem(0x2001, true), "Delete Item");
                Assert.Null(find(first, 0x2001));
                click(first, null, "&Paste");
                Assert.Equal("Label", find(first, 0x2001)?.ParameterName);

                PropertyGrid grid = ((Control)CommonWindows.Instance.PropertyEditor).Controls.OfType<PropertyGrid>().Single();
                // The property grid shows the selection before the close and must be empty after
                // it.
                Assert.NotNull(grid.SelectedObject);
                Close(first);
                Assert.Null(grid.SelectedObject);
                Close(second);
            }
        }

        // Objects of the object database come in by Enter in the browser and by a drop on
        // the tree, with their subindexes; one undo takes an import back.
        [Fact]
        public void CodbObjectsAreImportedByEnterAndByDrop()
        {
            Run(nameof(ImportFromCodb));
        }

        static void ImportFromCodb()
        {
            using (Dialogs("0", "0"))
            {
                ObjDirWindow window = Open(Temp("import.eds", Eds));
                // The object database browser is a child control of the document window; entry
                // finds its row by object ID.
                CODBBrowser browser = window.Controls.OfType<CODBBrowser>().Single();
                Func<ushort, SysaTix.CODB.ObjectItem> entry = id => browser.Items.Cast<ListViewItem>().OfType<SysaTix.CODB.ObjectItem>().First(i => i.ObjectEntry.ObjectID == id);

                browser.SingleSelect(entry(0x1017).Index);
                // Enter in the browser imports the selected entry.
                Call(browser, "KeyPressed", Keys.Return);
                Assert.NotNull(window.ObjDirTree.ObjectDirectory.FindObject(0x1017));

                // The drop carries a CODBDataObject under its own format name, with the 0x1010
                // entry and no separate subindex entries. The import still brings in both of its
                // items.
                var data = new DataObject(CODBDataObject.Format.Name, new CODBDataObject(new[] { entry(0x1010).ObjectEntry }, new ImportSubindexEntry[0]));
                Call(window.ObjDirTree, "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.Equal(2, window.ObjDirTree.ObjectDirectory.FindObject(0x1010).Items.Count);

                // Undo(1) takes back only the last import, the dropped 0x1010, and leaves 0x1017.
                window.Undo(1);
                Assert.Null(window.ObjDirTree.ObjectDirectory.FindObject(0x1010));
                Assert.NotNull(window.ObjDirTree.ObjectDirectory.FindObject(0x1017));
                Close(window);
            }
        }

        internal static Control Find(Control parent, string name)
        {
            // Depth-first by Name, each control before its children; the first match wins, and
            // null means none.
            foreach (Control c in parent.Controls)
            {
                if (c.Name == name)
                    return c;
                Control inner = Find(c, name);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        /// <summary>
        /// Answers the modal dialogs: message boxes are closed, the export form gets the index
        /// range (and Export all), the output form is closed once it is done, the SDO dialogs get
        /// node 5, 1500 and a text.
        /// </summary>
        internal static Timer Dialogs(string start, string end, bool exportAll = false)
        {
            // Ticks every 100 ms on the UI thread, including while a modal loop runs. OpenForms is
            // copied with ToArray because closing forms changes it during the loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    if (form is SysaTix.ObjDir.SelveRelODConverter.ODExportForm)
                    {
                        // Fills the range fields and the Export all box, then clicks Export.
                        Find(form, "idxStart").Text = start;
                        Find(form, "idxEnd").Text = end;
                        ((CheckBox)Find(form, "exportAll")).Checked = exportAll;
                        ((Button)Find(form, "button_ODExport")).PerformClick();
                    }
                    else if (form is SysaTix.ObjDir.SDOAccess.SDOConfigDlg)
                    {
                        // The node number comes from SdoNode.Node, so the dialog addresses the
                        // test's node.
                        Find(form, "nodeNumberEdit").Text = SdoNode.Node.ToString();
                        ((Button)Find(form, "OKButton")).PerformClick();
                    }
                    else if (form is SysaTix.ObjDir.SDOAccess.SDOWriteValue)
                    {
                        // Decimal 1500 is 0x05DC, which goes out as DC 05, as SdoReadWrite checks.
                        Find(form, "decimalTextBox").Text = "1500";
                        ((Button)Find(form, "OKButton")).PerformClick();
                    }
                    else if (form is SysaTix.ObjDir.SDOAccess.SdoWriteString)
                    {
                        ((SysaTix.ObjDir.SDOAccess.SdoWriteString)form).Message = "written over SDO by SysaTix";
                        // Setting DialogResult on a modal form closes it with OK.
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (form is GenerateOutputForm)
                    {
                        Button close = (Button)Find(form, "buttonClose");
                        // The output form is only clicked once its button is enabled and reads
                        // Close; earlier ticks leave it alone.
                        if (close.Enabled && close.Text == "Close")
                            close.PerformClick();
                    }
                    else
                        form.Close();
                }
            };
            timer.Start();
            // The caller disposes the returned timer, usually with using, which stops it.
            return timer;
        }

        internal static ToolStripMenuItem EdsMenu(string text)
        {
            // the active document's menu comes on idle, the state of its items on every idle after
            Application.RaiseIdle(EventArgs.Empty);
            Application.RaiseIdle(EventArgs.Empty);
            // The EDS menu is found by its exact text with the & marker, then the item within it
            // by Item.
            ToolStripMenuItem eds = MainFrame.instance.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "E&DS");
            return Item(eds.DropDownItems, text);
        }

        // Check EDS runs the checker on the document; its finding is a message whose
        // double-click selects the object.
        [Fact]
        public void CheckEdsMessageOpensTheObject()
        {
            Run(nameof(CheckAndOpenFinding));
        }

        static void CheckAndOpenFinding()
        {
            // installed like the program's checker, in the user's application data folder
            string checker = Path.Combine(Application.UserAppDataPath, "CANchkEDS");
            Directory.CreateDirectory(checker);
            // The checker is copied from the test's base directory, overwriting an older copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CANchkEDS.exe"), Path.Combine(checker, "CANchkEDS.exe"), true);
            using (Dialogs("0", "0"))
            {
                ObjDirWindow window = Open(Temp("check.eds", Eds));
                EdsMenu("Check EDS").PerformClick();

                MessageWindow messages = (MessageWindow)CommonWindows.Instance.MessageWindow;
                // Messages are matched on their last column. Exactly one names [2000], and it must
                // mention DefaultValue 300.
                ListViewItem finding = messages.Items.Cast<ListViewItem>().Single(i => i.SubItems[i.SubItems.Count - 1].Text.Contains("[2000]"));
                Assert.Contains("DefaultValue 300", finding.SubItems[finding.SubItems.Count - 1].Text);
                // The sample lacks 0x1018, so that finding is expected too.
                Assert.Contains(messages.Items.Cast<ListViewItem>(), i => i.SubItems[i.SubItems.Count - 1].Text.Contains("[1018] mandatory object missing"));
                messages.SingleSelect(finding.Index);
                // The double-click handler is called directly with the finding and must select
                // object 0x2000 in the tree.
                Call(messages, "OnItemDblHit", finding);
                Assert.Equal("2000 - Speed", window.ObjDirTree.SelectedItems.Cast<ListViewItem>().Single().Text);
                Close(window);
            }
        }

        // Generate output writes the EDS, the HTML documentation, the C header and the C
        // table of the index range given, or of every object with Export all.
        [Fact]
        public void OutputFilesHoldTheIndexRange()
        {
            string file = Temp("out.edd", Eds);
            // Outputs take their names from the .edd source; old ones are deleted so each check
            // reads files from this run.
            foreach (string extension in new[] { ".eds", ".html", ".h", ".c" })
                File.Delete(Path.ChangeExtension(file, extension));
            Run(nameof(GenerateOutput), file, false);
            string eds = File.ReadAllText(Path.ChangeExtension(file, ".eds"));
            // Only the range 0x2000 to 0x2FFF typed by GenerateOutput is exported. The EDS lists
            // the three manufacturer objects and no 0x1000.
            Assert.Contains("[ManufacturerObjects]\r\nSupportedObjects=3\r\n1=0x2000\r\n2=0x2001\r\n3=0x2100", eds);
            Assert.DoesNotContain("[1000]", eds);
            string html = File.ReadAllText(Path.ChangeExtension(file, ".html"));
            Assert.Contains("<td>Speed</td><td>VAR</td><td>0x5</td><td>RW</td><td>300</td>", html);
            Assert.Contains("<td>Limit 1</td>", html);
            Assert.DoesNotContain("Device type", html);
            Assert.Contains("#define OD_2100 0x2100", File.ReadAllText(Path.ChangeExtension(file, ".h")));
            string[] table = File.ReadAllLines(Path.ChangeExtension(file, ".c"));
            // The C table has four lines for this range, the last one for 0x2100.
            Assert.Equal(4, table.Length);
            Assert.StartsWith("{0x2100,\t0x2100,\t0x01,\t0x01,\tCO_OBD_ATTR_RW|CO_OBD_ATTR_NUM_VAL|CO_OBD_ATTR_ARRAY,\t2 ", table[3]);

            // Export all writes every object of the document, whatever range is typed
            Run(nameof(GenerateOutput), file, true);
            // With Export all the mandatory objects are written too.
            Assert.Contains("[MandatoryObjects]\r\nSupportedObjects=2\r\n1=0x1000\r\n2=0x1001", File.ReadAllText(Path.ChangeExtension(file, ".eds")));
            Assert.Contains("<td>Device type</td>", File.ReadAllText(Path.ChangeExtension(file, ".html")));
            Assert.Contains("#define OD_1001 0x1001", File.ReadAllText(Path.ChangeExtension(file, ".h")));
            table = File.ReadAllLines(Path.ChangeExtension(file, ".c"));
            // With every object the table has six lines, starting with 0x1000.
            Assert.Equal(6, table.Length);
            Assert.StartsWith("{0x1000,", table[0]);
        }

        static void GenerateOutput(string file, bool exportAll)
        {
            // Dialogs answers the export form with this range and the Export all choice.
            using (Dialogs("2000", "2FFF", exportAll))
            {
                ObjDirWindow window = Open(file);
                EdsMenu("Generate output").PerformClick();
                Close(window);
            }
        }

        // SDO read and write of the tree's entries through the active interface, expedited
        // (up to 4 bytes) and segmented; the values show in the message window.
        [Fact]
        public void SdoReadAndWriteShowTheValues()
        {
            Run(nameof(SdoReadWrite));
        }

        static void SdoReadWrite()
        {
            // Passed to SetCanInterface below. Its Values are keyed by index × 0x100 + subindex,
            // e.g. 0x100000 for 0x1000 sub 0 and 0x210001 for 0x2100 sub 1.
            var node = new SdoNode { Online = true };
            // Four bytes, low byte first, read back as 0x00000191, the sample's device type
            // default.
            node.Values[0x100000] = new byte[] { 0x91, 0x01, 0x00, 0x00 };
            using (Dialogs("0", "0"))
            {
                var manager = (CanInterfaceManager)CanInterfaceManager.Instance;
                manager.SetCanInterface(node);
                ObjDirWindow window = Open(Temp("sdo.eds", Eds));
                MessageWindow messages = (MessageWindow)CommonWindows.Instance.MessageWindow;
                // shown checks the last column of every message.
                Func<string, bool> shown = text => messages.Items.Cast<ListViewItem>().Any(i => i.SubItems[i.SubItems.Count - 1].Text.Contains(text));
                Action<ListViewItem, string, string> sdo = (item, action, text) =>
                {
                    window.ObjDirTree.SingleSelect(item.Index);
                    Call(window.ObjDirTree, action, window.ObjDirTree, EventArgs.Empty);
                    // Waits up to 300 × 10 ms, about 3 s, pumping messages. The assertion then
                    // lists all messages, to show what came instead.
                    for (int i = 0; i < 300 && !shown(text); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                    Assert.True(shown(text), string.Join("\n", messages.Items.Cast<ListViewItem>().Select(i => i.SubItems[i.SubItems.Count - 1].Text)));
                };
                try
                {
                    // Four bytes fit an expedited transfer.
                    sdo(window.ObjDirTree.GetObjectItem(0x1000, true), "OnSDORead", "0x00000191");
                    // an 8-bit entry is shown like the wider ones, with no save to a file waiting
                    node.Values[0x100100] = new byte[] { 0x2A };
                    sdo(window.ObjDirTree.GetObjectItem(0x1001, true), "OnSDORead", "0x2A");
                    // After the 8-bit read, no saveData is left pending in the read thread.
                    Assert.Null(typeof(CanAccess.SDOReadThread).GetField("saveData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                    SysaTix.ObjDir.ObjectItem limits = window.ObjDirTree.GetObjectItem(0x2100, true);
                    // Writing 1500 sends DC 05, low byte first, and reading it back shows 0x05DC.
                    sdo(limits.GetSubindexItem(1, true), "OnSDOWrite", "DC 05");
                    Assert.Equal(new byte[] { 0xDC, 0x05 }, node.Values[0x210001]);
                    sdo(limits.GetSubindexItem(1, true), "OnSDORead", "0x05DC");
                    // The string has 27 characters, more than the four an expedited transfer
                    // holds, so 27 bytes go out in segments.
                    sdo(window.ObjDirTree.GetObjectItem(0x2001, true), "OnSDOWrite", "27 bytes written");
                    Assert.Equal("written over SDO by SysaTix", System.Text.Encoding.ASCII.GetString(node.Values[0x200100]));
                    node.Values[0x200100] = System.Text.Encoding.ASCII.GetBytes("read back over SDO segments");
                    // The 27-byte value is read back in segments and shown quoted.
                    sdo(window.ObjDirTree.GetObjectItem(0x2001, true), "OnSDORead", "\"read back over SDO segments\"");
                }
                finally
                {
                    // The interface is unset even if an assertion fails; the window close after
                    // this runs only when all passed.
                    manager.SetCanInterface(null);
                }
                Close(window);
            }
        }
    }
}
