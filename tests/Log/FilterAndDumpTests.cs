/*
 * Tests the log window's filters inside a whole SysaTix program started by ProgramDomain. Static
 * methods of this class run on the program's UI thread through Call, and their arguments must
 * cross the domain boundary. AddFilter adds a COB-ID filter through the window and sets its
 * action, while Bench feeds frames and pumps until a condition holds. The tests cover colouring
 * and hiding across two program runs, the compile-error report of a filter script, and the dump
 * files written on a trigger and on missing traffic. The settings a test changes are restored
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ApplicationSettings;
using CanComm.Filter;
using CommBase.Filter;
using Xunit;

namespace SysaTix.Tests.Log
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, which keeps programs that share
    /// this process from overlapping.
    /// </summary>
    [Collection("SysaTix program")]
    public class FilterAndDumpTests
    {
        /// <summary>
        /// The log window's "Filter COB-ID" command: an entry of the COBIDFilter user script
        /// (filter folder, compiled at start), then its action as the property editor sets it.
        /// </summary>
        internal static FilterEntry AddFilter(int cobid, FilterAction action)
        {
            Bench.Window().AddFilter(cobid);
            // Last takes the entry just added, since the window's command appends it.
            FilterEntry entry = ((FilterManager)Bench.Window().Filter).GetFiltersToArray().Last();
            entry.Do = action;
            return entry;
        }

        // A filter of the user script that colours one COB-ID and one that hides another
        // act on the CAN bus window, and come back after a restart (filter.xml).
        [Fact]
        public void ColourAndHideFilters_ActOnTheWindowAndSurviveARestart()
        {
            // Run 0 sets up the filters; run 1 starts a fresh program and only feeds frames, so it
            // passes only if the filters were saved and loaded again.
            for (int run = 0; run < 2; run++)
                using (var program = new ProgramDomain())
                    program.Call(typeof(FilterAndDumpTests), nameof(ColourAndHide), run);
        }

        static void ColourAndHide(int run)
        {
            var manager = (FilterManager)Bench.Window().Filter;
            if (run == 0)
            {
                // Clears filters left over from earlier runs, so the two filters added here are
                // the only ones that act.
                manager.RemoveFilters();
                AddFilter(0x3A1, FilterAction.Highlight).Color = ColorName.Red;
                AddFilter(0x3A2, FilterAction.Hide);
            }
            Bench.Feed(Bench.Frame(0x3A1), Bench.Frame(0x3A2), Bench.Frame(0x3A3));
            // Three frames go in and the hidden 0x3A2 drops out, so the wait is for two rows.
            Bench.PumpUntil(() => Bench.Window().Model.Count == 2);

            Assert.Equal(new[] { "3A1", "3A3" }, Bench.Rows(2));
            // The highlighted 0x3A1 row is red, and 0x3A3, which no filter matches, keeps black.
            Assert.Same(Brushes.Red, Bench.Window().Model.GetChild(0).GetBrush());
            Assert.Same(Brushes.Black, Bench.Window().Model.GetChild(1).GetBrush());
            if (run == 1)
                manager.RemoveFilters();
        }

        /// <summary>
        /// Collects each message as "file:line message", so an assertion can match the file and
        /// line number of an error.
        /// </summary>
        private class Messages : ControlsBase.IMessageWindow
        {
            public readonly List<string> Lines = new List<string>();
            public void Print(string file, int line, int column, string message) { Lines.Add(file + ":" + line + " " + message); }
            public void Print(ControlsBase.MessageFileType fileType, string file, int line, int column, string message) { Print(file, line, column, message); }
            public void ClearAllMessages() { }
        }

        // A filter script that doesn't compile is reported with its file and line.
        [Fact]
        public void FilterScript_CompileErrorsGoToTheMessageWindow()
        {
            // A fresh directory on each run keeps other scripts out of the load.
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

        // A dump filter writes the last packages of the log (Options: how many, and how many
        // after the trigger); a missing-traffic filter writes one dump once its COB-ID stays away
        // longer than the timeout.
        [Fact]
        public void Dumps_OnTheTriggerAndOnMissingTraffic()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sysatix-dumps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var program = new ProgramDomain())
                    program.Call(typeof(FilterAndDumpTests), nameof(TriggerAndMissingDumps), dir);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Reads each dump, in write order, as the third tab-separated field of every line. That
        /// field is the column the assertions compare to COB-ID text.
        /// </summary>
        static string[][] Dumps(string dir)
        {
            try
            {
                return Directory.GetFiles(dir).OrderBy(File.GetLastWriteTime)
                    .Select(f => File.ReadAllLines(f).Select(l => l.Split('\t')[2]).ToArray()).ToArray();
            }
            catch (IOException)
            {
                // A dump still being written can throw IOException; returning no dumps lets the
                // polling callers try again.
                return new string[0][];
            }
        }

        static void TriggerAndMissingDumps(string dir)
        {
            Settings settings = Settings.Instance;
            string oldDir = settings.logDumpDirectory;
            // Settings.Instance is shared, so the old values are kept here and put back in the
            // finally block.
            int oldCount = settings.logDumpNoOfPackets, oldAfter = settings.NoOfPacketsToLogAfterTrigger, oldTimeout = settings.LogDumpTimeoutValue;
            var manager = (FilterManager)Bench.Window().Filter;
            try
            {
                settings.logDumpDirectory = dir;
                settings.logDumpNoOfPackets = 2;
                settings.NoOfPacketsToLogAfterTrigger = 1;
                settings.LogDumpTimeoutValue = 300;
                AddFilter(0x2A1, FilterAction.DumpLogFile);
                AddFilter(0x2A5, FilterAction.DumpLogWhenMissing);

                Bench.Feed(Bench.Frame(0x100), Bench.Frame(0x2A1));
                // The trigger 0x2A1 has arrived, but one more packet is due after it, so no dump
                // may appear yet.
                Bench.PumpUntil(() => false, 300);
                Assert.Empty(Dumps(dir));
                Bench.Feed(Bench.Frame(0x102));
                Bench.PumpUntil(() => Dumps(dir).Length == 1 && Dumps(dir)[0].Length == 2);
                // Worked case: two packets are kept, the trigger 2A1 and the one packet after it,
                // 102; the earlier 100 falls outside the count.
                Assert.Equal(new[] { "2A1", "102" }, Dumps(dir).Single());

                // Once 0x2A5 is seen and then stays away past the 300 ms timeout, a dump holds the
                // last two packets, 102 and 2A5.
                Bench.Feed(Bench.Frame(0x2A5));
                Bench.PumpUntil(() => Dumps(dir).Length == 2);
                // A further 2.5 s without 0x2A5 must not add a second dump for the same absence.
                Bench.PumpUntil(() => false, 2500);
                Assert.Equal(new[] { "102", "2A5" }, Dumps(dir)[1]);
                Assert.Equal(2, Dumps(dir).Length);
            }
            finally
            {
                manager.RemoveFilters();
                settings.logDumpDirectory = oldDir;
                settings.logDumpNoOfPackets = oldCount;
                settings.NoOfPacketsToLogAfterTrigger = oldAfter;
                settings.LogDumpTimeoutValue = oldTimeout;
            }
        }
    }
}
