/*
 * Writes throw-away .dio files into the temp folder and loads them into an IOConnectionControl on
 * a shown form, working against SlaveBus's slave. Connections are started and stopped by calling
 * the control's private KeyPressed with Enter, and AwaitText pumps messages until the expected
 * data shows in a column. The tests cover polled echo and release, save and reload, bit strobe to
 * one node, acknowledged cyclic acks, and release on delete. A last test checks RxIOMessage with
 * too much segmented data.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceNetIOConnection;
using DeviceNetProtocol.Communication;
using Xunit;

namespace SysaTix.Tests.DeviceNet
{
    /// <summary>
    /// The DeviceNet I/O test document (014) on the stand-in's slave (MAC 10, its inputs read
    /// back its outputs), started and stopped with Enter as the user does.
    /// </summary>
    public class IOConnectionTests
    {
        /// <summary>
        /// Produced and consumed paths, all zero on the Default assembly, appended inside each
        /// connection element.
        /// </summary>
        private const string Paths = "<produced assembly=\"Default\" class=\"0\" instance=\"0\" attribute=\"0\" /><consumed assembly=\"Default\" class=\"0\" instance=\"0\" attribute=\"0\" />";

        /// <summary>
        /// A GUID in "N" form gives a unique file name; the caller deletes the file.
        /// </summary>
        private static string Dio(string connection)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dio");
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><dio version=\"1.0\">" + connection + "</dio>");
            return file;
        }

        /// <summary>
        /// The item must be selected first, since the key acts on the selected connection; the
        /// first Enter starts it and the next stops it.
        /// </summary>
        private static void PressEnter(IOConnectionControl control, int item)
        {
            control.Items[item].Selected = true;
            typeof(IOConnectionControl).GetMethod("KeyPressed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { Keys.Return });
        }

        /// <summary>Pumps the form's messages until the text shows up (or 5 s).</summary>
        private static string AwaitText(ListViewItem.ListViewSubItem sub, string text)
        {
            // Tries up to 500 times 10 ms; it returns the current text even on timeout, so
            // Assert.Equal reports what was shown.
            for (int i = 0; i < 500 && sub.Text != text; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return sub.Text;
        }

        [Fact]
        public void PolledConnection_ExchangesData_StopsReleasing_SavesAndReloads()
        {
            string file = Dio("<connection type=\"Poll\" tool=\"63\" device=\"10\" rate=\"50\" acknowledged=\"False\" txdata=\"01 02 03 04\">" + Paths + "</connection>");
            string saved = file + ".saved.dio", again = file + ".again.dio";
            using (var bus = new SlaveBus())
            using (var form = new Form())
            {
                var control = new IOConnectionControl(bus.Active) { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                // Load returns false when the file can't be taken in.
                Assert.True(control.Load(file));

                PressEnter(control, 0);
                // the slave's inputs echo the polled outputs
                Assert.Equal("01 02 03 04", AwaitText(control.Items[0].SubItems[1], "01 02 03 04"));
                // The second Enter stops the connection.
                PressEnter(control, 0);
                // the poll connection is released: another master may allocate the slave
                new AllocateMscs(new Config(bus.Active, 5, SlaveBus.Mac)).Dispose();

                // A fresh control reloads the saved file and saves it again; equal file texts show
                // Load and Save round-trip. Column 2 holds the tx data.
                Assert.True(control.Save(saved));
                var reloaded = new IOConnectionControl(bus.Active);
                Assert.True(reloaded.Load(saved));
                Assert.True(reloaded.Save(again));
                Assert.Equal("Poll", reloaded.Items[0].Text);
                Assert.Equal("01 02 03 04", reloaded.Items[0].SubItems[2].Text);
                Assert.Equal(File.ReadAllText(saved), File.ReadAllText(again));
                // The reloaded control is on no form, so it is disposed by hand.
                reloaded.Dispose();
            }
            // The files are deleted only after the bus and form are disposed.
            foreach (string f in new[] { file, saved, again })
                File.Delete(f);
        }

        [Fact]
        public void BitStrobeConnection_PollsTheSelectedNode()
        {
            // node 10 selected: bit 2 of byte 1
            string file = Dio("<connection type=\"BitStrobe\" tool=\"63\" device=\"0\" rate=\"50\" acknowledged=\"False\" txdata=\"\">" + Paths + "<bitstrobe data=\"00 04 00 00 00 00 00 00\"></bitstrobe></connection>");
            using (var bus = new SlaveBus())
            using (var form = new Form())
            {
                IConfig config = new Config(bus.Active, SlaveBus.Tool, SlaveBus.Mac);
                // Bit strobe carries no output data, so the slave's outputs are first set over
                // explicit messaging; the slave reads them back as its inputs, 05 06 07 08. The
                // allocation is released before the control starts.
                using (new AllocateMscs(config))
                    new SetAttributeSingle(config, 4, 150, 3, new byte[] { 5, 6, 7, 8 });
                var control = new IOConnectionControl(bus.Active) { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                Assert.True(control.Load(file));
                // Node 10 is byte 1, bit 2 (10 = 8 x 1 + 2), which is why the strobe data has 04
                // in byte 1; the node is a child row of the connection.
                Assert.Equal("Node 10", control.Items[0].Items[0].Text);

                PressEnter(control, 0);
                Assert.Equal("05 06 07 08", AwaitText(control.Items[0].Items[0].SubItems[1], "05 06 07 08"));
                PressEnter(control, 0);
            }
            File.Delete(file);
        }
        [Fact]
        public void AcknowledgedCyclicConnection_ReceivesAndAcksOnTheMasterAckId()
        {
            string file = Dio("<connection type=\"Cyclic\" tool=\"63\" device=\"10\" rate=\"50\" acknowledged=\"True\" txdata=\"\">" + Paths + "</connection>");
            using (var bus = new SlaveBus())
            using (var form = new Form())
            {
                // Records the COB-ID of every frame the tool sends; a ConcurrentBag accepts adds
                // from any thread.
                var acks = new System.Collections.Concurrent.ConcurrentBag<int>();
                bus.PackageSent += package => acks.Add(package.COBID);
                var control = new IOConnectionControl(bus.Active) { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                Assert.True(control.Load(file));

                PressEnter(control, 0);
                Assert.Equal("00 00 00 00", AwaitText(control.Items[0].SubItems[1], "00 00 00 00"));
                PressEnter(control, 0);
                // The acks went out on 0x452, which is 0x402 | 10 << 3.
                Assert.Contains(0x452, acks);
            }
            File.Delete(file);
        }

        [Fact]
        public void DeletingAStartedPolledConnection_ReleasesIt()
        {
            string file = Dio("<connection type=\"Poll\" tool=\"63\" device=\"10\" rate=\"50\" acknowledged=\"False\" txdata=\"01 02 03 04\">" + Paths + "</connection>");
            using (var bus = new SlaveBus())
            using (var form = new Form())
            {
                var control = new IOConnectionControl(bus.Active) { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                Assert.True(control.Load(file));

                PressEnter(control, 0);
                Assert.Equal("01 02 03 04", AwaitText(control.Items[0].SubItems[1], "01 02 03 04"));
                // Deleting the running connection removes its row and must release it, checked
                // again by allocating from MAC 5.
                control.OnDelete(control, EventArgs.Empty);
                Assert.Empty(control.Items);
                // the deleted connection is released: another master may allocate the slave
                new AllocateMscs(new Config(bus.Active, 5, SlaveBus.Mac)).Dispose();
            }
            File.Delete(file);
        }

        [Fact]
        public void OverlongSegmentedMessage_IsAnError()
        {
            // expected 10 data bytes; two segments bring 7 + 7
            var message = new RxIOMessage("cyclic", 0x3CA, 10);
            // By the comment above, each 8-byte frame brings 7 data bytes; 7 + 7 = 14 exceeds the
            // expected 10, so the message is an error and never complete.
            message.Process(new CanComm.ICanPackage[] { new CanComm.CanIncoming(0x3CA, new byte[8], DateTime.Now), new CanComm.CanIncoming(0x3CA, new byte[8], DateTime.Now) });
            Assert.True(message.Error);
            Assert.False(message.Complete);
        }
    }
}
