// Stand-in for the DockPanelSuite theme packages (the ThemeVS20xx packages), which are not served here.
// DockPanelSuite 3.x shows nothing until DockPanel.Theme is set to a ThemeBase whose Extender has every
// factory configured. PlainTheme configures all of them with plain parts in system colours: text tabs,
// captions with close and auto-hide buttons, splitters, a drag outline and simple dock indicators.
// Use: dockPanel.Theme = new DockTheme.PlainTheme(); before any content is shown in the panel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DockTheme
{
    public class PlainTheme : ThemeBase
    {
        public PlainTheme()
        {
            Skin = new DockPanelSkin();
            ColorPalette = new DockPanelColorPalette(new PlainPalette());
            PaintingService = new PlainPaintingService();
            ImageService = new PlainImageService();
            var factory = new PlainFactory();
            Extender.DockPaneFactory = factory;
            Extender.DockPaneSplitterControlFactory = factory;
            Extender.WindowSplitterControlFactory = factory;
            Extender.FloatWindowFactory = factory;
            Extender.DockWindowFactory = factory;
            Extender.DockPaneCaptionFactory = factory;
            Extender.DockPaneStripFactory = factory;
            Extender.AutoHideStripFactory = factory;
            Extender.AutoHideWindowFactory = factory;
            Extender.PaneIndicatorFactory = factory;
            Extender.PanelIndicatorFactory = factory;
            Extender.DockOutlineFactory = factory;
            Extender.DockIndicatorFactory = factory;
        }
    }

    /// <summary>All factories of DockPanelExtender in one class.</summary>
    class PlainFactory :
        DockPanelExtender.IDockPaneFactory, DockPanelExtender.IDockPaneSplitterControlFactory,
        DockPanelExtender.IWindowSplitterControlFactory, DockPanelExtender.IFloatWindowFactory,
        DockPanelExtender.IDockWindowFactory, DockPanelExtender.IDockPaneCaptionFactory,
        DockPanelExtender.IDockPaneStripFactory, DockPanelExtender.IAutoHideStripFactory,
        DockPanelExtender.IAutoHideWindowFactory, DockPanelExtender.IPaneIndicatorFactory,
        DockPanelExtender.IPanelIndicatorFactory, DockPanelExtender.IDockOutlineFactory,
        DockPanelExtender.IDockIndicatorFactory
    {
        public DockPane CreateDockPane(IDockContent content, DockState visibleState, bool show)
            => new PlainDockPane(content, visibleState, show);
        public DockPane CreateDockPane(IDockContent content, FloatWindow floatWindow, bool show)
            => new PlainDockPane(content, floatWindow, show);
        public DockPane CreateDockPane(IDockContent content, DockPane previousPane, DockAlignment alignment, double proportion, bool show)
            => new PlainDockPane(content, previousPane, alignment, proportion, show);
        public DockPane CreateDockPane(IDockContent content, Rectangle floatWindowBounds, bool show)
            => new PlainDockPane(content, floatWindowBounds, show);

        public DockPane.SplitterControlBase CreateSplitterControl(DockPane pane) => new DockPane.SplitterControlBase(pane);
        public SplitterBase CreateSplitterControl(ISplitterHost host)
            => new PlainSplitter(host.IsDockWindow ? host.DockPanel.Theme.Measures.SplitterSize : host.DockPanel.Theme.Measures.AutoHideSplitterSize);

        public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane) => new PlainFloatWindow(dockPanel, pane);
        public FloatWindow CreateFloatWindow(DockPanel dockPanel, DockPane pane, Rectangle bounds) => new PlainFloatWindow(dockPanel, pane, bounds);
        public DockWindow CreateDockWindow(DockPanel dockPanel, DockState dockState) => new PlainDockWindow(dockPanel, dockState);

        public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) => new PlainCaption(pane);
        public DockPaneStripBase CreateDockPaneStrip(DockPane pane) => new PlainTabStrip(pane);
        public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) => new PlainAutoHideStrip(panel);
        public DockPanel.AutoHideWindowControl CreateAutoHideWindow(DockPanel panel) => new PlainAutoHideWindow(panel);

        public DockPanel.IPaneIndicator CreatePaneIndicator(ThemeBase theme) => new PlainPaneIndicator(theme);
        public DockPanel.IPanelIndicator CreatePanelIndicator(DockStyle style, ThemeBase theme) => new PlainPanelIndicator(style, theme);
        public DockOutlineBase CreateDockOutline() => new PlainOutline();
        public DockPanel.DockDragHandler.DockIndicator CreateDockIndicator(DockPanel.DockDragHandler dockDragHandler)
            => new DockPanel.DockDragHandler.DockIndicator(dockDragHandler);
    }

    /// <summary>Colours taken from the system colours.</summary>
    class PlainPalette : IPaletteFactory
    {
        /// <summary>
        /// Palette entries not set here keep whatever DockPanelColorPalette starts them with. The
        /// theme packages fill the whole palette from their own theme definitions.
        /// </summary>
        public void Initialize(DockPanelColorPalette p)
        {
            p.MainWindowActive.Background = SystemColors.AppWorkspace;
            p.AutoHideStripDefault.Background = SystemColors.Control;
            p.AutoHideStripDefault.Border = SystemColors.ControlDark;
            p.AutoHideStripDefault.Text = SystemColors.ControlText;
            p.TabSelectedActive.Background = SystemColors.Highlight;
            p.TabSelectedActive.Text = SystemColors.HighlightText;
            p.TabSelectedActive.Button = SystemColors.HighlightText;
            p.TabSelectedInactive.Background = SystemColors.Window;
            p.TabSelectedInactive.Text = SystemColors.ControlText;
            p.TabSelectedInactive.Button = SystemColors.ControlText;
            p.TabUnselected.Background = SystemColors.Control;
            p.TabUnselected.Text = SystemColors.ControlText;
            p.ToolWindowCaptionActive.Background = SystemColors.ActiveCaption;
            p.ToolWindowCaptionActive.Text = SystemColors.ActiveCaptionText;
            p.ToolWindowCaptionActive.Button = SystemColors.ActiveCaptionText;
            p.ToolWindowCaptionInactive.Background = SystemColors.InactiveCaption;
            p.ToolWindowCaptionInactive.Text = SystemColors.InactiveCaptionText;
            p.ToolWindowCaptionInactive.Button = SystemColors.InactiveCaptionText;
            p.ToolWindowTabSelectedActive.Background = SystemColors.Window;
            p.ToolWindowTabSelectedActive.Text = SystemColors.ControlText;
            p.ToolWindowTabSelectedInactive.Background = SystemColors.Window;
            p.ToolWindowTabSelectedInactive.Text = SystemColors.ControlText;
            p.ToolWindowTabUnselected.Background = SystemColors.Control;
            p.ToolWindowTabUnselected.Text = SystemColors.ControlText;
            p.ToolWindowBorder = SystemColors.ControlDark;
            p.ToolWindowSeparator = SystemColors.ControlDark;
            p.DockTarget.Background = SystemColors.Control;
            p.DockTarget.Border = SystemColors.ControlDark;
            p.DockTarget.ButtonBackground = SystemColors.Window;
            p.DockTarget.ButtonBorder = SystemColors.ControlDarkDark;
            p.DockTarget.GlyphBackground = SystemColors.Highlight;
            p.DockTarget.GlyphArrow = SystemColors.HighlightText;
            p.DockTarget.GlyphBorder = SystemColors.ControlDarkDark;
        }
    }

    /// <summary>Pens and brushes kept per colour until CleanUp.</summary>
    class PlainPaintingService : IPaintingService
    {
        readonly Dictionary<KeyValuePair<Color, int>, Pen> pens = new Dictionary<KeyValuePair<Color, int>, Pen>();
        readonly Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();

        public Pen GetPen(Color color, int thickness)
        {
            var key = new KeyValuePair<Color, int>(color, thickness);
            if (!pens.TryGetValue(key, out var pen))
                pens[key] = pen = new Pen(color, thickness);
            return pen;
        }

        public SolidBrush GetBrush(Color color)
        {
            if (!brushes.TryGetValue(color, out var brush))
                brushes[color] = brush = new SolidBrush(color);
            return brush;
        }

        public void CleanUp()
        {
            foreach (var pen in pens.Values) pen.Dispose();
            foreach (var brush in brushes.Values) brush.Dispose();
            pens.Clear();
            brushes.Clear();
        }
    }

    /// <summary>
    /// Drawn images: button glyphs are black on transparent (the caption buttons paint black in their
    /// ForeColor); dock targets are boxes whose docking side is filled.
    /// </summary>
    class PlainImageService : IImageService
    {
        internal const int Target = 32;
        readonly Bitmap close = Glyph(g => { g.DrawLine(Pens.Black, 4, 4, 11, 11); g.DrawLine(Pens.Black, 4, 11, 11, 4); g.DrawLine(Pens.Black, 5, 4, 12, 11); g.DrawLine(Pens.Black, 5, 11, 12, 4); });
        readonly Bitmap autoHide = Glyph(g => { g.DrawRectangle(Pens.Black, 5, 2, 5, 7); g.DrawLine(Pens.Black, 3, 9, 12, 9); g.DrawLine(Pens.Black, 8, 10, 8, 14); });
        readonly Bitmap dock = Glyph(g => { g.DrawRectangle(Pens.Black, 6, 5, 7, 5); g.DrawLine(Pens.Black, 6, 3, 6, 12); g.DrawLine(Pens.Black, 1, 8, 5, 8); });
        readonly Bitmap option = Glyph(g => g.FillPolygon(Brushes.Black, new[] { new Point(4, 6), new Point(12, 6), new Point(8, 10) }));
        readonly Bitmap list = Glyph(g => { g.DrawLine(Pens.Black, 4, 4, 11, 4); g.FillPolygon(Brushes.Black, new[] { new Point(4, 7), new Point(12, 7), new Point(8, 11) }); });
        readonly Bitmap left = TargetImage(DockStyle.Left), right = TargetImage(DockStyle.Right),
            top = TargetImage(DockStyle.Top), bottom = TargetImage(DockStyle.Bottom), fill = TargetImage(DockStyle.Fill);
        readonly Bitmap diamond;

        public PlainImageService()
        {
            diamond = new Bitmap(3 * Target, 3 * Target);
            using (var g = Graphics.FromImage(diamond))
                foreach (var part in PlainPaneIndicator.Parts)
                    g.DrawImage(TargetImage(part.Key), part.Value);
        }

        static Bitmap Glyph(Action<Graphics> draw)
        {
            var bmp = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                draw(g);
            }
            return bmp;
        }

        internal static Bitmap TargetImage(DockStyle style)
        {
            var bmp = new Bitmap(Target, Target);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(SystemColors.Window);
                g.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, Target - 1, Target - 1);
                var box = new Rectangle(6, 6, Target - 12, Target - 12);
                var side = box;
                switch (style)
                {
                    case DockStyle.Left: side.Width /= 3; break;
                    case DockStyle.Right: side.X = box.Right - box.Width / 3; side.Width = box.Width / 3; break;
                    case DockStyle.Top: side.Height /= 3; break;
                    case DockStyle.Bottom: side.Y = box.Bottom - box.Height / 3; side.Height = box.Height / 3; break;
                }
                g.FillRectangle(SystemBrushes.Highlight, side);
                g.DrawRectangle(SystemPens.ControlDarkDark, box);
            }
            return bmp;
        }

        /// <summary>
        /// All four pane-diamond images return the one drawn diamond, and each glyph below serves
        /// its normal, active, hover and pressed names alike. The theme packages give these states
        /// separate images, including hotspot images their pane indicators hit-test against.
        /// PlainPaneIndicator hit-tests its rectangles instead.
        /// </summary>
        public Bitmap Dockindicator_PaneDiamond => diamond;
        public Bitmap Dockindicator_PaneDiamond_Fill => diamond;
        public Bitmap Dockindicator_PaneDiamond_Hotspot => diamond;
        public Bitmap DockIndicator_PaneDiamond_HotspotIndex => diamond;
        public Image DockIndicator_PanelBottom => bottom;
        public Image DockIndicator_PanelFill => fill;
        public Image DockIndicator_PanelLeft => left;
        public Image DockIndicator_PanelRight => right;
        public Image DockIndicator_PanelTop => top;
        public Bitmap DockPane_Close => close;
        public Bitmap DockPane_List => list;
        public Bitmap DockPane_Dock => dock;
        public Bitmap DockPaneActive_AutoHide => autoHide;
        public Bitmap DockPane_Option => option;
        public Bitmap DockPane_OptionOverflow => list;
        public Bitmap DockPaneActive_Close => close;
        public Bitmap DockPaneActive_Dock => dock;
        public Bitmap DockPaneActive_Option => option;
        public Bitmap DockPaneHover_Close => close;
        public Bitmap DockPaneHover_List => list;
        public Bitmap DockPaneHover_Dock => dock;
        public Bitmap DockPaneActiveHover_AutoHide => autoHide;
        public Bitmap DockPaneHover_Option => option;
        public Bitmap DockPaneHover_OptionOverflow => list;
        public Bitmap DockPanePress_Close => close;
        public Bitmap DockPanePress_List => list;
        public Bitmap DockPanePress_Dock => dock;
        public Bitmap DockPanePress_AutoHide => autoHide;
        public Bitmap DockPanePress_Option => option;
        public Bitmap DockPanePress_OptionOverflow => list;
        public Bitmap DockPaneActiveHover_Close => close;
        public Bitmap DockPaneActiveHover_Dock => dock;
        public Bitmap DockPaneActiveHover_Option => option;
        public Image TabActive_Close => close;
        public Image TabInactive_Close => close;
        public Image TabLostFocus_Close => close;
        public Image TabHoverActive_Close => close;
        public Image TabHoverInactive_Close => close;
        public Image TabHoverLostFocus_Close => close;
        public Image TabPressActive_Close => close;
        public Image TabPressInactive_Close => close;
        public Image TabPressLostFocus_Close => close;
    }
}
