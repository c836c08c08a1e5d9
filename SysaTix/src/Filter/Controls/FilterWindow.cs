/*
 * Shows the filters of a filter manager in three columns: name, hits and last hit. The manager's
 * Inserted, Removed and Cleared events add, remove or clear rows at the same index, so row i stays
 * the filter at position i. Each FilterItem listens to its own filter's change events to refresh
 * its text and icon. Hit counts and name or colour differences are polled on Application.Idle.
 * MoveUp, MoveDown and drag-and-drop reorder through the manager and then reselect the moved
 * filters by reference. The selection feeds the optional PropertyEditor, which is refreshed only
 * after a selection, focus or new-filter change has set bUpdateProperties.
 */
using CanComm.Filter;
using ControlsBase;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using IFilter = CommBase.Filter.IFilter;
using IFilterFactory = CommBase.Filter.IFilterFactory;
using IFilterManager = CommBase.Filter.IFilterManager;
using IFilterWindow = CommBase.Filter.IFilterWindow;

namespace SysaTix.Filter.Controls
{
    /// <summary>
    /// A Tree Window containing Lists of filters.
    /// </summary>
    public class FilterWindow : TreeListView, IFilterWindow
    {
    #region FilterWindow

    /// <summary>
    /// The FilterManager wich Filters to display.
    /// </summary>
    public IFilterManager FilterManager
    {
      get 
      {
        return filterManager;
      }

      set
      {
        // Reassigning the same manager does nothing, and the window stays disabled while no
        // manager is set.
        if (value == filterManager) return; 
        Enabled = (value != null);
        // The old manager is unhooked first, so its events stop reaching this window before the
        // rows are cleared.
        if (filterManager != null) 
        {
          filterManager.Inserted -= new CanComm.CollectionWithEvents.CollectionChange(Filters_Inserted);
          filterManager.Removed -= new CanComm.CollectionWithEvents.CollectionChange(Filters_Removed);
          filterManager.Cleared -= new CanComm.CollectionWithEvents.CollectionClear(Filters_Cleared);
        }
        this.BeginUpdate(); 
        try
        {
          Items.Clear();
          // The value is cast to the concrete FilterManager, so any other IFilterManager
          // implementation throws InvalidCastException here.
          filterManager = (FilterManager)value;
          if (filterManager != null) 
          {
            filterManager.Inserted += new CanComm.CollectionWithEvents.CollectionChange(Filters_Inserted);
            filterManager.Removed += new CanComm.CollectionWithEvents.CollectionChange(Filters_Removed);
            filterManager.Cleared += new CanComm.CollectionWithEvents.CollectionClear(Filters_Cleared);
            // Rows are built from a snapshot in the manager's order; later changes come in through
            // the three event handlers.
            FilterEntry[] filters = filterManager.GetFiltersToArray();
            foreach (FilterEntry filter in filters) Items.Add(CreateFilterItem(filter));
          }
        }
        finally
        {
          EndUpdate(); 
        }
      }
    }
    private FilterManager filterManager = null;
    #endregion

    #region Constructor
    public FilterWindow() : base()
    {
      ColumnHeader col1 = new ColumnHeader();
      col1.Text = RM.GetString("window.filter");
      col1.Width = 200;
      // Columns 1 and 2 hold the hits and last-hit texts that FilterItem writes through
      // SubItems[1] and SubItems[2].
      Columns.Add(col1);

      ColumnHeader col2 = new ColumnHeader();
      col2.Text = RM.GetString("filter.hits");
      col2.Width = 55;
      Columns.Add(col2);

      ColumnHeader col3 = new ColumnHeader();
      col3.Text = RM.GetString("filter.lastHit");
      col3.Width = 120;
      Columns.Add(col3);

      HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.ShowPlusMinus = false;
      base.SmallImageList = MainFrame.Images;
      base.BorderStyle = BorderStyle.None;
      dragDrop = new FilterWindowDragDrop(this);
      Enabled = false;
      // Application.Idle is a static event, so the handler keeps this window referenced until
      // Dispose removes it.
      Application.Idle += new EventHandler(Application_Idle);
      helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
      helpProvider1.SetHelpKeyword(this, "filter.html");
      helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
    }
    #endregion

