using System;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.Reader;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The [Params] section: parameters, proxy and proxied parameters, their enumerations
    /// (EnumN / ProxyEnumN / ProxiedEnumN, or the linear [EnumPar] lists) and the proxy size
    /// adders.
    /// </summary>
    public class ParamsSection : AstHandle, IHaveUnknownKeys
    {
        #region Data
        public ParamNodeCollection ParamNodes = new ParamNodeCollection();
        public ProxyParamNodeCollection ProxyParamNodes = new ProxyParamNodeCollection();
        public ProxiedParamNodeCollection ProxiedParamNodes = new ProxiedParamNodeCollection();
        public EnumEntryCollection Enums = new EnumEntryCollection();
        public EnumEntryCollection ProxyEnums = new EnumEntryCollection();
        public EnumEntryCollection ProxiedEnums = new EnumEntryCollection();
        public EnumEntryCollection LinearEnums = new EnumEntryCollection();
        public EnumEntryCollection LinearProxyEnums = new EnumEntryCollection();
        public EnumEntryCollection LinearProxiedEnums = new EnumEntryCollection();
        public SizeAdderCollection ProxyParamSizeAdders = new SizeAdderCollection();
        private UnknownKey[] unknownKeys = new UnknownKey[0];
        #endregion

        public ParamsSection()
        {
        }

        #region Numbering
        public int NextParam
        {
            get
            {
                int max = 0;
                foreach (ParamNode p in ParamNodes)
                    if (p.Number > max) max = p.Number;
                return max + 1;
            }
        }
        public int NextProxyParam
        {
            get
            {
                int max = 0;
                foreach (ProxyParamNode p in ProxyParamNodes)
                    if (p.Number > max) max = p.Number;
                return max + 1;
            }
        }
        public int NextProxiedParam
        {
            get
            {
                int max = 0;
                foreach (ProxiedParamNode p in ProxiedParamNodes)
                    if (p.Number > max) max = p.Number;
                return max + 1;
            }
        }
        #endregion

        #region Lookup
        /// <summary>
        /// The parameter a reference such as "Param3" names; null when there is none.
        /// </summary>
        public ParamNode FindParam(string name)
        {
            foreach (ParamNode p in ParamNodes)
                if ("Param" + p.Number.ToString() == name)
                    return p;
            return null;
        }

        /// <summary>
        /// The enumeration of a parameter, or null when the parameter is null or has no elements.
        /// </summary>
        public EnumEntry FindEnum(ParamNode param)
        {
            if (param == null || param.EnumEntry == null || param.EnumEntry.Elements.Count == 0)
                return null;
            return param.EnumEntry;
        }
        #endregion

        #region IHaveUnknownKeys
        public void AddUnknownKey(UnknownKey key)
        {
            UnknownKey[] tmp = new UnknownKey[unknownKeys.Length + 1];
            unknownKeys.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = key;
            unknownKeys = tmp;
        }

        public UnknownKey[] GetUnknownKeys()
        {
            return unknownKeys;
        }
        #endregion

        #region Save
        /// <summary>
        /// Writes nothing when the section is empty. Each parameter is followed by its
        /// enumeration, except in a linear EDS, whose enumerations go to [EnumPar].
        /// </summary>
        internal void Save(EdsFormatter formatter, bool linear)
        {
            if (ParamNodes.Count == 0 && ProxyParamNodes.Count == 0 && ProxiedParamNodes.Count == 0 &&
                ProxyParamSizeAdders.Count == 0 && unknownKeys.Length == 0)
                return;
            formatter.Section("Params", Comment);
            foreach (ParamNode p in ParamNodes)
                p.Save(formatter, linear);
            foreach (ProxyParamNode p in ProxyParamNodes)
                p.Save(formatter);
            foreach (ProxiedParamNode p in ProxiedParamNodes)
                p.Save(formatter, linear);
            for (int i = 0; i < ProxyParamSizeAdders.Count; i++)
            {
                SizeAdder adder = ProxyParamSizeAdders[i];
                AstString min = SizeAdderValue(adder.Minimum);
                formatter.KeywordC("ProxyParamSizeAdder" + (i + 1).ToString(), min);
                formatter.EntryC(min).EntryC(SizeAdderValue(adder.Maximum)).EntryC(SizeAdderValue(adder.Default));
            }
            foreach (UnknownKey uk in unknownKeys)
                uk.Save(formatter);
        }

        /// <summary>
        /// Size adder values are numbers or strings; numbers go out bare, anything else quoted.
        /// </summary>
        private static AstString SizeAdderValue(string text)
        {
            bool number;
            try
            {
                MyAST.GetNumValue(text);
                number = text.Length > 0;
            }
            catch
            {
                number = false;
            }
            AstString value = new AstString(number);
            value.Value = text;
            return value;
        }
        #endregion
    }
}
