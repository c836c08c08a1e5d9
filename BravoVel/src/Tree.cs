/*
 * Implements a multi-column tree view control that draws an INode model row by row beneath a
 * column header. It adds dashed connector lines, plus/minus boxes, both scroll bars, single
 * selection and keyboard navigation. No row list is stored: the visible order is derived on demand
 * from the model and a nested Hashtable of expanded nodes. Path values record the node and sibling
 * index at each level; Advance moves them through that order, VisibleIndex ranks them and
 * VisibleChildren counts the rows. Painting renders into a back-buffer bitmap, usually from the
 * Application.Idle handler after OnPaint asks for it, and OnPaint then copies the bitmap to the
 * screen. Painting, hit testing and key handling lock the model object while they walk it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using BravoVel.Header;
using log4net;

namespace BravoVel {
    public class Tree : UserControl {
        /// <summary>
        /// Horizontal space reserved in front of each row's text for the plus/minus box; it is only
        /// applied when ShowPlusMinus is set.
        /// </summary>
        private const int PlusMinusIndention = 20;
        private const int HeaderHeight = 20;
        private const int RowHeight = 16;
        /// <summary>
        /// Pixel offset of level 0 from the left edge. LevelIndention is added once per nesting
        /// level, so a level-2 row starts its box at 5 + 2 * 30 = 65 before horizontal scrolling.
        /// </summary>
        public int LeftIndention = 5;
        public int LevelIndention = 30;
        public bool ShowPlusMinus = true;
        public bool ShowRootLines = true;
        private readonly Pen dashedPen;
        private readonly HScrollBar hScroll = new HScrollBar();
        private readonly VScrollBar vScroll = new VScrollBar();
        private readonly Header.Header header = new Header.Header();
        private readonly Brush windowBrush = SystemBrushes.Window;
        private readonly Brush controlBrush = SystemBrushes.Control;
        private readonly Brush textBrush = Brushes.Black;
        private readonly Brush selectedBrush = Brushes.LightBlue;
        private readonly Brush focusedSelectedBrush = Brushes.LightSteelBlue;
        private readonly Pen blackPen = Pens.Black;
        private readonly Pen focusPen = Pens.DarkBlue;
        private readonly Color windowColor = SystemColors.Window;
        private StringFormat format = new StringFormat();
        private Font font;
        /// <summary>
        /// Path of the node drawn in the top row. Invalid means "start at the first child of the
        /// root", which is what the FirstVisible property substitutes.
        /// </summary>
        private Path firstVisible = Path.Invalid;
        private Path focusedItem = Path.Invalid;
        /// <summary>
        /// Reused per-row buffer for the column texts a node fills in; it is reallocated only when
        /// the column count changes.
        /// </summary>
        private string[] drawTextArray;
        /// <summary>
        /// Guards the back buffer and the paint flags. Both paint paths use TryEnter, so a pass
        /// that finds the lock held is skipped instead of blocking.
        /// </summary>
        private readonly object paintLocker = new object();
        /// <summary>
        /// Throttles DoPaint's resync of the vertical scroll value from firstVisible to once per
        /// second.
        /// </summary>
        private DateTime lastScrollUpdate = DateTime.Now;
        private INode rootNode;
        /// <summary>
        /// Handshake between OnPaint and Application_Idle. A paint asks for a render, idle renders
        /// into backBuffer and marks it created, and the paint it triggers copies the bitmap and
        /// clears the mark.
        /// </summary>
        private bool createBufferImageRequested;
        private bool bufferImageCreated;
        private bool paintRequestFromBufferCreator;
        /// <summary>
        /// Time of the last idle-driven render. It starts at the default DateTime, so the very
        /// first OnPaint is older than five seconds and renders synchronously.
        /// </summary>
        private DateTime lastPaintImageUpdate;
        private Bitmap backBuffer;
        /// <summary>
        /// Cumulative right edges of the header sections in content coordinates. Widths 100, 150
        /// and 60 give 100, 250 and 310, so column i spans from entry i-1 (or the row indent for
        /// column 0) to entry i.
        /// </summary>
        private volatile int[] columnWidths;
        private volatile int columnCount;
        /// <summary>
        /// Expansion state as nested tables. Each key is an expanded node and maps to the table of
        /// its own expanded children; a key whose value is null counts as collapsed. The root
        /// itself has no entry and is always treated as expanded.
        /// </summary>
        private readonly Hashtable rootExpanded = new Hashtable();
        /// <summary>
        /// Selected rows stored as INode[] paths from the first level down. They are compared
        /// element by element, not by reference.
        /// </summary>
        private readonly ArrayList selectedList = new ArrayList();
        /// <summary>
        /// Mouse-down position and button, remembered because the DoubleClick event carries no
        /// coordinates.
        /// </summary>
        private int xLast;
        private int yLast;
        private MouseButtons buttonLast;

        /// <summary>
        /// Lays out the scroll bars and header inside the designer size set by InitializeComponent,
        /// with anchors so they follow later resizing. It also switches on fully owner-drawn,
        /// opaque painting, so no background is erased and everything visible comes from the back
        /// buffer. Finally it hooks the static Application.Idle event that renders the buffer.
        /// </summary>
        public Tree() {
            InitializeComponent();

            hScroll.Visible = false;
            hScroll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            hScroll.Bounds = new Rectangle(0, Bounds.Height - hScroll.Height, Bounds.Width - vScroll.Width, hScroll.Height);

            vScroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            vScroll.Bounds = new Rectangle(Bounds.Width - vScroll.Width, 0, vScroll.Width, Bounds.Height - hScroll.Height);
            vScroll.Minimum = 0;
            vScroll.SmallChange = 1;

            vScroll.Scroll += VScroll_Scroll;
            hScroll.Scroll += HScroll_Scroll;

            LostFocus += Tree_LostFocus;
            GotFocus += Tree_GotFocus;

            header.Bounds = new Rectangle(0, 0, Bounds.Width - vScroll.Width, HeaderHeight);
            header.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            header.AfterSectionTrack += Header_AfterSectionTrack;

            Controls.AddRange(new Control[] {hScroll, vScroll, header});
            // Opaque together with AllPaintingInWmPaint suppresses background erasing. A paint
            // pass that copies no bitmap therefore draws nothing at all.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);
            UpdateHScroll();

            format.Trimming = StringTrimming.EllipsisCharacter;
            format.FormatFlags |= StringFormatFlags.NoWrap;

            dashedPen = new Pen(Color.Green);
            dashedPen.DashStyle = DashStyle.Dot;

            // Application.Idle is a static event, so this subscription keeps the control reachable
            // until Dispose removes it.
            Application.Idle += Application_Idle;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Forces an 11-pixel font and caches it in the field that every text draw call uses.
            Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);
            font = Font;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                Application.Idle -= Application_Idle;
                dashedPen.Dispose();
                format.Dispose();
                if (backBuffer != null) {
                    backBuffer.Dispose();
                    backBuffer = null;
                }
                hScroll.Dispose();
                vScroll.Dispose();
                header.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the focused row as a node path from the first level down, or null when nothing
        /// is focused. Setting null clears focus; setting a path that Locate cannot find in the
        /// model also yields Invalid.
        /// </summary>
        public INode[] FocusedNode {
            get {
                if (!FocusedItemPath.Equals(Path.Invalid))
                    return FocusedItemPath.GetNodes();
                else
                    return null;
            }
            set {
                if (value == null) {
                    FocusedItemPath = Path.Invalid;
                    return;
                }
                FocusedItemPath = Locate(value);
            }
        }

        public event EventHandler FocusedNodeChanged;

        /// <summary>
        /// Raised only from the FocusedItemPath setter, and only when the focused node actually
        /// changes.
        /// </summary>
        private void RaiseFocusedNodeChanged() {
            if (FocusedNodeChanged != null) FocusedNodeChanged(this, new EventArgs());
        }

        private void InitializeComponent() {
            BackColor = SystemColors.Window;
            Name = "Tree";
            Size = new Size(352, 392);
        }

        /// <summary>
        /// Draws an 8x8 box centred 10 px right of the level's indent and 7 px below the row top.
        /// The horizontal bar is always drawn, and the vertical bar only when plus is true, that is
        /// when the node is collapsed.
        /// </summary>
        private void DrawPlusMinus(Graphics g, int level, int row, bool plus) {
            var x = LeftIndention + level * LevelIndention;
            x -= hScroll.Visible ? hScroll.Value : 0;
            var refPoint = new Point(x + 10, HeaderHeight + row * RowHeight + 8 - 1);
            var rect = new Rectangle(refPoint.X - 4, refPoint.Y - 4, 8, 8);
            g.FillRectangle(windowBrush, rect);
            g.DrawRectangle(blackPen, rect);
            g.DrawLine(blackPen, refPoint.X - 2, refPoint.Y, refPoint.X + 2, refPoint.Y);
            if (plus) g.DrawLine(blackPen, refPoint.X, refPoint.Y - 2, refPoint.X, refPoint.Y + 2);
        }

        protected Brush SelectedBrush {
            get { return selectedBrush; }
        }

        protected Brush FocusedSelectedBrush {
            get { return focusedSelectedBrush; }
        }

        protected Brush TextBrush {
            get { return textBrush; }
        }

        protected Brush WindowBrush {
            get { return windowBrush; }
        }

        /// <summary>
        /// Draws one row. If the row is focused, it first draws the focus rectangle from the text
        /// indent to the right edge of the last column. It then asks the node for its column texts
        /// and draws them cell by cell through the virtual overload. Column 0 starts after the
        /// indent; for example, level 2 with plus/minus shown starts at 5 + 20 + 60 = 85. Every
        /// other column starts at the previous cumulative edge, and all x values are shifted left
        /// by the horizontal scroll value.
        /// </summary>
        private void DrawItem(Graphics g, int row, INode[] currentPath, bool focused, bool selected, bool expanded) {
            var node = currentPath[currentPath.Length - 1];
            var level = currentPath.Length - 1;
            var y = HeaderHeight + row * RowHeight;
            var indentation = ShowPlusMinus ? PlusMinusIndention : 0;
            var scrollbarPosition = hScroll.Visible ? hScroll.Value : 0;
            if (focused) {
                var x = LeftIndention + indentation + level * LevelIndention - scrollbarPosition;
                g.DrawRectangle(focusPen, new Rectangle(x, y, columnWidths[columnWidths.Length - 1] - x - 1, RowHeight - 1));
            }
            // Texts are reset to empty before each GetText call, so a column the node leaves
            // untouched draws as blank rather than showing the previous row's text.
            if (drawTextArray == null || drawTextArray.Length != columnCount)
                drawTextArray = new string[columnCount];
            for (var i = 0; i < columnCount; i++)
                drawTextArray[i] = string.Empty;
            node.GetText(drawTextArray);
            // A node may supply its own text brush; a null brush falls back to black.
            var tb = node.GetBrush() ?? textBrush;
            // A following column whose text the node set to null is folded into the current cell:
            // its columnWidths entry is added to the width, and i then skips past the folded
            // columns.
            for (int i = 0; i < columnCount;) {
                var offset = i == 0 ? LeftIndention + indentation + level * LevelIndention : columnWidths[i - 1];
                var rect = new Rectangle(offset - scrollbarPosition, y, columnWidths[i] - offset, RowHeight);
                int j = i;
                while (j < columnCount - 1 && drawTextArray[j + 1] == null) {
                    rect.Width += columnWidths[++j];
                }
                DrawItem(g, node, i, focused, selected, expanded, font, tb, format, rect, drawTextArray[i]);
                i = j;
                i++;
            }
        }

        /// <summary>
        /// Fills a cell's background and draws its text with ellipsis trimming and no wrapping.
        /// When the row has the focus rectangle, the fill is shrunk 1 px at the top and bottom, on
        /// the left of the first column and on the right of the last column, so the rectangle stays
        /// visible. Text is still drawn into the unshrunk rectangle. Subclasses can override this
        /// to change cell rendering.
        /// </summary>
        protected virtual void DrawItem(Graphics g, INode node, int column, bool focused,
            bool selected, bool expanded, Font font, Brush textBrush, StringFormat format, Rectangle rect, string text) {
            var r = rect;
            if (focused) {
                r.Y += 1;
                r.Height -= 1;
                r.Height -= 1;
                if (column == 0)
                    r.X += 1;
                else if (column == columnCount - 1)
                    r.Width -= 1;
            }
            // The inner test uses the control's own keyboard focus, not the focused-row parameter.
            // Selected rows turn LightSteelBlue while the tree has focus and LightBlue otherwise.
            g.FillRectangle(selected ? Focused ? focusedSelectedBrush : selectedBrush : windowBrush, r);
            g.DrawString(text, font, textBrush, rect, format);
        }

        /// <summary>
        /// Draws the dashed connector lines for one row; moreItems holds one flag per level,
        /// telling whether more siblings follow at that level. It first blanks the indent area left
        /// of the text, then draws a horizontal stub at mid-row from the box centre. Last, it draws
        /// a vertical line at each ancestor level: full height where more siblings follow, and only
        /// the upper half at the row's own level when it is the last child, which forms the elbow.
        /// Level 0 lines are skipped when ShowRootLines is false.
        /// </summary>
        private void DrawGridLines(Graphics g, int row, ArrayList moreItems) {
            var level = moreItems.Count - 1;
            var indent = ShowPlusMinus ? 20 : 0;
            var scrollbarPos = hScroll.Visible ? hScroll.Value : 0;
            var y = HeaderHeight + row * RowHeight;
            g.FillRectangle(windowBrush, -scrollbarPos, y, LeftIndention + indent + level * LevelIndention, RowHeight);

            int pixX;
            if (ShowRootLines || level > 0) {
                pixX = LeftIndention + level * LevelIndention - scrollbarPos + PlusMinusIndention / 2;
                g.DrawLine(dashedPen, pixX, y + RowHeight / 2, pixX + PlusMinusIndention / 2 - 2, y + RowHeight / 2);
            }
            for (var i = level; i >= (ShowRootLines ? 0 : 1); i--) {
                pixX = LeftIndention + i * LevelIndention - scrollbarPos + 10;
                if ((bool) moreItems[i])
                    g.DrawLine(dashedPen, pixX, y, pixX, y + RowHeight);
                else if (i == level)
                    g.DrawLine(dashedPen, pixX, y, pixX, y + RowHeight / 2);
            }
        }

        /// <summary>
        /// Draws intNode's node and its following siblings, recursing into each expanded node's
        /// children. It stops when the parent runs out of children or the row counter passes the
        /// page. It returns the row index where the next item should be drawn, so the caller can
        /// continue with the siblings of an ancestor.
        /// </summary>
        private int Draw(Graphics g, Path intNode, int row, ArrayList moreItems) {
            var path = intNode.GetNodes();
            var lastLevel = path.Length - 1;
            var parent = lastLevel < 1 ? rootNode : path[lastLevel - 1];
            var ind = parent.GetIndexOfChild(path[lastLevel]);
            // If the node is no longer a child of its parent, drawing starts from the parent's
            // first child.
            if (ind == -1) ind = 0;
            var maxChild = parent.Count;
            // Drawing continues to ItemsPerPage() + 1 so a partly visible last row is filled too.
            for (; row <= ItemsPerPage() + 1 && ind < maxChild; row++, ind++) {
                moreItems[lastLevel] = ind + 1 < maxChild;
                var node = parent.GetChild(ind);
                // Reuses the array from GetNodes as the current row path, overwriting its last
                // slot for each sibling.
                path[path.Length - 1] = node;
                // Focus is matched on the last node only, by Equals, without comparing the
                // ancestors.
                var focused = Focused && !FocusedItemPath.Equals(Path.Invalid) && FocusedItemPath.Data[FocusedItemPath.Data.Length - 1].Node.Equals(node);
                var selected = IsSelected(path);
                var children = node.Count;
                var expanded = children > 0 ? IsExpanded(path) : false;

                DrawItem(g, row, path, focused, selected, expanded);
                DrawGridLines(g, row, moreItems);

                if (children > 0) {
                    DrawPlusMinus(g, lastLevel, row, !expanded);
                    if (expanded) {
                        var child = node.GetChild(0);
                        Path pathChild;
                        // Builds the child path by copying intNode's levels, replacing the last
                        // level with the current sibling and appending its first child at index 0.
                        var data = new Path.LevelData[intNode.Data.Length + 1];
                        intNode.Data.CopyTo(data, 0);
                        data[data.Length - 2].Node = node;
                        data[data.Length - 1].Node = child;
                        data[data.Length - 2].Index = ind;
                        data[data.Length - 1].Index = 0;
                        pathChild = new Path(data);
                        moreItems.Add(true);
                        row = Draw(g, pathChild, row + 1, moreItems);
                        moreItems.RemoveAt(moreItems.Count - 1);
                        // The recursive call returns the next free row, and the loop's row++ would
                        // skip one, so it is stepped back first.
                        row--;
                    }
                }
            }
            return row;
        }

        /// <summary>
        /// Replacing the model resets the top row and the focus directly, without raising
        /// FocusedNodeChanged. Expansion and selection state are kept.
        /// </summary>
        public INode Model {
            get { return rootNode; }
            set {
                rootNode = value;
                firstVisible = focusedItem = Path.Invalid;
            }
        }

        /// <summary>
        /// Changes the focus and raises FocusedNodeChanged only when the focus really changes. A
        /// valid path counts as the same focus when its last node equals the current focused node,
        /// whatever the ancestors are. Clearing an already empty focus also does nothing.
        /// </summary>
        private Path FocusedItemPath {
            get { return focusedItem; }
            set {
                if (value.Equals(Path.Invalid)) {
                    if (focusedItem.Equals(Path.Invalid))
                        return;
                }
                else {
                    if (!focusedItem.Equals(Path.Invalid) && value.Data[value.Data.Length - 1].Node.Equals(focusedItem.Data[focusedItem.Data.Length - 1].Node))
                        return;
                }
                focusedItem = value;
                RaiseFocusedNodeChanged();
            }
        }

        public INode[] FocusedItem {
            get { return FocusedItemPath.GetNodes(); }
            set { FocusedItemPath = Locate(value); }
        }

        /// <summary>
        /// Falls back to the path of the root's first child when no top row is stored. It returns
        /// Invalid if the root has no children.
        /// </summary>
        private Path FirstVisible {
            get {
                if (!firstVisible.Equals(Path.Invalid))
                    return firstVisible;
                if (rootNode.Count <= 0)
                    return Path.Invalid;
                return Locate(new[] {rootNode.GetChild(0)});
            }
        }

        /// <summary>
        /// Clones the clip and limits it to the rows area: below the header, left of the vertical
        /// bar and above the horizontal bar when that bar is shown. The original clip is left
        /// unchanged for restoring later.
        /// </summary>
        private Region VisibleRegion(Region clip) {
            var region = clip.Clone();
            var rect = new Rectangle(0, header.Height, Width - vScroll.Width, Height - header.Height - (hScroll.Visible ? hScroll.Height : 0));
            region.Intersect(rect);
            return region;
        }

        /// <summary>
        /// Performs the deferred render an earlier OnPaint requested. It then invalidates with
        /// paintRequestFromBufferCreator set, so the resulting paint copies the new bitmap without
        /// requesting another render, which would otherwise loop between paint and idle.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e) {
            if (!Visible)
                return;
            if (!Monitor.TryEnter(paintLocker))
                return;
            try {
                if (createBufferImageRequested) {
                    DoPaint();

                    createBufferImageRequested = false;
                    bufferImageCreated = true;
                    lastPaintImageUpdate = DateTime.Now;

                    paintRequestFromBufferCreator = true;
                    Invalidate();
                }
            }
            finally {
                Monitor.Exit(paintLocker);
            }
        }

        /// <summary>
        /// Recomputes the cumulative column edges and resizes the back buffer to the client area.
        /// If no idle render has happened for five seconds, it renders synchronously. Otherwise it
        /// requests an idle render for every paint except the one the idle handler caused. The
        /// bitmap is copied to the screen only once per render; other passes draw nothing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            if (!Monitor.TryEnter(paintLocker))
                return;
            try {
                columnCount = header.Sections.Count;
                if (columnWidths == null || columnWidths.Length != columnCount)
                    columnWidths = new int[columnCount];
                for (var i = 0; i < columnCount; i++)
                    columnWidths[i] = header.Sections[i].Width + (i > 0 ? columnWidths[i - 1] : 0);

                if (backBuffer == null || backBuffer.Size != ClientSize) {
                    if (backBuffer != null)
                        backBuffer.Dispose();
                    backBuffer = new Bitmap(ClientSize.Width, ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                }
                if ((DateTime.Now - lastPaintImageUpdate).TotalSeconds >= 5) {
                    DoPaint();
                    bufferImageCreated = true;
                }
                if (!paintRequestFromBufferCreator)
                    createBufferImageRequested = true;
                paintRequestFromBufferCreator = false;

                if (bufferImageCreated) {
                    e.Graphics.DrawImageUnscaled(backBuffer, 0, 0, ClientSize.Width, ClientSize.Height);
                    bufferImageCreated = false;
                }
                base.OnPaint(e);
            }
            finally {
                Monitor.Exit(paintLocker);
            }
        }

        /// <summary>
        /// Renders every visible row into the back buffer under lock(Model), clipped to the rows
        /// area. It refreshes the scroll range and, at most once a second, sets the scroll value to
        /// the top row's visible index. A top row that can no longer be found falls back to the
        /// first root child. It draws from the top row and then continues with the following
        /// siblings of each ancestor, and blanks the area right of the last column and below the
        /// last row. Exceptions are logged and rethrown, except in design mode.
        /// </summary>
        private void DoPaint() {
            Graphics g = null;
            Region oldClip = null;
            Region visibleClip = null;
            try {
                g = Graphics.FromImage(backBuffer);
                oldClip = g.Clip;
                visibleClip = VisibleRegion(oldClip);
                g.Clip = visibleClip;
                lock (Model) {
                    var visChildren = VisibleChildren(new INode[0]);
                    UpdateScrollRange(visChildren);
                    var row = 0;
                    if (!FirstVisible.Equals(Path.Invalid)) {
                        try {
                            if (DateTime.Now - lastScrollUpdate > new TimeSpan(0, 0, 0, 0, 1000)) {
                                var j = VisibleIndex(FirstVisible);
                                var index = j;
                                // An index of -1 means the top node is gone or one of its
                                // ancestors is collapsed. An index at or past the row count means
                                // rows above it were removed. Either case drops the stored top
                                // row.
                                if (j == -1 || index >= visChildren) {
                                    firstVisible = Path.Invalid;
                                    index = 0;
                                }
                                if (index < visChildren)
                                    vScroll.Value = index;
                                lastScrollUpdate = DateTime.Now;
                            }
                        }
                        catch {
                            // this might happen if shrinking treeview
                            // we can safely ignore this exception
                        }
                        if (FirstVisible.Equals(Path.Invalid)) {
                            g.Clear(windowColor);
                            return;
                        }
                        // Level is the depth of the top node, where 0 is a root child. Its
                        // ancestors' moreItems flags are rebuilt so the connector lines in the
                        // first rows continue correctly.
                        var level = FirstVisible.Data.Length - 2;
                        var lst = new ArrayList();
                        for (var i = 0; i <= level; i++) {
                            var m = FirstVisible.Data[i].Node;
                            var moreItems = m.Count > m.GetIndexOfChild(FirstVisible.Data[i + 1].Node) + 1;
                            lst.Add(moreItems);
                        }
                        row = Draw(g, FirstVisible, 0, lst);
                        // When the top node's sibling run ends before the page is full, the loop
                        // climbs one level at a time and draws the siblings that follow each
                        // ancestor.
                        while (row <= ItemsPerPage() + 1 && level > 0) {
                            level--;
                            lst.RemoveAt(lst.Count - 1);
                            var node = FirstVisible.Data[level].Node;
                            var ind = node.GetIndexOfChild(FirstVisible.Data[level + 1].Node);
                            ind++;
                            if (node.Count > ind) {
                                var child = node.GetChild(ind);
                                var data = new Path.LevelData[level + 2];
                                Array.Copy(FirstVisible.Data, 0, data, 0, level + 1);
                                data[level + 1].Node = child;
                                data[level + 1].Index = ind;
                                row = Draw(g, new Path(data), row, lst);
                            }
                        }
                    }
                    g.FillRectangle(windowBrush, new Rectangle(columnWidths[columnWidths.Length - 1], 0, ClientRectangle.Width - columnWidths[columnWidths.Length - 1], ClientRectangle.Height));
                    var y = HeaderHeight + row * RowHeight;
                    if (y < ClientRectangle.Bottom) {
                        g.FillRectangle(windowBrush, new Rectangle(0, y, columnWidths[columnWidths.Length - 1], ClientRectangle.Height - y));
                    }
                    // The square between the two scroll bars lies outside the rows clip, so the
                    // original clip is restored before it is filled.
                    if (hScroll.Visible) {
                        g.Clip = oldClip;
                        g.FillRectangle(controlBrush, Width - vScroll.Width, Height - hScroll.Height, vScroll.Width, hScroll.Height);
                    }
                }
            }
            catch (Exception ex) {
                LogManager.GetLogger(GetType()).Error("Fehler beim Zeichnen des Trees", ex);
                if (!DesignMode) {
                    throw;
                }
            }
            finally {
                if (visibleClip != null) visibleClip.Dispose();
                if (oldClip != null) oldClip.Dispose();
                if (g != null) g.Dispose();
            }
        }

        /// <summary>
        /// Maps a client y to a row index below the header, or -1 inside the header. With 20 px
        /// header and 16 px rows, y=35 gives row 0 and y=36 gives row 1.
        /// </summary>
        private static int Row(int y) {
            y -= HeaderHeight;
            if (y < 0)
                return -1;
            return y / RowHeight;
        }

        /// <summary>
        /// Converts a node array into a Path. Entry 0 is the root with index -1, and each later
        /// entry holds the node and its index within the previous node. For example, [A, a2], where
        /// A is the root's child 0 and a2 is A's child 1, gives (root,-1),(A,0),(a2,1). It returns
        /// Invalid if any node is not a child of its predecessor; expansion is not checked.
        /// </summary>
        private Path Locate(INode[] path) {
            if (path == null)
                return Path.Invalid;
            var indinces = new int[path.Length + 1];
            indinces[0] = -1;
            var parent = rootNode;
            for (var i = 0; i < path.Length; i++) {
                int ind;
                if ((ind = parent.GetIndexOfChild(path[i])) == -1)
                    return Path.Invalid;
                parent = parent.GetChild(ind);
                indinces[i + 1] = ind;
            }
            var ld = new Path.LevelData[path.Length + 1];
            for (var i = 0; i < path.Length + 1; i++) {
                ld[i].Node = i == 0 ? rootNode : path[i - 1];
                ld[i].Index = indinces[i];
            }
            return new Path(ld);
        }

        /// <summary>
        /// Sets each level's index to the node's current position under its parent, or -1 if it is
        /// no longer a child.
        /// </summary>
        private static void UpdateIndexEntries(ref Path path) {
            // Updates the path index entries for changed tree structures...
            INode parent = path.Data[0].Node;
            for (int i = 1; i < path.Data.Length; i++) {
                INode node = path.Data[i].Node;
                path.Data[i].Index = parent.GetIndexOfChild(node);
                parent = node;
            }
        }

        /// <summary>
        /// Moves row steps through the visible order and returns Invalid when the walk leaves the
        /// tree. Backwards, each step either goes to the parent or to the previous sibling's last
        /// visible descendant. Forwards, each step enters the first child of an expanded node, or
        /// else moves to the next sibling, climbing levels while the current node is the last
        /// child. Example with A expanded over a1, a2 and then B: Advance([A], 3) visits a1, a2 and
        /// then B.
        /// </summary>
        private Path Advance(Path startNode, int row) {
            if (startNode.Equals(Path.Invalid))
                return Path.Invalid;
            // Clone shares the Data array, so the index refresh below also writes into the array
            // of the path passed in.
            var si = (Path) startNode.Clone();
            UpdateIndexEntries(ref si);
            var ldList = new List<Path.LevelData>(si.Data);
            var path = si.GetNodes();
            if (row < 0) {
                for (var i = 0; i > row; i--) {
                    // Two entries with index 0 means the position is the root's first child, the
                    // very first visible row, so nothing lies above it.
                    if (ldList.Count == 2 && ldList[1].Index == 0)
                        return Path.Invalid;
                    if (WalkUp(ldList))
                        DiveInto(ldList);
                }
            }
            else {
                var level = ldList.Count - 1;
                for (var i = 0; i < row; i++) {
                    // Keeps the node array's last slot equal to the current position, since
                    // sibling moves update only ldList.
                    path[path.Length - 1] = ldList[path.Length].Node;
                    if (IsExpanded(path) && ldList[level].Node.Count > 0) {
                        INode child = ldList[level].Node.GetChild(0);
                        INode[] np = new INode[path.Length + 1];
                        path.CopyTo(np, 0);
                        np[np.Length - 1] = child;
                        path = np;
                        ldList.Add(new Path.LevelData(0, child));
                        level++;
                    }
                    else {
                        INode next;
                        do {
                            // The current node is the last child of its parent, so the walk climbs
                            // one level. At level 1 there is no parent to climb to, which means
                            // the end of the visible rows.
                            if (level >= 1 && ldList[level - 1].Node.Count <= ldList[level].Index + 1) {
                                if (level > 1) {
                                    var np = new INode[path.Length - 1];
                                    Array.Copy(path, 0, np, 0, np.Length);
                                    path = np;
                                    ldList.RemoveAt(ldList.Count - 1);
                                    level--;
                                }
                                else
                                    return Path.Invalid;
                            }
                            next = null;
                            if (ldList[level - 1].Node.Count > ldList[level].Index + 1)
                                next = ldList[level - 1].Node.GetChild(ldList[level].Index + 1);
                        } while (next == null);
                        ldList[level] = new Path.LevelData(ldList[level].Index + 1, next);
                    }
                }
            }
            return new Path(ldList.ToArray());
        }

        /// <summary>
        /// Appends, level by level, the last child of each expanded node that has children. The
        /// result is the last visible descendant, which is the row drawn just above the next
        /// sibling.
        /// </summary>
        private void DiveInto(List<Path.LevelData> ldList) {
            int d = ldList.Count;
            var parent = ldList[d - 1].Node;
            var pcnt = parent.Count;
            if (pcnt <= 0)
                return;
            var np = new INode[d - 1];
            for (int i = 1; i < d; i++)
                np[i - 1] = ldList[i].Node;

            if (!IsExpanded(np))
                return;
            ldList.Add(new Path.LevelData(pcnt - 1, parent.GetChild(pcnt - 1)));
            DiveInto(ldList);
        }

        /// <summary>
        /// Steps to the previous sibling and returns true, or, at index 0, drops to the parent and
        /// returns false. The parent is drawn right above its first child, so that case needs no
        /// descent.
        /// </summary>
        private static bool WalkUp(List<Path.LevelData> ldList) {
            var count = ldList.Count;
            var ind = ldList[count - 1].Index;
            if (ind == 0) {
                ldList.RemoveAt(count - 1);
                return false;
            }
            ldList[count - 1] = new Path.LevelData(ind - 1, ldList[count - 2].Node.GetChild(ind - 1));
            return true;
        }

        private static INode[] AddToPath(INode[] path, INode node) {
            var path2 = new INode[path.Length + 1];
            path.CopyTo(path2, 0);
            path2[path2.Length - 1] = node;
            return path2;
        }

        /// <summary>
        /// Counts the rows shown beneath the node at path: its children plus, recursively, the rows
        /// under each expanded child. It returns 0 when the node has no children or is collapsed.
        /// For example, a root with children A, B and C, where only A is expanded and has two
        /// leaves, gives 2 + 3 = 5. Expansion entries for children that were removed or have no
        /// children are pruned on the way.
        /// </summary>
        private int VisibleChildren(INode[] path) {
            var node = path.Length == 0 ? rootNode : path[path.Length - 1];
            if (node.Count == 0 || !IsExpanded(path))
                return 0;
            var visChildren = 0;

            var hashtb = rootExpanded;
            for (int p = 0; p < path.Length && hashtb != null; p++)
                hashtb = (Hashtable) hashtb[path[p]];

            // Entries are collected first and removed after the loop because a Hashtable cannot be
            // modified while its keys are enumerated.
            var deletionList = new ArrayList();
            if (hashtb != null) {
                foreach (INode child in hashtb.Keys) {
                    if (child.Count == 0 || node.GetIndexOfChild(child) == -1) {
                        deletionList.Add(child);
                        continue;
                    }
                    visChildren += VisibleChildren(AddToPath(path, child));
                }
            }
            foreach (var entry in deletionList)
                hashtb.Remove(entry);
            return visChildren + node.Count;
        }

        /// <summary>
        /// Returns the zero-based row of path in the visible order, or -1 if it is not shown. At
        /// each level it adds the node's sibling index and the rows under earlier expanded
        /// siblings. The final path.Length - 1 adds one row for each ancestor. Rows A, a1, a2, B
        /// with A expanded: [B] gives 1 + 2 = 3, and [A, a2] gives 0 + 1 + 1 = 2.
        /// </summary>
        private int VisibleIndex(INode[] path) {
            if (path.Length == 0)
                return -1;
            if (Model.GetIndexOfChild(path[0]) == -1)
                return -1;
            var index = 0;
            INode node = rootNode;
            INode[] path2 = new INode[0];
            var hashtb = rootExpanded;
            var deletionList = new ArrayList();
            for (var p = 0; p < path.Length; p++) {
                if (p > 0) {
                    node = path[p - 1];
                    // A missing table for an ancestor means that ancestor is collapsed, so the
                    // node is not visible.
                    if ((hashtb = (Hashtable) hashtb[node]) == null)
                        return -1;
                }
                if (node.Count == 0)
                    return -1;
                var i = node.GetIndexOfChild(path[p]);
                if (i == -1)
                    return -1;
                index += i;
                if (p > 0)
                    path2 = AddToPath(path2, node);
                deletionList.Clear();
                foreach (INode child in hashtb.Keys) {
                    var j = node.GetIndexOfChild(child);
                    if (j == -1)
                        deletionList.Add(child);
                    else if (j < i)
                        index += VisibleChildren(AddToPath(path2, child));
                }
                foreach (var entry in deletionList)
                    hashtb.Remove(entry);
            }
            return index + path.Length - 1;
        }

        private int VisibleIndex(Path findNode) {
            return VisibleIndex(findNode.GetNodes());
        }

        /// <summary>
        /// The box area of a row in client coordinates. With ShowPlusMinus off its width is 0, so
        /// no point ever falls inside it.
        /// </summary>
        protected Rectangle GetPlusMinusRect(int row, int level) {
            int indentation = ShowPlusMinus ? PlusMinusIndention : 0;
            var scrollbarPosition = hScroll.Visible ? hScroll.Value : 0;
            return new Rectangle(LeftIndention + level * LevelIndention - scrollbarPosition, header.Height + row * RowHeight, indentation, RowHeight);
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            xLast = e.X;
            yLast = e.Y;
            buttonLast = e.Button;
            Hit(e.X, e.Y, false, e.Button);
            base.OnMouseDown(e);
        }

        protected override void OnDoubleClick(EventArgs e) {
            Hit(xLast, yLast, true, buttonLast);
            base.OnDoubleClick(e);
        }

        /// <summary>
        /// Resolves a click to a row by advancing from the top row and to a column by its x
        /// position, then hands off to OnHitItem. Clicks on the header, below the last row, left of
        /// the box area or right of the last column go to OnNoneItemHit.
        /// </summary>
        private void Hit(int x, int y, bool dbl, MouseButtons button) {
            var row = Row(y);
            if (row == -1) {
                OnNoneItemHit();
                return;
            }
            lock (Model) {
                var n = Advance(FirstVisible, row);
                if (n.Equals(Path.Invalid)) {
                    OnNoneItemHit();
                    return;
                }
                var path = n.GetNodes();
                var rectPlusMinus = GetPlusMinusRect(row, path.Length - 1);
                if (x >= rectPlusMinus.Left && x < columnWidths[columnWidths.Length - 1]) {
                    var column = GetColumn(x);
                    if (column == -1) {
                        OnNoneItemHit();
                        return;
                    }
                    OnHitItem(x, y, dbl, rectPlusMinus.Contains(x, y), path, column, GetColumnRect(row, column, path.Length - 1), button);
                    Invalidate();
                }
                else {
                    OnNoneItemHit();
                }
            }
        }

        /// <summary>
        /// Returns the first column whose cumulative right edge reaches the scrolled x, or -1 past
        /// the last column. With edges 100 and 250 and no scrolling, x=100 is column 0 and x=120 is
        /// column 1.
        /// </summary>
        private int GetColumn(int x) {
            var posX = hScroll.Visible ? hScroll.Value : 0;
            for (int i = 0; i < columnWidths.Length; i++) {
                if (columnWidths[i] >= x + posX)
                    return i;
            }
            return -1;
        }

        private Rectangle GetColumnRect(int row, int column, int level) {
            var y = HeaderHeight + (row * RowHeight);
            var indent = ShowPlusMinus ? PlusMinusIndention : 0;
            var scrollbarPos = hScroll.Visible ? hScroll.Value : 0;
            var x = column == 0 ? LeftIndention + indent + level * LevelIndention : columnWidths[column - 1];
            return new Rectangle(x - scrollbarPos, y, columnWidths[column] - x, RowHeight);
        }

        /// <summary>
        /// Default click handling: the clicked row becomes the only selection and the focus. A
        /// double click or a hit on the box toggles expansion, and the scroll range is then
        /// recounted because the number of rows changed.
        /// </summary>
        protected virtual void OnHitItem(int x, int y, bool dbl, bool hitPlusMinus, INode[] hitPath,
            int column, Rectangle rcColumn, MouseButtons button) {
            RemoveSelection();
            SetSelected(hitPath, true);
            FocusedItem = hitPath;
            if (dbl | hitPlusMinus) {
                SetExpanded(hitPath, !IsExpanded(hitPath));
                UpdateScrollRange();
            }
        }

        protected virtual void OnNoneItemHit() { }

        private void UpdateScrollRange() {
            var itemCount = VisibleChildren(new INode[0]);
            UpdateScrollRange(itemCount);
        }

        /// <summary>
        /// Sets Maximum to the last row index and LargeChange to a page, so the highest reachable
        /// top row is Maximum - LargeChange + 1. With 50 rows and 23 per page the top row can go up
        /// to 27.
        /// </summary>
        private void UpdateScrollRange(int itemCount) {
            if (vScroll.Maximum != itemCount - 1)
                vScroll.Maximum = itemCount - 1;
            var itemsPerPage = ItemsPerPage();
            if (vScroll.LargeChange != itemsPerPage)
                vScroll.LargeChange = ItemsPerPage();
        }

        /// <summary>
        /// Turns a scroll value into the top row by advancing that many rows from the first root
        /// child. A value past the end leaves the top row unchanged.
        /// </summary>
        private void VScroll_Scroll(object sender, ScrollEventArgs e) {
            if (rootNode == null || rootNode.Count == 0)
                return;
            var path = new INode[] { rootNode.GetChild(0) };
            var n = Advance(Locate(path), e.NewValue);
            if (n.Equals(Path.Invalid))
                return;
            firstVisible = n;
            Invalidate();
        }

        /// <summary>
        /// Moves three rows per wheel event in the delta's direction, whatever its size. It starts
        /// from the top row's real index when known, and is clamped so the last page stays full.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e) {
            int numClicks = e.Delta > 0 ? -3 : 3;
            var a = vScroll.Value;
            if (!firstVisible.Equals(Path.Invalid)) {
                var d = VisibleIndex(firstVisible);
                if (d != -1)
                    a = d;
            }
            a += numClicks;
            ScrollTo(Math.Min(vScroll.Maximum - vScroll.LargeChange + 1, Math.Max(vScroll.Minimum, a)));
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Keys.PageUp through Keys.Down covers PageUp, PageDown, End, Home and the four arrows.
        /// Keys with modifier bits fall outside that range and go to the base handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            if (keyData >= Keys.PageUp && keyData <= Keys.Down || keyData == Keys.Add || keyData == Keys.Subtract)
                return KeyPressed(keyData);
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Handles navigation keys under lock(Model). Each move sets the focus, makes the new row
        /// the only selection, scrolls it into view and repaints. It returns false only when Up or
        /// PageUp cannot move, so the key goes on to default processing; all other handled keys
        /// return true.
        /// </summary>
        protected virtual bool KeyPressed(Keys key) {
            lock (Model) {
                switch (key) {
                    case Keys.Down:
                        OnDown();
                        break;
                    case Keys.Up:
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return false;
                        if (VisibleIndex(FocusedItemPath) < 1)
                            return false;
                        var previous = Advance(FocusedItemPath, -1);
                        if (!previous.Equals(Path.Invalid)) {
                            FocusedItemPath = previous;
                            RemoveSelection();
                            SetSelected(FocusedItemPath.GetNodes(), true);
                            EnsureVisible(FocusedItemPath);
                        }
                        Invalidate();
                        break;
                    case Keys.PageUp: {
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return false;
                        if (VisibleIndex(FocusedItemPath) < 1)
                            return false;
                        // A page step is one row less than a page, so the old focus stays visible.
                        // Overshooting the top lands on the first root child.
                        var step = ItemsPerPage() - 1;
                        if (step <= 0)
                            return false;
                        var r = Advance(FocusedItemPath, -step);
                        if (r.Equals(Path.Invalid)) {
                            var path = new[] { rootNode.GetChild(0) };
                            r = Locate(path);
                        }
                        FocusedItemPath = r;
                        RemoveSelection();
                        SetSelected(FocusedItemPath.GetNodes(), true);
                        EnsureVisible(FocusedItemPath);
                        Invalidate();
                        break;
                    }
                    case Keys.Next:
                        OnPageDown();
                        break;
                    case Keys.Home:
                        OnHome();
                        break;
                    case Keys.End:
                        // The last visible row is reached by advancing from the first root child
                        // by the row count minus one.
                        if (rootNode.Count > 0) {
                            var path = new[] { rootNode.GetChild(0) };
                            Path n = Locate(path);
                            if (!n.Equals(Path.Invalid)) {
                                var visChildren = VisibleChildren(new INode[0]);
                                var r = Advance(n, visChildren - 1);
                                if (!r.Equals(Path.Invalid)) {
                                    FocusedItemPath = r;
                                    RemoveSelection();
                                    SetSelected(FocusedItemPath.GetNodes(), true);
                                    EnsureVisible(FocusedItemPath);
                                }
                            }
                            Invalidate();
                        }
                        break;
                    case Keys.Left:
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return true;
                        var p = FocusedItemPath.GetNodes();
                        // Left collapses an expanded node, otherwise moves to the parent. On a
                        // top-level row it behaves like Home.
                        if (IsExpanded(p)) {
                            SetExpanded(p, false);
                            Invalidate();
                        }
                        else if (p.Length > 1) {
                            var np = new INode[p.Length - 1];
                            Array.Copy(p, 0, np, 0, np.Length);
                            FocusedItemPath = Locate(np);
                            RemoveSelection();
                            SetSelected(FocusedItemPath.GetNodes(), true);
                            EnsureVisible(FocusedItemPath);
                            Invalidate();
                        }
                        else
                            OnHome();
                        break;
                    case Keys.Right:
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return true;
                        var path2 = FocusedItemPath.GetNodes();
                        // Right expands a collapsed node with children. On an already expanded
                        // node it moves focus to the node's last child. On a leaf it behaves like
                        // Down.
                        if (path2[path2.Length - 1].Count > 0) {
                            if (!IsExpanded(path2)) {
                                SetExpanded(path2, true);
                                Invalidate();
                            }
                            else {
                                var np = new INode[path2.Length + 1];
                                path2.CopyTo(np, 0);
                                np[np.Length - 1] = np[np.Length - 2].GetChild(np[np.Length - 2].Count - 1);
                                FocusedItemPath = Locate(np);
                                RemoveSelection();
                                SetSelected(FocusedItemPath.GetNodes(), true);
                                EnsureVisible(FocusedItemPath);
                                Invalidate();
                            }
                        }
                        else {
                            OnDown();
                        }
                        break;
                    case Keys.Add:
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return true;
                        SetExpanded(FocusedItemPath.GetNodes(), true);
                        Invalidate();
                        break;
                    case Keys.Subtract:
                        if (FocusedItemPath.Equals(Path.Invalid))
                            return true;
                        SetExpanded(FocusedItemPath.GetNodes(), false);
                        Invalidate();
                        break;
                }
                return true;
            }
        }

        private void OnHome() {
            if (rootNode.Count <= 0)
                return;
            var path = new[] { rootNode.GetChild(0) };
            var n1 = Locate(path);
            if (!n1.Equals(Path.Invalid)) {
                FocusedItemPath = n1;
                RemoveSelection();
                SetSelected(FocusedItemPath.GetNodes(), true);
                EnsureVisible(FocusedItemPath);
            }
            Invalidate();
        }

        /// <summary>
        /// Moves focus down a page less one row. Past the end it lands on the last visible row
        /// instead.
        /// </summary>
        private void OnPageDown() {
            if (FocusedItemPath.Equals(Path.Invalid))
                return;
            var step = ItemsPerPage() - 1;
            if (step <= 0)
                return;
            var n = Advance(FocusedItemPath, step);
            if (n.Equals(Path.Invalid)) {
                var path = new INode[] { rootNode.GetChild(0) };
                n = Advance(Locate(path), VisibleChildren(new INode[0]) - 1);
            }
            if (!n.Equals(Path.Invalid)) {
                FocusedItemPath = n;
                RemoveSelection();
                SetSelected(FocusedItemPath.GetNodes(), true);
                EnsureVisible(FocusedItemPath);
            }
            Invalidate();
        }

        private void OnDown() {
            if (FocusedItemPath.Equals(Path.Invalid))
                return;
            var n = Advance(FocusedItemPath, 1);
            if (!n.Equals(Path.Invalid)) {
                FocusedItemPath = n;
                RemoveSelection();
                SetSelected(FocusedItemPath.GetNodes(), true);
                EnsureVisible(FocusedItemPath);
            }
            Invalidate();
        }

        /// <summary>
        /// Counts only full rows between the header and the horizontal bar, never below zero. A 392
        /// px control without a horizontal bar gives (392 - 20) / 16 = 23.
        /// </summary>
        protected int ItemsPerPage() {
            return Math.Max(0, (Bounds.Height - HeaderHeight - (hScroll.Visible ? hScroll.Height : 0)) / RowHeight);
        }

        public void EnsureVisible(INode[] node) {
            lock (Model) {
                var n = Locate(node);
                if (n.Equals(Path.Invalid))
                    return;
                EnsureVisible(n);
            }
        }

        /// <summary>
        /// Scrolls just enough to show the row. A row strictly inside the current page is not
        /// scrolled; the top row is reset to the node that many rows above it, so firstVisible
        /// matches the scroll value. A row below the page becomes the last row: with 23 rows per
        /// page, a top of 10 and an index of 40, it scrolls to 18. A row above the page becomes the
        /// top.
        /// </summary>
        private void EnsureVisible(Path intNode) {
            var index = VisibleIndex(intNode);
            if (index == -1)
                return;
            var first = vScroll.Value >= 0 ? vScroll.Value : 0;
            if (index > first && index < first + ItemsPerPage()) {
                var result = Advance(intNode, first - index);
                if (!result.Equals(Path.Invalid))
                    firstVisible = result;
                return;
            }
            if (index >= first + ItemsPerPage())
                index -= (ItemsPerPage() - 1);
            ScrollTo(index);
        }

        /// <summary>
        /// Clamps index to the valid top-row range and applies it. Before scrolling down, the range
        /// is recounted so newly expanded rows can be reached. Setting Value from code does not
        /// raise the Scroll event, so the handler is called directly to move the top row.
        /// </summary>
        private void ScrollTo(int index) {
            if (index == -1)
                return;
            try {
                int newValue;
                if (index < vScroll.Value)
                    newValue = Math.Min(vScroll.Maximum - vScroll.LargeChange + 1, Math.Max(vScroll.Minimum, index));
                else if (index >= vScroll.Value) {
                    UpdateScrollRange();
                    newValue = Math.Min(vScroll.Maximum - vScroll.LargeChange + 1, Math.Max(vScroll.Minimum, index));
                }
                else
                    return;
                if (vScroll.Value != newValue) {
                    vScroll.Value = newValue;
                    VScroll_Scroll(this, new ScrollEventArgs(ScrollEventType.EndScroll, vScroll.Value));
                }
            }
            catch {
                // this might happen if not enough space for a scrollbar -> setting Value might fail
                // we can safely ignore the exception here
            }
        }

        private void Header_AfterSectionTrack(object sender, HeaderSectionWidthEventArgs ea) {
            UpdateHScroll();
            Invalidate();
        }

        /// <summary>
        /// True when every node on the path has an expansion table; the empty path, meaning the
        /// root, is always expanded.
        /// </summary>
        public bool IsExpanded(INode[] node) {
            var hashtb = rootExpanded;
            for (var i = 0; i < node.Length; i++) {
                if ((hashtb = (Hashtable) hashtb[node[i]]) == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Expanding creates tables along the whole path, so every ancestor is expanded too.
        /// Collapsing stores null for the last node, which discards the expansion state of its
        /// descendants; re-expanding starts with a fresh, empty table. Collapsing a node whose
        /// ancestors are not expanded does nothing.
        /// </summary>
        public void SetExpanded(INode[] node, bool expand) {
            Hashtable hashtb = rootExpanded;
            if (expand) {
                for (var i = 0; i < node.Length; i++) {
                    var tmp = (Hashtable) hashtb[node[i]];
                    if (tmp == null) {
                        tmp = new Hashtable();
                        hashtb[node[i]] = tmp;
                    }
                    hashtb = tmp;
                }
            }
            else {
                for (var i = 0; i < node.Length - 1; i++) {
                    if ((hashtb = (Hashtable) hashtb[node[i]]) == null)
                        return;
                }
                hashtb[node[node.Length - 1]] = null;
            }
        }

        /// <summary>
        /// Linear search for a stored path of the same length whose nodes are all Equal. An empty
        /// path never matches, because the inner loop never reaches its return.
        /// </summary>
        private int IndexOfSelected(INode[] node) {
            for (int index = 0; index < selectedList.Count; index++) {
                var path = (INode[]) selectedList[index];
                if (path.Length != node.Length)
                    continue;
                for (int i = 0; i < path.Length; i++) {
                    if (!path[i].Equals(node[i]))
                        break;
                    if (i == path.Length - 1)
                        return index;
                }
            }
            return -1;
        }

        public bool IsSelected(INode[] node) {
            return IndexOfSelected(node) != -1;
        }

        /// <summary>
        /// Adding is skipped when an equal path is already stored, so the list holds no duplicates.
        /// </summary>
        public void SetSelected(INode[] node, bool select) {
            if (select && IndexOfSelected(node) == -1)
                selectedList.Add(node);
            else if (!select) {
                int index;
                if ((index = IndexOfSelected(node)) != -1)
                    selectedList.RemoveAt(index);
            }
        }

        public void RemoveSelection() {
            selectedList.Clear();
        }

        /// <summary>
        /// After a resize, it updates both scroll bars. If the top row now lies below the start of
        /// the last full page, it scrolls back so the page is filled; with 50 rows and 23 per page,
        /// a top row of 30 moves to 27.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            if (rootNode == null)
                return;
            UpdateHScroll();
            UpdateScrollRange();
            if (!firstVisible.Equals(Path.Invalid)) {
                int visChildren = VisibleChildren(new INode[0]);
                int itemsPerPage = ItemsPerPage();
                int index = VisibleIndex(firstVisible);
                if (index != -1) {
                    if (index > visChildren - itemsPerPage) {
                        ScrollTo(visChildren - itemsPerPage);
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the header's section collection for callers to edit. It drops the cached column
        /// edges so the next paint rebuilds them for the new column count.
        /// </summary>
        public HeaderSectionCollection Columns {
            get {
                columnWidths = null;
                return header.Sections;
            }
        }

        /// <summary>
        /// Shows the horizontal bar only when the summed section widths exceed the width left of
        /// the vertical bar. The bar's range is the total width, a page is the visible width and a
        /// small step a tenth of it. Otherwise the bar is hidden, reset to 0, and the vertical bar
        /// takes the full height.
        /// </summary>
        private void UpdateHScroll() {
            columnCount = header.Sections.Count;
            var totalWidth = 0;
            for (int i = 0; i < columnCount; i++)
                totalWidth += header.Sections[i].Width;
            var viewableArea = Width - vScroll.Width;
            if (totalWidth > viewableArea && Width > 0) {
                vScroll.Height = Height - hScroll.Height;
                hScroll.Visible = true;
                hScroll.Maximum = totalWidth;
                if (Width - vScroll.Width > 0) {
                    hScroll.SmallChange = (Width - vScroll.Width) / 10;
                    hScroll.LargeChange = Width - vScroll.Width;
                }
            }
            else {
                vScroll.Height = Height;
                hScroll.Visible = false;
                hScroll.Value = 0;
            }
        }

        /// <summary>
        /// Moves the header left by the scroll offset and widens it by the same amount, so its
        /// visible part still ends at the vertical bar.
        /// </summary>
        private void HScroll_Scroll(object sender, ScrollEventArgs e) {
            header.Bounds = new Rectangle(-e.NewValue, 0, Bounds.Width - vScroll.Width + e.NewValue, HeaderHeight);
            Invalidate();
        }

        /// <summary>
        /// Focus changes alter the focus rectangle and the selected-row colour, so the rows are
        /// repainted.
        /// </summary>
        private void Tree_LostFocus(object sender, EventArgs e) {
            Invalidate();
        }

        private void Tree_GotFocus(object sender, EventArgs e) {
            Invalidate();
        }

        /// <summary>
        /// Position of a row as one entry per level, from the root (index -1) down to the node. The
        /// default value with null Data is Invalid. The default struct Equals compares the Data
        /// array by reference, so a comparison with Invalid is a null check, and two paths built
        /// separately never compare equal.
        /// </summary>
        private struct Path : ICloneable {
            public static Path Invalid;
            public LevelData[] Data;

            public Path(LevelData[] data) {
                Data = data;
            }

            /// <summary>
            /// Returns a new array without the root entry, or null for Invalid.
            /// </summary>
            public INode[] GetNodes() {
                if (Data == null)
                    return null;
                var nodes = new INode[Data.Length - 1];
                for (int i = 1; i < Data.Length; i++)
                    nodes[i - 1] = Data[i].Node;
                return nodes;
            }

            /// <summary>
            /// The copy shares the same Data array; entries changed through one are seen through
            /// the other.
            /// </summary>
            public object Clone() {
                return new Path(Data);
            }

            public struct LevelData {
                public int Index;
                public INode Node;

                public LevelData(int index, INode node) {
                    Index = index;
                    Node = node;
                }
            }
        }
    }
}
