// Stand-in for the DockPanelSuite theme packages (not served here): the plain panes, windows, splitters,
// pane captions, tab strips and auto-hide strip that PlainTheme's factories create.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockTheme
{
    class PlainDockPane : DockPane
    {
        public PlainDockPane(IDockContent content, DockState visibleState, bool show) : base(content, visibleState, show) { }
        public PlainDockPane(IDockContent content, FloatWindow floatWindow, bool show) : base(content, floatWindow, show) { }
        public PlainDockPane(IDockContent content, DockPane previousPane, DockAlignment alignment, double proportion, bool show)
            : base(content, previousPane, alignment, proportion, show) { }
        public PlainDockPane(IDockContent content, Rectangle floatWindowBounds, bool show) : base(content, floatWindowBounds, show) { }
    }

    class PlainFloatWindow : FloatWindow
    {
        public PlainFloatWindow(DockPanel dockPanel, DockPane pane) : base(dockPanel, pane) { }
        public PlainFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds) : base(dockPanel, pane, bounds) { }
    }

    class PlainDockWindow : DockWindow
    {
        public PlainDockWindow(DockPanel dockPanel, DockState dockState) : base(dockPanel, dockState) { }
    }

    /// <summary>Splitter of a dock window or of the auto-hide window (the base has size 0).</summary>
    class PlainSplitter : SplitterBase
    {
        readonly int size;

        public PlainSplitter(int size)
        {
            this.size = size;
        }

        protected override int SplitterSize => size;
    }

    /// <summary>Auto-hide window: docks its splitter on the inner side and shows the active pane.</summary>
    class PlainAutoHideWindow : DockPanel.AutoHideWindowControl
    {
        public PlainAutoHideWindow(DockPanel dockPanel) : base(dockPanel) { }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            switch (DockState)
            {
                case DockState.DockLeftAutoHide: m_splitter.Dock = DockStyle.Right; break;
                case DockState.DockRightAutoHide: m_splitter.Dock = DockStyle.Left; break;
                case DockState.DockTopAutoHide: m_splitter.Dock = DockStyle.Bottom; break;
                case DockState.DockBottomAutoHide: m_splitter.Dock = DockStyle.Top; break;
            }
            var shown = DisplayingRectangle;
            var hidden = new Rectangle(-shown.Width, shown.Y, shown.Width, shown.Height);
            foreach (Control c in Controls)
                if (c is DockPane pane)
                    pane.Bounds = pane == ActivePane ? shown : hidden;
            base.OnLayout(levent);
        }
    }

    /// <summary>Caption button: draws its black-on-transparent glyph in ForeColor, framed while the mouse is over it.</summary>
    class PlainButton : InertButtonBase
    {
        Bitmap image;

        public PlainButton(Bitmap image)
        {
            this.image = image;
        }

        /// <summary>
        /// Hover and pressed states reuse the normal glyph here. OnPaint marks hover with a frame
        /// in ForeColor and shows no pressed look, where the theme packages supply a separate image
        /// for each state.
        /// </summary>
        public override Bitmap Image => image;
        public override Bitmap HoverImage => image;
        public override Bitmap PressImage => image;

        public void SetImage(Bitmap value)
        {
            if (image == value) return;
            image = value;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (IsMouseOver && Enabled)
                using (var pen = new Pen(ForeColor))
                    e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            using (var attributes = new ImageAttributes())
            {
                attributes.SetRemapTable(new[] { new ColorMap { OldColor = Color.Black, NewColor = Enabled ? ForeColor : SystemColors.GrayText } });
                e.Graphics.DrawImage(image, new Rectangle((Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height),
                    0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }

    /// <summary>Tool window caption: title text, auto-hide pin and close button.</summary>
    class PlainCaption : DockPaneCaptionBase
    {
        const int ButtonSize = 16;
        /// <summary>
        /// The caption carries only close and pin buttons. The theme packages' captions also have
        /// an options button, so DockPane_Option is never shown by this stub.
        /// </summary>
        readonly PlainButton close, pin;

        public PlainCaption(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            var images = pane.DockPanel.Theme.ImageService;
            close = new PlainButton(images.DockPane_Close);
            close.Click += (s, e) => DockPane.CloseActiveContent();
            pin = new PlainButton(images.DockPaneActive_AutoHide);
            pin.Click += (s, e) =>
            {
                DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
                if (DockHelper.IsDockStateAutoHide(DockPane.DockState))
                    DockPane.DockPanel.ActiveAutoHideContent = null;
            };
            Controls.Add(close);
            Controls.Add(pin);
        }

        ToolWindowCaptionPalette Colors => DockPane.IsActivated
            ? DockPane.DockPanel.Theme.ColorPalette.ToolWindowCaptionActive
            : DockPane.DockPanel.Theme.ColorPalette.ToolWindowCaptionInactive;

        protected override int MeasureHeight() => Math.Max(Font.Height, ButtonSize) + 6;

        protected override void OnRefreshChanges()
        {
            var content = DockPane.ActiveContent;
            close.Visible = content == null || content.DockHandler.CloseButtonVisible;
            close.Enabled = content != null && content.DockHandler.CloseButton;
            pin.Visible = !DockPane.IsFloat;
            var images = DockPane.DockPanel.Theme.ImageService;
            pin.SetImage(DockHelper.IsDockStateAutoHide(DockPane.DockState) ? images.DockPane_Dock : images.DockPaneActive_AutoHide);
            PerformLayout();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int x = Width - 3;
            int y = (Height - ButtonSize) / 2;
            foreach (var button in new[] { close, pin })
            {
                if (!button.Visible) continue;
                x -= ButtonSize;
                button.Bounds = new Rectangle(x, y, ButtonSize, ButtonSize);
                x -= 2;
            }
            base.OnLayout(levent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var colors = Colors;
            var ps = DockPane.DockPanel.Theme.PaintingService;
            e.Graphics.FillRectangle(ps.GetBrush(colors.Background), ClientRectangle);
            int right = Width - 3;
            foreach (var button in new[] { close, pin })
            {
                if (button.Visible) right = Math.Min(right, button.Left - 2);
                if (button.ForeColor != colors.Button) button.ForeColor = colors.Button;
                if (button.BackColor != colors.Background) button.BackColor = colors.Background;
            }
            var text = new Rectangle(4, 0, Math.Max(right - 4, 0), Height);
            TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, text, colors.Text,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>
    /// Tab strip: text tabs (document tabs on top with a close x, tool window tabs below the pane when it holds
    /// more than one). Tabs shrink to fit, so every tab stays visible. The base class selects on click,
    /// closes on middle click and drags tabs out.
    /// </summary>
    class PlainTabStrip : DockPaneStripBase
    {
        const int Pad = 6, CloseSize = 12;
        Rectangle[] rects = new Rectangle[0];

        public PlainTabStrip(DockPane pane) : base(pane)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        bool IsDocument => Appearance == DockPane.AppearanceStyle.Document;

        string TabText(int index) => Tabs[index].Content.DockHandler.TabText;

        static Rectangle CloseRect(Rectangle tab)
            => new Rectangle(tab.Right - CloseSize - 4, tab.Y + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);

        protected override int MeasureHeight()
        {
            if (!IsDocument && (DockPane.IsAutoHide || Tabs.Count <= 1))
                return 0;
            return Math.Max(Font.Height, CloseSize) + 8;
        }

        void LayoutTabs()
        {
            int count = Tabs.Count;
            var widths = new int[count];
            int total = 0;
            for (int i = 0; i < count; i++)
            {
                widths[i] = TextRenderer.MeasureText(TabText(i), Font).Width + 2 * Pad + (IsDocument ? CloseSize + 4 : 0);
                total += widths[i];
            }
            int avail = Math.Max(Width - 4, 1);
            int x = 2, y = IsDocument ? 2 : 0;
            rects = new Rectangle[count];
            for (int i = 0; i < count; i++)
            {
                int w = total > avail ? Math.Max(avail * widths[i] / total, 1) : widths[i];
                rects[i] = new Rectangle(x, y, w, Height - 2);
                x += w;
            }
        }

        /// <summary>
        /// This only repaints. The theme packages' document strips scroll their tabs so that the
        /// given tab comes into view and show a list button when tabs overflow. Here LayoutTabs
        /// squeezes every tab into the width, so there is nothing to scroll.
        /// </summary>
        protected override void EnsureTabVisible(IDockContent content)
        {
            Invalidate();
        }

        protected override int HitTest(Point point)
        {
            LayoutTabs();
            for (int i = 0; i < rects.Length; i++)
                if (rects[i].Contains(point))
                    return i;
            return -1;
        }

        public override GraphicsPath GetOutline(int index)
        {
            LayoutTabs();
            var path = new GraphicsPath();
            if (index >= 0 && index < rects.Length)
                path.AddRectangle(RectangleToScreen(rects[index]));
            return path;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            LayoutTabs();
            for (int i = 0; i < rects.Length; i++)
                if (Tabs[i] == tab)
                    return rects[i];
            return Rectangle.Empty;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left || !IsDocument)
                return;
            int index = HitTest(e.Location);
            if (index >= 0 && CloseRect(rects[index]).Contains(e.Location))
                TryCloseTab(index);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            LayoutTabs();
            var theme = DockPane.DockPanel.Theme;
            var palette = theme.ColorPalette;
            var ps = theme.PaintingService;
            var g = e.Graphics;
            g.FillRectangle(ps.GetBrush(SystemColors.Control), ClientRectangle);
            var border = ps.GetPen(palette.ToolWindowBorder, 1);
            for (int i = 0; i < rects.Length; i++)
            {
                var r = rects[i];
                bool selected = Tabs[i].Content == DockPane.ActiveContent;
                Color back, fore;
                if (IsDocument && selected && DockPane.IsActiveDocumentPane) { back = palette.TabSelectedActive.Background; fore = palette.TabSelectedActive.Text; }
                else if (IsDocument && selected) { back = palette.TabSelectedInactive.Background; fore = palette.TabSelectedInactive.Text; }
                else if (IsDocument) { back = palette.TabUnselected.Background; fore = palette.TabUnselected.Text; }
                else if (selected) { back = palette.ToolWindowTabSelectedActive.Background; fore = palette.ToolWindowTabSelectedActive.Text; }
                else { back = palette.ToolWindowTabUnselected.Background; fore = palette.ToolWindowTabUnselected.Text; }
                g.FillRectangle(ps.GetBrush(back), r);
                g.DrawRectangle(border, r.X, r.Y, r.Width - 1, r.Height - 1);
                var text = new Rectangle(r.X + Pad, r.Y, r.Width - 2 * Pad - (IsDocument ? CloseSize + 4 : 0), r.Height);
                if (text.Width > 0)
                    TextRenderer.DrawText(g, TabText(i), Font, text, fore,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                if (IsDocument && r.Width > CloseSize + 8)
                {
                    var c = CloseRect(r);
                    c.Inflate(-3, -3);
                    var pen = ps.GetPen(fore, 1);
                    g.DrawLine(pen, c.Left, c.Top, c.Right, c.Bottom);
                    g.DrawLine(pen, c.Left, c.Bottom, c.Right, c.Top);
                }
            }
            if (IsDocument)
                g.DrawLine(border, 0, Height - 1, Width, Height - 1);
        }
    }

    /// <summary>Strips along the panel's edges with one text tab per auto-hidden window.</summary>
    class PlainAutoHideStrip : AutoHideStripBase
    {
        static readonly DockState[] States = { DockState.DockLeftAutoHide, DockState.DockRightAutoHide, DockState.DockTopAutoHide, DockState.DockBottomAutoHide };
        readonly List<TabPlace> tabs = new List<TabPlace>();

        class TabPlace
        {
            public Rectangle Bounds;
            public Tab Tab;
            public bool Vertical;
        }

        public PlainAutoHideStrip(DockPanel panel) : base(panel)
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        static bool IsVertical(DockState state) => state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;

        protected override int MeasureHeight() => Font.Height + 8;

        void LayoutTabs()
        {
            tabs.Clear();
            foreach (var state in States)
            {
                var strip = GetTabStripRectangle(state);
                bool vertical = IsVertical(state);
                int pos = (vertical ? strip.Top : strip.Left) + 2;
                foreach (Pane pane in GetPanes(state))
                {
                    foreach (Tab tab in pane.AutoHideTabs)
                    {
                        int len = TextRenderer.MeasureText(tab.Content.DockHandler.TabText, Font).Width + 12;
                        var r = vertical ? new Rectangle(strip.X, pos, strip.Width, len) : new Rectangle(pos, strip.Y, len, strip.Height);
                        tabs.Add(new TabPlace { Bounds = r, Tab = tab, Vertical = vertical });
                        pos += len + 2;
                    }
                    pos += 6;
                }
            }
        }

        protected override IDockContent HitTest(Point point)
        {
            LayoutTabs();
            foreach (var t in tabs)
                if (t.Bounds.Contains(point))
                    return t.Tab.Content;
            return null;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            LayoutTabs();
            foreach (var t in tabs)
                if (t.Tab == tab)
                    return t.Bounds;
            return Rectangle.Empty;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        // The strip spans the whole panel and is cut to its edges by a Region. Mono only clips painting to a
        // child's Region, the window still covers its siblings; at the back of the z-order nothing is hidden.
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
                SendToBack();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var theme = DockPanel.Theme;
            var colors = theme.ColorPalette.AutoHideStripDefault;
            var ps = theme.PaintingService;
            var g = e.Graphics;
            g.FillRectangle(ps.GetBrush(colors.Background), ClientRectangle);
            LayoutTabs();
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            {
                foreach (var t in tabs)
                {
                    var r = t.Bounds;
                    g.DrawRectangle(ps.GetPen(colors.Border, 1), r.X, r.Y, r.Width - 1, r.Height - 1);
                    string text = t.Tab.Content.DockHandler.TabText;
                    if (t.Vertical)
                    {
                        var state = g.Save();
                        g.TranslateTransform(r.Right, r.Top);
                        g.RotateTransform(90);
                        g.DrawString(text, Font, ps.GetBrush(colors.Text), new RectangleF(0, 0, r.Height, r.Width), format);
                        g.Restore(state);
                    }
                    else
                        g.DrawString(text, Font, ps.GetBrush(colors.Text), r, format);
                }
            }
        }
    }
}
