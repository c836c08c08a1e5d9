using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using DeviceNetEdsEditor;
using Eds.DeviceNet;
using Xunit;

namespace SysaTix.Tests.DeviceNetEds
{
    public class TypeEditorTests
    {
        /// <summary>
        /// The property grid's side of an editor: the edited bag and the drop-down service.
        /// </summary>
        class Context : ITypeDescriptorContext, IServiceProvider, IWindowsFormsEditorService, IAmAEnum, ISupportSlotSelector
        {
            public Action<Control> DropDown;
            public object Instance { get { return this; } }
            public IContainer Container { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get { return null; } }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
            public object GetService(Type serviceType) { return this; }
            public void CloseDropDown() { }
            public void DropDownControl(Control control) { DropDown(control); }
            public DialogResult ShowDialog(Form dialog) { return dialog.ShowDialog(); }
            public EnumEntry EnumEntry { get { return null; } }
            public int LowerBound { get { return 1; } }
            public int UpperBound { get { return 3; } }
            public string[] GetSlotNames() { return new[] { "1 Left", "2 Middle", "3 Right" }; }
            public ushort[] GetLegalSlots() { return new ushort[] { 2 }; }
        }

        /// <summary>
        /// The enumeration dialog's rows as the editor shows them, then OK.
        /// </summary>
        static object EditEnum(EnumTypeEditor editor, string value, out string[] rows)
        {
            string[] shown = null;
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<DataGridView>().Any());
                    if (dialog == null)
                        return;
                    timer.Stop();
                    shown = dialog.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                        .Select(r => r.Cells[0].Value + "=" + r.Cells[1].Value).ToArray();
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                object result = editor.EditValue(new Context(), new Context(), value);
                rows = shown;
                return result;
            }
        }

        // Enumeration elements without a value count up from the parameter's minimum; the result
        // is enumeration text again, with values, or only texts in a linear file.
        [Fact]
        public void EnumEditorNumbersElementsFromTheLowerBound()
        {
            string[] rows;
            Assert.Equal("1=\"Stop\" 2=\"Run\" 5=\"Fault\"", EditEnum(new EnumTypeEditor(), "\"Stop\" \"Run\" 5=\"Fault\"", out rows));
            Assert.Equal(new[] { "1=Stop", "2=Run", "5=Fault" }, rows);
            Assert.Equal(string.Empty, EditEnum(new EnumTypeEditor(), string.Empty, out rows));
            Assert.Equal(new[] { "1=", "2=", "3=" }, rows);
            Assert.Equal("\"Stop\" \"Run\"", EditEnum(new LinearEnumTypeEditor(), "1=\"Stop\" 2=\"Run\"", out rows));
        }

        // The legal slots are checked among the rack's slot names; the checked ones become the text.
        [Fact]
        public void SlotSelectorOffersTheRackSlotsWithTheLegalOnesChecked()
        {
            var context = new Context();
            context.DropDown = control =>
            {
                CheckedListBox list = (CheckedListBox)control;
                Assert.Equal(new[] { "1 Left", "2 Middle", "3 Right" }, list.Items.Cast<string>());
                Assert.Equal(new[] { 1 }, list.CheckedIndices.Cast<int>());
                list.SetItemChecked(0, true);
            };
            Assert.Equal("1, 2", new SlotSelector().EditValue(context, context, "2"));
        }
    }
}
