/*
 * Handles drag and drop of CAN items within and between command trees. A drag packs the model
 * objects of the selected sibling rows into a CANClipboard. While dragging, DragOver picks copy or
 * move from the Ctrl key and rejects drops onto a dragged item or anything inside a dragged
 * folder. It then shows either a folder selection or an insertion cue. DragDrop finds the target
 * folder and the item to insert before, then builds undoable commands: deletes on the source tree
 * for a move and inserts of clones here, run as one compound when both trees are the same.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Command;

namespace SysaTix.CANOpenTree
{
  public class CommandTreeDragDrop : DragDropBase
  {
    CommandTree tree;
    TreeListView.VisualQue visualQue;
    /// <summary>
    /// Rows of the last drag, refilled by GetDragItems.
    /// </summary>
    private TreeListViewItemCollection itemsDraged = new TreeListViewItemCollection();

    public CommandTreeDragDrop(CommandTree p_tree)
      : base(p_tree)
    {
      tree = p_tree;
      visualQue = new TreeListView.VisualQue(p_tree);
    }
    #region Drag N' Drop
    void DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      if (!e.Data.GetDataPresent(CANClipboard.CANFormat.Name))
      {
        e.Effect = DragDropEffects.None;
        return;
      }
      // Bit 8 of KeyState is the Ctrl key, which turns the drag into a copy.
      if ((e.KeyState & 8) == 8)
        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.Move;

      Type dataType = e.Data.GetData(CANClipboard.CANFormat.Name).GetType();

      CANClipboard can = (CANClipboard)e.Data.GetData(CANClipboard.CANFormat.Name);
      CANBaseCollection drageItems = can.VirtualRoot;

      int hit = tree.ItemHit(tree.PointToClient(new Point(e.X, e.Y)));
      // Below the last row, the cue is drawn at the last visible item.
      if (hit == -1)
      {
        visualQue.Draw(tree.VisibleItems.Count - 1);
        return;
      }

      // *****************************
      TreeListViewItem listViewItem = (TreeListViewItem)tree.VisibleItems[hit];
      // The model object under the cursor must not be a dragged item or lie inside a dragged
      // folder, since a folder cannot be dropped into itself.
      ICTBase ctBase = (ICTBase)listViewItem;
      ICANBase molested = ctBase.CANBase;

      //Don't allow drop if folder 
      foreach (ICANBase iCANBase in drageItems)
        if (iCANBase.castCANFolder() != null)
          if (IsItemInFolder(iCANBase.castCANFolder().Items, molested))
          {
            e.Effect = DragDropEffects.None;
            return;
          }

      if (IsItemInFolder(drageItems, molested))
      {
        e.Effect = DragDropEffects.None;
        return;
      }

      //Before a folder
      if (ctBase.castCTFolder() != null)
      {
        // On a folder, the cue is erased and the folder itself is selected, marking a drop into
        // it.
        visualQue.Draw(TreeListView.VisualQue.Erase);
        tree.SingleSelect(hit);
        return;
      }

      //Single Item select
      foreach (TreeListViewItem item in tree.SelectedItems)
        item.Selected = false;

      // On any other row, the selection is cleared and the cue marks the drop point at the hit
      // row.
      visualQue.Draw(hit);
    }

    void DragLeave(object sender, System.EventArgs e)
    {
      visualQue.Draw(TreeListView.VisualQue.Erase);
    }

    void DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      visualQue.Draw(TreeListView.VisualQue.Erase);

      if (!e.Data.GetDataPresent(CANClipboard.CANFormat.Name))
        return;

      // Only copy and move drops are carried out.
      if (e.Effect != System.Windows.Forms.DragDropEffects.Copy &&
          e.Effect != System.Windows.Forms.DragDropEffects.Move)
        return;

      Type dataType = e.Data.GetData(CANClipboard.CANFormat.Name).GetType();

      CANClipboard can = (CANClipboard)e.Data.GetData(CANClipboard.CANFormat.Name);
      CANBaseCollection sourceItems = can.VirtualRoot;

      // *********************
      TreeListViewItem target = null;

      TreeListViewItem nextItem = null;

      int hit = tree.ItemHit(tree.PointToClient(new Point(e.X, e.Y)));
      // A folder hit drops into that folder. A command or symbol hit drops into its parent, or the
      // root, after that row, so nextItem is the following sibling. Example: hitting the third of
      // five children gives the fourth; hitting the last leaves nextItem null.
      if (hit != -1)
      {
        TreeListViewItem listViewItem = (TreeListViewItem)tree.VisibleItems[hit];
        ICTBase ctBase = (ICTBase)listViewItem;

        if (ctBase.castCTFolder() != null)
        {
          target = listViewItem;
        }
        else if (ctBase.castCTCommand() != null || ctBase.castCTSymbol() != null) //ctBase is CTCommand or CTSymbol
        {
          target = listViewItem.Parent;

          if (target == null)
          {
            // In root folder
            if (tree.Items.Count > listViewItem.Container.GetIndexOf(listViewItem) + 1)
              nextItem = tree.Items[listViewItem.Container.GetIndexOf(listViewItem) + 1];
          }
          else
          {
            // In subfolder
            if (target.Items.Count > listViewItem.Container.GetIndexOf(listViewItem) + 1)
              nextItem = target.Items[listViewItem.Container.GetIndexOf(listViewItem) + 1];
          }
        }
      }

      // No target row means the tree's root folder.
      CANFolder targetFolder = (target == null) ? tree.CANRootFolder : ((CTFolder)target).canFolder;

      // Get CAN Item before the insert position
      ICANBase nextCANBase;
      // The insert goes before nextCANBase; it is null when there is no next row or when the next
      // row is a symbol.
      if (nextItem != null && ((ICTBase)nextItem).castCTFolder() != null)
        nextCANBase = ((ICTBase)nextItem).castCTFolder().canFolder;
      else if (nextItem != null && ((ICTBase)nextItem).castCTCommand() != null)
        nextCANBase = ((ICTBase)nextItem).castCTCommand().canCommand;
      else
        nextCANBase = null;

      // In a move, inserting before an item that is itself being moved would anchor on an object
      // the delete removes, so the drop is abandoned.
      if (e.Effect == DragDropEffects.Move)
      {
        foreach (ICANBase b in sourceItems)
          if (b == nextCANBase)
            return;
      }
      //******Delete
      CompoundCommand compoundDelete = null;
      if (e.Effect == DragDropEffects.Move)
      {
        // The source tree builds the delete commands, since the items may come from another tree.
        compoundDelete = new CompoundCommand(string.Format(RM.GetString("menu.deleteCategory"), sourceItems.Count));
        foreach (ICANBase b in sourceItems)
          compoundDelete.Add(can.SourceTree.CreateDeleteCANBaseCommand(b));
      }

      //****** Create clone for paste
      CANBaseCollection cloneItems = new CANBaseCollection();
      // Clones are inserted, so a copy never shares model objects with its source and a move
      // inserts fresh objects while the originals are deleted.
      foreach (ICANBase b in sourceItems)
        cloneItems.Add(b.Clone());
      sourceItems = cloneItems;

      //******Insert
      CompoundCommand compoundInsert = new CompoundCommand(string.Format(RM.GetString("command.insertItemsDrop"), sourceItems.Count));

      foreach (ICANBase b in sourceItems)
        compoundInsert.Add(tree.CreateInsertCANBaseCommand(b, targetFolder, nextCANBase));

      // In the same tree, delete and insert form one compound, so a single undo reverts the whole
      // move; across trees each tree records its own part.
      if (can.SourceTree == tree)
      {
        string moveCopy = (e.Effect == DragDropEffects.Move) ? RM.GetString("command.move") : RM.GetString("command.copy");

        CompoundCommand compoundMoveCopy = new CompoundCommand(string.Format(RM.GetString("command.moveCopyCntItems"), moveCopy, sourceItems.Count));
        if (compoundDelete != null)
          compoundMoveCopy.Add(compoundDelete);
        compoundMoveCopy.Add(compoundInsert);
        tree.Do(compoundMoveCopy);
      }
      else // CommandTree drop
      {
        if (compoundDelete != null)
          can.SourceTree.Do(compoundDelete);
        tree.Do(compoundInsert);
      }

      tree.Modified = true;

      return;
    }

    #region DataAndEvents
    /// <summary>
    /// Returns null, so no drag starts, when the selection fails SelectionValid; otherwise the
    /// clipboard names this tree as the source.
    /// </summary>
    protected override System.Windows.Forms.DataObject CreateDataObject(out System.Windows.Forms.DragDropEffects allowedEffects)
    {
      allowedEffects = DragDropEffects.All;
      SelectedTreeListViewItemCollection itemsSelected = tree.SelectedItems;
      if (!SelectionValid(itemsSelected))
      {
        return null;
      }
      else
      {
        CANBaseCollection canBase = GetDragItems(itemsSelected);
        return new CANClipboard(tree, canBase);
      }
    }

    protected override void OnBeginDragDrop(System.Windows.Forms.DataObject dataObject)
    {
      tree.OnBeginDragDrop(dataObject);
    }
    #endregion

    #endregion

    #region Methods
    /// <summary>
    /// Searches by reference, depth first, through the collection and every nested folder.
    /// </summary>
    bool IsItemInFolder(CANBaseCollection folder, ICANBase cbItem)
    {
      foreach (ICANBase canItem in folder)
      {
        if (canItem == cbItem)
          return true;

        if (canItem.castCANFolder() != null)
        {
          if (IsItemInFolder(canItem.castCANFolder().Items, cbItem))
            return true;
        }
      }

      return false;
    }

    #endregion

    #region public Selection
    /// <summary>
    /// Needs a non-empty selection and a focused row; if the first selected row has a parent, the
    /// focused row must lie under it.
    /// </summary>
    public bool SelectionValid(SelectedTreeListViewItemCollection selected)
    {
      if (selected.Count < 1)
        return false;

      if (tree.FocusedItem == null)
        return false;
      // All items belong to the same parrent
      TreeListViewItem parent = selected[0].Parent;

      if (parent != null)
        if (!(parent.IsAParentOf((TreeListViewItem)tree.FocusedItem)))
          return false;

      return true;
    }

    /// <summary>
    /// Remove unseleceted, items with current selected parent and return
    /// </summary>
    /// <param name="selected"></param>
    /// <returns></returns>
    public CANBaseCollection GetDragItems(SelectedTreeListViewItemCollection selected)
    {
      if (selected.Count < 1)
        return new CANBaseCollection();

      TreeListViewItem parent = selected[0].Parent;

      // Rows not under the first row's parent are deselected; later only rows whose direct parent
      // is that parent are kept, so the drag holds siblings only. With a root-level first row
      // nothing is deselected and only root rows count.
      foreach (TreeListViewItem item in selected)
        if (parent != null)
          if (!(parent.IsAParentOf(item)))
            item.Selected = false;

      CANBaseCollection canItems = new CANBaseCollection();

      // The selection is read again after deselecting, so the filtered set is used.
      selected = tree.SelectedItems;
      itemsDraged = new TreeListViewItemCollection();
      foreach (TreeListViewItem item in selected)
      {
        if (item.Parent != parent)
          continue;

        itemsDraged.Add(item);
        ICTBase iCBase = (ICTBase)item;
        if (iCBase.castCTFolder() != null)
          canItems.Add(iCBase.castCTFolder().canFolder);
        else if (iCBase.castCTCommand() != null)
          canItems.Add(iCBase.castCTCommand().canCommand);
        else if (iCBase.castCTSymbol() != null)
          canItems.Add(iCBase.castCTSymbol().symbol);
      }

      return canItems;
    }

    protected override void OnDragOver(object sender, DragEventArgs e)
    {
      DragOver(sender, e);
    }

    protected override void OnDragLeave(object sender, EventArgs e)
    {
      DragLeave(sender, e);
    }

    protected override void OnDragDrop(object sender, DragEventArgs e)
    {
      DragDrop(sender, e);
    }
    #endregion
  }
}
