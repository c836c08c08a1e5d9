using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ControlsBase;
using DeviceNetEdsEditor;
using DeviceNetEdsTextEditor;
using Eds.DeviceNet;
using Xunit;

namespace SysaTix.Tests.DeviceNetEds
{
    // Through the program: each test runs SysaTix in a ProgramDomain and its steps on the UI thread.
    public class EdsTextTests
    {
        const string Eds =
            "[File]\r\n" +
            "    DescText = \"Test device\";\r\n" +
            "[Device]\r\n" +
            "    VendCode = 1;\r\n" +
            "    VendName = \"Test Vendor\";\r\n" +
            "    ProdType = 12;\r\n" +
            "    ProdCode = 42;\r\n" +
            "    MajRev = 1;\r\n" +
            "    MinRev = 3;\r\n" +
            "    ProdName = \"Test Adapter\";\r\n";

        /// <summary>
        /// A double-click on the message window's focused message.
        /// </summary>
        static void DoubleClickMessage()
        {
            typeof(MessageWindow).GetMethod("ShowError", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(CommonWindows.Instance.MessageWindow, null);
        }

        // The EDS text editor shows a file; a syntax error found on saving is a message that
        // opens the closed file again, unmodified, at its line.
        [Fact]
        public void TextEditorReportsASyntaxErrorThatLeadsToItsLine()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(EdsTextTests), nameof(OpenTextAtAnError));
        }

        static void OpenTextAtAnError()
        {
            EdsEditorTests.Settle();
            string file = Path.Combine(Path.GetTempPath(), "dneds_text.eds");
            File.WriteAllText(file, Eds.Replace("ProdType = 12;", "ProdType = 12 #;"), DnEds.Encoding);
            MainFrame frame = MainFrame.instance;
            Assert.Null(frame.OpenDeviceNetEdsText(file + ".missing"));
            IDocument document = frame.OpenDeviceNetEdsText(file);
            EditControl editor = Assert.IsType<EditControl>(document);
            Assert.Same(document, frame.OpenDeviceNetEdsText(file));
            Assert.StartsWith("[File]", editor.Text);
            Application.DoEvents();

            Assert.True(document.Save(file));
            Assert.True(frame.Close(document));
            DoubleClickMessage(); // opens the file again, at the error
            editor = Assert.IsType<EditControl>(frame.GetDocument(file));
            Application.DoEvents();
            Assert.StartsWith("6, ", editor.StatusText);
            Assert.False(editor.Modified);
            frame.Close(editor);
            File.Delete(file);
        }

        // The source of a pool file is edited as text: errors keep the text shown and lead back to
        // it; good text becomes the file's new content, saved into the pool's cache, and a new key
        // in it moves the file.
        [Fact]
        public void EditedSourceBecomesTheFileOnlyWithoutErrors()
        {
            using (var program = new ProgramDomain())
                program.Call(typeof(EdsTextTests), nameof(EditSource));
        }

        static void EditSource()
        {
            EdsEditorTests.Settle();
            EdsEditorTests.EmptyPool();
            EdsWindow window = (EdsWindow)EdsEditorTests.New("menu.file.new.DeviceNetEdsEditor");
            ModuleTree moduleTree = (ModuleTree)typeof(EdsWindow).GetField("moduleTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            EditControl textView = (EditControl)typeof(EdsWindow).GetField("textView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            MethodInfo showEds = typeof(ModuleTree).GetMethod("RaiseShowEds", BindingFlags.NonPublic | BindingFlags.Instance);
            EdsEditorPrj.Linear linear = window.EditorPrj.CreateLinear();
            showEds.Invoke(moduleTree, new object[] { linear, true });
            Assert.Contains("[Device]", textView.Text);

            textView.Text = Eds.Replace("ProdType = 12;", "ProdType = 12 #;");
            showEds.Invoke(moduleTree, new object[] { linear, false });
            Assert.Contains("#", textView.Text);
            Assert.NotEqual("Test Adapter", linear.Eds.DeviceSection.ProdName);
            DoubleClickMessage();
            Assert.StartsWith("6, ", textView.StatusText);

            textView.Text = Eds;
            showEds.Invoke(moduleTree, new object[] { linear, false });
            Assert.Equal("Test Adapter", linear.Eds.DeviceSection.ProdName);
            Assert.True(linear.Modified);
            Assert.True(window.Save(null)); // into the pool and its cache
            string file = linear.EdsInfo.PoolFileName;
            Assert.Contains(Pool.Instance.GetLinear(1), info => info.Key == linear.EdsInfo.Key);

            // A new key in the source moves the file.
            showEds.Invoke(moduleTree, new object[] { linear, true });
            textView.Text = Eds.Replace("ProdCode = 42;", "ProdCode = 43;");
            showEds.Invoke(moduleTree, new object[] { linear, false });
            Assert.True(window.Save(null));
            Assert.False(File.Exists(file));
            Assert.True(File.Exists(linear.EdsInfo.PoolFileName));
            window.EditorPrj.Delete(linear);
        }
    }
}
