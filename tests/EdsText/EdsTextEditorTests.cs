using System;
using System.Drawing;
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

        static Scintilla View(EditControl editor)
        {
            return editor.Controls.OfType<Scintilla>().Single();
        }

        static EditControl Open(string file)
        {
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
                Assert.False(editor.Modified);
                Assert.Contains(messages.Messages, m => m.Key == 9);

                editor.ShowError(9, -1, messages.Messages[0].Value);
                Assert.Equal("9, 1", editor.StatusText);
            }
            File.Delete(file);
        }

        [Fact]
        public void UndoAndRedoAnEdit()
        {
            string file = Path.GetTempFileName();
            using (EditControl editor = Open(file))
            {
                int changed = 0;
                editor.ModifiedChanged += (s, e) => changed++;
                Scintilla view = View(editor);
                view.Select(0, 0);
                view.SelectedText = "$ new\r\n";
                Assert.Equal(1, changed);
                Assert.Equal(UI.Status.Enabled, editor.UpdateUI("Undo"));
                Assert.Equal(UI.Status.Disabled, editor.UpdateUI("Redo"));

                editor.Undo(1);
                Assert.Equal(Eds, editor.Text);
                Assert.False(editor.Modified);
                Assert.Equal(UI.Status.Enabled, editor.UpdateUI("Redo"));

                editor.Redo(1);
                Assert.Equal("$ new\r\n" + Eds, editor.Text);
                Assert.True(editor.Modified);
                Assert.Equal(2, changed);
            }
            File.Delete(file);
        }

        [Fact]
        public void IniLexerColoursSectionsKeysValuesAndComments()
        {
            const string text =
                "[Params]  $ c1\r\n" +
                "    Param1 = 0x1F, \"a$b\", 3; $ note\r\n" +
                "        12-31-2020, Name\r\n";
            using (var view = new EdsScintilla { Size = new Size(600, 300) })
            {
                view.CreateControl();
                view.StyleNeeded += (s, e) => IniLexer.StyleNeeded(view, e.Range);
                IniLexer.Init(view);
                view.Text = text;
                Func<string, int, int> at = (part, offset) =>
                {
                    view.Select(text.IndexOf(part) + offset, 1);
                    return view.SelectionColor.ToArgb();
                };

                int section = at("[", 0), comment = at("c1", 0), key = at("Param1", 0), number = at("0x1F", 0),
                    str = at("\"a", 0), op = at("=", 0), plain = at("Name", 0);
                Assert.Equal(7, new[] { section, comment, key, number, str, op, plain }.Distinct().Count());
                Assert.Equal(section, at("Params]", 6));
                Assert.Equal(key, at("Param1", 5));
                Assert.Equal(str, at("$b", 0));
                Assert.Equal(comment, at("note", 0));
                Assert.Equal(number, at("12-31-2020", 9));
                Assert.Equal(op, at(";", 0));
                Assert.Equal(op, at(", Name", 0));
            }
        }
    }
}
