/*
 * Shows symbol interpreter entries in a tree list view with name, COBID, value and hits columns,
 * and writes them to or reads them from their own XML section. Selection and focus changes set a
 * flag that UpdatePropertyGrid consumes to push the selected items' property bags to the property
 * editor. The application idle handler does the same check and also refreshes any stale item hits
 * and values inside a single batched update. Items added to or removed from the list get their
 * Changed event hooked or unhooked, so a change to any item marks the command tree as modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Resources;
using Curve;
using WeifenLuo.WinFormsUI.Docking;
using ApplicationSettings;
using SysaTix.Properties;
using Tools;
using ControlsBase;
using SelveRel.Tools;

namespace SysaTix
{
  public class SymbolInterpreterListView : TreeListView, IHavePersistantData
  {
    /// <summary>
    /// Set on selection or focus changes and cleared by UpdatePropertyGrid, so the idle handler
    /// does not rebuild the property selection on every idle pass.
    /// </summary>
    bool bUpdateProperties = false;
    HelpProvider helpProvider1;

    public IPropertyEditor PropertyEditor { get; set; }
    public CANOpenTree.CommandTree CommandTree { get; set; }

    /// <summary>
    /// Holds the distinct axis names of the items, but only as of the last UpdateAxisCollection
    /// call; the list instance itself is never replaced.
    /// </summary>
    public List<string> AxisCollection
    {
      get;
    }

    public SymbolInterpreterListView()
    {
      AxisCollection = new List<string>();

      ColumnHeader h = new ColumnHeader { Text = RM.GetString("properties.name"), Width = 120 };
      Columns.Add(h);
      h = new ColumnHeader { Text = RM.GetString("properties.COBID"), Width = 80 };
      Columns.Add(h);
      h = new ColumnHeader { Text = RM.GetString("properties.value"), Width = 100 };
      Columns.Add(h);
      h = new ColumnHeader { Text = RM.GetString("filter.hits"), Width = 55 };
      Columns.Add(h);

      HeaderStyle = ColumnHeaderStyle.Nonclickable;
      ShowPlusMinus = false;
      SmallImageList = MainFrame.Images;
      BorderStyle = BorderStyle.None;

      // Hooking add and remove here wires each item's Changed event whoever adds the item,
      // including Serialize(XmlReader).
      Items.ItemAdded += Items_ItemAdded;
      Items.ItemRemoved += Items_ItemRemoved;

      Application.Idle += Application_Idle;

      // The control has to know the help file location
      helpProvider1 = new HelpProvider()
      {
        HelpNamespace = App.Help
      };

      // Set up the help for the tab
      helpProvider1.SetHelpKeyword(this, "ccdInterpreters.html");

      helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
    }

    /// <summary>
    /// Does nothing while hidden. BeginUpdate is called only on the first item whose hits or value
    /// is stale, so redrawing is suspended only when something actually changes, and EndUpdate is
    /// called only if BeginUpdate was.
    /// </summary>
    private void Application_Idle(object sender, EventArgs e)
    {
      if (!Visible)
        return;

      UpdatePropertyGrid();

      bool bHaveBegunUpdate = false;
      foreach(SymbolInterpreterListViewItem item in Items)
      {
        if(item.HitsNeedUpdate() || item.ValueNeedsUpdate())
        {
          if(!bHaveBegunUpdate)
          {
            bHaveBegunUpdate = true;
            BeginUpdate();
          }
          if(item.HitsNeedUpdate())
          {
            item.UpdateHits();
          }
          if(item.ValueNeedsUpdate())
          {
            item.UpdateValue();
          }
        }
      }
      if(bHaveBegunUpdate)
        EndUpdate();
    }

    private void UpdatePropertyGrid()
    {
      if (!bUpdateProperties)
        return;
      // The flag is cleared before the focus check, so a request made while unfocused is dropped
      // until OnGotFocus sets the flag again.
      bUpdateProperties = false;
      if (!Focused || PropertyEditor == null)
        return;
      SelectedTreeListViewItemCollection collection = SelectedItems;
      int nCount = collection.Count;
      // With no selection the editor is given null; otherwise it gets one property bag per
      // selected item, in selection order.
      if (nCount == 0)
        PropertyEditor.SelectProperties(null);
      else
      {
        CanPropertyBag[] properties = new CanPropertyBag[nCount];
        for (int i = 0; i < nCount; i++)
          properties[i] = (collection[i] as IHaveProperties).Property;
        PropertyEditor.SelectProperties(properties);
      }
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
      base.OnSelectedIndexChanged(e);
      bUpdateProperties = true;
      UpdatePropertyGrid();
    }

    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus(e);
      bUpdateProperties = true;
      UpdatePropertyGrid();
    }

    public void UpdateAxisCollection()
    {
      AxisCollection.Clear();
      foreach (var item in Items)
      {
        if (!(item is SymbolInterpreterListViewItem listItem))
          continue;
        // Duplicates are skipped: items on axes X, Y and X give the list X, Y.
        if (AxisCollection.Contains(listItem.SymbolInterpreter.CurveValues.Axis.Name))
          continue;
        AxisCollection.Add(listItem.SymbolInterpreter.CurveValues.Axis.Name);
      }
    }

    #region IHavePersistantData Members.

    public string GetSectionName()
    {
      return "SymbolInterpreters";
    }

    public void Serialize(XmlWriter writer)
    {
      writer.WriteStartElement(GetSectionName());
      // Entries that are not SymbolInterpreterListViewItem are skipped, so only interpreters are
      // written inside the section element.
      foreach (var item in Items)
      {
        if (!(item is SymbolInterpreterListViewItem listItem))
          continue;
        listItem.SymbolInterpreter.Save(writer);
      }
      writer.WriteEndElement();
    }

    public void Serialize(XmlReader reader)
    {
      if (!reader.IsStartElement(GetSectionName()))
        return;

      // Captured before Read, because once the reader has moved past the start tag it can no
      // longer tell whether the section was self-closing, and a self-closing section has no end
      // tag to consume.
      bool bIsEmptySection = reader.IsEmptyElement;
      reader.Read();
      // Each element is loaded into a new interpreter with a fresh CCAxis and the current
      // CommandTree, then added to Items, which fires Items_ItemAdded and hooks Changed.
      while (reader.IsStartElement(SymbolInterpreterItem.XmlSectionName))
      {
        SymbolInterpreterItem symbolInterpreter = new SymbolInterpreterItem(this, CommandTree, new CCAxis());
        symbolInterpreter.Load(reader);

        SymbolInterpreterListViewItem item = new SymbolInterpreterListViewItem(symbolInterpreter);
        Items.Add(item);
        reader.Read();
      }
      if (!bIsEmptySection && reader.NodeType == XmlNodeType.EndElement)
        reader.ReadEndElement();
    }
    #endregion // IHavePersistantData Members

    #region Changed Event stuff

    private void Items_ItemAdded(object sender, TreeListViewItemCollection.TreeListViewItemEventArgs e)
    {
      if (!(e.Item is SymbolInterpreterListViewItem item))
        return;
      item.Changed += Item_Changed;
    }

    private void Items_ItemRemoved(object sender, TreeListViewItemCollection.TreeListViewItemEventArgs e)
    {
      if (!(e.Item is SymbolInterpreterListViewItem item))
        return;
      item.Changed -= Item_Changed;
    }

    private void Item_Changed(object sender, EventArgs e)
    {
      // Any change to a listed item flags the command tree as modified, provided a command tree
      // has been assigned.
      if (CommandTree != null) CommandTree.Modified = true;
    }
    #endregion // Changed Event stuff
  }
}
