using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Curve.Helper;
using CurveData.Interface;

namespace Curve
{
    /// <summary>
    /// The curve control: one x axis (AddX) and any number of y series (AddY), drawn with axes,
    /// grid, legend, two rulers, zoom rectangle and scrollbars. Analog series share the lower pane,
    /// which carries the x axis; every bool series gets a pane of its own in the upper part of a
    /// split container (SplitterPosition). Title reserves room around the panes, where the legend
    /// sits. The data, settings and real-time refresh live in Data (CCurveData).
    /// </summary>
    public class CCurve : UserControl, ICurve, INotifyPropertyChanged
    {
        #region fields

        private readonly CCurveData data;
        private readonly SplitContainer split;
        private readonly CCPane mainPane;
        private readonly List<CCPane> boolPanes = new List<CCPane>();
        /// <summary>Bool panes with a visible series (their Visible also depends on the panel).</summary>
        private readonly List<CCPane> shownBoolPanes = new List<CCPane>();
        private readonly CCScrollbars scrollbars;
        private CCRuler.Collection rulers;
        private readonly Dictionary<CCRuler, CCRulerValues> rulerValues = new Dictionary<CCRuler, CCRulerValues>();
        private readonly List<Form> autoCloseForms = new List<Form>();
        private readonly HashSet<CCValues> observed = new HashSet<CCValues>();

        private Invalid invalid;
        private bool reinit;
        private bool updating;
        private bool initializing;
        private bool layouting;
        private bool changedWhileUpdating;
        private bool realTimeEnabled;
        private bool allowZoom;
        private bool allowPrint = true;
        private bool showRulers = true;
        private bool rulerValuesTopMost;
        private int splitterPosition = 100;
        private int legendItemsWidth = 200;
        private int legendMargin;

        /// <summary>Room above the plot for the unit labels and the ruler markers.</summary>
        private const int TopMargin = 20;

        #endregion

        public CCurve()
        {
            data = new CCurveData(LicenseManager.UsageMode == LicenseUsageMode.Designtime, this);
            data.SaveSettings += SaveSettings;
            data.LoadSettings += LoadSettings;
            data.Values.CollectionChanged += Values_CollectionChanged;

            DoubleBuffered = true;
            Export = new CCurveExport();
            ContextMenuStrip = new CCurveContext(this);

            Title = new CCTitle(0, 0, 0, 0);
            Title.EnabledChanged += (s, e) => LayoutCurve();

            split = new SplitContainer();
            split.Orientation = Orientation.Horizontal;
            split.FixedPanel = FixedPanel.Panel1;
            split.Panel1Collapsed = true;
            split.SplitterMoved += Split_SplitterMoved;
            // The panels get their final size only when the container lays them out.
            split.Panel1.SizeChanged += (s, e) => LayoutCurve();
            split.Panel2.SizeChanged += (s, e) => LayoutCurve();
            Controls.Add(split);

            mainPane = NewPane(split.Panel2);

            scrollbars = new CCScrollbars(this);
            CreateRulers();
        }

        #region panes

        private CCPane NewPane(Control panel)
        {
            CCPane pane = new CCPane(Math.Max(1, panel.Width), Math.Max(1, panel.Height));
            pane.ContextMenuStrip = ContextMenuStrip;
            pane.AllowZoom = allowZoom;
            pane.Zoom = (xs, xr, ys, yr) => DoZoom(pane, xs, xr, ys, yr);
            panel.Controls.Add(pane);
            return pane;
        }

        /// <summary>
        /// The pane that carries the x axis and the analog series.
        /// </summary>
        internal CCPane LowestPane
        {
            get { return mainPane; }
        }

        public IEnumerable<IPane> Panes
        {
            get
            {
                yield return mainPane;
                foreach (CCPane p in boolPanes)
                    yield return p;
            }
        }

        #endregion

        #region data

        public CCurveData Data
        {
            get { return data; }
        }

