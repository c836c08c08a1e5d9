using System.Linq;
using System.Windows.Forms;
using ControlsBase;
using Xunit;

namespace SysaTix.Tests.Base
{
    public class ControlsTests
    {
        [Fact]
        public void BitPool_NodeNIsBitNMod8OfByteNDiv8()
        {
            var data = new byte[8];
            var bits = new BitPool(data);
            bits[9] = true;
            bits[63] = true;
            Assert.Equal(0x02, data[1]);
            Assert.Equal(0x80, data[7]);
            Assert.True(new BitPool(data)[9]);
            bits[9] = false;
            Assert.Equal(0, data[1]);
        }

        // A full ring buffer (the log windows keep their frames in one) drops only its oldest entry on Add.
        [Fact]
        public void RingBuffer_AddToAFullBufferDropsOnlyTheOldest()
        {
            var ring = new RingBuffer(3);
            for (int i = 1; i <= 5; i++)
                ring.Add(i);
            Assert.Equal(3, ring.Count);
            Assert.Equal(new object[] { 3, 4, 5 }, new[] { ring[0], ring[1], ring[2] });
        }

        class PasteBox : SelveRel.Visuals.HexNumberTextBox
        {
            public void SendPaste() { Message m = Message.Create(Handle, 0x302, System.IntPtr.Zero, System.IntPtr.Zero); WndProc(ref m); }
        }

        // Pasting at the end of a hex box whose text starts with a space (the index boxes of the object
        // directory export) is checked without an exception.
        [Fact]
        public void HexNumberTextBox_PasteAfterALeadingSpace()
        {
            using (var box = new PasteBox())
            {
                box.Text = "1";
                box.SelectedText = " ";
                box.SelectionStart = 2;
                Clipboard.SetText("2");
                Assert.Null(Record.Exception(() => box.SendPaste()));
            }
        }

        class LazyItem : TreeListViewItem
        {
            public LazyItem(string text) : base(text) { }
            public override bool DrawPlus { get { return true; } }
            // Children are made on expand and dropped on collapse, as the CODB browser does.
            public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
            {
                Items.Add(new TreeListViewItem(Text + ".1"));
                Items.Add(new TreeListViewItem(Text + ".2"));
            }
            public override void OnAfterCollapse(TreeListViewEventArgs e) { Items.Clear(); }
        }

        static string[] Rows(TreeListView tree)
        {
            return tree.VisibleItems.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void TreeListView_ExpandShowsChildRowsBelowTheItemAndCollapseHidesThem()
        {
            using (var tree = new TreeListView())
            {
                var a = new LazyItem("A");
                var b = new LazyItem("B");
                tree.Items.Add(a);
                tree.Items.Add(b);
                Assert.Equal(new[] { "A", "B" }, Rows(tree));

                a.Expand();
                Assert.Equal(new[] { "A", "A.1", "A.2", "B" }, Rows(tree));
                a.Items[1].Items.Add(new TreeListViewItem("hidden"));
                Assert.Equal(4, tree.VisibleItems.Count);

                // A child added to an open item gets its row at once, after its previous sibling.
                a.Items.MyInsert(1, new TreeListViewItem("A.new"));
                Assert.Equal(new[] { "A", "A.1", "A.new", "A.2", "B" }, Rows(tree));
                Assert.Equal(1, a.Items[1].Level);
                Assert.Same(a, a.Items[1].Parent);

                b.Expand();
                a.Collapse();
                Assert.Equal(new[] { "A", "B", "B.1", "B.2" }, Rows(tree));
                Assert.Equal(0, a.Items.Count);

                b.Items[0].Remove();
                Assert.Equal(new[] { "A", "B", "B.2" }, Rows(tree));
                // The list view keeps a selection only once its window exists.
                Assert.NotEqual(System.IntPtr.Zero, tree.Handle);
                tree.SingleSelect(2);
                Assert.Same(b.Items[0], tree.SelectedItems[0]);
            }
        }

        static void PumpUntil(System.Func<bool> done, int seconds)
        {
            var end = System.DateTime.Now.AddSeconds(seconds);
            while (!done() && System.DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        // A log message shows its first line in the status label, coloured, and fades out after five seconds.
        [Fact]
        public void LogClientToolStripItem_ShowsAMessageThenFadesItOut()
        {
            var server = new SelveRel.Data.Log.LogServer();
            using (var label = new SelveRel.Visuals.LogClientToolStripItem(server))
            {
                var color = label.BackColor;
                server.AddErrorMessage("Saved\r\nDetails");
                PumpUntil(() => label.Text == "Saved", 3);
                Assert.Equal("Saved", label.Text);
                PumpUntil(() => label.Text == "", 8);
                Assert.Equal("", label.Text);
                Assert.Equal(color, label.BackColor);
            }
        }
    }
}
