/*
 * Shows a tree folder for a set of unknown sections; one plain Item per section name is added each
 * time it expands and all are cleared after it collapses.
 */
using System.Windows.Forms;
using static DeviceNetEdsEditor.EdsTree;
using Eds.DeviceNet;
using Eds.DeviceNet.Collections;

namespace DeviceNetEdsEditor.Items
{
    /// <summary>
    /// This item wraps around a folder for Unknown Sections.
    /// </summary>
    class UnknownSectionFolderItem : Item
    {
        private Command.ICommandProcessor cp;
        private UnknownSectionCollection unknownSections;

        public UnknownSectionFolderItem(Command.ICommandProcessor cp, UnknownSectionCollection unknownSections) : base("Unknown Sections")
        {
            this.cp = cp;
            this.unknownSections = unknownSections;
            ImageIndex = 0;
        }

        /// <summary>
        /// Always draws the expander, because the children exist only while the folder is expanded.
        /// </summary>
        public override bool DrawPlus
        {
            get { return true; }
        }

        /// <summary>
        /// Children are built on each expand from the current collection, so the list reflects
        /// sections added since the last expansion.
        /// </summary>
        public override void OnBeforeExpand(System.Windows.Forms.TreeListViewCancelEventArgs e)
        {
            ImageIndex = 1;
            foreach (UnknownSection section in unknownSections)
                Items.Add(new Item(section.Name));
            base.OnBeforeExpand(e);
        }

        public override void OnAfterCollapse(System.Windows.Forms.TreeListViewEventArgs e)
        {
            ImageIndex = 0;
            base.OnAfterCollapse(e);
            // Clearing after collapse stops the next expansion from adding duplicate children.
            Items.Clear();
        }
    }
}
