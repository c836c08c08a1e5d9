using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ApplicationSettings;
using CanComm;
using CanComm.Filter;
using CommBase.Filter;
using SysaTix.LogWindow;
using Xunit;

namespace SysaTix.Tests.Log
{
    public class FilterAndDumpTests
    {
        private static FilterEntry AddFilter(BradanorLogWindow window, int cobid, FilterAction action)
        {
            // The window's "Filter COB-ID" command, on the COBIDFilter script of the filter folder.
            window.AddFilter(cobid);
            FilterEntry entry = ((FilterManager)window.Filter).GetFiltersToArray().Last();
            entry.Do = action;
            return entry;
        }

        private static string[] DumpedIds(string dir)
        {
            try
            {
                return Directory.GetFiles(dir).SelectMany(File.ReadAllLines).Select(l => l.Split('\t')[2]).ToArray();
            }
            catch (IOException)
            {
                return new string[0];
            }
        }

        // J13: a filter that colours and one that hides a COB-ID act on the CAN bus window and come
        // back after a restart (filter.xml).
        [Fact]
        public void ColourAndHideFilters_ActOnTheWindowAndSurviveARestart()
        {
            File.Delete(Bench.FilterFile);
            for (int run = 0; run < 2; run++)
            {
                using (MainFrame frame = new MainFrame(new string[0]))
                {
                    frame.Show();
                    BradanorLogWindow window = Bench.Field<BradanorLogWindow>(frame, "canLogWindow");
                    if (run == 0)
                    {
                        AddFilter(window, 0x181, FilterAction.Highlight).Color = ColorName.Red;
                        AddFilter(window, 0x182, FilterAction.Hide);
                    }
                    Bench.Feed(Bench.Frame(0x181), Bench.Frame(0x182), Bench.Frame(0x183));
                    Bench.PumpUntil(() => window.Model.Count == 2);

                    Assert.Equal(new[] { "181", "183" }, Bench.Rows(window).Select(r => r[2]));
                    Assert.Same(Brushes.Red, window.Model.GetChild(0).GetBrush());
                    Assert.Same(Brushes.Black, window.Model.GetChild(1).GetBrush());
                    frame.Close();
                }
            }
            File.Delete(Bench.FilterFile);
        }

        private class Messages : ControlsBase.IMessageWindow
        {
            public readonly List<string> Lines = new List<string>();
            public void Print(string file, int line, int column, string message) { Lines.Add(file + ":" + line + " " + message); }
            public void Print(ControlsBase.MessageFileType fileType, string file, int line, int column, string message) { Print(file, line, column, message); }
            public void ClearAllMessages() { }
        }

        // J14: a filter script that doesn't compile is reported with its file and line.
        [Fact]
        public void FilterScript_CompileErrorsGoToTheMessageWindow()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sysatix-filters-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Broken.cs"),
                "[System.Serializable] public class Broken : CanUserFilter.IFilterCan {\n" +
                "  public bool Filter(int cobid, byte[] data, System.Collections.Hashtable userData) {\n" +
                "    return cobid == unknownName; }\n}\n");
            Messages messages = new Messages();

            FilterManagerList.Instance.LoadAllFiles(dir, messages);

            Assert.Contains(messages.Lines, l => l.StartsWith(Path.Combine(dir, "Broken.cs") + ":3 ") && l.Contains("unknownName"));
            Directory.Delete(dir, true);
        }

        // PEAK trace: a header, then one line per sent or received frame with its time offset.
        [Fact]
        public void TraceFile_HasOneLinePerFrame()
        {
            string file = Path.GetTempFileName();
            DateTime t = new DateTime(2024, 1, 2, 3, 4, 5);
            new PCanLogWriter(file, new ICanPackage[]
            {
                new CanIncoming(0x181, new byte[] { 0x01, 0xAB }, t),
                new TextCommentPacket { Message = "note", Time = t },
                new CanOutgoing("sdo", 0x601, new byte[] { 0x40 }) { Time = t.AddTicks(125000) },
            }).GenerateLog();

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(";$FILEVERSION=1.3", lines[0]);
            Assert.Equal(new[]
            {
                "     1)         0.000 1  Rx        0181 -  2    01 AB",
                "     2)        12.500 1  Tx        0601 -  1    40",
            }, lines.Where(l => !l.StartsWith(";")));
            File.Delete(file);
        }

        private static void WithDumpDirectory(Action<string> test)
        {
            Settings settings = Settings.Instance;
            string oldDir = settings.logDumpDirectory;
            int oldCount = settings.logDumpNoOfPackets, oldAfter = settings.NoOfPacketsToLogAfterTrigger, oldTimeout = settings.LogDumpTimeoutValue;
            string dir = Path.Combine(Path.GetTempPath(), "sysatix-dumps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            settings.logDumpDirectory = dir;
            File.Delete(Bench.FilterFile);
            try
            {
                test(dir);
            }
            finally
            {
                settings.logDumpDirectory = oldDir;
                settings.logDumpNoOfPackets = oldCount;
                settings.NoOfPacketsToLogAfterTrigger = oldAfter;
                settings.LogDumpTimeoutValue = oldTimeout;
                Directory.Delete(dir, true);
                File.Delete(Bench.FilterFile);
            }
        }

        // J15: a dump filter writes the last packages of the log, as many after the trigger as
        // the options say.
        [Fact]
        public void DumpFilter_WritesTheLastPackagesAfterTheTrigger()
        {
            WithDumpDirectory(dir =>
            {
                Settings.Instance.logDumpNoOfPackets = 2;
                Settings.Instance.NoOfPacketsToLogAfterTrigger = 1;
                using (MainFrame frame = new MainFrame(new string[0]))
                {
                    frame.Show();
                    AddFilter(Bench.Field<BradanorLogWindow>(frame, "canLogWindow"), 0x2A1, FilterAction.DumpLogFile);

                    Bench.Feed(Bench.Frame(0x100), Bench.Frame(0x2A1));
                    Bench.PumpUntil(() => false, 300);
                    Assert.Empty(Directory.GetFiles(dir));
                    Bench.Feed(Bench.Frame(0x102));
                    Bench.PumpUntil(() => DumpedIds(dir).Length == 2);

                    Assert.Equal(new[] { "2A1", "102" }, DumpedIds(dir));
                    frame.Close();
                }
            });
        }

        // J15: when the packages a filter waits for stay away longer than the timeout, one dump is
        // written.
        [Fact]
        public void MissingPackets_WriteOneDumpAfterTheTimeout()
        {
            WithDumpDirectory(dir =>
            {
                Settings.Instance.LogDumpTimeoutValue = 300;
                using (MainFrame frame = new MainFrame(new string[0]))
                {
                    frame.Show();
                    AddFilter(Bench.Field<BradanorLogWindow>(frame, "canLogWindow"), 0x2A5, FilterAction.DumpLogWhenMissing);

                    Bench.Feed(Bench.Frame(0x2A5));
                    Bench.PumpUntil(() => Directory.GetFiles(dir).Length > 0);
                    Bench.PumpUntil(() => false, 1500);

                    Assert.Single(Directory.GetFiles(dir));
                    frame.Close();
                }
            });
        }
    }
}