    #region Dispose
    protected override void Dispose(bool disposing)
    {
      if(disposing) 
      {
        // The disposed flag makes sure the Idle handler is removed only once, even when Dispose
        // runs again.
        if (!disposed)
        {
          disposed = true;
          Application.Idle -= new EventHandler(Application_Idle);
        }
      }
      base.Dispose(disposing);
    }

    private bool bUpdateProperties = false;
    private FilterWindowDragDrop dragDrop = null;

    private bool disposed = false;
    private HelpProvider helpProvider1 = new HelpProvider();
    #endregion

    #region Filter and Action
    public void NewFilter()
    {
      // Focus comes first because UpdatePropertyGrid fills the editor only while this control is
      // focused.
      Focus();
      OnNewFilter(this, new EventArgs());
    }

    public void RemoveFilter()
    {
      Focus();
      OnRemoveFilter(this, new EventArgs());
    }

    private FilterEntry[] GetSelectedFilterEntrys()
    {
      SelectedTreeListViewItemCollection items = SelectedItems;
      int len = items.Count;
      FilterEntry[] filterEntrys = new FilterEntry[len];
      // Each selected row is cast to FilterItem, so every row in the list must be one.
      for (int i = 0; i < len; i++) filterEntrys[i] = ((FilterItem)items[i]).Filter;
      return filterEntrys;
    }

    public void MoveUp()
    {
      // Does nothing when there is no selection or when the first row is already selected, so a
      // block cannot move above the top.
      if (SelectedItems.Count <= 0 || Items[0].Selected) return; 
      // The target is one above the first selected row; for example, with rows 2 and 3 selected
      // the index passed is 1.
      MoveSelected(SelectedItems[0].Index - 1);
    }

    public void MoveDown()
    {
      if (SelectedItems.Count <= 0 || Items[Items.Count-1].Selected) return; 
      // The index is last selected minus count plus 2; for example, with rows 2 and 3 selected, 3
      // - 2 + 2 = 3. For a contiguous block this is one past the first selected row, mirroring
      // MoveUp.
      MoveSelected(SelectedItems[SelectedItems.Count-1].Index-SelectedItems.Count+2);
    }

    private void MoveSelected(int insertIndex)
    {
      this.BeginUpdate(); 
      try
      {
        FilterEntry[] filters = GetSelectedFilterEntrys();
        filterManager.MoveFilters(insertIndex, filters);
        bool focus = false;
        // The rows are looked up again by filter reference after the move rather than by their old
        // indexes, because their positions have changed.
        this.RemoveSelection(); 
        foreach (FilterEntry filter in filters)
        {
          FilterItem item = Find(filter);
          if (item == null) { continue; }
          item.Selected = true;
          if (!focus)
          {
            // Only the first moved filter that is found receives the focus.
            item.Focused = true;
            focus = true;
          }
        }
      }
      finally
      {
        EndUpdate(); 
      }
    }
    #endregion

    #region Item-Management
    private FilterItem CreateFilterItem(FilterEntry filter)
    {
      return new FilterItem(filter);
    }

    private void Filters_Inserted(int index, object value)
    {
      // The row is inserted at the manager's own index, which keeps rows and manager positions
      // aligned.
      Items.MyInsert(index, CreateFilterItem((FilterEntry)value));
    }

    private void Filters_Removed(int index, object value)
    {
      ((FilterItem)Items[index]).Remove();
    }

    /// <summary>
    /// Unselects every row (TreeListView has no such method).
    /// </summary>
    private void RemoveSelection()
    {
      ((ListView)this).SelectedItems.Clear();
    }

    private FilterItem Find(FilterEntry filterEntry)
    {
      // Matches by reference and returns null when the filter has no row.
      foreach (FilterItem item in Items) if (item.Filter == filterEntry) return item;
      return null;
    }

    private void Filters_Cleared()
    {
      Items.Clear();
    }

    class FilterWindowDragDrop : DragDropBase
    {
      public FilterWindowDragDrop(FilterWindow filterWindow) : base(filterWindow)
      {
        this.filterWindow = filterWindow;
        visualQue = new TreeListView.VisualQue(filterWindow);
      }

