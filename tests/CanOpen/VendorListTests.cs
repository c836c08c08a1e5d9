/*
 * Runs a bus scan against a simulated node whose vendor ID 0x4712 the vendor database does not
 * know yet, and checks that confirming the update dialog loads the vendor list from a local file
 * URI. The test saves the shared settings and the message window, sets its own values, and starts
 * a timer that answers the dialog. It then clicks Scan and waits for the vendor to appear. The
 * finally block puts every saved value back whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ApplicationSettings;
using CanAccess;
using CanComm;
using CanOpenProtocol;
using ControlsBase;
using Xunit;

namespace SysaTix.Tests.CanOpen
{
    public class VendorListTests
    {
        static VendorListTests()
        {
            // Runs once before the first test in this class, so the vendor database has the test
            // output directory as its path before any test reads it.
            VendorDB.PathName = AppDomain.CurrentDomain.BaseDirectory;
        }

        // A scan that meets an unknown vendor offers the update; confirmed, the list at the
        // address of the settings adds the vendor (its HTML entities replaced).
        [Fact]
        public void ScanOfAnUnknownVendor_UpdatesTheVendorListFromTheSetAddress()
        {
            // The vendor list is written to a temporary file. It holds one vendor, whose ID
            // 00004712 matches the simulated node 0x4712, with HTML entities in both its name and
            // its department.
            string list = Path.GetTempFileName();
            File.WriteAllText(list, "<vendors>\n<vendor><id>00004712</id><manufacturer>M&uuml;ller Ger&auml;tebau</manufacturer>" +
                "<department>Antriebe &amp; Steuerungen</department></vendor>\n</vendors>\n");
            // Settings is a shared singleton, so the values changed below are saved here and
            // restored in finally; otherwise later tests would see this test's address and flags.
            Settings settings = Settings.Instance;
            string address = settings.CIAVendorList;
            bool update = settings.UpdateCIAVendorList, useProxy = settings.UseProxy;
            IMessageWindow messageWindow = CommonWindows.Instance.MessageWindow;
            var messages = new Messages();
            // The ticks of a WinForms timer run on the UI thread while messages are pumped, so it
            // can fill in and accept the update dialog once that dialog is open.
            var confirm = new Timer { Interval = 100 };
            confirm.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is CanAccess.VendorDatabase.UpdateVendorListDlg);
                // Until the dialog appears, each tick does nothing.
                if (dialog == null)
                    return;
                // The first text box gets the file URI; the test later expects this same address
                // to be stored in the settings.
                dialog.Controls.OfType<TextBox>().First().Text = new Uri(list).AbsoluteUri;
                dialog.AcceptButton.PerformClick();
            };
            try
            {
                settings.UpdateCIAVendorList = true;
                settings.UseProxy = false;
                // Messages collects the output lines so that the summary line can be checked at
                // the end.
                CommonWindows.Instance.MessageWindow = messages;
                confirm.Start();
                using (var node = new SimulatedNode(0x4712, 1))
                using (var canInterface = new ActiveCanInterface())
                using (var form = new Form())
                {
                    var control = BusInfoTests.Open(form, node, canInterface);
                    var toolBar = control.Controls.OfType<ToolStrip>().Single();
                    ToolStripItem scan = toolBar.Items.Cast<ToolStripItem>().Single(i => (string)i.Tag == "Scan");
                    // OnItemClicked is protected, so it is invoked by reflection to raise the
                    // toolbar's ItemClicked event for the Scan item.
                    typeof(ToolStrip).GetMethod("OnItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(toolBar, new object[] { new ToolStripItemClickedEventArgs(scan) });

                    // Keeps the UI pumping until vendor 0x4712 is present and no longer Unknown.
                    // The scan, the timer and the dialog all depend on the message loop.
                    Assert.True(Ui.Pump(() => VendorDB.Instance.Vendors.Any(v => v.ID == 0x4712 && !v.Unknown), 15000));
                }
                VendorDB.Vendor vendor = VendorDB.Instance[0x4712];
                // The &uuml; and &auml; entities from the file become ü and ä, and below, &amp;
                // becomes &.
                Assert.Equal("M\u00fcller Ger\u00e4tebau", vendor.Name);
                Assert.Equal("Antriebe & Steuerungen", vendor.Department);
                Assert.Equal(new Uri(list).AbsoluteUri, settings.CIAVendorList);
                // One insert and no updates, because the file holds exactly one vendor.
                Assert.True(Ui.Pump(() => messages.Lines.Contains("Vendor list updated: 1 inserted, 0 updated, 1 in the list"), 2000));
            }
            finally
            {
                // The timer is disposed first so that it cannot answer a dialog opened later.
                confirm.Dispose();
                settings.CIAVendorList = address;
                settings.UpdateCIAVendorList = update;
                settings.UseProxy = useProxy;
                CommonWindows.Instance.MessageWindow = messageWindow;
                File.Delete(list);
            }
        }
    }
}
