/*
 * A numbered node keeps four optional header values (name, path, size, descriptor) and an ordered
 * collection of Member entries, each pairing an optional size with a reference string. Every
 * setter that actually changes a value raises the node's Modified event and names the part that
 * changed. Member edits reach that same event through a handler that Add attaches and Remove
 * detaches. Save writes one keyword built from EntryPrefix and the number, then the header values,
 * then each member in collection order, so a subclass only needs to change the prefix. Comment
 * text on the header values can be edited without raising any event.
 */
using System;
using System.Collections.Generic;
using antlr.collections;
using Eds.DeviceNet.Collections;
using Eds.DeviceNet.OptionalTypes;

namespace Eds.DeviceNet
{
    public class AssemNode : IContainMembers
    {
        /// <summary>
        /// Appended to EntryPrefix to form the saved keyword; changes made through the Number
        /// setter notify listeners.
        /// </summary>
        private int number;
        /// <summary>
        /// Public field: members added straight to it skip the event wiring done by Add, so their
        /// later edits are not relayed by this node.
        /// </summary>
        public MemberCollection Members = new MemberCollection();
        internal OptString name      = new OptString();
        internal OptString path      = new OptString();
        internal OptUShort size      = new OptUShort();
        internal OptUShort descriptor = new OptUShort();

        public AssemNode(int number)
        {
            this.number = number;
        }
        #region Events
        /// <summary>
        /// Does nothing when no handler is attached; otherwise passes this node and the changed
        /// part to the listeners.
        /// </summary>
        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }
        #endregion

        #region Membership
        public void Add(Member member)
        {
            // The member is stored first, and then the node listens to it, so any later change to
            // the member's size or reference is reported as a Members change of this node.
            Members.Add(member);
            member.Modified += new Member.ModifiedDelegate(member_Modified);
            RaiseModified(ModifiedArgs.ModifiedEle.Members);
        }
        public void Remove(Member member)
        {
            // Detaching before removal means edits to the member afterwards no longer raise events
            // here; a new delegate built from the same handler matches the one attached in Add.
            member.Modified -= new Member.ModifiedDelegate(member_Modified);
            Members.Remove(member);
            RaiseModified(ModifiedArgs.ModifiedEle.Members);
        }
        #endregion
        #region IContainMembers
        bool IContainMembers.Move(Member member, bool updn)
        {
            // The collection does the reordering; updn picks the direction, and the result is
            // whatever the collection's Move returns.
            return Members.Move(member,updn);
        }
        bool IContainMembers.ICanMove
        {
            get
            {
                // Moving needs at least two members, so zero or one member reports false.
                return Members != null && Members.Count > 1;
            }
        }
        /// <summary>
        /// Every member change is relayed as a Members change, without saying which member or which
        /// of its fields changed.
        /// </summary>
        private void member_Modified(object sender, Member.ModifiedArgs args)
        {
            RaiseModified(ModifiedArgs.ModifiedEle.Members);
        }
        #endregion

