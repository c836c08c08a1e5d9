/*
 * Holds three values, MaxInst, Descriptor and CfgAssembly, and writes them under a "ParamClass"
 * section, each with its own keyword. The setters update the values without raising any event.
 */
using antlr.collections;
using Eds.DeviceNet.Collections;

namespace Eds.DeviceNet
{
    public class ParamClass : AstHandle
    {
        /// <summary>
        /// This and the other two fields are not created here, so they must be assigned before the
        /// properties or Save are used.
        /// </summary>
        internal AstUShort maxInst;
        public ushort MaxInst
        {
            get
            {
                return maxInst.Value;
            }
            set
            {
                maxInst.SetProp(value);
            }
        }

        internal AstUShort descriptor;
        public string Descriptor
        {
            get
            {
                // The descriptor is read with the second argument 2, and the setter parses with
                // it as well.
                return descriptor.GetProp(2);
            }
            set
            {
                descriptor.SetProp(value, 2);
            }
        }
        internal AstUShort cfgAssembly;
        public ushort CfgAssembly
        {
            get
            {
                return cfgAssembly.Value;
            }
            set
            {
                cfgAssembly.SetProp(value);
            }
        }

        /// <summary>
        /// The section header is always written, followed by the three keywords in fixed order.
        /// </summary>
        internal void Save(EdsFormatter formatter)
        {
            formatter.Section("ParamClass", Comment);
            formatter.KeywordC("MaxInst", maxInst).EntryC(maxInst);
            formatter.KeywordC("Descriptor", descriptor).EntryC(descriptor);
            formatter.KeywordC("CfgAssembly", cfgAssembly).EntryC(cfgAssembly);
        }
    }
}
