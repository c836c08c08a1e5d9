/*
 * Holds one numbered entry of seven fields: size, bits, mask, name, length, path and help. Setters
 * raise Modified only when the stored value changes, naming the field. The internal constructor
 * builds each field from a parse-tree node and takes path quoting from the path token type, while
 * the public constructor starts empty with path quoted. Save writes a keyword made from a
 * caller-supplied prefix and the number, then the seven fields in fixed order.
 */
using antlr.collections;
using Eds.DeviceNet;
using Eds.DeviceNet.OptionalTypes;
using Eds.DeviceNet.Reader;
using Eds.DeviceNet.Collections;
using System;
namespace Eds.DeviceNet
{
    public class ConnectionEntry : AstHandle
    {
        #region Data
        /// <summary>
        /// Appended to the prefix passed to Save to form the keyword.
        /// </summary>
        private uint number = 0;
        private AstUShort size = new AstUShort();  //optional
        private AstUShort bits = new AstUShort();  //optional

        private AstUShort mask = new AstUShort();  //optional
        private AstString name = new AstString();
        private AstUShort len = new AstUShort();   //conditionally required
        private AstString path = new AstString();    //conditionally required
        private OptString help = new OptString();  //optional
        #endregion

        public event ModifiedDelegate Modified;
        /// <summary>
        /// With no handler attached, no event data is built.
        /// </summary>
        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }

        #region Props
        public uint Number
        {
            get { return number; }
            set
            {
                // Assigning the current number again raises nothing.
                if (number == value) return;
                number = value;
                RaiseModified(ModifiedArgs.ModifiedEle.Number);
            }
        }
        public string Size
        {
            get
            {
                return size.GetProp();
            }
            set
            {
                if (size.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Size);
            }
        }
        public string Bits
        {
            get
            {
                return bits.GetProp();
            }
            set
            {
                if (bits.SetProp((value))) RaiseModified(ModifiedArgs.ModifiedEle.Bits);
            }
        }
        public string Mask
        {
            get
            {
                return mask.GetProp();
            }
            set
            {
                // Unlike the other numeric setters, Mask passes along the number base that
                // MyAST.GetNumBase reads from the new text itself.
                if (mask.SetProp(value, MyAST.GetNumBase(value)))
                    RaiseModified(ModifiedArgs.ModifiedEle.Mask);
            }
        }
        public string Name
        {
            get
            {
                return name.GetProp();
            }
            set
            {
                if (name.SetProp(value))
                    RaiseModified(ModifiedArgs.ModifiedEle.Name);
            }
        }
        public string Length
        {
            get
            {
                return len.GetProp();
            }
            set
            {
                if (len.SetProp(value))
                    RaiseModified(ModifiedArgs.ModifiedEle.Length);
            }
        }
        public string Path
        {
            get
            {
                return path.GetProp();
            }
            set
            {
                if (path.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Path);
            }
        }
        public string Help
        {
            get
            {
                return help.GetProp();
            }
            set
            {
                if (help.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Help);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Carries which field changed; the Modified property is its only public member.
        /// </summary>
        public class ModifiedArgs
        {
            public enum ModifiedEle
            {
                Number, Size, Bits, Mask, Name, Length, Path, Help
            }
            ConnectionEntry info;
            private ModifiedEle modified;

            public ModifiedEle Modified
            {
                get { return modified; }
            }
            public ModifiedArgs(ConnectionEntry info, ModifiedEle modified)
            {
                this.info = info;
                this.modified = modified;
            }
        }

        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);

        #endregion

        internal ConnectionEntry(uint i, AST s, AST b, AST m, AST n, AST l, AST p, AST h)
        {
            number = i;
            size = new AstUShort(s);
            bits = new AstUShort(b);
            mask = new AstUShort(m);
            name = new AstString(n);
            len = new AstUShort(l);
            path = new AstString(p);
            // Path is quoted only when its token is a quoted parameter or quoted section
            // reference, whereas the public constructor always quotes it.
            path.Quotes = p.Type == Antlr.APS3BaseWalker.QuotedParameterReference ||
                p.Type == Antlr.APS3BaseWalker.QuotedSectionReference;
            help = new OptString(h);
        }

        public ConnectionEntry()
        {
            path.Quotes = true;
        }

        internal void Save(EdsFormatter formatter, string prefix)
        {
            // For prefix P and number 7 the keyword is P7, with size passed alongside it; the
            // fields follow in the order size, bits, mask, name, length, path, help.
            formatter.KeywordC(prefix + number.ToString(), size);
            formatter.EntryC(size)
                .EntryC(bits).EntryC(mask)
                .EntryC(name).EntryC(len)
                .EntryC(path).EntryC(help);
        }
    }
}