        #region Props
        public int Number
        {
            get { return number; }
            set 
            {
                // Setting the same number again is ignored, so no event fires.
                if (number == value) return;
                number = value;
                RaiseModified(ModifiedArgs.ModifiedEle.Number);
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
                // SetProp reports whether the stored value changed, and only then is the event
                // raised; Path and Size below follow the same pattern.
                if (name.SetProp(value))
                    RaiseModified(ModifiedArgs.ModifiedEle.Name);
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
                if( path.SetProp(value))RaiseModified(ModifiedArgs.ModifiedEle.Path);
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
        public string Descriptor 
        {
            get
            {
                // Read with the second argument 2, and the setter below passes 2 as well, so
                // reading and writing use the same setting.
                return descriptor.GetProp(2);
            }
            set
            {
                if (descriptor.SetProp(value, 2)) RaiseModified(ModifiedArgs.ModifiedEle.Descriptor);
            }
        }
        public string NameComment 
        {
            // This and the other comment accessors change only comment text and raise no Modified
            // event.
            get
            {
                return name.Comment;
            }
            set
            {
                name.Comment = value;
            }
        }
        public string PathComment 
        {
            get
            {
                return path.Comment;
            }
            set
            {
                path.Comment = value;
            }
        }
        public string SizeComment 
        {
            get
            {
                return size.Comment;
            }
            set
            {
                size.Comment = value;
            }
        }
        public string DescriptorComment 
        {
            get
            {
                return descriptor.Comment;
            }
            set
            {
                descriptor.Comment = value;
            }
        }
        #endregion

        public ushort TheSize
        {
            get
            {
                // An explicitly set size wins; when none is set, the size comes from the member
                // collection.
                if (size.Valid) return size.Value;
                return Members.Size;
            }
        }

         #region Save
        public static readonly string InstanceAttribute3 = "InstanceAttribute3";
        /// <summary>
        /// Prefix of the saved keyword: with the default "Assem" and Number 4, the keyword is
        /// "Assem4". ProxiedAssemNode overrides it.
        /// </summary>
        protected virtual string EntryPrefix
        {
            get { return "Assem"; }
        }
        /// <summary>
        /// When no size was given and there are no members, size is set to 0, so the size field is
        /// written with a value. Virtual, so a subclass can prepare other fields before saving.
        /// </summary>
        protected virtual void InitRequired()
        {
            if (!size.Valid && Members.Count == 0)
                size.Value = 0;
        }
        public void Save(EdsFormatter formatter)
        {
            // InitRequired may change size, so it has to run before the fields are written.
            InitRequired();
            // The header carries name, path, size and descriptor in that order, followed by two
            // empty entries; the member entries come after it.
            formatter.KeywordC(EntryPrefix + Number.ToString(), name)
                .EntryC(name).EntryC(path).EntryC(size).EntryC(descriptor)
                .Empty().Empty();
            // Members are written by index in collection order, and each member writes its own
            // size and reference.
            for (int m = 0; m < Members.Count; m++)
            {
                Members[m].Save(formatter);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Event data carrying the node that raised the event; ModifiedArgs adds which part
        /// changed.
        /// </summary>
        public class AssemNodeArgs : EventArgs
        {   
            private AssemNode assemNode;

            public AssemNode AssemNode
            {
                get { return assemNode; }
            }
            public AssemNodeArgs(AssemNode assemNode)
            {
                this.assemNode = assemNode;
            }
        }
        public delegate void AssemNodeDelegate(object sender, AssemNodeArgs args);
        public class ModifiedArgs : AssemNodeArgs
        {
            /// <summary>
            /// One value per reported part; Members covers adding, removing and edits inside a
            /// member.
            /// </summary>
            public enum ModifiedEle
            {
                Number, Name, Path, Size, Descriptor, Members
            }
            private ModifiedEle modified;
            public ModifiedEle Modified
            {
                get { return modified; }
            }
            public ModifiedArgs(AssemNode assemNode, ModifiedEle modified)
                : base(assemNode)
            {
                this.modified = modified;
            }
        }
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;

        /// <summary>
        /// One member entry: an optional unsigned size and a reference string whose quoting is
        /// decided again each time it is saved.
        /// </summary>
        public class Member : ICloneable
        {
            public class MemberArgs : EventArgs
            {
                private Member member;

                public Member Member
                {
                    get { return member; }
                }
                public MemberArgs(Member member)
                {
                    this.member = member;
                }
            }
            public delegate void MemberDelegate(object sender, MemberArgs args);

            public class ModifiedArgs : MemberArgs
            {
                public enum ModifiedEle
                {
                    Size, Reference
                }
                private ModifiedEle modified;

                public ModifiedEle Modified
                {
                    get { return modified; }
                }
                public ModifiedArgs(Member member, ModifiedEle modified)
                    : base(member)
                {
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
            /// <summary>
            /// Reports whether a size value was set, without going through the string form of Size.
            /// </summary>
            public bool SizeValid
            {
                get
                {
                    return size.Valid;
                }
            }
            public string Reference 
            {
                get
                {
                    return reference.GetProp();
                }
                set
                {
                    if (reference.SetProp(value))
                    {
                        RaiseModified(ModifiedArgs.ModifiedEle.Reference);
                    }
                }
            }
            #region Instances
            /// <summary>
            /// The reference constructor runs first, and then size is replaced by one built from
            /// its own parse-tree node.
            /// </summary>
            public Member(AST size, AST reference)
                : this(reference)
            {
                this.size = new OptUShort(size);
            }
            internal OptUShort size = new OptUShort();
            internal OptString reference = new OptString();

            public Member(AST reference)
            {
                // With no reference node, the member keeps the empty default reference.
                if (reference == null) return;
                this.reference = new OptString(reference);
                // Quoting is turned on only for the two quoted reference token types; Save
                // recomputes it from the text anyway.
                this.reference.Quotes = (reference.Type == Antlr.APS3BaseWalker.QuotedParameterReference ||
                    reference.Type == Antlr.APS3BaseWalker.QuotedSectionReference);
            }
            /// <summary>
            /// Used by Clone to adopt the size and reference objects it has already copied.
            /// </summary>
            private Member(OptUShort s, OptString r)
            {
                size = s;
                reference = r;
            }
            public Member()
            {
            }

            #endregion
            /// <summary>
            /// Reference texts that start with one of these words are written without quotes;
            /// ModuleMemberList also suppresses the size entry in Save.
            /// </summary>
            public static string[] ReferenceKeywords = 
                new string[]{"ExternalID", 
                    "InputSlotMask0", 
                    "InputSlotMask1", 
                    "OutputSlotMask0", 
                    "OutputSlotMask1", 
                    "ConfigSlotMask0", 
                    "ConfigSlotMask1",
                    "ModuleMemberList"
                    };
            /// <summary>
            /// Reference prefixes that also turn quoting off; Quotes checks these before the
            /// keywords.
            /// </summary>
            private static string[] prefixe = new string[]{"Param","ProxyParam","ProxiedParam"
                    ,"Assem", "ProxyAssem", "ProxiedAssem"};
            
            #region Save

            /// <summary>
            /// Decides quoting from the reference text alone. It returns false when the text starts
            /// with any prefix or keyword, or when the whole text parses as an unsigned integer,
            /// and true otherwise. For example, "Param12" and "42" give false, while "-1" fails
            /// uint parsing and gives true.
            /// </summary>
            private bool Quotes(string value)
            {
                foreach (string p in prefixe)
                    if (value.StartsWith(p))
                        return false;
                foreach (string w in ReferenceKeywords)
                    if (value.StartsWith(w))
                        return false;
                // A parse failure is the signal to quote, so the exception is caught and ignored.
                try
                {
                    uint.Parse(value);
                    return false;
                }
                catch
                {
                }
                return true;
            }

            internal void Save(EdsFormatter formatter)
            {
                // A ModuleMemberList reference is written with no size entry before it; every
                // other reference gets its size first.
                if( reference.GetProp() != "ModuleMemberList")
                    formatter.EntryC(size, true);
                // Overwrites the quoting set at construction from the current text, so the quoting
                // always matches the value being written.
                reference.Quotes = Quotes(reference.Value);
                formatter.EntryC(reference);
            }
            #endregion

            #region ICloneable Members

            public object Clone()
            {
                // The new member gets its own size and reference objects holding the same values,
                // so an edit through one member does not affect the other.
                return new Member((OptUShort)size.Clone(), (OptString)reference.Clone());
            }

            #endregion
        }
        #endregion
    }
}
