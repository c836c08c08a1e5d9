/*
 * Shows a CAN folder as a tree row whose child rows exist only while it is expanded. Expanding
 * asks the tree to insert rows for the folder's items, and collapsing removes them again. While
 * the folder is expanded, its ItemAdded and ItemRemoved events add or drop single child rows at
 * the model's position. Send, Stop, IsSended and IsToSend walk the current child rows, so a
 * collapsed folder adds nothing to them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SysaTix.CANOpenTree
{ // *********************************************
  // *                                           *
  // *             Command Folder                *
  // *                                           *
  // *********************************************
  public class CTFolder : BraveNex.TreeListInplaceEdit.EditableTreeItem, ICTBase, ControlsBase.IHaveProperties
  {
    private ControlsBase.CanPropertyBag propertyBag = null;
    
    public CANFolder canFolder;

    /// <summary>
    /// Base image 2 is the collapsed icon; OnBeforeExpand switches it to 3.
    /// </summary>
    public CTFolder(CANFolder p_canFolder)
      : base(p_canFolder.Name, 2)
    {
      canFolder = p_canFolder;

      canFolder.ItemAdded += new CANFolder.CANFolderDelegate(canFolder_ItemAdded);
      canFolder.ItemRemoved += new CANFolder.CANFolderDelegate(canFolder_ItemRemoved);
      canFolder.NameChanged += new CANFolder.CANFolderDelegate(canFolder_NameChanged);

      propertyBag = PropertyBagFactory.Create(canFolder);
    }

    /// <summary>
    /// A collapsed folder has no child rows, so nothing is added now; the row appears on the next
    /// expand. Inserting at the model index keeps the row order equal to the folder order, e.g. the
    /// item at index 2 becomes the third child row.
    /// </summary>
    void canFolder_ItemAdded(CANFolder folder, ICANBase item)
    {
      if (!IsExpanded)
        return;

      ICTBase child = ListView.CreateItem(item);

      Items.MyInsert(canFolder.Items.IndexOf(item), child.TreeItem);

      ListView.Check(folder, this);
    }

    void canFolder_ItemRemoved(CANFolder folder, ICANBase item)
    {
      if (!IsExpanded)
        return;

      // Rows are matched by the model object they show. The loop stops after the first match
      // because Remove changes Items.
      foreach (TreeListViewItem treeItem in Items)
        if (((ICTBase)treeItem).CANBase == item)
        {
          treeItem.Remove();
          ListView.Check(folder, this);
          break;
        }
    }

    void canFolder_NameChanged(CANFolder folder, ICANBase item)
    {
      Text = canFolder.Name;
    }

    public override void Remove()
    {
      canFolder.ItemAdded -= new CANFolder.CANFolderDelegate(canFolder_ItemAdded);
      canFolder.ItemRemoved -= new CANFolder.CANFolderDelegate(canFolder_ItemRemoved);
      canFolder.NameChanged -= new CANFolder.CANFolderDelegate(canFolder_NameChanged);

      // Children are removed last to first, so each removal leaves the remaining indices
      // unchanged; each child's own Remove detaches its handlers.
      while (Items.Count > 0)
        Items[Items.Count - 1].Remove();

      base.Remove();
    }

    #region EditableTreeItem
    /// <summary>
    /// The expander is always drawn, even before any child rows exist, because children are created
    /// only on expand.
    /// </summary>
    public override bool DrawPlus
    {
      get { return true; }
    }

    #region Expand NOT save from COM-Object Enumerator
    public override void OnBeforeExpand(TreeListViewCancelEventArgs e)
    {
      ImageIndex = 3;

      // The tree fills this row with rows for canFolder's items before it opens.
      ListView.Insert(canFolder, this, null);
    }

    public override void OnAfterCollapse(TreeListViewEventArgs e)
    {
      ImageIndex = 2;

      while (Items.Count > 0)
        Items[Items.Count - 1].Remove();

    }
    #endregion

    #endregion

    #region ICTBase Members
    public ICANBase CANBase
    {
      get { return canFolder; }
    }

    public CommandTree ListView
    {
      get { return (CommandTree)base.ListView; }
    }

    public ControlsBase.CanPropertyBag Property
    {
      get { return propertyBag; }
    }
    
    public TreeListViewItem TreeItem
    { get { return this; } }

    /// <summary>
    /// Folders pass a send on only when sending with folders; cyclic commands reached this way are
    /// started, not toggled.
    /// </summary>
    public void Send(CanComm.ICanInterface canInterface, bool bWithFolders)
    {
      if (bWithFolders == false)
        return;

      foreach (TreeListViewItem item in Items)
      {
        ICTBase iItem = (ICTBase)item;
        iItem.Send(canInterface, bWithFolders);
      }
    }

    public void Stop()
    {
      foreach (TreeListViewItem item in Items)
      {
        ICTBase iItem = (ICTBase)item;
        iItem.Stop();
      }
    }

    public CTFolder castCTFolder()
    {
      return this;
    }

    public CTCommand castCTCommand()
    {
      return null;
    }

    public CTSymbol castCTSymbol()
    {
      return null;
    }

    /// <summary>
    /// True if any child row is sending, and false for an empty or collapsed folder; IsToSend
    /// likewise needs at least one child that is ready.
    /// </summary>
    public bool IsSended
    {
      get
      {
        foreach (TreeListViewItem item in Items)
        {
          ICTBase iItem = (ICTBase)item;
          if (iItem.IsSended)
            return true;
        }
        return false;
      }
    }
    public bool IsToSend
    {
      get
      {
        foreach (TreeListViewItem item in Items)
        {
          ICTBase iItem = (ICTBase)item;
          if (iItem.IsToSend)
            return true;
        }
        return false;
      }
    }

    #endregion

    #region EditableTreeItem
    public override void OnEndEdit(int column, string text)
    {
      Property.SetColumnValue(column, text);
      Property.RaisePropertyChanged();
      
    }
    #endregion
  }
}
