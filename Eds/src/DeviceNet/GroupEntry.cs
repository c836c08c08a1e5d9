/*
 * A numbered group holds a name and a collection of unsigned member values. Changes made through
 * SetName, SetNumber and SetMembers raise Modified, naming the part that changed. Save writes a
 * "Group" keyword, the name, the member count and then each member.
 */
using System;
using Eds.DeviceNet.Collections;

namespace Eds.DeviceNet
{
    public class GroupEntry
    {
        #region Events
        private void RaiseModified(ModifiedArgs.ModifiedEle modified)
        {
            if (Modified == null) return;
            Modified(this, new ModifiedArgs(this, modified));
        }
        #endregion

        #region Data
        /// <summary>
        /// Internal: code that writes it directly bypasses SetName and raises no event.
        /// </summary>
        internal AstString name = new AstString();
        private int grpNumber;
        private AstUShortCollection members = new AstUShortCollection();
        #endregion

        public GroupEntry(int number)
        {
            grpNumber = number;
        }

        #region Props
        public string Name
        {
            get
            {
                return name.Value;
            }
        }
        public void SetName(string name)
        {
            // Raised only when SetProp reports a change.
            if (this.name.SetProp(name))
                RaiseModified(ModifiedArgs.ModifiedEle.Name);
        }

        public int GrpNumber
        {
            get { return grpNumber; }
        }
        public void SetNumber(int number)
        {
            // Setting the same number again raises nothing.
            if (grpNumber == number) return;
            grpNumber = number;
            RaiseModified(ModifiedArgs.ModifiedEle.Number);
        }
        public AstUShortCollection Members
        {
            get { return members; }
        }
        public void SetMembers(AstUShortCollection newMembers)
        {
            // Members is cleared before newMembers is read, so passing this group's own Members
            // collection leaves it empty; the Param event fires on every call, even when the list
            // ends up the same.
            Members.Clear();
            foreach (AstUShort m in newMembers)
                Members.Add(m);
            RaiseModified(ModifiedArgs.ModifiedEle.Param);
        }
        #endregion

        #region Save
        /// <summary>
        /// Example: group 3 with two members writes the keyword "Group3", the name, the count 2,
        /// and then the two member values.
        /// </summary>
        internal void Save(EdsFormatter formatter)
        {
            formatter.KeywordC("Group" + grpNumber.ToString(), name);
            formatter.EntryC(name);
            formatter.Entry(Members.Count, string.Empty);
            foreach (AstUShort s in Members)
                formatter.EntryC(s);
        }
        #endregion

        #region Helpers
        public class GroupArgs : EventArgs
        {   
            private GroupEntry group;

            public GroupEntry Group
            {
                get { return group; }
            }
            public GroupArgs(GroupEntry group)
            {
                this.group = group;
            }
        }
        public delegate void GroupDelegate(object sender, GroupArgs args);
        public class ModifiedArgs : GroupArgs
        {
            public enum ModifiedEle
            {
                Number, Name, Param
            }
            private ModifiedEle modified;
            public ModifiedEle Modified
            {
                get { return modified; }
            }
            public ModifiedArgs(GroupEntry group, ModifiedEle modified)
                : base(group)
            {
                this.modified = modified;
            }
        }
        public delegate void ModifiedDelegate(object sender, ModifiedArgs args);
        public event ModifiedDelegate Modified;
        #endregion
    }
}