      protected override DataObject CreateDataObject(out DragDropEffects allowedEffects)
      {
        allowedEffects = DragDropEffects.Move;
        FilterEntry[] filterEntrys = filterWindow.GetSelectedFilterEntrys();
        // Returns null when nothing is selected, and otherwise carries the selected entries under
        // FormatString.
        if (filterEntrys.Length == 0) return null; 
        return new DataObject(FormatString, filterEntrys);
      }
    
      /// <summary>
      /// Gives the index of the last row, not being dragged, that lies above the drop point, or -1
      /// when there is none. For example, dragging row 3 with the pointer in the upper half of row
      /// 4 gives 3, and because row 3 is being dragged the result steps back to 2.
      /// </summary>
      private int GetDropItem(FilterEntry[] filterEntrys, System.Drawing.Point clientPoint)
      {
        int i = filterWindow.ItemHit(clientPoint);
        // A point below every row targets the last row.
        if (i == -1) i = filterWindow.Items.Count-1; 
        else 
        {
          System.Drawing.Rectangle itemRect = filterWindow.GetItemRect(i);
          // Y - height/2 < Top holds exactly when the point is in the upper half of the row, and
          // then the row above is used.
          if (clientPoint.Y-itemRect.Height/2 < itemRect.Top) i--;
        }
        while (i>=0 && Array.IndexOf(filterEntrys, ((FilterItem)filterWindow.Items[i]).Filter) != -1) i--;
        return i;
      }

      protected override void OnDragOver(object sender, DragEventArgs e)
      {
        // Drops are refused on an empty list and for data not in this window's format.
        if (filterWindow.Items.Count <= 0 || !e.Data.GetDataPresent(FormatString)) 
        {
          e.Effect = DragDropEffects.None;
        }
        else 
        {
          FilterEntry[] filterEntrys = (FilterEntry[]) e.Data.GetData(FormatString);
          int overItem = GetDropItem(filterEntrys, filterWindow.PointToClient(new System.Drawing.Point(e.X, e.Y)));
          visualQue.Draw(overItem);
          e.Effect = DragDropEffects.Move;
        }
      }

      protected override void OnDragLeave(object sender, EventArgs e)
      {
        visualQue.Draw(TreeListView.VisualQue.Erase);
      }

      protected override void OnDragDrop(object sender, DragEventArgs e)
      {
        // The insertion marker is erased before the checks, so it disappears even when the drop is
        // refused.
        visualQue.Draw(TreeListView.VisualQue.Erase);
        if (filterWindow.Items.Count <= 0 || !e.Data.GetDataPresent(FormatString)) 
        {
          e.Effect = DragDropEffects.None;
        }
        else 
        {
          FilterEntry[] filterEntrys = (FilterEntry[]) e.Data.GetData(FormatString);
          int overItem = GetDropItem(filterEntrys, filterWindow.PointToClient(new System.Drawing.Point(e.X, e.Y)));
          FilterItem item = null;
          FilterEntry itemEntry = null;
          if (overItem != -1)
          {
            item = (FilterItem) filterWindow.Items[overItem];
            if (item != null) itemEntry = item.Filter;
          }
          ((FilterManager)filterWindow.FilterManager).MoveFilters(overItem, itemEntry, filterEntrys); 
          filterWindow.RemoveSelection(); 
          foreach (FilterEntry filterEntry in filterEntrys)
          {
            FilterItem filterItem = filterWindow.Find(filterEntry);
            if (filterItem == null) { continue; }
            filterItem.Selected = true;
          }
        }
      }

      /// <summary>
      /// The same format name is used by CreateDataObject and the drag handlers, which ties a drop
      /// to data dragged from a FilterWindow.
      /// </summary>
      public static string FormatString = "FilterEntrys";
      FilterWindow filterWindow;
      TreeListView.VisualQue visualQue;
    }
    #endregion

    #region filterItem
    internal class FilterItem : TreeListViewItem, IHaveProperties
    {
      public FilterEntry Filter;
      System.Drawing.Color ColorDisabled = System.Drawing.Color.Gray;