        public CCAxis AxisX
        {
            get { return data.AxisX; }
        }

        public CCAxis.Collection AxisY
        {
            get { return data.AxisY; }
        }

        public CCValues.Collection Values
        {
            get { return data.Values; }
        }

        public CCValues Positions
        {
            get { return data.Positions; }
        }

        /// <summary>
        /// Sets the x values; their axis becomes the horizontal axis of the lower pane. The series
        /// must already hold values, since the axis needs its scale.
        /// </summary>
        public void AddX(CCValues values)
        {
            values.Axis.Horizontal = true;
            values.Axis.Pane = mainPane;
            data.Positions = values;
        }

        /// <summary>
        /// Adds a y series; a bool series gets a pane of its own. A series already shown is
        /// refused.
        /// </summary>
        public bool AddY(CCValues values)
        {
            if (values == null || data.Values.Contains(values))
                return false;

            data.AddValue(values);

            IPane pane = mainPane;
            if (values.IsBool)
            {
                CCPane free = boolPanes.FirstOrDefault(p => !((IPane)p).IsUsed);
                if (free == null)
                {
                    free = NewPane(split.Panel1);
                    boolPanes.Add(free);
                }
                pane = free;
                pane.IsUsed = true;
            }
            values.Axis.Pane = pane;
            return true;
        }

        public void RemoveAll()
        {
            data.RemoveAll();
        }

        public void BeginUpdate()
        {
            updating = true;
            data.BeginUpdate();
        }

        /// <summary>
        /// Ends a batch of AddX/AddY/RemoveAll: the series are placed on their panes, the scales
        /// are computed from the data and the curve is drawn anew.
        /// </summary>
        public void EndUpdate()
        {
            data.EndUpdate();
            updating = false;
            InitCurve();
        }

        /// <summary>
        /// Scales from the data, layout and a full redraw; the legend is told afterwards.
        /// </summary>
        private void InitCurve()
        {
            if (updating)
                return;
            reinit = false;
            initializing = true;
            try
            {
                data.AssignCurves();
                if (data.Filled)
                {
                    data.GetInitData(CurveWidth);
                    LayoutCurve();
                }
            }
            finally
            {
                initializing = false;
            }
            InvalidRegion = Invalid.All;
            changedWhileUpdating = false;
            OnValuePropertiesChanged();
        }

