using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ApplicationSettings;
using ControlsBase;
using DeviceNetEdsEditor;
using Eds.DeviceNet;
using Xunit;

namespace SysaTix.Tests.DeviceNetEds
{
    // Through the program: each test runs SysaTix in a ProgramDomain and its steps on the UI thread.
    public class EdsEditorTests
    {
        /// <summary>
        /// A pool with no files and no cache, so each test starts from what it saves itself.
        /// </summary>
        internal static void EmptyPool()
        {
            Pool.Reset();
            string dir = Path.GetDirectoryName(typeof(Pool).Assembly.Location);
            foreach (string folder in new[] { Settings.Instance.ModularEdsPoolLocation, Settings.Instance.LinearEdsPoolLocation })
                if (Directory.Exists(Path.Combine(dir, folder)))
                    Directory.Delete(Path.Combine(dir, folder), true);
            File.Delete(EdsCache.DBName);
        }

        /// <summary>
        /// Lets the program put its main window on the screen before the steps dock documents in it.
        /// </summary>
        internal static void Settle()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
        }

        internal static string Text(Type part, string key)
        {
            return (string)part.Assembly.GetType(part.Namespace + ".RM").GetMethod("GetString").Invoke(null, new object[] { key });
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static ToolStripMenuItem Menu(ToolStripItemCollection items, string key)
        {
            return items.OfType<ToolStripMenuItem>().First(i => i.Text == Text(typeof(MainFrame), key));
        }

        /// <summary>
        /// File > New > item, picking the first vendor in the vendor dialog.
        /// </summary>
        internal static IDocument New(string key)
        {
            MainFrame frame = MainFrame.instance;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    SelectVendorDlg dialog = Application.OpenForms.OfType<SelectVendorDlg>().FirstOrDefault();
                    if (dialog == null)
                        return;
                    // OK is enabled on idle once a vendor is selected.
                    Field<ListBox>(dialog, "vendorListBox").SelectedIndex = 0;
                    if (!Field<Button>(dialog, "okButton").Enabled)
                        return;
                    timer.Stop();
                    Field<Button>(dialog, "okButton").PerformClick();
                };
                timer.Start();
                Menu(Menu(frame.MainMenuStrip.Items, "menu.file").DropDownItems, "menu.file.new").DropDownItems
                    .OfType<ToolStripMenuItem>().First(i => i.Text == Text(typeof(MainFrame), key)).PerformClick();
            }
            Settle(); // the new document is laid out before its trees are worked
            return frame.ActiveDocument();
        }

        static void Click(EdsWindow window, string toolBar, EdsWindow.Icon icon)
        {
            ToolBar bar = Field<ToolBar>(window, toolBar);
            ToolBarButton button = bar.Buttons.Cast<ToolBarButton>().First(b => b.ImageIndex == (int)icon);
            typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(button) });
        }

        /// <summary>
        /// The item reached through the texts' beginnings, expanding the items on the way.
        /// </summary>
        static TreeListViewItem Item(TreeListView tree, params string[] path)
        {
            TreeListViewItemCollection items = tree.Items;
            TreeListViewItem item = null;
            foreach (string text in path)
            {
                item = items.Cast<TreeListViewItem>().First(i => i.Text.StartsWith(text));
                item.Expand();
                items = item.Items;
            }
            return item;
        }

        /// <summary>
        /// What the property editor does with an edited row.
        /// </summary>
        static void Set(TreeListViewItem item, string key, object value)
        {
            CanPropertyBag bag = ((IHaveProperties)item).Property;
            TypeDescriptor.GetProperties(bag)[Text(typeof(EdsWindow), key)].SetValue(bag, value);
        }

        // A vendor's rack, module and linear file are made in the editor, edited in the property editor,
        // copied and pasted, saved into the pool and come back the same in a new editor.
        [Fact]
        public void RackAndModuleAreEditedSavedIntoThePoolAndReopened()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(EdsEditorTests), nameof(EditSaveReopen));
        }

        static void EditSaveReopen()
        {
            Settle();
            EmptyPool();
            MainFrame frame = MainFrame.instance;
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            Assert.Equal(DocumentType.DeviceNetEdsEditor, window.Type);
            TreeListView edsTree = Field<TreeListView>(window, "edsTree");
            ModuleTree moduleTree = Field<ModuleTree>(window, "moduleTree");

            Click(window, "toolBar2", EdsWindow.Icon.NewRack);
            Set(Item(edsTree, "Device"), "properties.productName", "Rack A");
            Click(window, "toolBar1", EdsWindow.Icon.Param);
            TreeListViewItem param = Item(edsTree, "Params", "Param", "1 -");
            Set(param, "properties.name", "Speed");
            Set(param, "properties.helpString", "Drive speed");
            Set(param, "properties.maximumValue", "2");
            Set(param, "properties.enum", "0=\"Stop\" 1=\"Slow\" 2=\"Fast\"");
            Click(window, "toolBar1", EdsWindow.Icon.Group);
            Set(Item(edsTree, "Groups", "0 -"), "properties.name", "Setup");
            Click(window, "toolBar1", EdsWindow.Icon.Assem);
            Set(Item(edsTree, "Assemblies", "Assem", "1 -"), "properties.name", "Status");
            Assert.True(window.Modified);
            Assert.Equal("Rack A", moduleTree.Items[0].Text);

            Item(edsTree, "Params", "Param", "1 - Speed").Selected = true;
            window.EditCopy();
            moduleTree.SingleSelect(0);
            Click(window, "toolBar2", EdsWindow.Icon.NewModule);
            window.EditPaste();
            Assert.NotNull(Item(edsTree, "Params", "Param", "1 - Speed"));
            // The new module keeps its default key, which must not be the new rack's. A new linear
            // file goes into the collapsed linear folder and is selected there.
            TreeListViewItem linearFolder = moduleTree.Items[moduleTree.Items.Count - 1];
            Assert.False(linearFolder.IsExpanded);
            Click(window, "toolBar2", EdsWindow.Icon.NewLinear);
            Assert.Same(linearFolder.Items[0], moduleTree.SelectedItems[0]);
            Click(window, "toolBar1", EdsWindow.Icon.Param);
            Set(Item(edsTree, "Param", "1 -"), "properties.name", "Torque"); // no help text

            Application.RaiseIdle(EventArgs.Empty); // the menu's state follows the document on idle
            Menu(Menu(frame.MainMenuStrip.Items, "menu.file").DropDownItems, "menu.file.Save").PerformClick();
            Assert.False(window.Modified);
            string rack = window.EditorPrj.GetRacks()[0].Eds.SaveText();
            string module = window.EditorPrj.GetAllModules()[0].Eds.SaveText();
            Assert.Contains("Enum1", rack);
            Assert.Contains("\"Setup\"", rack);
            Assert.Contains("\"Status\"", rack);
            string linear = window.EditorPrj.GetLinear()[0].Eds.SaveText();
            Assert.Contains("\"Torque\"", linear);

            MessageWindow messages = (MessageWindow)CommonWindows.Instance.MessageWindow;
            messages.ClearAllMessages();
            Pool.Reset();
            EdsWindow reopened = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            Assert.NotSame(window, reopened);
            EdsEditorPrj.Rack[] racks = reopened.EditorPrj.GetRacks();
            Assert.Single(racks);
            Assert.Equal(rack, racks[0].Eds.SaveText());
            Assert.Equal(module, reopened.EditorPrj.GetModules(racks[0]).Single().Eds.SaveText());
            Assert.Equal(linear, reopened.EditorPrj.GetLinear().Single().Eds.SaveText());
            Assert.Empty(messages.Items); // the files read back without errors
        }

        // A multi-line comment edited in the property editor reads back with the line breaks typed.
        [Fact]
        public void MultiLineCommentsReadBackAsTyped()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(EdsEditorTests), nameof(EditComments));
        }

        static void EditComments()
        {
            Settle();
            EmptyPool();
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            TreeListView edsTree = Field<TreeListView>(window, "edsTree");
            Click(window, "toolBar2", EdsWindow.Icon.NewRack);
            foreach (string item in new[] { "File", "Device", "Modular" })
            {
                Set(Item(edsTree, item), "properties.comment", "first\r\nsecond");
                CanPropertyBag bag = ((IHaveProperties)Item(edsTree, item)).Property;
                Assert.Equal("first\r\nsecond", TypeDescriptor.GetProperties(bag)[Text(typeof(EdsWindow), "properties.comment")].GetValue(bag));
            }
        }

        // A typed member reference that starts like a parameter but has no number is taken as typed.
        [Fact]
        public void TypedMemberReferenceWithoutNumberIsKept()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("ParamA", program.Call(typeof(EdsEditorTests), nameof(TypeMemberReference)));
        }

        static string TypeMemberReference()
        {
            Settle();
            EmptyPool();
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            TreeListView edsTree = Field<TreeListView>(window, "edsTree");
            Click(window, "toolBar2", EdsWindow.Icon.NewRack);
            Click(window, "toolBar1", EdsWindow.Icon.Assem);
            TreeListViewItem assem = Item(edsTree, "Assemblies", "Assem", "1 -");
            edsTree.FocusedItem = assem;
            Click(window, "toolBar1", EdsWindow.Icon.AssemMember);
            TreeListViewItem member = assem.Items[0];
            Set(member, "properties.reference", "ParamA");
            CanPropertyBag bag = ((IHaveProperties)member).Property;
            return (string)TypeDescriptor.GetProperties(bag)[Text(typeof(EdsWindow), "properties.reference")].GetValue(bag);
        }

        // A connection kind enabled in the I/O section's property editor gets its own bit in its type mask.
        [Fact]
        public void EnabledConnectionKindsGetTheirOwnTypeMaskBit()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("4 8 16", program.Call(typeof(EdsEditorTests), nameof(EnableConnections)));
        }

        static string EnableConnections()
        {
            Settle();
            EmptyPool();
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            Click(window, "toolBar2", EdsWindow.Icon.NewLinear);
            Click(window, "toolBar1", EdsWindow.Icon.IoInfo);
            TreeListViewItem folder = Item(Field<TreeListView>(window, "edsTree"), "IO-Infos");
            foreach (string key in new[] { "properties.changeOfStateInfo", "properties.cyclicInfo", "properties.multiCastInfo" })
                Set(folder, key, Text(typeof(EdsWindow), "enabled"));
            IoInfo info = window.EditorPrj.GetLinear()[0].Eds.IoInfoSection;
            return string.Join(" ", new[] { IoInfo.ModifiedArgs.ModifiedEle.COS, IoInfo.ModifiedArgs.ModifiedEle.Cyclic, IoInfo.ModifiedArgs.ModifiedEle.MultiCast }
                .Select(kind => info.GetData(kind, IoInfo.Component.Type)));
        }

        /// <summary>
        /// A descriptor's drop-down: notes the boxes it opens with and checks box Check.
        /// </summary>
        class DropDown : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            public int Check;
            public string Opened;
            public object Instance { get { return this; } }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
            public object GetService(Type type) { return this; }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form form) { return DialogResult.None; }
            public void DropDownControl(Control control)
            {
                CheckedListBox list = (CheckedListBox)control;
                Opened = string.Join(",", list.CheckedIndices.Cast<int>());
                list.SetItemChecked(Check, true);
            }
        }

        // The parameter class's descriptor, kept as binary digits, is read and written by its
        // check boxes.
        [Fact]
        public void ParamClassDescriptorBitsAreCheckedInTheDropDown()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("0,2 111", program.Call(typeof(EdsEditorTests), nameof(CheckDescriptor)));
        }

        static string CheckDescriptor()
        {
            Settle();
            EmptyPool();
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsEditor");
            EdsEditorPrj.Linear linear = window.EditorPrj.CreateLinear();
            linear.SetEds(new Eds.DeviceNet.Reader.Reader().Read("[File]\r\n[Device]\r\n[ParamClass]\r\n" +
                "    MaxInst = 0;\r\n    Descriptor = 0b101;\r\n    CfgAssembly = 0;\r\n", "test.eds", CommonWindows.Instance.MessageWindow));
            typeof(ModuleTree).GetMethod("RaiseShowEds", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field<ModuleTree>(window, "moduleTree"), new object[] { linear, false });
            CanPropertyBag bag = ((IHaveProperties)Item(Field<TreeListView>(window, "edsTree"), "ParamClass")).Property;
            PropertyDescriptor property = TypeDescriptor.GetProperties(bag)[Text(typeof(EdsWindow), "properties.descriptor")];
            DropDown dropDown = new DropDown { Check = 1 };
            property.SetValue(bag, ((UITypeEditor)property.GetEditor(typeof(UITypeEditor))).EditValue(dropDown, dropDown, property.GetValue(bag)));
            return dropDown.Opened + " " + property.GetValue(bag);
        }

        // The configuration opens the vendor's pool files to edit; it neither makes nor deletes files.
        [Fact]
        public void ConfigurationEditsThePoolFilesOnly()
        {
            using (var program = new ProgramDomain())
                Assert.Equal("EdsConfiguration False", program.Call(typeof(EdsEditorTests), nameof(NewConfiguration)));
        }

        static string NewConfiguration()
        {
            Settle();
            EdsWindow window = (EdsWindow)New("menu.file.new.DeviceNetEdsConfiguration");
            return window.Type + " " + Field<ToolBar>(window, "toolBar2").Visible;
        }
    }
}