      public FilterItem(FilterEntry filter) : base(filter.Filter.Name)
      {
        this.Filter = filter;
        SubItems.Add(new ListViewItem.ListViewSubItem(this, this.Filter.Hits.ToString()));
        // DateTime.MinValue marks a filter that has never hit and shows as an empty cell; any
        // other time is shown in local time in the current culture's "G" format.
        SubItems.Add(new ListViewItem.ListViewSubItem(this, this.Filter.LastHit == DateTime.MinValue ? "" : this.Filter.LastHit.ToLocalTime().ToString("G", DateTimeFormatInfo.CurrentInfo)));
        // The row subscribes to its filter's changes here; Remove unsubscribes it again.
        this.Filter.ChangedEvent += new FilterEntry.FilterEntryDelegate(Filter_ChangedEvent);
        Update();
      }

      public override void Remove()
      {
        this.Filter.ChangedEvent -= new FilterEntry.FilterEntryDelegate(Filter_ChangedEvent);
        base.Remove();
      }

      private void Update()
      {
        Text = this.Filter.Filter.Name; //Maybe Changed
        if (ApplicationSettings.Colors.LocalColors.ContainsKey(Filter.Color))
        {
          ForeColor = ApplicationSettings.Colors.LocalColors[Filter.Color];
        }
        else {
          ForeColor = System.Drawing.Color.Black;
        }
        SubItems[1].Text = Filter.Hits.ToString();
        SubItems[2].Text = this.Filter.LastHit == DateTime.MinValue ? "" : this.Filter.LastHit.ToLocalTime().ToString("G", DateTimeFormatInfo.CurrentInfo);
        // Each action selects an image in MainFrame.Images; the icon for SetComment also depends
        // on the ShowCommentsInCanLog setting, and unknown actions fall back to a default image.
        switch (Filter.Do) {
          case CommBase.Filter.FilterAction.Reject: this.ImageIndex = 15; /*RejectFilter*/ break;
          case CommBase.Filter.FilterAction.Mail:   this.ImageIndex = 14; /*MailFilter*/ break;
          case CommBase.Filter.FilterAction.Start:  this.ImageIndex = 16; /*StartFilter*/ break;
          case CommBase.Filter.FilterAction.StopLog:this.ImageIndex = 28; /*StopLog*/ break;
          case CommBase.Filter.FilterAction.Execute: this.ImageIndex = 35; /*Script*/ break;
          case CommBase.Filter.FilterAction.SetColor: this.ImageIndex = 36; /*Marker*/ break;
          case CommBase.Filter.FilterAction.SetUserColor: this.ImageIndex = 37; /*User Marker*/ break;
          case CommBase.Filter.FilterAction.SetComment: this.ImageIndex = ApplicationSettings.Settings.Instance.ShowCommentsInCanLog ? 41 : 42; /*Comment*/ break;
          default: this.ImageIndex = 17; break;
        }
        if (Filter.Enabled) ForeColor = System.Drawing.Color.Black;
        else ForeColor = ColorDisabled;
      }

      private void Filter_ChangedEvent(FilterEntry sender, FilterEntry.FilterEntryEventArgs args)
      {
        // Hit and last-hit changes are left to the Idle poll through HitsNeedUpdate and
        // UpdateHits; only other changes redraw the row here.
        if (args.Changed == FilterEntry.FilterEntryEventArgs.ChangedEle.Hits || 
          args.Changed == FilterEntry.FilterEntryEventArgs.ChangedEle.LastHit) return; 
        Update();
      }

      public bool HitsNeedUpdate()
      {
        // Compares the shown text with the current count; for example, a cell showing "4" while
        // Hits is 5 returns true.
        return SubItems[1].Text != Filter.Hits.ToString();
      }

      public void UpdateHits()
      {
        SubItems[1].Text = Filter.Hits.ToString();
        SubItems[2].Text = Filter.LastHit.ToLocalTime().ToString("G", DateTimeFormatInfo.CurrentInfo);
      }

