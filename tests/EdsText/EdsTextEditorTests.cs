/*
 * Loads an EDS file into the DeviceNet text editor, edits it through its Scintilla view, and saves
 * it. The test then checks the line-keyed parser messages and the status text that ShowError sets.
 * The collection attribute runs it one at a time with the other parser tests, because the parser
 * keeps shared state.
 */
using System.IO;
using System.Linq;
using ControlsBase;
using DeviceNetEdsTextEditor;
using ScintillaNET;
using SysaTix.Tests.EdsLibrary;
using Xunit;

namespace SysaTix.Tests.EdsText
{
    // The EDS parser allows one instance at a time: parsing tests share this collection.
    [Collection("DeviceNet EDS parser")]
    public class EdsTextEditorTests
    {
        const string Eds =
            "[File]\r\n" +
            "    DescText = \"Test device\";\r\n" +
            "    CreateDate = 04-03-2020;\r\n" +
            "    CreateTime = 10:20:30;\r\n" +
            "    Revision = 1.0;\r\n" +
            "[Device]\r\n" +
            "    VendCode = 1;\r\n" +
            "    VendName = \"Test Vendor\";\r\n" +
            "    ProdType = 12;\r\n" +
            "    ProdTypeStr = \"Communication Adapter\";\r\n" +
            "    ProdCode = 42;\r\n" +
            "    MajRev = 1;\r\n" +
            "    MinRev = 3;\r\n" +
            "    ProdName = \"Test Adapter\";\r\n";

        /// <summary>
        /// The editor is expected to hold exactly one Scintilla control; Single throws if there is
        /// none or more than one.
        /// </summary>
        static Scintilla View(EditControl editor)
        {
            return editor.Controls.OfType<Scintilla>().Single();
        }

        static EditControl Open(string file)
        {
            // The file is written with DnEds.Encoding, and the check that Text equals Eds relies
            // on Load reading back the same text.
            File.WriteAllText(file, Eds, global::Eds.DeviceNet.DnEds.Encoding);
            var editor = new EditControl();
            Assert.True(editor.Load(file));
            return editor;
        }

        [Fact]
        public void ShowsEdsAndReportsASyntaxErrorAtItsLine()
        {
            string file = Path.GetTempFileName();
            var messages = new MessageList();
            CommonWindows.Instance.MessageWindow = messages;
            using (EditControl editor = Open(file))
            {
                Assert.Equal(Eds, editor.Text);
                Assert.False(editor.Modified);

                Assert.True(editor.Save(file));
                Assert.Empty(messages.Messages);

                // Line 9: "    ProdType = 12 #;"
                Scintilla view = View(editor);
                view.Select(Eds.IndexOf("12;") + 2, 0);
                view.SelectedText = " #";
                Assert.True(editor.Modified);
                Assert.True(editor.Save(file));
                // Saving clears Modified even though the parser reports an error in the saved
                // text.
                Assert.False(editor.Modified);
                Assert.Contains(messages.Messages, m => m.Key == 9);

                editor.ShowError(9, -1, messages.Messages[0].Value);
                Assert.Equal("9, 1", editor.StatusText);
            }
            File.Delete(file);
        }
    }
}
