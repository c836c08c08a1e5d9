/*
 * Keeps a collection of dock containers and a DockPanel in step. Adding a container shows it as a
 * document tab and hooks its activation and closing events. Removing one hides it. Activating a
 * tab raises SelectionChanged. Closing a tab raises DocumentClosing and DocumentClosed, with the
 * container's Control as the sender rather than the container itself. SelectedTab reads the active
 * container back out of the panel, and setting it activates the given one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;
using SelveRel.Tools.EventHandling;
using ControlsBase;

namespace SysaTix
{
    class DocumentManager : ObservableCollection<DockContainer>
    {
        public event EventHandler<EventArgs> SelectionChanged;
        public event EventHandler<FormClosingEventArgs> DocumentClosing;
        public event EventHandler<FormClosedEventArgs> DocumentClosed;

        readonly DockPanel panel;

        public DocumentManager(DockPanel panel) : base()
        {
            this.panel = panel;
            // Subscribing to its own CollectionChanged is what ties panel visibility to Add,
            // Insert and Remove on this collection.
            this.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(DocumentManager_CollectionChanged);
        }

        void DocumentManager_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (object deletedItem in e.OldItems)
                    (deletedItem as DockContainer).Hide();
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    var dc = newItem as DockContainer;
                    // The container is shown before its Activated handler is attached, so any
                    // activation during Show raises no SelectionChanged. The BeginInvoke below
                    // activates the tab again later, after every handler is in place, and that
                    // activation does raise it.
                    dc.Show(panel, DockState.Document);
                    dc.Activated += new EventHandler(Item_Activated);
                    // With HideOnClose off, closing a tab really closes the form instead of hiding
                    // it, which is what lets FormClosing and FormClosed reach the handlers wired
                    // here.
                    dc.HideOnClose = false;
                    dc.FormClosing += new FormClosingEventHandler(Item_FormClosing);
                    dc.FormClosed += new FormClosedEventHandler(Item_FormClosed);
                    dc.ShowIcon = false;

                    ((Control)newItem).BeginInvoke(new Action(() => dc.Activate()));
                }
            }
        }

        void Item_FormClosed(object sender, FormClosedEventArgs e)
        {
            OnDocumentClosed((sender as DockContainer)?.Control, e);
        }

        void Item_FormClosing(object sender, FormClosingEventArgs e)
        {
            OnDocumentClosing((sender as DockContainer)?.Control, e);
        }

        void Item_Activated(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        public DockContainer SelectedTab
        {
            get
            {
                // No container may report IsActivated while focus is outside the panel. The
                // fallback then picks the one its pane shows; null means none matched.
                var ret = this.FirstOrDefault(d => d.IsActivated);
                if (ret == null)
                {
                    foreach (var child in this)
                    {
                        if (child.DockHandler?.Pane?.ActiveContent == child)
                        {
                            ret = child;
                            break;
                        }
                    }
                }
                return ret;
            }
            set
            {
                // A null value is ignored, so assigning null does not deactivate the current tab.
                if (value != null)
                    value.Activate();
            }
        }

        public ObservableCollection<DockContainer> TabPages
        {
            // Returns this same instance, so adding or removing through TabPages shows or hides
            // tabs too.
            get { return this; }
        }

        protected virtual void OnSelectionChanged()
        {
            EventHelpers<EventArgs>.SignalEventAsync(this.SelectionChanged, this);
        }

        protected virtual void OnDocumentClosing(object sender, FormClosingEventArgs args)
        {
            // Invoked synchronously, unlike the other two events, so a handler can set Cancel on
            // the args before the form decides whether to close.
            this.DocumentClosing?.Invoke(sender, args);
        }

        protected virtual void OnDocumentClosed(object sender, FormClosedEventArgs args)
        {
            EventHelpers<FormClosedEventArgs>.SignalEventAsync(this.DocumentClosed, sender, args);
        }
    }
}
