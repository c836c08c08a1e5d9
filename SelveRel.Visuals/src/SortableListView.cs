/*
 * Adds click-to-sort to a ListView: clicking a column header sorts the rows by that column's
 * subitem text. Owner-drawn headers show an arrow on the sorted column. OnColumnClick stores the
 * sorted column and direction in fields that OnDrawColumnHeader reads when the header repaints.
 * Rows and subitems keep default drawing.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SelveRel.Visuals
{
    /// <summary>
    /// Ein ListView dessen Spalten durch Klicken lexigraphisch sortiert werden.
    /// </summary>
    [Description("Ein ListView, dessen Spalten lexigraphisch sortiert werden können")]
    [ToolboxBitmap(typeof(SortableListView), "SelveRel_icon.ico")]
    [DesignerCategory("Design")]
    [Browsable(true)]
    [DesignTimeVisible(true)]
    public partial class SortableListView : ListView
    {
        #region Inner Types

        /// <summary>
        /// None is only the initial value; an effective click always sets Ascending or Descending.
        /// </summary>
        private enum SortOrder
        {
            None        = 0,
            Ascending   = 1,
            Descending  = 2
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public SortableListView()
            : base()
        {
            // Owner drawing must be on for OnDrawColumnHeader to run. Rows opt back into default
            // drawing in OnDrawItem and OnDrawSubItem.
            OwnerDraw = true;

            InitializeComponent();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="container">Container, in den man die ListView einfügen will</param>
        public SortableListView(IContainer container)
            : base()
        {
            OwnerDraw = true;

            container.Add(this);

            InitializeComponent();
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// -1 means no column is sorted yet, so no header shows an arrow until the first click that
        /// actually sorts.
        /// </summary>
        int sortedColumn = -1;
        SortOrder sOrder;
        bool showSortIndicators = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gibt an, ob die Indikatoren für die Sortierung in der Header-Leiste anzeigen werden sollen.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(true)]
        [Description("wenn true, wird in den Headern der Indikator für die aktuelle Sortierreihenfolge gezeichnet")]
        public bool ShowSortIndicators
        {
            get { return showSortIndicators; }
            set { showSortIndicators = value; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clicking the same column toggles the direction, and a new column starts ascending.
        /// Clicks on columns 0, 0, 0, 1 give ascending, descending, ascending, then ascending on
        /// column 1. With fewer than two items the method returns early, leaving the previous
        /// column and direction unchanged.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);

            // if there are fewer than two items do nothing
            if (Items.Count < 2)
                return;

            // Sortierorder wechseln
            if (sortedColumn == e.Column)
                sOrder = (sOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            else
                sOrder = SortOrder.Ascending;

            // Merken, wenn eine andere Spalte sortiert wird
            sortedColumn = e.Column;

            // Sort
            bool allDone = false;
            // Bubble sort over the live Items collection. Each pass compares neighbours and moves
            // one of them by removing and reinserting it, and passes repeat until one makes no
            // move. Text is compared case-insensitively in the current culture, so numbers sort as
            // text: "10" comes before "9". Equal texts are never moved, so they keep their
            // relative order.
            while (!allDone)
            {
                allDone = true;
                for (int i = 0; i < Items.Count - 1; i++)
                {
                    string itemLower = Items[i].SubItems[e.Column].Text;
                    string itemEqualOrGreater = Items[i + 1].SubItems[e.Column].Text;

                    if ((sOrder == SortOrder.Ascending) && (string.Compare(itemLower, itemEqualOrGreater, StringComparison.CurrentCultureIgnoreCase) > 0))
                    {
                        ListViewItem swap = Items[i + 1];
                        Items.Remove(swap);
                        Items.Insert(i, swap);
                        allDone = false;
                    }
                    else if ((sOrder == SortOrder.Descending) && (string.Compare(itemLower, itemEqualOrGreater, StringComparison.CurrentCultureIgnoreCase) < 0))
                    {
                        ListViewItem swap = Items[i];
                        Items.Remove(swap);
                        Items.Insert(i + 1, swap);
                        allDone = false;
                    }
                }
            }

            // Neu zeichnen
            Invalidate(true);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // The header is drawn here by hand: background, vertically centred text, then the
            // arrow if this is the sorted column.
            e.DrawDefault = false;

            // Übergebe Messages an die Basisklasse weiter
            base.OnDrawColumnHeader(e);

            e.DrawBackground();
            e.DrawText(TextFormatFlags.VerticalCenter);

            // Sortierindikator für die sortierte Spalte zeichnen
            if (showSortIndicators && e.ColumnIndex == sortedColumn)
            {
                // The arrow is a 9-pixel square near the right edge. For bounds X=100, Width=80,
                // Height=20 it gets Y=(20-9)/2=5 and X=100+80-9-2-2=167. It therefore ends 4
                // pixels before the column's right edge at 180.
                Rectangle r = e.Bounds;
                r.Height = 9;
                r.Y = (e.Bounds.Height - r.Height) / 2;
                r.X += r.Width - r.Height - 2;
                r.Width = r.Height;
                r.X -= 2;
                // In the designer's ImageList, image 0 is keyed arrUp.png and image 1 arrDn.png.
                if (sOrder == SortOrder.Ascending)
                    e.Graphics.DrawImage(headerImages.Images[0], r);
                else if (sOrder == SortOrder.Descending)
                    e.Graphics.DrawImage(headerImages.Images[1], r);
            }
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            // Rows and subitems use the system's default drawing, so only the headers are
            // custom-drawn.
            e.DrawDefault = true;

            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            e.DrawDefault = true;

            base.OnDrawSubItem(e);
        }

        #endregion
    }
}
