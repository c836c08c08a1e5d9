/*
 * Holds the identity keys of a device description in Ast nodes and exposes each one through a
 * property, then writes them all back out in Save. Each setter passes the value to its node's
 * SetProp and raises Modified only when SetProp returns true. Keys collected through AddUnknownKey
 * are replayed after the known keys. The comment properties read and write the text attached to
 * each node and never raise Modified.
 */
using System;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
    /// <summary>
    /// The [Device] section: the electronic key (vendor, product type and code, revisions) with
    /// the names that go with it. Every property setter raises Modified only when the value
    /// really changes.
    /// </summary>
    public class DeviceSection : AstHandle, IHaveUnknownKeys
    {
        #region Events
        /// <summary>
        /// Event payload naming the section and the single key whose value changed, so one handler
        /// can serve every property by switching on Modified.
        /// </summary>
        public class ModifiedArgs : EventArgs
        {
            public enum ModifiedEle
            {
                VendCode, VendName, ProdType, ProdTypeStr, ProdCode, MajRev, MinRev, ProdName,
                Catalog, ExcludeFromAdapterRackConnection, Icon
            }
            private DeviceSection deviceSection;
            private ModifiedEle modified;
            public DeviceSection DeviceSection { get { return deviceSection; } }
            public ModifiedEle Modified { get { return modified; } }
            public ModifiedArgs(DeviceSection deviceSection, ModifiedEle modified)
            {
                this.deviceSection = deviceSection;
                this.modified = modified;
            }
        }
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;

        /// <summary>
        /// Builds fresh arguments for each change and calls the handlers synchronously. With no
        /// subscriber it returns before allocating anything. A handler that throws makes the setter
        /// throw after SetProp has already run.
        /// </summary>
        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }
        #endregion

        #region Data
        /// <summary>
        /// These fields are internal so code in the assembly can reach the nodes themselves,
        /// comments included, rather than only their values. Each node is created up front, so a
        /// fresh section returns default values from its getters instead of failing.
        /// </summary>
        internal AstUShort vendCode = new AstUShort();
        internal AstString vendName = new AstString();
        internal AstUShort prodType = new AstUShort();
        internal AstString prodTypeStr = new AstString();
        internal AstUShort prodCode = new AstUShort();
        internal AstByte majRev = new AstByte();
        internal AstByte minRev = new AstByte();
        internal AstString prodName = new AstString();
        internal OptString catalog = new OptString();
        /// <summary>
        /// Uses the modular section's Yes/No node type, so this key is written without quotes.
        /// </summary>
        internal ModularSection.ExactMatch excludeFromAdapterRackConnection = new ModularSection.ExactMatch();
        internal OptString icon = new OptString();
        /// <summary>
        /// Starts as an empty array rather than null, so GetUnknownKeys and the loop in Save need
        /// no null check.
        /// </summary>
        private UnknownKey[] unknownKeys = new UnknownKey[0];
        #endregion

        public DeviceSection()
        {
        }

        #region Props
        public ushort VendCode
        {
            get { return vendCode.Value; }
            // Every setter follows this pattern: SetProp decides whether anything changed, and
            // only a true result raises Modified with the matching ModifiedEle. For example,
            // setting VendCode to the number it already holds raises nothing.
            set { if (vendCode.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.VendCode); }
        }
        public string VendName
        {
            get { return vendName.Value; }
            set { if (vendName.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.VendName); }
        }
        public ushort ProdType
        {
            get { return prodType.Value; }
            set { if (prodType.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProdType); }
        }
        public string ProdTypeStr
        {
            get { return prodTypeStr.Value; }
            set { if (prodTypeStr.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProdTypeStr); }
        }
        public ushort ProdCode
        {
            get { return prodCode.Value; }
            set { if (prodCode.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProdCode); }
        }
        public byte MajRev
        {
            get { return majRev.Value; }
            set { if (majRev.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.MajRev); }
        }
        public byte MinRev
        {
            get { return minRev.Value; }
            set { if (minRev.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.MinRev); }
        }
        public string ProdName
        {
            get { return prodName.Value; }
            set { if (prodName.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProdName); }
        }
        /// <summary>
        /// Optional; an empty text removes the key from the file.
        /// </summary>
        public string Catalog
        {
            // The optional keys are read through GetProp rather than Value, unlike the mandatory
            // keys above.
            get { return catalog.GetProp(); }
            set { if (catalog.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Catalog); }
        }
        /// <summary>
        /// Optional Yes/No key; an empty text removes it.
        /// </summary>
        public string ExcludeFromAdapterRackConnection
        {
            get { return excludeFromAdapterRackConnection.GetProp(); }
            set { if (excludeFromAdapterRackConnection.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ExcludeFromAdapterRackConnection); }
        }
        public string Icon
        {
            get { return icon.GetProp(); }
            set { if (icon.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Icon); }
        }

        /// <summary>
        /// The comment accessors go straight to each node's Comment, so listeners are not told when
        /// only a comment changes.
        /// </summary>
        public string VendCodeComment { get { return vendCode.Comment; } set { vendCode.Comment = value; } }
        public string VendNameComment { get { return vendName.Comment; } set { vendName.Comment = value; } }
        public string ProdTypeComment { get { return prodType.Comment; } set { prodType.Comment = value; } }
        public string ProdTypeStrComment { get { return prodTypeStr.Comment; } set { prodTypeStr.Comment = value; } }
        public string ProdCodeComment { get { return prodCode.Comment; } set { prodCode.Comment = value; } }
        public string MajRevComment { get { return majRev.Comment; } set { majRev.Comment = value; } }
        public string MinRevComment { get { return minRev.Comment; } set { minRev.Comment = value; } }
        public string ProdNameComment { get { return prodName.Comment; } set { prodName.Comment = value; } }
        public string CatalogComment { get { return catalog.Comment; } set { catalog.Comment = value; } }
        public string ExcludeFromAdapterRackConnectionComment { get { return excludeFromAdapterRackConnection.Comment; } set { excludeFromAdapterRackConnection.Comment = value; } }
        public string IconComment { get { return icon.Comment; } set { icon.Comment = value; } }
        #endregion

        #region IHaveUnknownKeys
        /// <summary>
        /// Grows the array by one on each call, copying the old entries first. A section holding
        /// two keys gets a new array of three, with the new key at index 2, so keys keep the order
        /// in which they were added.
        /// </summary>
        public void AddUnknownKey(UnknownKey key)
        {
            UnknownKey[] tmp = new UnknownKey[unknownKeys.Length + 1];
            unknownKeys.CopyTo(tmp, 0);
            tmp[tmp.Length - 1] = key;
            unknownKeys = tmp;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy. Writing into its elements changes the
        /// section. A caller that holds the array will not see keys added later, because
        /// AddUnknownKey swaps in a new array.
        /// </summary>
        public UnknownKey[] GetUnknownKeys()
        {
            return unknownKeys;
        }
        #endregion

        #region Save
        /// <summary>
        /// Keys in the order of the EDS specification; optional keys only when set, unknown keys
        /// last as they were read.
        /// </summary>
        internal void Save(EdsFormatter formatter)
        {
            formatter.Section("Device", Comment);
            // The mandatory keys are always handed to the formatter, even when their node still
            // holds its default value.
            formatter.KeywordC("VendCode", vendCode).EntryC(vendCode);
            formatter.KeywordC("VendName", vendName).EntryC(vendName);
            formatter.KeywordC("ProdType", prodType).EntryC(prodType);
            formatter.KeywordC("ProdTypeStr", prodTypeStr).EntryC(prodTypeStr);
            formatter.KeywordC("ProdCode", prodCode).EntryC(prodCode);
            formatter.KeywordC("MajRev", majRev).EntryC(majRev);
            formatter.KeywordC("MinRev", minRev).EntryC(minRev);
            formatter.KeywordC("ProdName", prodName).EntryC(prodName);
            // The written order is Catalog, Icon, then ExcludeFromAdapterRackConnection, which
            // differs from the property and ModifiedEle order. KeywordOptS gets the whole node, so
            // it can leave out an optional key that is not set.
            formatter.KeywordOptS("Catalog", catalog);
            formatter.KeywordOptS("Icon", icon);
            formatter.KeywordOptS("ExcludeFromAdapterRackConnection", excludeFromAdapterRackConnection);
            foreach (UnknownKey uk in unknownKeys)
                uk.Save(formatter);
        }
        #endregion
    }
}
