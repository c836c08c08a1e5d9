/*
 * Builds the right-click menu of a curve control from scratch each time it opens, using the
 * curve's current state and a shared CurveContextData object. OnOpening first adds a submenu named
 * after the curve with global actions such as zoom, grid, refresh, realtime recording, reset, base
 * settings, print, show all and CSV export. It then adds one more section, chosen by where the
 * menu opened: the selected legend entry, the list of y axes, or the list of curves. Global
 * actions are forwarded to Data or to the curve. Per-curve and per-axis items carry their CCValues
 * or CCAxis in Tag, so the click handlers know what to act on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using CurveData;
using CurveData.Helper;

namespace Curve.Helper
{
    /// <summary>
    /// CCurve context menu
    /// </summary>
    internal class CCurveContext : ContextMenuStrip
    {
        /// <summary>
        /// Common context data with high level SW
        /// </summary>
        internal readonly CurveContextData Data;
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose; nothing is added to it here.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Curve
        /// </summary>
        private CurveData.Interface.ICurve curve { get { return Data.Curve; } }
        /// <summary>
        /// When set, the zoom, grid and highlight items are left out and no moving average can be
        /// offered.
        /// </summary>
        private bool Pie { get { return Data.Pie; } }

        /// <summary>
        /// Builds the context data around the given curve and hooks Data's ExportData event to the
        /// curve's export handler; OnExportData only calls Data.DoExportData, so the CSV item
        /// depends on this subscription.
        /// </summary>
        public CCurveContext(CCurve c) :  base()
        {
            Data = new CurveContextData(c);
            Data.ExportData += c.Export.CCurve_ExportData;
            InitializeComponent();
        }

        /// <summary>
        /// OnOpening
        /// </summary>
        /// <param name="e"></param>
        protected override void OnOpening(CancelEventArgs e)
        {
            // Items are rebuilt on every opening, so clearing first stops entries from earlier
            // openings from piling up.
            Items.Clear();
            base.OnOpening(e);
            // Without an x axis the method returns before any item is added, leaving the menu
            // empty.
            if (curve.AxisX == null) return;
            // The cast assumes the curve is a CCurve; its Name becomes the caption of the top
            // submenu.
            ToolStripMenuItem curveMenu = new ToolStripMenuItem((curve as CCurve).Name);
            curveMenu.Image = Properties.Resources.CCurve;
            // Add zoom menu and checkbox
            ToolStripMenuItem zoomItem = new ToolStripMenuItem(curve.AllowZoom ? "Zoom Ausschalten" : "Zoom Einschalten");
            // The caption switches between turning zoom off and on, and the check mark mirrors
            // AllowZoom.
            zoomItem.Checked = curve.AllowZoom;
            // Zoom cannot be toggled while realtime recording runs.
            zoomItem.Enabled = !curve.RealTimeEnabled;
            zoomItem.Click += zoomItem_Click;
            zoomItem.ToolTipText = "Zoomen mit Fangnetz (Klicken und Ziehen) ein- bzw. ausschalten";
            zoomItem.Image = Properties.Resources.ZoomHS;
            // The item is built in every case but added only outside pie mode, so it is simply
            // discarded in a pie chart.
            if (!Pie)
                curveMenu.DropDownItems.Add(zoomItem);
            // add grid menu and checkbox
            ToolStripMenuItem gridItem = new ToolStripMenuItem("Gitterlinien");
            gridItem.Click += gridItem_Click;
            gridItem.ToolTipText = "Für alle Achsen die Gitterlinien ein- oder ausschalten";
            // The grid check state and icon come from the shared Data, not from the curve, because
            // the grid item acts on all axes at once.
            gridItem.Checked = Data.GridChecked;
            if (Data.GridShowImage)
                gridItem.Image = Properties.Resources.ShowGridlinesHS;
            if (!Pie)
                curveMenu.DropDownItems.Add(gridItem);
            // Action Refresh
            ToolStripMenuItem refreshItem;
            // Refresh realtime
            ToolStripMenuItem realTimeItem;
            // The one-time refresh and the realtime toggle appear only when refreshing is enabled
            // in the curve data.
            if (curve.Data.RefreshEnabled)
            {
                // Add refresh enabled menu item
                refreshItem = new ToolStripMenuItem("Aktualisieren");
                refreshItem.Click += refreshItem_Click;
                refreshItem.ToolTipText = "Anzeige der Kurven einmalig aktualisieren";
                refreshItem.Image = Properties.Resources.Refresh;
                // Magenta pixels in these bitmaps are drawn as transparent.
                refreshItem.ImageTransparentColor = Color.FromArgb(255, 0, 255);
                curveMenu.DropDownItems.Add(refreshItem);
                // Add realtime toggle enabled menu item
                realTimeItem = new ToolStripMenuItem("Aufzeichnung " + (curve.RealTimeEnabled ? "stoppen" : "starten"));
                // The check mark shows whether recording is running, and the caption offers the
                // opposite action (stop or start).
                realTimeItem.Checked = curve.RealTimeEnabled;
                realTimeItem.Click += realTimeItem_Click;
                realTimeItem.ToolTipText = "Anzeige der Kurven zyklisch aktualisieren";
                realTimeItem.Image = Properties.Resources.Clock_Icon;
                realTimeItem.ImageTransparentColor = Color.FromArgb(255, 0, 255);
                curveMenu.DropDownItems.Add(realTimeItem);
            }
            // Add reset menu item
            ToolStripMenuItem resetItem = new ToolStripMenuItem("Reset");
            resetItem.Click += resetItem_Click;
            resetItem.ToolTipText = "Alle Kurven wieder vollständig anzeigen";
            resetItem.Image = Properties.Resources.Undo;
            curveMenu.DropDownItems.Add(resetItem);
            // Base settings
            if (curve.Data.Persistence)
            {
                // Offered only when the curve data is persistent; the tooltip warns that the
                // curves must be reopened afterwards.
                ToolStripMenuItem baseItem = new ToolStripMenuItem("Grundeinstellung");
                baseItem.Click += baseItem_Click;
                baseItem.ToolTipText = "Kurven auf Grund-Einstellungen zurücksetzen, Kurven müssen anschließend neu geöffnet werden!";
                baseItem.Image = Properties.Resources.ArrowBack;
                curveMenu.DropDownItems.Add(baseItem);
            }
            // Add printmenu item depending on property
            if (curve.AllowPrint)
            {
                // Printing is offered only when the curve allows it.
                ToolStripMenuItem printItem = new ToolStripMenuItem("Drucken");
                printItem.Click += printItem_Click;
                printItem.ToolTipText = "Kurve mit den aktuellen Einstellungen ausdrucken";
                printItem.Image = Properties.Resources.Printer;
                curveMenu.DropDownItems.Add(printItem);
            }
            // Add show all items menu item
            if (System.Linq.Enumerable.Any(curve.Values, v => !v.Visible))
            {
                    // Offered only when at least one curve is currently hidden.
                    ToolStripMenuItem showAllItem = new ToolStripMenuItem("Alle Einblenden");
                    showAllItem.Click += showAllItem_Click;
                    showAllItem.ToolTipText = "Alle ausgeblendeten Kurven wieder einblenden";
                    curveMenu.DropDownItems.Add(showAllItem);
            }
            // Add export
            ToolStripMenuItem exportCsvItem = new ToolStripMenuItem ("CSV exportieren");
            exportCsvItem.Click += exportCsvItem_Click;
            exportCsvItem.ToolTipText = "Alle Daten in eine CSV-Datei exportieren";
            exportCsvItem.Image = Properties.Resources.icon_export_csv_small;
            curveMenu.DropDownItems.Add(exportCsvItem);

            // The submenu is added before the position-dependent section, so it is always the
            // first entry.
            Items.Add(curveMenu);

            // CCurve specific
            CCurve cc = Data.Curve as CCurve;
            // Left and Top are the menu's screen position, which is where it opened. They are
            // converted into curve client coordinates to pick the section. Example: a menu at
            // screen (500,300) over a control whose client origin is at screen (400,200) gives
            // (100,100).
            Point point = cc.PointToClient(new Point(Left, Top));
            // A zero-size rectangle at the point acts as a hit test: the point must lie strictly
            // inside the legend bounds. A legend hit with no selected entry adds no further
            // section.
            if (cc.Title.Legend != null && cc.Title.Legend.Bounds.IntersectsWith(new System.Drawing.Rectangle(point, System.Drawing.Size.Empty)))
            {
                // Store selected curve
                if (cc.Title.Legend.SelectedLegendItem != null)
                {
                    // Add an exclusif curve menu item
                    CCValues.Collection values = new CCValues.Collection(new CCValues[] { cc.Title.Legend.SelectedLegendItem });
                    // Only the selected legend entry is listed, and no entry is highlighted.
                    AddCurveItems(values, string.Empty);
                }
            }
            else if (point.X < cc.CurveLeft)
            {
                // Axis item
                AddAxisItems();
            }
            else
            {
                // Curve item
                AddCurveItems();
            }
            // Opening is allowed explicitly, even if base.OnOpening set Cancel.
            e.Cancel = false;
        }

        /// <summary>
        /// Check if 2 axis are equal
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns></returns>
        private bool AxisEquals(CCAxis a1, CCAxis a2)
        {
            // Two axes count as equal when they are the same instance or when both are pure bool
            // axes, so all bool curves share one entry and one show/hide toggle.
            if (a1 == a2)
                return true;
            if (a1.PureBool && a2.PureBool)
                return true;
            return false;
        }

        /// <summary>
        /// Add y axis context menu items
        /// </summary>
        private void AddAxisItems()
        {
            // The separator is added once, before the first axis, and only if there is at least
            // one y axis.
            bool sep = true;
            // Items for y axis
            string closestAxisUnit = CCToolTip.GetClosestAxis();
            // Check if there exists bool axis with this unit
            bool closestBoolAxisExists = null != System.Linq.Enumerable.FirstOrDefault(curve.Data.AxisY, a => a.PureBool && a.Style.Unit == closestAxisUnit);
            // Axes whose name starts with "@" get no item, although they still trigger the
            // separator.
            foreach (CCAxis axis in curve.Data.AxisY)
            {
                if (sep)
                {
                    // Add seperator
                    Items.Add("-");
                    sep = false;
                }
                // Different items for y axis depending if empty or not empty y axis
                if (!axis.Name.StartsWith("@"))
                {
                    // The unit is appended in brackets only when it is non-empty and marked to be
                    // shown, for example "Pressure [bar]".
                    string name = axis.Name;
                    if (!string.IsNullOrEmpty(axis.Style.Unit) && axis.Style.ShowUnit)
                        name += " [" + axis.Style.Unit + "]";
                    ToolStripMenuItem axisItem = new ToolStripMenuItem(name);
                    axisItem.Image = axis.Visible ? Properties.Resources.ShowGridlinesHS : Properties.Resources.NoIcon;
                    // The closest-axis highlight works in two ways. A bool axis is highlighted
                    // whenever any bool axis has the unit returned by GetClosestAxis. Any other
                    // axis is highlighted when its name equals that returned value.
                    if (axis.PureBool ? closestBoolAxisExists : (axis.Name == closestAxisUnit))
                        axisItem.BackColor = Color.LightGray;
                    // Show/hide curves submenu
                    ToolStripMenuItem showAxisItem = new ToolStripMenuItem("Einblenden");
                    showAxisItem.Checked = axis.Visible;
                    showAxisItem.Tag = axis;
                    // The item starts checked, and the loop below clears the check once any listed
                    // curve is hidden, so it ends up checked only when all non-cumulation curves
                    // on the axis are visible.
                    showAxisItem.Checked = true;
                    axisItem.DropDownItems.Add(showAxisItem);
                    // Show/hide curves submenu
                    foreach (CCValues values in System.Linq.Enumerable.Where(curve.Values, c => !c.Cumulation && AxisEquals(c.Axis, axis)))
                    {
                        // Curves are matched with AxisEquals, so under a bool axis every pure bool
                        // curve is listed.
                        if (!values.Visible)
                            showAxisItem.Checked = false;
                        // Curve values submenu
                        ToolStripMenuItem curvesItem = new ToolStripMenuItem(values.DisplayName);
                        // Curve entries under an axis are disabled; they only show visibility
                        // through their check mark.
                        curvesItem.Enabled = false;
                        curvesItem.Checked = values.Visible;
                        axisItem.DropDownItems.Add(curvesItem);
                    }
                    // The handler reads the axis back from Tag when clicked.
                    showAxisItem.Click += showAxis_Click;
                    showAxisItem.ToolTipText = "Kurvenzüge über dieser Achse ein- bzw. ausblenden";
                    Items.Add(axisItem);
                }
            }
        }

        /// <summary>
        /// Add curve context menu items
        /// </summary>
        private void AddCurveItems()
        {
            // Any exception from GetClosestCurve is swallowed; closestCurve then stays null and no
            // entry is highlighted by name.
            string closestCurve = null;
            try
            {
                closestCurve = CCToolTip.GetClosestCurve();
            }
            catch { }
            // Lists every curve of the chart, as opposed to the single legend entry passed from
            // OnOpening.
            AddCurveItems(curve.Values, closestCurve);
        }

        /// <summary>
        /// Add curve context menu items
        /// </summary>
        private void AddCurveItems(CCValues.Collection values, string closestCurve)
        {
            // The separator is added lazily before the first listed curve, so a collection holding
            // only horizontal or cumulation curves adds nothing at all.
            bool sep = true;
            foreach (CCValues value in values)
            {
                // Ignore horizontal curves
                if (value.Axis.Horizontal)
                    continue;
                if (value.Cumulation)
                    continue;
                if (sep)
                {
                    // Add seperator
                    Items.Add("-");
                    sep = false;
                }
                // Menu item for curve
                ToolStripMenuItem curveItem = new ToolStripMenuItem(value.DisplayName);
                curveItem.Image = value.Visible ? Properties.Resources.Graphhs : Properties.Resources.NoIcon;
                // The closest curve is found by display name, so curves that share a name are all
                // highlighted.
                if (value.DisplayName == closestCurve)
                    curveItem.BackColor = Color.LightGray;
                // Show/hide curve submenu
                ToolStripMenuItem showItem = new ToolStripMenuItem("Einblenden");
                showItem.Checked = value.Visible;
                // Tag carries the curve so that showItem_Click can reach it through GetCValues;
                // the same applies to the mark, property, average and delete items.
                showItem.Tag = value;
                showItem.Click += showItem_Click;
                showItem.ToolTipText = "Kurvenzug ein- bzw. ausblenden";
                curveItem.DropDownItems.Add(showItem);
                // Mark submenu item
                ToolStripMenuItem markItem = new ToolStripMenuItem("Hervorheben");
                markItem.Checked = value.Style.HighLight;
                // Highlighting can only be toggled for visible curves.
                markItem.Enabled = value.Visible;
                markItem.Tag = value;
                markItem.Click += markItem_Click;
                markItem.ToolTipText = "Kurvenzug hervorheben oder normal zeichnen";
                markItem.Image = Properties.Resources.ZoomHS;
                if (!Pie)
                    curveItem.DropDownItems.Add(markItem);
                // Curve properties submenu
                ToolStripMenuItem propItem = new ToolStripMenuItem("Eigenschaften");
                propItem.Tag = value;
                propItem.Click += propItem_Click;
                propItem.ToolTipText = "Farben und Grenzwerte des Kurvenzugs anzeigen und verändern";
                propItem.Image = Properties.Resources.Property;
                curveItem.DropDownItems.Add(propItem);
                // Moving average submenu
                if (!value.IsBool && !value.IsMovingAverage && !Pie)
                {
                    // A moving average is offered only for non-bool curves that are not averages
                    // themselves, outside pie mode, and only when the curve's axis shows
                    // properties.
                    if (value.Axis.ShowProperties)
                    {
                        ToolStripMenuItem mavItem = new ToolStripMenuItem("Mittelwert anzeigen");
                        mavItem.Tag = value;
                        mavItem.Click += mavItem_Click;
                        mavItem.ToolTipText = "Kurve mit gleitendem Mittelwert über die aktuellen Werte anzeigen";
                        mavItem.Image = Properties.Resources.Filter;
                        curveItem.DropDownItems.Add(mavItem);
                    }
                }
                // Delete mav submenu
                if (value.IsMovingAverage)
                {
                    // Only moving-average curves can be deleted from this menu.
                    ToolStripMenuItem delItem = new ToolStripMenuItem("Mittelwert löschen");
                    delItem.Tag = value;
                    delItem.Click += delItem_Click;
                    delItem.ToolTipText = "Mittelwert-Kurve löschen";
                    delItem.Image = Properties.Resources.Delete;
                    curveItem.DropDownItems.Add(delItem);
                }
                Items.Add(curveItem);
            }
        }

        #region Event Handlers
        /// <summary>
        /// Toggle realtime mode event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void realTimeItem_Click(object sender, EventArgs e)
        {
            // Data decides how the realtime state changes; the caption and check mark are rebuilt
            // at the next opening.
            Data.RealTimeClicked();
        }

        /// <summary>
        /// Refresh event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void refreshItem_Click(object sender, EventArgs e)
        {
            Data.RefreshClicked();
        }

        /// <summary>
        /// Reset diagram to unzoomed state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void resetItem_Click(object sender, EventArgs e)
        {
            // Resets the curve itself, which differs from the base-settings item that goes through
            // Data.
            curve.Reset();
        }

        /// <summary>
        /// Base settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void baseItem_Click(object sender, EventArgs e)
        {
            // Restores base settings through the shared data rather than the curve's own Reset.
            Data.Reset();
        }

        /// <summary>
        /// Print diagram
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void printItem_Click(object sender, EventArgs e)
        {
            (curve as CCurve).OnPrint();
        }

        /// <summary>
        /// Show all items menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void showAllItem_Click(object sender, EventArgs e)
        {
            // Passes null to Data.ShowAllItems; the item exists only while some curve is hidden.
            Data.ShowAllItems(null);
        }

        /// <summary>
        /// Show/hide curves connected to this axis
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void showAxis_Click(object sender, EventArgs e)
        {
            // CheckOnClick is not set on these items, so Checked still holds the state from
            // opening. If all curves were visible, the click hides them all; otherwise it shows
            // them all. Unlike the submenu, this loop also covers cumulation curves.
            ToolStripMenuItem showItem = (ToolStripMenuItem)sender;
            CCAxis axis = (CCAxis)showItem.Tag;
            foreach (CCValues value in curve.Values)
            {
                if (AxisEquals(value.Axis, axis))
                    value.Visible = !showItem.Checked;
            }
        }

        /// <summary>
        /// OnZoomClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void zoomItem_Click(object sender, EventArgs e)
        {
            // The zoom caption and check mark are recomputed from AllowZoom when the menu next
            // opens.
            Data.ZoomClicked();
        }

        /// <summary>
        /// OnGridClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void gridItem_Click(object sender, EventArgs e)
        {
            Data.GridClicked();
        }

        /// <summary>
        /// OnExportCsvClicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void exportCsvItem_Click(object sender, EventArgs e)
        {
            // Goes through the virtual OnExportData so that a derived menu can replace the export.
            OnExportData();
        }

        /// <summary>
        /// Show/hide curve event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void showItem_Click(object sender, EventArgs e)
        {
            // Toggles from the curve's current visibility rather than from the item's check mark.
            CCValues value = GetCValues(sender);
            if (value != null)
                value.Visible = !value.Visible;
        }

        /// <summary>
        /// Mark curve event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void markItem_Click(object sender, EventArgs e)
        {
            // The item is enabled only for visible curves, so hidden curves never reach this
            // toggle through the menu.
            CCValues value = GetCValues(sender);
            if (value != null)
                value.Style.HighLight = !value.Style.HighLight;
        }

        /// <summary>
        /// For editing curve properties
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void propItem_Click(object sender, EventArgs e)
        {
            // Does nothing when the sender carries no CCValues.
            CCValues value = GetCValues(sender);
            if (value != null)
            {
                CCurve cc = curve as CCurve;
                // For stopping auto closing dialog when cursor moves away from app window
                using (CCurvePropertyDlg p = new CCurvePropertyDlg(value))
                {
                    // Registers the dialog with the curve before it is shown, as the comment above
                    // notes.
                    cc.PrepareForAutoClose(p);
                    // Modal: the legend refresh below runs only after the dialog closes.
                    p.ShowDialog();
                }
                // Refresh the title
                cc.Title.RefreshLegend(cc);
            }
        }

        /// <summary>
        /// Add gleitenden Mittelwert zum Diagramm.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mavItem_Click(object sender, EventArgs e)
        {
            CCValues value = GetCValues(sender);
            if (value != null)
            {
                // Commit changes
                CCurve cc = (curve as CCurve);
                // Settings are saved before the average is added, while delItem_Click removes the
                // value first and saves afterwards.
                cc.SaveSettings();
                // The string argument is a dash, the current tick count and sMavPostfix, so
                // averages added at different moments get different strings.
                cc.Data.AddMovingAverage(value, 7, "-" + DateTime.Now.Ticks.ToString() + CCurveData.sMavPostfix);
                // Redraws so the new curve appears at once.
                cc.Refresh();
            }
        }

        /// <summary>
        /// Delete gleitenden Mittelwert im Diagramm.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void delItem_Click(object sender, EventArgs e)
        {
            CCValues value = GetCValues(sender);
            if (value != null)
            {
                // Commit changes
                CCurve cc = (curve as CCurve);
                // The value is removed from the curve data before settings are saved, then the
                // chart and legend are redrawn.
                cc.Data.RemoveValue(value);
                cc.SaveSettings();
                cc.Refresh();
                // Refresh the title
                cc.Title.RefreshLegend(cc);
            }
        }

        /// <summary>
        /// Extract CCValue from menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private CCValues GetCValues(object sender)
        {
            // Returns null when the sender is not a ToolStripItem or its Tag holds no CCValues;
            // every per-curve handler checks for this.
            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
                return null;
            return item.Tag as CCValues;
        }

#endregion

        /// <summary>
        /// Export curve data ie. to csv
        /// </summary>
        protected virtual void OnExportData()
        {
            // The shared data triggers the export; its ExportData event was hooked to the curve's
            // handler in the constructor.
            Data.DoExportData();
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the container only on explicit disposal, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the empty component container.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
