/*
 * Holds one proxy assembly entry for the file model. It keeps a number, four optional module
 * fields (name, path, size, descriptor) and an ordered member list. Property setters raise
 * Modified only when a value actually changes. Save writes the entry's keyword line followed by
 * each member's own fields, and Clone produces an independent copy with cloned members.
 */
using System;
using System.Collections.Generic;
using Eds.DeviceNet.OptionalTypes;
using Eds.DeviceNet.Collections;

namespace Eds.DeviceNet
{
    /// <summary>
    /// Proxy assembly entry written under the ProxyAssem prefix; unlike AssemNode it does not
    /// subscribe to member changes, and member adds or removals raise no event.
    /// </summary>
    public class ProxyAssemNode : ICloneable, IContainMembers
    {
        #region Props
        /// <summary>
        /// An equal value returns early, so assigning the current number raises nothing.
        /// </summary>
        public int Number
        {
            get { return number; }
            set 
            {
                if (number == value) return;
                number = value;
                RaiseModified(ModifiedArgs.ModifiedEle.Number);
            }
        }
        /// <summary>
        /// The event fires only when SetProp reports a change, so setting the same text again stays
        /// silent.
        /// </summary>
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
        public string Path
        {
            get
            {
                return path.GetProp();
            }
            set
            {
                if ( path.SetProp(value) ) RaiseModified(ModifiedArgs.ModifiedEle.Path);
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
                if(size.SetProp(value)) RaiseModified(ModifiedArgs.ModifiedEle.Size);
            }
        }
        /// <summary>
        /// The argument 2 is passed to both GetProp and SetProp, so text read from this property
        /// can be assigned back in the same form.
        /// </summary>
        public string Descriptor
        {
            get
            {
                return descriptor.GetProp(2);
            }
            set
            {
                if( descriptor.SetProp(value, 2) ) RaiseModified(ModifiedArgs.ModifiedEle.Descriptor);
            }
        }
        /// <summary>
        /// The comment setters raise no Modified event, so listeners are not told about comment
        /// edits.
        /// </summary>
        public string NameComment
        {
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

        /// <summary>
        /// Unlike Size, which returns text, this gives the numeric size used for layout.
        /// </summary>
        public ushort TheSize
        {
            get
            {
                // Explicit size wins; otherwise the size is summed from the members.
                if (size.Valid) return (ushort)size.Value;
                return Members.Size;
            }
        }
        #endregion

        #region Membership
        /// <summary>
        /// A public field, so callers can add to it directly; Add and Remove do nothing beyond
        /// calling the collection.
        /// </summary>
        public MemberCollection Members = new MemberCollection();

        public void Add(AssemNode.Member member)
        {
            Members.Add(member);
        }
        public void Remove(AssemNode.Member member)
        {
            Members.Remove(member);
        }
        #endregion
        #region IContainMembers
        /// <summary>
        /// Returns whatever the collection reports for the requested move; this class adds no
        /// checks and raises no event.
        /// </summary>
        bool IContainMembers.Move(AssemNode.Member member, bool updn)
        {
            return Members.Move(member, updn);
        }
        /// <summary>
        /// A list with zero or one member gives false, so the UI can disable moving.
        /// </summary>
        bool IContainMembers.ICanMove
        {
            get
            {
                return Members != null && Members.Count > 1;
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// Protected so derived classes can read it; the constructor sets it through Number.
        /// </summary>
        protected int number;
        internal ModuleOptString name = new ModuleOptString();
        internal ModuleOptString path = new ModuleOptString();
        internal ModuleOptUShort size = new ModuleOptUShort();
        internal ModuleOptUShort descriptor = new ModuleOptUShort();
        #endregion

        #region Save
        protected virtual void InitRequired()
        {
            // A proxy entry with neither a size nor members still needs one, so size 0 is set
            // before writing.
            if (!size.Valid && Members.Count == 0)
                size.SetProp((ushort)0);
        }
        /// <summary>
        /// The order of steps is fixed: the required size is set first, then the keyword line with
        /// name, path, size and descriptor plus two empty fields, then each member in list order.
        /// Each member writes its size (skipped for a ModuleMemberList reference) and its
        /// reference.
        /// </summary>
        public void Save(EdsFormatter formatter)
        {
            InitRequired();
            // Keyword is fixed as "ProxyAssem" plus the number, e.g. "ProxyAssem3".
            formatter.KeywordC(string.Format("ProxyAssem{0}", Number), name)
                .EntryC(name).EntryC(path).EntryC(size).EntryC(descriptor)
                .Empty().Empty();
            for (int m = 0; m < Members.Count; m++)
            {
                Members[m].Save(formatter);
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// This is a separate type from AssemNode.AssemNodeArgs and carries a ProxyAssemNode, so
        /// handlers written for one cannot be attached to the other.
        /// </summary>
        public class AssemNodeArgs : EventArgs
        {
            private ProxyAssemNode assemNode;

            public ProxyAssemNode AssemNode
            {
                get { return assemNode; }
            }
            public AssemNodeArgs(ProxyAssemNode assemNode)
            {
                this.assemNode = assemNode;
            }
        }
        public delegate void AssemNodeDelegate(object sender, AssemNodeArgs args);
        public class ModifiedArgs : AssemNodeArgs
        {
            /// <summary>
            /// There is no Members value, because member changes are never reported by this class.
            /// </summary>
            public enum ModifiedEle
            {
                Number, Name, Path, Size, Descriptor
            }
            private ModifiedEle modified;
            public ModifiedEle Modified
            {
                get { return modified; }
            }
            public ModifiedArgs(ProxyAssemNode assemNode, ModifiedEle modified)
                : base(assemNode)
            {
                this.modified = modified;
            }
        }
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;

        #region Events
        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }
        #endregion
        #endregion

        public ProxyAssemNode(int number)
        {
            // Goes through the property, but no handler can be attached yet, so no event fires.
            Number = number;
        }

        #region ICloneable Members

        public object Clone()
        {
            // The copy starts with the same number, so the Number assignment below hits the
            // equal-value return and raises nothing.
            ProxyAssemNode cp = new ProxyAssemNode(Number);
            // Property setters are used, so only values that differ from the defaults count as
            // changes; the copy starts with no subscribers.
            cp.Number = Number;
            cp.Name = Name;
            cp.Path = Path;
            cp.Size = Size;
            cp.Descriptor = Descriptor;
            // Members are cloned, each with its own size and reference objects.
            foreach (AssemNode.Member m in Members)
                cp.Members.Add((AssemNode.Member)m.Clone());
            return cp;
        }
        #endregion
    }
}
