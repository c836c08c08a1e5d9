/*
 * Hosts a filter editor: a combo box of filter managers on top, a toolbar, and a FilterWindow
 * below that shows and edits the filters of the chosen manager. Choosing a combo entry hands its
 * manager to the window, and setting FilterManager from outside selects the matching combo entry,
 * so the two stay in step. Toolbar clicks are dispatched by each button's Tag string. An
 * Application.Idle handler recomputes which buttons are enabled. Save writes the chosen filters as
 * SOAP XML inside a filter element, and Load hands that inner XML back to the current manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ControlsBase;
using CommBase.Filter;
using SysaTix.Filter.Controls;
using CanComm.Filter;
using System.Xml;

namespace SysaTix.Filter
{
    public class FilterControl : UserControl, IFilterWindow
    {
        /// <summary>
        /// Created as the field is initialized, so it exists before the constructor runs; new,
        /// delete, move and selection are all delegated to it.
        /// </summary>
        FilterWindow filterWindow = new FilterWindow();


        public FilterControl()
        {
            InitializeComponent();
            // Runs on the constructing thread before any handle exists, so it normally takes the
            // direct path and just sets AllowDrop.
            EnableDrops(true);
            // Added after InitializeComponent and given no layout there; its position and size
            // come only from OnSizeChanged.
            this.Controls.Add(filterWindow);
            filterComboBox.SelectedIndexChanged += new EventHandler(filterComboBox_SelectedIndexChanged);
            Application.Idle += new EventHandler(Application_Idle);

            // localized strings
            foreach (ToolStripItem item in toolStrip1.Items)
            {
                ToolStripButton tsb = item as ToolStripButton;
                if (tsb == null) continue;
                // The designer's tooltip text serves as a lookup key and is replaced by what
                // RM.GetString returns for it; buttons with empty tooltips are left alone.
                if (tsb.ToolTipText != String.Empty)
                    tsb.ToolTipText = RM.GetString(tsb.ToolTipText);
            }
        }

        
        #region drawing stuff

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            filterWindow.Location = new Point(1, filterComboBox.Bottom);
            // Fills the area under the combo box and leaves a 1-pixel margin for the border drawn
            // in OnPaint, e.g. a 200x150 client with combo bottom 21 gives location (1,21) and
            // size 198x128.
            filterWindow.Size = new Size(this.ClientSize.Width - filterWindow.Location.X - 1, this.ClientSize.Height - filterWindow.Location.Y - 1);
        }

        public void AddFilterManager(IFilterManager filterManager)
        {
            // Managers without any registered filter factory names never reach the combo, so every
            // listed manager can create filters. Adding does not select the entry.
            if (filterManager.FilterFactory.GetNames().Length == 0) return; // do not add filter manager if no filter factories are registered

            filterComboBox.Items.Add(new FilterComboItem(filterManager));
        }

        /// <summary>
        /// Wraps a manager so the combo box shows its Name through ToString while the item still
        /// carries the manager itself.
        /// </summary>
        private class FilterComboItem
        {
            private IFilterManager filterManager;

            public IFilterManager FilterManager
            {
                get { return filterManager; }
            }

            public FilterComboItem(IFilterManager filterManager)
            {
                this.filterManager = filterManager;
            }

            public override string ToString()
            {
                return filterManager.Name;
            }
        }

        #endregion


        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        // user code
        private delegate void DelegateEnableDrops(bool enable);

        public void EnableDrops(bool enable)
        {
            // Invoke is synchronous, so a caller on another thread waits until AllowDrop has been
            // set on the UI thread.
            if (this.InvokeRequired)
            {
                DelegateEnableDrops enableDrops = new DelegateEnableDrops(EnableDrops);
                this.Invoke(enableDrops, new object[] { enable });
            }
            else
            {
                InvokeEnableDrops(enable);
            }
        }

        private void InvokeEnableDrops(bool enable)
        {
            if (filterWindow != null)
            {
                filterWindow.AllowDrop = enable;
            }
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterControl));
            this.filterComboBox = new System.Windows.Forms.ComboBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.newFilterButton = new System.Windows.Forms.ToolStripButton();
            this.delFilterButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.moveUpButton = new System.Windows.Forms.ToolStripButton();
            this.moveDownButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.deactButton = new System.Windows.Forms.ToolStripButton();
            this.actButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.SaveButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // filterComboBox
            // 
            resources.ApplyResources(this.filterComboBox, "filterComboBox");
            this.filterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filterComboBox.Name = "filterComboBox";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newFilterButton,
            this.delFilterButton,
            this.toolStripSeparator1,
            this.moveUpButton,
            this.moveDownButton,
            this.toolStripSeparator2,
            this.deactButton,
            this.actButton,
            this.toolStripSeparator3,
            this.SaveButton,
            this.toolStripButton8});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // newFilterButton
            // 
            this.newFilterButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newFilterButton.Image = global::SysaTix.Properties.Resources.NewScript_32x;
            resources.ApplyResources(this.newFilterButton, "newFilterButton");
            this.newFilterButton.Name = "newFilterButton";
            this.newFilterButton.Tag = "newFilter";
            // 
            // delFilterButton
            // 
            this.delFilterButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.delFilterButton.Image = global::SysaTix.Properties.Resources.icon_delete;
            resources.ApplyResources(this.delFilterButton, "delFilterButton");
            this.delFilterButton.Name = "delFilterButton";
            this.delFilterButton.Tag = "delFilter";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // moveUpButton
            // 
            this.moveUpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.moveUpButton.Image = global::SysaTix.Properties.Resources.arrowUp;
            resources.ApplyResources(this.moveUpButton, "moveUpButton");
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Tag = "moveUp";
            // 
            // moveDownButton
            // 
            this.moveDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.moveDownButton.Image = global::SysaTix.Properties.Resources.arrowDn;
            resources.ApplyResources(this.moveDownButton, "moveDownButton");
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Tag = "moveDown";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // deactButton
            // 
            this.deactButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deactButton.Image = global::SysaTix.Properties.Resources.deactFilter;
            resources.ApplyResources(this.deactButton, "deactButton");
            this.deactButton.Name = "deactButton";
            this.deactButton.Tag = "deactFilter";
            // 
            // actButton
            // 
            this.actButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.actButton.Image = global::SysaTix.Properties.Resources.actFilter;
            resources.ApplyResources(this.actButton, "actButton");
            this.actButton.Name = "actButton";
            this.actButton.Tag = "actFilter";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // SaveButton
            // 
            this.SaveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.SaveButton.Image = global::SysaTix.Properties.Resources.Save_32x;
            resources.ApplyResources(this.SaveButton, "SaveButton");
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Tag = "save";
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton8.Image = global::SysaTix.Properties.Resources.OpenFolder_32x;
            resources.ApplyResources(this.toolStripButton8, "toolStripButton8");
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Tag = "load";
            // 
            // FilterControl
            // 
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.filterComboBox);
            this.Name = "FilterControl";
            resources.ApplyResources(this, "$this");
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox filterComboBox;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton newFilterButton;
        private System.Windows.Forms.ToolStripButton delFilterButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton moveUpButton;
        private System.Windows.Forms.ToolStripButton moveDownButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton deactButton;
        private System.Windows.Forms.ToolStripButton actButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton SaveButton;
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        #endregion

        #region IFilterWindow Members

        public IFilterManager FilterManager
        {
            get { return filterWindow.FilterManager; }
            set
            {
                // Skips work when the same manager is set again. SelectInCombo changes
                // SelectedIndex, which raises SelectedIndexChanged and assigns the same manager to
                // the window once more. A manager not in the combo leaves the previous entry
                // selected.
                if (filterWindow.FilterManager != value)
                {
                    filterWindow.FilterManager = value;
                    SelectInCombo(value);
                }
            }
        }

        public IPropertyEditor PropertyEditor
        {
            get { return filterWindow.PropertyEditor; }
            set { filterWindow.PropertyEditor = value; }
        }

        #endregion


        #region Idle processing

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Pen p = new Pen(SystemColors.ControlDark))
            {
                // Width and height minus one keep the right and bottom edges of the rectangle
                // inside the control.
                e.Graphics.DrawRectangle(p, 0, 0, this.Size.Width - 1, this.Size.Height - 1); 
            }
        }


        private void SelectInCombo(IFilterManager filterManager)
        {
            for (int i = 0; i < filterComboBox.Items.Count; i++)
            {
                // Matches by reference and selects only the first entry holding that manager.
                FilterComboItem item = (FilterComboItem)filterComboBox.Items[i];
                if (item.FilterManager == filterManager)
                {
                    filterComboBox.SelectedIndex = i;
                    break;
                }
            }
        }

        private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (filterComboBox.SelectedItem == null) return;
            filterWindow.FilterManager = ((FilterComboItem)filterComboBox.SelectedItem).FilterManager;
            // Focus moves to the filter list only when the user changed the combo, so selections
            // made through the FilterManager setter do not steal focus.
            if (filterComboBox.Focused) filterWindow.Focus();
        }

        private void Application_Idle(object sender, EventArgs e)
        {
            // Runs whenever the message queue empties, so it is skipped while hidden.
            if (!Visible) return;
            newFilterButton.Enabled = FilterManager != null;
            delFilterButton.Enabled = FilterManager != null && filterWindow.SelectedItems.Count > 0;
            // SelectedItems.Count > 0 is checked first, so Items holds at least one entry before
            // Items[0] is read; the button is off when the top row is selected. The same holds for
            // the last row and moveDown.
            moveUpButton.Enabled = FilterManager != null && filterWindow.SelectedItems.Count > 0 && !filterWindow.Items[0].Selected;
            moveDownButton.Enabled = FilterManager != null && filterWindow.SelectedItems.Count > 0 && !filterWindow.Items[filterWindow.Items.Count - 1].Selected;
            // Activate and deactivate look at every manager in the combo, not only the one shown.
            deactButton.Enabled = AnyFiltersActive;
            actButton.Enabled = AnyFiltersDeactive;
            SaveButton.Enabled = filterWindow.Items.Count > 0;
        }

        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripButton tsb = e.ClickedItem as ToolStripButton;
            if (tsb == null) return;

            // The Tag strings set in InitializeComponent are the keys here; a renamed tag or a new
            // button needs a matching case, otherwise the click does nothing. Separators are
            // filtered out by the cast above.
            switch ((string)tsb.Tag)
            {
                case "newFilter":
                    filterWindow.NewFilter();
                    break;
                case "delFilter":
                    filterWindow.RemoveFilter();
                    break;
                case "moveUp":
                    filterWindow.MoveUp();
                    break;
                case "moveDown":
                    filterWindow.MoveDown();
                    break;
                case "deactFilter":
                    DeactivateAll();
                    break;
                case "actFilter":
                    ActivateAll();
                    break;
                case "save":
                    SaveFilter();
                    break;
                case "load":
                    LoadFilter();
                    break;
            }
        }

        /// <summary>
        /// True as soon as one listed manager reports an active filter.
        /// </summary>
        private bool AnyFiltersActive
        {
            get
            {
                foreach (FilterComboItem item in filterComboBox.Items)
                    if (item.FilterManager != null && item.FilterManager.HasActiveFilters) return true;
                return false;
            }
        }

        private bool AnyFiltersDeactive
        {
            get
            {
                foreach (FilterComboItem item in filterComboBox.Items)
                    if (item.FilterManager != null && item.FilterManager.HasDeactiveFilters) return true;
                return false;
            }
        }

        private void DeactivateAll()
        {
            foreach (FilterComboItem item in filterComboBox.Items)
                if (item.FilterManager != null) item.FilterManager.DeactivateAll();
        }

        private void ActivateAll()
        {
            foreach (FilterComboItem item in filterComboBox.Items)
                if (item.FilterManager != null) item.FilterManager.ActivateAll();
        }

        private void SaveFilter()
        {
            List<FilterWindow.FilterItem> items = new List<FilterWindow.FilterItem>(); 
            SaveFileDialog fd = new SaveFileDialog();
            fd.Filter = "SysaTix Filter Files (.lcf.xml)|*.lcf.xml|All Files (*.*)|*.*";
            fd.FilterIndex = 1;

            System.Xml.XmlTextWriter xmlCanTextWriter = null;
            System.Runtime.Serialization.Formatters.Soap.SoapFormatter soapFormatter = null;
            System.IO.MemoryStream ms                = null;
            try
            {

                // Cancelling returns before anything is opened; the finally block still runs and
                // finds both objects null.
                if (fd.ShowDialog() != DialogResult.OK) return;
                
                // in case of selected filter entries, only use them, else use all
                if (filterWindow.SelectedItems.Count > 0)
                {
                    foreach(FilterWindow.FilterItem fi in filterWindow.SelectedItems)
                    {
                        items.Add(fi);
                    }
                }
                else
                {
                    foreach(FilterWindow.FilterItem fi in filterWindow.Items)
                    {
                        items.Add(fi);
                    }
                }

                soapFormatter = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                ms            = new System.IO.MemoryStream();
                // Closing this writer in the finally block also closes the stream returned by
                // OpenFile.
                xmlCanTextWriter = new System.Xml.XmlTextWriter(fd.OpenFile(), Encoding.UTF8);

                xmlCanTextWriter.WriteStartElement("filter");
                // The file holds one filter element with version 1.0 wrapping a SOAP envelope;
                // LoadFilter expects exactly this shape.
                xmlCanTextWriter.WriteAttributeString("version", "1.0");

                soapFormatter.Serialize(ms, items.Select(f => f.Filter).ToArray());
                // The SOAP bytes are decoded as UTF-8 text and written unescaped, so the envelope
                // nests as real XML elements inside filter instead of as escaped text.
                xmlCanTextWriter.WriteRaw(new UTF8Encoding().GetString(ms.ToArray()));

                xmlCanTextWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                // Any failure, including serialization of a filter, is reported with the chosen
                // file name as the caption.
                MessageBox.Show(this, ex.Message, fd.FileName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (xmlCanTextWriter != null)
                {
                    xmlCanTextWriter.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
            }
        }

        private void LoadFilter()
        {
            OpenFileDialog fd = new OpenFileDialog();

            XmlTextReader xmlCanTextReader = null;
            fd.CheckFileExists = true;
            fd.Filter = "SysaTix Filter Files (.lcf.xml)|*.lcf.xml|All Files (*.*)|*.*";
            fd.FilterIndex = 1;

            try
            {
                if (fd.ShowDialog() != DialogResult.OK) return;
                if (!System.IO.File.Exists(fd.FileName)) return;

                xmlCanTextReader = new XmlTextReader(fd.OpenFile());
                // With DTD processing prohibited the reader throws on a DOCTYPE, and with no
                // resolver no external entity is fetched.
                xmlCanTextReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlCanTextReader.XmlResolver = null;
                // Dropping whitespace nodes makes the reader land directly on the SOAP element
                // after the start tag, which ReadOuterXml needs.
                xmlCanTextReader.WhitespaceHandling = WhitespaceHandling.None;
                xmlCanTextReader.MoveToContent();
                // Fails unless the root element is named filter, then moves onto its first child.
                xmlCanTextReader.ReadStartElement("filter");

                // Returns the child's markup, the SOAP envelope written by SaveFilter, and
                // advances past it so ReadEndElement meets the closing filter tag.
                string xmlRead = xmlCanTextReader.ReadOuterXml();

                // Loads into whichever manager is current in the window.
                FilterManager.Load(xmlRead);

                xmlCanTextReader.ReadEndElement();
            }
            catch(System.Runtime.Serialization.SerializationException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (xmlCanTextReader != null)
                {
                    xmlCanTextReader.Close();
                }
            }
        }

        #endregion

    }
}
