/*
 * Holds one rack entry that a module lists: the rack's vendor, product type and code, and
 * revisions, plus a list of legal slot numbers. Each key field's setter raises Modified only when
 * SetProp reports a change. LegalSlotText converts the slot list to and from text and raises
 * Modified on every set. Save writes the entry under whatever keyword its caller numbers.
 */
using System;
using System.Text;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.Reader;

namespace Eds.DeviceNet
{
    /// <summary>
    /// One RackN entry of a module's [Modular] section: the electronic key of a rack the module
    /// fits in, and the slots it may be plugged into (none = any slot).
    /// </summary>
    public class RackFields : AstHandle
    {
        #region Events
        public class ModifiedArgs : EventArgs
        {
            /// <summary>
            /// ProductType and ProductCode here belong to the ProdType and ProdCode properties.
            /// </summary>
            public enum ModifiedEle { VendorID, ProductType, ProductCode, MajorRev, MinorRev, LegalSlots }
            private RackFields rack;
            private ModifiedEle modified;
            public RackFields Rack { get { return rack; } }
            public ModifiedEle Modified { get { return modified; } }
            public ModifiedArgs(RackFields rack, ModifiedEle modified)
            {
                this.rack = rack;
                this.modified = modified;
            }
        }
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;

        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }
        #endregion

        #region Data
        internal AstUShort vendorID = new AstUShort();
        internal AstUShort prodType = new AstUShort();
        internal AstUShort prodCode = new AstUShort();
        internal AstByte majorRev = new AstByte();
        internal AstByte minorRev = new AstByte();
        /// <summary>
        /// An empty list means the module may sit in any slot; Save then writes only the key
        /// fields.
        /// </summary>
        private AstUShortCollection legalSlots = new AstUShortCollection();
        #endregion

        public RackFields()
        {
        }

        /// <summary>
        /// Assigns Value directly, so no Modified is raised, and no handler could be attached yet
        /// anyway.
        /// </summary>
        public RackFields(ushort vendorID)
        {
            this.vendorID.Value = vendorID;
        }

        #region Props
        public ushort VendorID
        {
            get { return vendorID.Value; }
            set { if (vendorID.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.VendorID); }
        }
        public ushort ProdType
        {
            get { return prodType.Value; }
            set { if (prodType.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProductType); }
        }
        public ushort ProdCode
        {
            get { return prodCode.Value; }
            set { if (prodCode.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.ProductCode); }
        }
        public byte MajorRev
        {
            get { return majorRev.Value; }
            set { if (majorRev.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.MajorRev); }
        }
        public byte MinorRev
        {
            get { return minorRev.Value; }
            set { if (minorRev.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.MinorRev); }
        }

        /// <summary>
        /// Returns the live collection, so adding or removing through it raises no Modified, unlike
        /// LegalSlotText.
        /// </summary>
        public AstUShortCollection LegalSlots
        {
            get { return legalSlots; }
        }

        /// <summary>
        /// The legal slots as text, e.g. "1, 2, 5"; empty when the module fits any slot. Set
        /// takes numbers separated by commas or blanks (decimal, 0x.. or 0b..).
        /// </summary>
        public string LegalSlotText
        {
            get
            {
                StringBuilder text = new StringBuilder();
                foreach (AstUShort slot in legalSlots)
                {
                    if (text.Length > 0)
                        text.Append(", ");
                    text.Append(slot.ToString());
                }
                return text.ToString();
            }
            set
            {
                // Clearing comes first, so the text replaces the list rather than adding to it. If
                // a part fails to parse, the exception leaves only the slots parsed before it, and
                // no event is raised.
                legalSlots.Clear();
                // Commas, blanks and semicolons all act as separators, and empty pieces are
                // dropped. For example, "3,,4; 7" gives the slots 3, 4 and 7, and an empty text
                // gives no slots.
                foreach (string part in value.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    legalSlots.Add(new AstUShort((ushort)MyAST.GetNumValue(part)));
                // Raised on every set, even when the list ends up the same, because nothing
                // compares the old slots with the new ones.
                RaiseModified(ModifiedArgs.ModifiedEle.LegalSlots);
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Key fields, then (when slots are given) three empty fields and the slot numbers, e.g.
        /// "Rack1 = 1, 12, 3, 1, 1,,,, 1, 2;".
        /// </summary>
        internal void Save(EdsFormatter formatter, string keyword)
        {
            formatter.KeywordC(keyword, vendorID);
            // The five key fields always go out; with no legal slots, the entry ends here.
            formatter.EntryC(vendorID).EntryC(prodType).EntryC(prodCode).EntryC(majorRev).EntryC(minorRev);
            if (legalSlots.Count == 0)
                return;
            // Three placeholder fields sit between the minor revision and the first slot number.
            formatter.Empty().Empty().Empty();
            foreach (AstUShort slot in legalSlots)
                formatter.EntryC(slot);
        }
        #endregion
    }
}