      public bool NameNeedUpdate()
      {
        ApplicationSettings.ColorName lastColor = Filter.Color;
        // For a multi-action user filter, action index 1 takes ColorSetting and every other index
        // takes Color. UpdateName makes the same choice, and the two must stay in step or each
        // Idle pass would find the name out of date.
        if ((Filter.Filter is CanComm.Filter.FilterLoader.CFilterAnyCan) && 
          ((CanComm.Filter.FilterLoader.CFilterAnyCan)Filter.Filter).FilterObject is CanUserFilter.IFilterMultiActions)
        {
          CanUserFilter.IFilterMultiActions filterMultiActions = (CanUserFilter.IFilterMultiActions)((CanComm.Filter.FilterLoader.CFilterAnyCan)Filter.Filter).FilterObject;
          switch (filterMultiActions.GetActionIndex()) {
            case 0: lastColor = Filter.Color; break;
            case 1: lastColor = Filter.ColorSetting; break;
            default: lastColor = Filter.Color; break;
          }
        }
        return Text != Filter.Filter.Name || 
          (ApplicationSettings.Colors.LocalColors.ContainsKey(lastColor) && 
            ForeColor != ApplicationSettings.Colors.LocalColors[lastColor]);
      }

      public void UpdateName()
      {
        Text = Filter.Filter.Name;
        ApplicationSettings.ColorName lastColor = Filter.Color;
        if ((Filter.Filter is CanComm.Filter.FilterLoader.CFilterAnyCan) &&
          ((CanComm.Filter.FilterLoader.CFilterAnyCan)Filter.Filter).FilterObject is CanUserFilter.IFilterMultiActions)
        {
          CanUserFilter.IFilterMultiActions filterMultiActions = (CanUserFilter.IFilterMultiActions)((CanComm.Filter.FilterLoader.CFilterAnyCan)Filter.Filter).FilterObject;
          switch (filterMultiActions.GetActionIndex()) {
            case 0: lastColor = Filter.Color; break;
            case 1: lastColor = Filter.ColorSetting; break;
            default: lastColor = Filter.Color; break;
          }
        }
        // A colour missing from LocalColors leaves the fore colour as it is, as NameNeedUpdate
        // does not count it as a difference.
        if (ApplicationSettings.Colors.LocalColors.ContainsKey(lastColor)) ForeColor = ApplicationSettings.Colors.LocalColors[lastColor];
      }

      public override void DrawItemIcon(System.Drawing.Graphics graphics, System.Drawing.Image image, int x, int y)
      {
        // Disabled filters draw their icon greyed out.
        if (!Filter.Enabled) ControlPaint.DrawImageDisabled(graphics, image, x, y, System.Drawing.Color.White);
        else base.DrawItemIcon(graphics, image, x, y);
      }

      public CanPropertyBag Property
      {
        get
        {
          return Filter.Property;
        }
      }
    }
    #endregion