        private void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear reports no old items, so the observed set is compared with the collection.
            foreach (CCValues v in observed.Where(o => !data.Values.Contains(o)).ToList())
            {
                v.PropertyChanged -= Value_PropertyChanged;
                observed.Remove(v);
            }
            foreach (CCValues v in data.Values.Where(o => !observed.Contains(o)))
            {
                v.PropertyChanged += Value_PropertyChanged;
                observed.Add(v);
            }
            SeriesChanged();
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!initializing)
                SeriesChanged();
        }

        /// <summary>
        /// A change of the series or of their properties: the curve is set up again on the next
        /// paint and the legend is rebuilt (once, at EndUpdate, inside an update).
        /// </summary>
        private void SeriesChanged()
        {
            if (updating)
            {
                changedWhileUpdating = true;
                return;
            }
            reinit = true;
            Invalidate();
            OnValuePropertiesChanged();
        }

        public event EventHandler ValuePropertiesChanged;

        private void OnValuePropertiesChanged()
        {
            ValuePropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Switches the highlight of the series with this display name.
        /// </summary>
        public void HighLight(string name, bool on)
        {
            CCValues v = data.Values[name];
            if (v != null)
                v.Style.HighLight = on;
        }

        /// <summary>
        /// Shows the whole data again: zoom and scrolling are undone and all series are shown.
        /// </summary>
        public void Reset()
        {
            data.Reset(CurveWidth);
            InitCurve();
        }

        #endregion

        #region settings

        [DefaultValue(false)]
        public bool Persistence
        {
            get { return data.Persistence; }
            set { data.SetPersistence(value, EndUpdate); }
        }

        [DefaultValue(null)]
        public string PersistenceBuffer
        {
            get { return data.PersistenceBuffer; }
            set { data.PersistenceBuffer = value; }
        }

        public bool UseStandardUserPath
        {
            get { return data.UseStandardUserPath; }
            set { data.UseStandardUserPath = value; }
        }

        [DefaultValue(true)]
        public bool ShowErrorsAsMessageBox
        {
            get { return data.ShowErrorsAsMessageBox; }
            set { data.ShowErrorsAsMessageBox = value; }
        }

        /// <summary>
        /// Writes the settings (to PersistenceBuffer when set, else to the curve's XML file) while
        /// Persistence is on.
        /// </summary>
        public void SaveSettings()
        {
            data.DoSaveSettings();
        }

        /// <summary>
        /// Reads the stored settings; series still in black then get the default colours.
        /// </summary>
        private void LoadSettings()
        {
            if (!data.DoLoadSettings())
                data.AssignDefaultColours();
        }

        /// <summary>
        /// Extension point for derived curves: the base curve stores nothing beyond the standard
        /// settings.
        /// </summary>
        public virtual void WriteAdditionalData(CCurvePropertyCache cache)
        {
        }

        public virtual void ReadAdditionalData(CCurvePropertyCache cache)
        {
        }

        #endregion

        #region real time

        [CLSCompliant(false)]
        public uint RealTimeIntervall
        {
            get { return data.RealTimeIntervall; }
            set
            {
                data.RealTimeIntervall = value;
                if (realTimeEnabled)
                    data.RealTimeMode = value;
            }
        }

        /// <summary>
        /// While on, the data is fetched through DoUpdateData every RealTimeIntervall ms.
        /// </summary>
        public bool RealTimeEnabled
        {
            get { return realTimeEnabled; }
            set
            {
                // Data calls back into this setter and ends there, its own value being set.
                data.RealTimeEnabled = value;
                if (realTimeEnabled != value)
                {
                    realTimeEnabled = value;
                    data.RealTimeMode = value ? data.RealTimeIntervall : 0;
                    OnPropertyChanged(nameof(RealTimeEnabled));
                }
            }
        }

        public event CCurveData.UpdateData DoUpdateData
        {
            add { data.DoUpdateData += value; }
            remove { data.DoUpdateData -= value; }
        }

        public bool IsCreated
        {
            get { return IsHandleCreated; }
        }

        void ICurve.BeginInvoke(Action action)
        {
            BeginInvoke(action);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region title, legend

        public CCTitle Title { get; private set; }

        public CCurveExport Export { get; private set; }

        public CLegend Legend
        {
            get { return Title.Legend; }
        }

        public bool ShowLegend
        {
            get { return Title.Legend != null; }
            set
            {
                CLegend old = Title.Legend;
                Title.ShowLegend(this, value);
                if (old != null && Title.Legend != old)
                {
                    Controls.Remove(old);
                    old.Dispose();
                }
                LayoutLegend();
                OnPropertyChanged(nameof(ShowLegend));
            }
        }

        public int LegendItemsWidth
        {
            get { return legendItemsWidth; }
            set
            {
                legendItemsWidth = value;
                Title.Legend?.Invalidate();
            }
        }

        public int LegendMargin
        {
            get { return legendMargin; }
            set
            {
                legendMargin = value;
                LayoutLegend();
            }
        }

        /// <summary>
        /// The legend fills the title area (the first side with room), less LegendMargin.
        /// </summary>
        internal void LayoutLegend()
        {
            CLegend legend = Title.Legend;
            if (legend == null)
                return;
            System.Drawing.Rectangle r;
            if (Title.Top > 0)
                r = new System.Drawing.Rectangle(0, 0, Width, Title.Top);
            else if (Title.Bottom > 0)
                r = new System.Drawing.Rectangle(0, Height - Title.Bottom, Width, Title.Bottom);
            else if (Title.Left > 0)
                r = new System.Drawing.Rectangle(0, 0, Title.Left, Height);
            else if (Title.Right > 0)
                r = new System.Drawing.Rectangle(Width - Title.Right, 0, Title.Right, Height);
            else
                r = System.Drawing.Rectangle.Empty;
            r.Inflate(-legendMargin, -legendMargin);
            legend.Bounds = r;
            legend.Visible = r.Width > 0 && r.Height > 0;
        }

        #endregion

        #region layout

        public int SplitterPosition
        {
            get { return splitterPosition; }
            set
            {
                splitterPosition = value;
                LayoutCurve();
            }
        }

        private void Split_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (layouting || split.Panel1Collapsed)
                return;
            splitterPosition = split.SplitterDistance;
            LayoutCurve();
        }

        private void ApplySplitterPosition()
        {
            int max = split.Height - split.Panel2MinSize - split.SplitterWidth;
            int d = Math.Min(splitterPosition, max);
            if (d >= split.Panel1MinSize && split.SplitterDistance != d)
                split.SplitterDistance = d;
        }

        /// <summary>
        /// Left edge of the plot area in curve coordinates.
        /// </summary>
        internal int CurveLeft
        {
            get { return split.Left + (AxisX?.Left ?? 0); }
        }

        internal int CurveWidth
        {
            get { return AxisX?.Width ?? 0; }
        }

        /// <summary>
        /// Top of the uppermost plot area (a bool pane, if any is shown) in curve coordinates.
        /// </summary>
        internal int CurveTop
        {
            get
            {
                CCPane top = split.Panel1Collapsed ? null : shownBoolPanes.FirstOrDefault();
                if (top == null)
                    top = mainPane;
                return split.Top + top.Parent.Top + top.Top + ((IPane)top).yOff;
            }
        }

        /// <summary>
        /// Bottom of the lower plot area (the x axis line) in curve coordinates.
        /// </summary>
        internal int CurveBottom
        {
            get { return split.Top + mainPane.Parent.Top + mainPane.Top + (AxisX?.Bottom ?? mainPane.Height); }
        }

        /// <summary>
        /// Pixel distance of an x value from the start of the x axis.
        /// </summary>
        internal double ScaleValue(double value)
        {
            return AxisX?.Scale?.DoScaleVal(value) ?? 0.0;
        }

        /// <summary>
        /// Places panes and axes: the y axes stand side by side left of the plot, right-aligned on
        /// the x axis start; the x axis lies at the bottom of the lower pane and leaves room on the
        /// right for the parked rulers. The scales are then fitted to the new lengths, and the
        /// scrollbars, rulers and legend follow.
        /// </summary>
        private void LayoutCurve()
        {
            // A disposed control has nothing to lay out (its settings may still be saved then).
            if (layouting || IsDisposed)
                return;
            layouting = true;
            try
            {
                split.SetBounds(Title.Left, Title.Top, Math.Max(1, Width - Title.Left - Title.Right), Math.Max(1, Height - Title.Top - Title.Bottom));
                LayoutLegend();

                CCAxis x = AxisX;
                if (x == null || x.Scale == null || !data.Filled)
                    return;

                scrollbars.Visible = false;

                data.Values.HasVisibleCurves(mainPane);
                shownBoolPanes.Clear();
                foreach (CCPane p in boolPanes)
                {
                    // Visible is read back false while the panel is collapsed, so the wanted state
                    // is taken from the series.
                    bool visible = ((IPane)p).IsUsed && data.Values.HasVisibleCurves(p);
                    p.Visible = visible;
                    if (visible)
                        shownBoolPanes.Add(p);
                }
                List<CCPane> shown = shownBoolPanes;
                split.Panel1Collapsed = shown.Count == 0;
                if (shown.Count > 0)
                {
                    ApplySplitterPosition();
                    // Bounds, because the panels' Width and Height read 0 until they are shown.
                    System.Drawing.Rectangle p1 = split.Panel1.Bounds;
                    int h = p1.Height / shown.Count;
                    for (int i = 0; i < shown.Count; i++)
                        shown[i].SetBounds(0, i * h, p1.Width, h);
                }
                System.Drawing.Rectangle p2 = split.Panel2.Bounds;
                mainPane.SetBounds(0, 0, p2.Width, p2.Height);

                List<CCAxis> axes = data.AxisY.Where(a => a.Scale != null).ToList();
                int xHeight;
                using (Graphics g = CreateGraphics())
                {
                    foreach (CCAxis a in axes)
                        new CCAxisViewer(a).CalcWidth(g);
                    xHeight = new CCAxisViewer(x).CalcWidth(g);
                }

                int left = 10;
                foreach (IPane p in Panes)
                    left = Math.Max(left, axes.Where(a => a.Pane == p).Sum(a => a.AxWidth));

                x.Left = left;
                x.Width = Math.Max(10, mainPane.Width - left - rulers.Width - 10);
                x.Bottom = Math.Max(TopMargin + 10, mainPane.Height - xHeight - 8);
                x.Height = x.Bottom - TopMargin;

                foreach (IPane p in Panes)
                {
                    int l = left;
                    foreach (CCAxis a in axes.Where(a => a.Pane == p).Reverse())
                    {
                        a.Left = l;
                        l -= a.AxWidth;
                        a.Width = x.Width;
                        if (p == mainPane)
                        {
                            a.Bottom = x.Bottom;
                            a.Height = x.Height;
                        }
                        else
                        {
                            a.Bottom = p.Height - 3;
                            a.Height = p.Height - 6;
                        }
                    }
                }

                x.Init();
                foreach (CCAxis a in axes)
                    a.Init();
                data.OrderBars(mainPane);

                scrollbars.CheckScrollable();
                scrollbars.SetScrollVisible();
                rulers.Resize(this);
            }
            finally
            {
                layouting = false;
            }
            InvalidRegion = Invalid.All;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (split != null)
                LayoutCurve();
        }

        #endregion

        #region drawing

        /// <summary>
        /// Parts of the curve to draw again; setting any part asks for a paint.
        /// </summary>
        internal Invalid InvalidRegion
        {
            get { return invalid; }
            set
            {
                invalid = value;
                if (value != 0)
                    Invalidate();
            }
        }

        public void InvalidateCurveRegion(Invalid value)
        {
            InvalidRegion |= value;
        }

        public override void Refresh()
        {
            InvalidRegion = Invalid.All;
            base.Refresh();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (reinit && !updating)
                InitCurve();
            if (invalid != 0 && !updating)
            {
                invalid = 0;
                DrawPanes();
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Mono sends no paint when a hidden curve is shown again, and the real-time owners fetch
        /// new data only after a paint (DoUpdateData): one is asked for.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
                Invalidate();
        }

        /// <summary>
        /// Draws every shown pane into its buffer image: axes, grid, then each visible series
        /// (dots, line or bars, value texts).
        /// </summary>
        private void DrawPanes()
        {
            if (!data.Filled || AxisX?.Scale == null)
            {
                foreach (IPane p in Panes)
                    ((CCPane)p).Image = null;
                return;
            }
            foreach (CCPane pane in Panes.Cast<CCPane>().Where(p => p.Visible))
            {
                pane.InvalidateImage();
                try
                {
                    List<CCAxis> axes = data.AxisY.Where(a => a.Pane == pane && a.Scale != null).ToList();
                    foreach (CCAxis a in axes)
                        new CCAxisViewer(a).Draw();
                    if (pane == mainPane)
                        new CCAxisViewer(AxisX).Draw();

                    pane.DrawGridX(AxisX);
                    foreach (CCAxis a in axes)
                        pane.DrawGridY(a);

                    CCValuesViewer viewer = CCValuesViewer.ResetBars(pane);
                    foreach (CCValues v in data.Values.Where(v => v.Axis.Pane == pane && v.Visible && v.Valid))
                    {
                        viewer.DrawDots(Positions, v);
                        viewer.Draw(Positions, v);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                // The image is shown once grids and every series are drawn; a pane that has not
                // got there (hidden series, no y axis) shows what was drawn so far.
                if (!pane.ImageStillOk)
                    pane.SetImageOk();
            }
            Title.Legend?.Invalidate();
            rulers.Invalidate();
        }

        #endregion

        #region zoom, scroll

        public bool AllowZoom
        {
            get { return allowZoom; }
            set
            {
                allowZoom = value;
                foreach (IPane p in Panes)
                    ((CCPane)p).AllowZoom = value;
                OnPropertyChanged(nameof(AllowZoom));
            }
        }

        /// <summary>
        /// Zooms to the rectangle drawn on pane (pane pixels, y counted up from the pane bottom):
        /// the x axis and the analog y axes of that pane.
        /// </summary>
        private void DoZoom(CCPane pane, double xStart, double xRange, double yStart, double yRange)
        {
            CCAxis x = AxisX;
            if (x == null || !data.Filled)
                return;

            double x0 = Math.Max(0, xStart - x.Left);
            double x1 = Math.Min(x.Width, xStart + xRange - x.Left);
            if (x1 > x0)
                x.Zoom(x0, x1);

            foreach (CCAxis a in data.AxisY.Where(a => a.Pane == pane && !a.PureBool && a.Scale != null))
            {
                double below = pane.Height - a.Bottom;
                double y0 = Math.Max(0, yStart - below);
                double y1 = Math.Min(a.Height, yStart + yRange - below);
                if (y1 > y0)
                    a.Zoom(y0, y1);
            }
            LayoutCurve();
        }

        /// <summary>
        /// Sets a scrollbar to the visible share and position of the scale.
        /// </summary>
        internal void SetChange(CCScaleBase scale, ScrollBar bar)
        {
            int large, small, value;
            scale.SetChange(out large, out small, out value);
            bar.LargeChange = Math.Max(1, Math.Min(large, bar.Maximum));
            bar.SmallChange = Math.Max(1, Math.Min(small, bar.LargeChange));
            bar.Value = Math.Max(bar.Minimum, Math.Min(value, bar.Maximum));
        }

        /// <summary>
        /// The x axis was scrolled: rulers follow and the curve is drawn for the new range.
        /// </summary>
        internal void UpdatePartialData()
        {
            rulers.Scroll();
            InvalidRegion |= Invalid.Curve | Invalid.Horizontal;
            UpdateRulers();
        }

        #endregion

        #region rulers

        public bool ShowRulers
        {
            get { return showRulers; }
            set
            {
                if (showRulers == value)
                    return;
                showRulers = value;
                CreateRulers();
                LayoutCurve();
            }
        }

        /// <summary>
        /// Keeps the ruler value windows above all other windows.
        /// </summary>
        public bool ShowRulerValuesToolboxesTopMost
        {
            get { return rulerValuesTopMost; }
            set
            {
                rulerValuesTopMost = value;
                foreach (CCRulerValues f in rulerValues.Values)
                    f.TopMost = value;
            }
        }

        private void CreateRulers()
        {
            foreach (CCRulerValues f in rulerValues.Values.ToList())
                f.Close();
            rulerValues.Clear();
            if (rulers != null)
            {
                rulers.DestroyRulers();
                rulers.Dispose();
            }
            rulers = new CCRuler.Collection(this);
            for (uint i = 0; i < rulers.Count; i++)
            {
                CCRuler r = rulers[i];
                r.Moved += (s, e) => UpdateRulerValues(r);
                r.VisibleChanged += (s, e) => UpdateRulerValues(r);
            }
        }

        /// <summary>
        /// After new data: the rulers keep their x values and their value windows are refreshed.
        /// </summary>
        public void UpdateRulers()
        {
            rulers.Scroll();
            rulers.Invalidate();
            for (uint i = 0; i < rulers.Count; i++)
                UpdateRulerValues(rulers[i]);
        }

        /// <summary>
        /// A shown ruler with EnableShowValues has a value window beside the plot; hiding the ruler
        /// closes it.
        /// </summary>
        private void UpdateRulerValues(CCRuler r)
        {
            CCRulerValues f;
            rulerValues.TryGetValue(r, out f);
            if (r.Visible && r.EnableShowValues && data.Filled && IsHandleCreated)
            {
                if (f == null || f.IsDisposed)
                {
                    f = new CCRulerValues(r);
                    f.TopMost = rulerValuesTopMost;
                    int n = rulerValues.Count;
                    Point p = PointToScreen(new Point(CurveLeft + CurveWidth - f.Width - 10 - n * 20, CurveTop + 10 + n * 20));
                    f.Location = p;
                    f.FormClosed += (s, e) => rulerValues.Remove(r);
                    rulerValues[r] = f;
                    PrepareForAutoClose(f);
                    f.Show(FindForm());
                }
                f.UpdateValues();
            }
            else if (f != null)
            {
                f.Close();
            }
        }

        #endregion

        #region print, dialogs

        public bool AllowPrint
        {
            get { return allowPrint; }
            set { allowPrint = value; }
        }

        /// <summary>
        /// Prints the curve as shown, scaled to the page, after the print dialog.
        /// </summary>
        public void OnPrint()
        {
            using (PrintDocument doc = new PrintDocument())
            using (PrintDialog dlg = new PrintDialog())
            {
                doc.DocumentName = Name;
                doc.DefaultPageSettings.Landscape = true;
                doc.PrintPage += (s, e) =>
                {
                    using (Bitmap bmp = RenderImage())
                    {
                        System.Drawing.Rectangle m = e.MarginBounds;
                        double f = Math.Min(m.Width / (double)bmp.Width, m.Height / (double)bmp.Height);
                        e.Graphics.DrawImage(bmp, m.Left, m.Top, (float)(bmp.Width * f), (float)(bmp.Height * f));
                    }
                };
                dlg.Document = doc;
                dlg.UseEXDialog = true;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    doc.Print();
            }
        }

        /// <summary>
        /// The curve as shown: background, legend and the images of the shown panes at their
        /// places.
        /// </summary>
        internal Bitmap RenderImage()
        {
            Bitmap bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(BackColor);
                CLegend legend = Title.Legend;
                if (legend != null && legend.Visible && legend.Width > 0 && legend.Height > 0)
                {
                    using (Bitmap l = new Bitmap(legend.Width, legend.Height))
                    {
                        legend.DrawToBitmap(l, new System.Drawing.Rectangle(0, 0, l.Width, l.Height));
                        g.DrawImage(l, legend.Left, legend.Top);
                    }
                }
                foreach (CCPane pane in Panes.Cast<CCPane>().Where(p => p.Visible && p.Image != null))
                    g.DrawImage(pane.Image, split.Left + pane.Parent.Left + pane.Left, split.Top + pane.Parent.Top + pane.Top);
            }
            return bmp;
        }

        /// <summary>
        /// Registers a window opened from the curve (dialog or value window): it is closed
        /// together with the curve.
        /// </summary>
        public void PrepareForAutoClose(Form form)
        {
            if (form == null || autoCloseForms.Contains(form))
                return;
            autoCloseForms.Add(form);
            form.FormClosed += (s, e) => autoCloseForms.Remove(form);
        }

        private void CloseAutoCloseForms()
        {
            foreach (Form f in autoCloseForms.ToList())
            {
                if (!f.IsDisposed)
                    f.Close();
            }
            autoCloseForms.Clear();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            CloseAutoCloseForms();
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                data.StopRealTimer();
                CloseAutoCloseForms();
                scrollbars.Dispose();
                rulers.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
