/*
 * Collects group entries and writes them under one "Groups" section with its comment; with no
 * groups, not even the section header is written.
 */
using Eds.DeviceNet.Collections;

namespace Eds.DeviceNet
{
    public class GroupSection : AstHandle
    {
        public GroupEntryCollection Groups = new GroupEntryCollection();

        public GroupSection()
        {
        }
        public void Add(GroupEntry g)
        {
            Groups.Add(g);
        }

        internal void Save(EdsFormatter formatter)
        {
            if (Groups.Count == 0) return;
            formatter.Section("Groups", Comment);
            foreach (GroupEntry g in Groups)
                g.Save(formatter);
        }
    }
}
