/*
 * Shows a Codb's object table as a two-level tree. It has one row per object, sorted by object ID,
 * and each object's subindex rows are built when it is expanded and dropped when it is collapsed.
 * Assigning Codb rebuilds the whole list through Init. Pressing Return gathers the selected
 * objects and subindexes and passes them to ExportTo. A subindex whose object was already gathered
 * is left out, so that object goes over only whole. The single column is resized to follow the
 * client width.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Eds.CODB;

namespace SysaTix.CODB
{
  /// <summary>
  /// Tree list browsing the object table of a Codb.
  /// </summary>
  public class CODBBrowser : TreeListView
  {
    private Codb codb;
    private CODBBrowserDragDrop dragDrop = null;

    /// <summary>
    /// Setting this property rebuilds the list at once; null leaves only an empty header column.
    /// </summary>
    public Codb Codb
    {
      get
      {
        return codb;
      }
      set
      {
        codb = value;
        Init();
      }
    }

    private HelpProvider helpProvider1 = new HelpProvider();
    /// <summary>
    /// Initializes a new instance of the 'CODBBrowser' class.
    /// </summary>
    public CODBBrowser()
    {
      dragDrop = new CODBBrowserDragDrop(this); 
      helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
      helpProvider1.SetHelpKeyword(this, "edsdeviceprofile.html");
      helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
    }

    public void Init()
    {
      // EndUpdate sits in the finally block, so the early return for a null codb still ends the
      // update.
      this.BeginUpdate(); 
      try 
      {
        this.Clear(); 
        HeaderStyle = ColumnHeaderStyle.Nonclickable;
        ColumnHeader col1 = new ColumnHeader();
        col1.Text = codb == null ? "" : string.Format("{0} - {1}", Codb.Profile.Number, Codb.Profile.Name);
        col1.Width = 350;
        Columns.Add(col1);
        this.Name = "ObjectDirectory";
        ExpandMethod = TreeListViewExpandMethod.SingleClick;
        HideSelection = true;
        // The header is set up before this check, so a null codb still shows a blank column.
        if (codb == null) return;
        ArrayList objects = new ArrayList();
        foreach (System.Collections.DictionaryEntry entry in Codb.ObjectTable)
        {
          // The key is unboxed straight to ushort, so the table must be keyed by boxed ushort
          // values or this throws InvalidCastException.
          objects.Add(new ObjectItem((ushort)entry.Key, (ObjectEntry)entry.Value));
        }
        // Sorting uses ObjectItem.CompareTo, so for example object 1018 is listed before 2000.
        objects.Sort();
        foreach (ObjectItem item in objects) Items.Add(item);
      }
      finally
      {
        this.EndUpdate(); 
      }
    }

    /// <summary>
    /// An empty selection returns without calling ExportTo, and ExportTo must be assigned before
    /// Return is pressed on a non-empty selection.
    /// </summary>
    protected override bool KeyPressed(System.Windows.Forms.Keys key)
    {
      switch (key)
      {
        case System.Windows.Forms.Keys.Return:
          {
            ObjectEntry[] objectEntrys;
            ImportSubindexEntry[] subindexEntrys;
            CollectSelected(out objectEntrys, out subindexEntrys);
            if (objectEntrys.Length == 0 && subindexEntrys.Length == 0) return false; 
            ExportTo.Import(objectEntrys, subindexEntrys);
          }
          break;
        default :
          return base.KeyPressed(key);
      }
      return false;
    }

    /// <summary>
    /// Both arrays start empty, so callers always get non-null arrays, even with no selection.
    /// </summary>
    public void CollectSelected(out ObjectEntry[] objectEntrys, out ImportSubindexEntry[] subindexEntrys)
    {
      objectEntrys = new ObjectEntry[0];
      subindexEntrys = new ImportSubindexEntry[0];
      ArrayList objectsArray = new ArrayList();
      ArrayList subindexArray = new ArrayList();
      foreach (TreeListViewItem item in SelectedItems)
      {
        if (item is ObjectItem)
        {
          ObjectItem objectItem = (ObjectItem)item;
          objectsArray.Add(objectItem.ObjectEntry);
        }
        else if (item is SubindexItem)
        {
          SubindexItem subindexItem = (SubindexItem)item;
          ObjectItem objectItem = (ObjectItem)subindexItem.Parent;
          bool isInObjectArray = false;
          // Only objects met earlier in SelectedItems are in objectsArray, so the check covers
          // only objects already gathered.
          foreach (ObjectEntry entry in objectsArray) 
            if (entry.Entry.Data.ObjectID == subindexItem.SubindexEntry.Data.ObjectID)
            {
              isInObjectArray = true; 
              break;
            }
          if (isInObjectArray) {
            continue; // dont add it
          }
          // The object ID comes from the parent row, which is cast to ObjectItem, so a subindex
          // row must sit under an object row.
          subindexArray.Add(new ImportSubindexEntry(objectItem.ObjectEntry.ObjectID, subindexItem.SubindexEntry));
        }
      }
      objectEntrys = (ObjectEntry[])objectsArray.ToArray(typeof(ObjectEntry));
      subindexEntrys = (ImportSubindexEntry[])subindexArray.ToArray(typeof(ImportSubindexEntry));
    }

    public IImportCODBEntry ExportTo;

    protected override void OnSizeChanged(EventArgs e)
    {
      // The column is narrowed by one pixel before the base resize and set to the full width
      // afterwards; the positive-width guard keeps the narrowed width from going below zero.
      if (Columns.Count == 1 && ClientSize.Width > 0)
        Columns[0].Width = ClientSize.Width - 1;
      base.OnSizeChanged (e);
      if (Columns.Count == 1)
        Columns[0].Width = ClientSize.Width;
    }
  }

  #region ObjectItem
  public class TreeItem : TreeListViewItem
  {
    public TreeItem(string text) : base(text)
    {
    }
    public TreeItem(string text, int imageindex) : base(text, imageindex)
    {
    }
    /// <summary>
    /// Hides the base ListView with a cast, which throws if the item sits in any other kind of list
    /// view.
    /// </summary>
    public new CODBBrowser ListView
    {
      get
      {
        return (CODBBrowser)base.ListView;
      }
    }
  }

  public class FolderItem : TreeItem
  {
    public FolderItem(string text) : base(text)
    {
    }
  }

  public class ObjectItem : FolderItem, IComparable
  {
    private ushort objectID;
    private ObjectEntry objectEntry;
    public ObjectEntry ObjectEntry { get { return objectEntry; } }
    /// <summary>
    /// Row text is the ID in four hex digits plus the parameter name, for example 0x1018 gives
    /// "1018 - " followed by the name.
    /// </summary>
    public ObjectItem(ushort objectID, ObjectEntry objectEntry) : base(string.Format("{0:X4} - {1}", objectID, objectEntry.Entry.Data.ParameterName))
    {
      // Objects without subindexes get no image, and DrawPlus also hides their expand sign.
      if (objectEntry.Entry.Subindex.Count == 0) ImageIndex = -1; 
      this.objectID = objectID;
      this.objectEntry = objectEntry;
    }

    /// <summary>
    /// The argument is cast without a check, so sorting a list that mixes in other item types
    /// throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
      ObjectItem v = (ObjectItem)obj;
      if (objectID < v.objectID) return -1; 
      else if (objectID > v.objectID) return 1;
      return 0;
    }

    public override bool DrawPlus
    {
      get
      {
        return objectEntry.Entry.Subindex.Count != 0;
      }
    }

    /// <summary>
    /// Child rows are created fresh on every expand. The collapse handler below empties them again,
    /// so a second expand does not duplicate rows.
    /// </summary>
    public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
    {
      if (objectEntry.Entry.Subindex.Count == 0) return; //there are no entries to expand
      ArrayList subindexs = new ArrayList();
      foreach (System.Collections.DictionaryEntry entry in objectEntry.Entry.Subindex)
        subindexs.Add(new SubindexItem((SubindexEntry)entry.Value));
      subindexs.Sort();
      foreach (SubindexItem item in subindexs)
        Items.Add(item);
    }

    public override void OnAfterCollapse(TreeListViewEventArgs e)
    {
      Items.Clear(); //remove all children;
    }
  }
  #endregion

  #region SubindexItem
  class SubindexItem : TreeItem, IComparable
  {
    private SubindexEntry subindexEntry;
    public SubindexEntry SubindexEntry { get { return subindexEntry; } }
    /// <summary>
    /// The subindex ID is formatted as two hex digits, for example subindex 1 gives "01 - "
    /// followed by the name.
    /// </summary>
    public SubindexItem(SubindexEntry subindexEntry) 
      : base(string.Format("{0:X2} - {1}", subindexEntry.Data.SubindexID, subindexEntry.Data.ParameterName))
    {
      this.subindexEntry = subindexEntry;
    }
    public int CompareTo(object obj)
    {
      SubindexItem v = (SubindexItem)obj;
      if (subindexEntry.Data.SubindexID < v.subindexEntry.Data.SubindexID) return -1; 
      else if (subindexEntry.Data.SubindexID > v.subindexEntry.Data.SubindexID) return 1;
      return 0;
    }
  }
  #endregion
}