    #region Events

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button == MouseButtons.Right)
      {
        // No menu opens without a manager. The menu is built fresh on each right click, with
        // Remove disabled when nothing is selected and Remove all disabled when there are no
        // filters.
        if (filterManager == null) return; 
        ToolStripMenuItem miNew = new ToolStripMenuItem(RM.GetString("menu.newFilter"));
        miNew.Tag = "newFilter";
        miNew.Click += new EventHandler(OnNewFilter);
        ToolStripMenuItem miDel = new ToolStripMenuItem(RM.GetString("menu.removeFilter"));
        miDel.Tag = "delFilter";
        miDel.Click += new EventHandler(OnRemoveFilter);
        ToolStripMenuItem miClear = new ToolStripMenuItem(RM.GetString("menu.removeAllFilters"));
        miClear.Tag = "Remove all Filters";
        miClear.Click += new EventHandler(OnClearFilters);
        if (SelectedItems.Count <= 0) miDel.Enabled = false;
        if (filterManager.FilterCount <= 0) miClear.Enabled = false;

        ContextMenuStrip cm = new ContextMenuStrip();
        cm.Items.AddRange(new ToolStripItem[] {
          miNew, new ToolStripSeparator(), miDel, miClear
        });
        cm.Show(PointToScreen(new System.Drawing.Point(e.X, e.Y)));
      }
    }

    protected override void OnItemDblHit(TreeListViewItem item)
    {
      base.OnItemDblHit(item);
      FilterItem fi = item as FilterItem;
      if (fi == null) { return; }
      // A double click toggles the filter between enabled and disabled.
      fi.Filter.Enabled = !fi.Filter.Enabled;
    }

    private void OnNewFilter(object sender, EventArgs args)
    {
      if (filterManager == null) return;
      IFilterFactory filterFactory = filterManager.FilterFactory;
      if (filterFactory.GetNames().Length == 0) return;
      // A new filter is always created from the factory's first name, and nothing happens when the
      // factory offers no names.
      IFilter filter = filterFactory.Create(filterFactory.GetNames()[0]);
      if (filter == null) return;
      FilterEntry filterEntry = new FilterEntry(filterFactory, filter);
      filterManager.AddFilter(filterEntry);
      if (!(Items.Count > 0)) return;
      FilterItem item = (FilterItem)Items[Items.Count-1];
      // The new row is expected to be the last one after AddFilter; it is selected only if the
      // filter on that row is the new entry.
      if (item == null || !(item.Filter == filterEntry)) return; 
      SingleSelect(item.Index);
      if (PropertyEditor != null)
      {
        // Setting the flag first keeps UpdatePropertyGrid from returning early.
        bUpdateProperties = true;
        UpdatePropertyGrid();
        PropertyEditor.Select(RM.GetString("window.filter"));
        PropertyEditor.Focus();
      }
    }

    private void OnRemoveFilter(object sender, EventArgs args)
    {
      DeleteSelected();
    }

    private void DeleteSelected()
    {
      if (filterManager == null) return;
      FilterEntry[] filters = new FilterEntry[SelectedItems.Count];
      for (int i = 0; i < filters.Length; i++) filters[i] = ((FilterItem)SelectedItems[i]).Filter;
      // Rows are not touched here; they leave through the manager's Removed event.
      filterManager.RemoveFilters(filters);
    }

    private void OnClearFilters(object sender, EventArgs args)
    {
      if (filterManager == null) return;
      filterManager.RemoveFilters();
    }
    #endregion

    #region PropertyEditor
    /// <summary>
    /// The Node will be loaded into the PropertyEditor.
    /// </summary>
    public IPropertyEditor PropertyEditor = null;

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      base.OnSelectedIndexChanged(e);
      bUpdateProperties = true;
      UpdatePropertyGrid();
    }

    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);
      // Gaining focus sets the flag again, which reloads the editor after a selection change made
      // while the window was unfocused.
      bUpdateProperties = true;
      UpdatePropertyGrid();
    }

    private void Application_Idle(object sender, EventArgs e)
    {
      // Hidden windows skip both the property refresh and the hit and name polling.
      if (!Visible) { return; }
      UpdatePropertyGrid();
      bool startUpdate = false;
      foreach (FilterItem item in Items) 
      {
        if (item.HitsNeedUpdate()) {
          // BeginUpdate is called only at the first row that needs a change, and EndUpdate only if
          // it was begun, so idle passes with nothing to change do not suspend drawing.
          if (!startUpdate) { startUpdate = true; BeginUpdate(); }
          item.UpdateHits();
        }
        if (item.NameNeedUpdate()) {
          if (!startUpdate) { startUpdate = true; BeginUpdate(); }
          item.UpdateName();
        }
      }
      if (startUpdate) EndUpdate();
    }
    
    /// <summary>
    /// Update the selected Object in the PropertyEditor.
    /// </summary>
    private void UpdatePropertyGrid()
    {
      if (!bUpdateProperties) return;
      // The flag is cleared before the focus check, so a change made while unfocused is not
      // retried on idle but waits for OnGotFocus.
      bUpdateProperties = false;
      if (!Focused || PropertyEditor == null) return; 
      SelectedTreeListViewItemCollection items = SelectedItems;
      int len = items.Count;
      if (len == 0 || filterManager == null) {
        PropertyEditor.SelectProperties(null);
      }
      else 
      {
        CanPropertyBag[] properties = new CanPropertyBag[len];
        // Each selected row must implement IHaveProperties, which FilterItem does by returning its
        // filter's property bag.
        for (int i = 0; i < len; i++) properties[i] = ((IHaveProperties)items[i]).Property;
        PropertyEditor.SelectProperties(properties);
      }
    }

    protected override bool KeyPressed(System.Windows.Forms.Keys key)
    {
      switch (key)
      {
        case System.Windows.Forms.Keys.Delete:
          // Delete removes the selected filters; every other key goes to the base class.
          DeleteSelected();
          break;
        default :
          return base.KeyPressed(key);
      }
      return false;
    }
    #endregion
  }
}
