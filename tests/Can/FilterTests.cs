/*
 * Tests the CAN filter chain with a FilterManager built on a small factory whose only filter is
 * the COB-ID filter defined here. The Entry helper adds entries to the manager in call order, and
 * frames go through the manager's Filter with an unmatched flag. The tests check which action the
 * chain returns for each entry action, that a colouring entry lets a later entry act, and that the
 * filter window renames a row when its filter's name changes. They also check that Save and Load
 * keep an entry's settings, and that a filter script in a directory is compiled and offered by
 * RawCanFilterFactory.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CanComm;
using CanComm.Filter;
using CanUserFilter;
using CommBase.Filter;
using Xunit;

namespace SysaTix.Tests.CanBus
{
    /// <summary>
    /// A user filter class as the filter scripts define them: matches one COB-ID.
    /// </summary>
    [Serializable]
    public class CobIdFilter : IFilterCan
    {
        /// <summary>
        /// The COB-ID the filter matches; Entry overwrites it after creation, so the default only
        /// matters for a filter made directly by the factory.
        /// </summary>
        public int CobId = 0x181;

        public string Name
        {
            // Hex without a prefix, so 0x182 gives "COB-ID 182", the row text the filter window
            // test expects after its change.
            get { return "COB-ID " + CobId.ToString("X"); }
        }

        /// <summary>
        /// Only the identifier is compared; the payload and the user data are ignored.
        /// </summary>
        public bool Filter(int cobid, byte[] data, Hashtable userData)
        {
            return cobid == CobId;
        }
    }

    public class FilterTests
    {
        /// <summary>
        /// Factory of the test's own filter class (the filter window asks a factory by name).
        /// </summary>
        private class Factory : IFilterFactory
        {
            public string[] GetNames() { return new[] { "CobIdFilter" }; }
            /// <summary>
            /// The name is ignored: every call returns a new wrapper around a new CobIdFilter, so
            /// entries never share their parameter object.
            /// </summary>
            public IFilter Create(string name) { return new FilterLoader.CFilterCan(new CobIdFilter()); }
            public void Clear() { }
            public string XmlStartToken { get { return "CAN-Bus"; } }
        }

        /// <summary>
        /// Changes the COB-ID of the new filter through its ParameterObject, which the cast expects
        /// to be the wrapped CobIdFilter, before wrapping the filter in an entry with the given
        /// action and appending it to the manager.
        /// </summary>
        private static FilterEntry Entry(FilterManager manager, int cobId, FilterAction action)
        {
            var filter = manager.FilterFactory.Create("CobIdFilter");
            ((CobIdFilter)filter.ParameterObject).CobId = cobId;
            var entry = new FilterEntry(manager.FilterFactory, filter) { Do = action };
            manager.AddFilter(entry);
            return entry;
        }

        private static FilterAction Filter(IFilterManager manager, int cobId, out bool unmatched)
        {
            // The flag goes in by ref, so it is cleared first; the returned action and the flag
            // after the call are what the tests check, while the extra info is dropped.
            unmatched = false;
            return manager.Filter(new CanIncoming(cobId, new byte[] { 1 }, DateTime.Now), ref unmatched, out object info);
        }

        [Fact]
        public void Actions_ReachTheLogWindowsUnderTheirNames()
        {
            var manager = new FilterManager("test", new Factory());
            var chosen = Entry(manager, 0x181, FilterAction.Reject);       // chosen in the filter window
            Entry(manager, 0x182, FilterAction.PassThru);     // a new entry's default action
            bool unmatched;

            // A Reject entry comes out of the chain as Delete, with the frame counted as matched.
            Assert.Equal(FilterAction.Delete, Filter(manager, 0x181, out unmatched));   // LogManager hides it
            Assert.False(unmatched);
            Assert.Equal(FilterAction.Show, Filter(manager, 0x182, out unmatched));
            // 0x700 matches no entry, so the result is Show and the ref flag is set, unlike the
            // two matched frames.
            Assert.Equal(FilterAction.Show, Filter(manager, 0x700, out unmatched));
            Assert.True(unmatched);
            // The property editor's Action list offers each action once.
            var offered = TypeDescriptor.GetProperties(chosen.Property)["Action"].Converter.GetStandardValues().Cast<FilterAction>();
            // Equality of the sequence with its Distinct form means no action appears twice in the
            // editor's list.
            Assert.Equal(offered.Distinct(), offered);
        }

        [Fact]
        public void Highlight_ColoursThePackageAndGoesOnToTheNextFilter()
        {
            var manager = new FilterManager("test", new Factory());
            var colour = Entry(manager, 0x181, FilterAction.CanIdColor);
            colour.Color = ApplicationSettings.ColorName.Red;
            // Both entries match 0x181; getting Stop back shows the chain went past the colour
            // entry, which still set the brush index and counted one hit.
            var stop = Entry(manager, 0x181, FilterAction.Stop);
            var package = new CanIncoming(0x181, new byte[] { 1 }, DateTime.Now);
            bool unmatched = false;

            Assert.Equal(FilterAction.Stop, manager.Filter(package, ref unmatched, out object info));
            Assert.Equal((int)ApplicationSettings.ColorName.Red, package.BrushIndex);
            Assert.Equal(1, colour.Hits);
        }

        // A filter of the default colour whose name changes with its settings is renamed in the
        // filter window's row.
        [Fact]
        public void FilterWindow_RenamesARowOfTheDefaultColour()
        {
            var manager = new FilterManager("test", new Factory());
            var entry = Entry(manager, 0x181, FilterAction.Highlight);
            // The window gets the manager before it is shown, so its rows are built from the entry
            // that is already there.
            var window = new SysaTix.Filter.Controls.FilterWindow { FilterManager = manager };
            using (var form = new Form())
            {
                form.Controls.Add(window);
                form.Show();
                ((CobIdFilter)entry.Filter.ParameterObject).CobId = 0x182;

                // The private idle handler is called directly with a null sender, so the rename
                // happens within this test instead of at a real idle moment.
                window.GetType().GetMethod("Application_Idle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
                Assert.Equal("COB-ID 182", window.Items[0].Text);
            }
        }

        [Fact]
        public void SavedFilters_LoadWithTheirSettings()
        {
            var manager = new FilterManager("test", new Factory());
            var entry = Entry(manager, 0x285, FilterAction.Highlight);
            entry.Color = ApplicationSettings.ColorName.Blue;
            entry.Enabled = false;
            entry.InhibitTime = 250;

            var loaded = new FilterManager("test", new Factory());
            // The copy is built by a fresh manager with its own factory, so every value compared
            // below must have gone through the saved data.
            loaded.Load(manager.Save());

            var copy = loaded.GetFiltersToArray()[0];
            // All five settings go into one array so that one failed assert shows every value at
            // once.
            Assert.Equal(new object[] { FilterAction.Highlight, ApplicationSettings.ColorName.Blue, false, 250, 0x285 },
                new object[] { copy.Do, copy.Color, copy.Enabled, copy.InhibitTime, ((CobIdFilter)copy.Filter.ParameterObject).CobId });
        }

        [Fact]
        public void FilterScript_IsCompiledAndOfferedByTheFactory()
        {
            // A GUID in "N" format, 32 hex digits, gives each run its own directory.
            string dir = Path.Combine(Path.GetTempPath(), "sysatix-filters-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Odd.cs"),
                "[System.Serializable] public class OddIds : CanUserFilter.IFilterCan {\n" +
                "  public bool Filter(int cobid, byte[] data, System.Collections.Hashtable userData) { return (cobid & 1) == 1; }\n" +
                "}\n");

            // The Messages class throws on any printed line, so a compile error in the script
            // fails the test here.
            var assemblies = FilterLoader.LoadFilterDirectory(dir, new Messages());
            var factory = (IFilterFactoryCustomFiles)RawCanFilterFactory.Instance;
            factory.LoadFilterClasses(assemblies);
            IFilter filter = RawCanFilterFactory.Instance.Create("OddIds");

            // The factory is a shared instance, so the names it offers are exactly those of the
            // classes just loaded.
            Assert.Equal(new[] { "OddIds" }, RawCanFilterFactory.Instance.GetNames());
            // 0x181 is odd and passes the script's test; 0x182 is even and does not.
            Assert.True(filter.Filter(new CanIncoming(0x181, new byte[0], DateTime.Now), new Hashtable()));
            Assert.False(filter.Filter(new CanIncoming(0x182, new byte[0], DateTime.Now), new Hashtable()));
            Directory.Delete(dir, true);
        }

        private class Messages : ControlsBase.IMessageWindow
        {
            /// <summary>
            /// Turns each printed message into an exception that carries the file and line.
            /// </summary>
            public void Print(string file, int line, int column, string message) { throw new Exception(file + ":" + line + " " + message); }
            public void Print(ControlsBase.MessageFileType fileType, string file, int line, int column, string message) { Print(file, line, column, message); }
            public void ClearAllMessages() { }
        }
    }
}
