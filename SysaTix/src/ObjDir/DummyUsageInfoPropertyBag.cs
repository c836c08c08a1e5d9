/*
 * Exposes seven bool flags of one DummyUsageInfo, one per dummy data type, to a
 * CanPropertyBag-based editor. The constructor registers them under fixed names, all sharing the
 * same group and description strings, then calls SetCurrentValuesAsDefault. OnGetValue reads each
 * flag through GetDummyUsage and OnSetValue writes it through DoSetDummyUsageCommand, each picking
 * the DummyUsageInfo.Dummy member from the entry's name.
 */
using System;
using System.Text;

using ControlsBase;

using Eds.ObjDir;

namespace SysaTix.ObjDir
{
    public class DummyUsageInfoPropertyBag : CanPropertyBag
    {
        private DummyUsageInfo dummyUsageInfo;

        public DummyUsageInfoPropertyBag(DummyUsageInfo dummyUsageInfo)
        {
            this.dummyUsageInfo = dummyUsageInfo;
            // name holds the misc group string and desc the shared description, and every entry
            // below receives this same pair.
            string name = RM.GetString("properties.misc");
            string desc = RM.GetString("properties.dummy.desc");

            Properties.Add(new PropertySpec("Boolean",
                typeof(bool),
                name,
                desc));
            Properties.Add(new PropertySpec("Integer8",
                typeof(bool),
                name,
                desc));
            Properties.Add(new PropertySpec("Integer16",
                typeof(bool),
                name,
                desc));
            Properties.Add(new PropertySpec("Integer32",
                typeof(bool),
                name,
                desc));
            // The text "Usigned8" appears identically here and in both switch statements. The
            // handlers match names exactly, so changing it in only one place would leave that
            // entry unmatched.
            Properties.Add(new PropertySpec("Usigned8",
                typeof(bool),
                name,
                desc));
            Properties.Add(new PropertySpec("Unsigned16",
                typeof(bool),
                name,
                desc));
            Properties.Add(new PropertySpec("Unsigned32",
                typeof(bool),
                name,
                desc));
            
            SetCurrentValuesAsDefault();
        }

        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            // A name that fits no case leaves e.Value as it arrived, and base.OnGetValue runs
            // either way. For example, "Integer16" maps to Dummy.dInt16, and the flag stored for
            // that type becomes the entry's value.
            switch (e.Property.Name)
            {
                case "Boolean": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dBool); break;
                case "Integer8": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dInt8); break;
                case "Integer16": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dInt16); break;
                case "Integer32": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dInt32); break;
                case "Usigned8": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dUInt8); break;
                case "Unsigned16": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dUInt16); break;
                case "Unsigned32": e.Value = dummyUsageInfo.GetDummyUsage(DummyUsageInfo.Dummy.dUInt32); break;
            }
            base.OnGetValue(e);
        }

        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            // The (bool) cast throws on a null or non-bool value before DoSetDummyUsageCommand is
            // called, which also skips base.OnSetValue.
            switch (e.Property.Name)
            {
                case "Boolean": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dBool, (bool)e.Value); break;
                case "Integer8": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dInt8, (bool)e.Value); break;
                case "Integer16": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dInt16, (bool)e.Value); break;
                case "Integer32": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dInt32, (bool)e.Value); break;
                case "Usigned8": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dUInt8, (bool)e.Value); break;
                case "Unsigned16": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dUInt16, (bool)e.Value); break;
                case "Unsigned32": dummyUsageInfo.DoSetDummyUsageCommand(DummyUsageInfo.Dummy.dUInt32, (bool)e.Value); break;
            }

            base.OnSetValue(e);
        }
    }
}
