/*
 * Shows a tree of CAN folders, commands and symbols as an editable tree list, and keeps the
 * top-level rows in step with CANRootFolder through the folder's ItemAdded, ItemRemoved and
 * ItemsCleared events. Structural edits such as insert, delete, cut, paste and node renumbering
 * are built as command objects that change the model, and they run through a CommandProcessor so
 * they can be undone. Selection changes set a flag that the Application.Idle handler or
 * UpdatePropertyEditor uses to refresh the property editor once. Load and Save read and write a
 * "ccd" XML document made of the root folder, a fileinfo section and one section per registered
 * persistent-data object, matched by section name. Sending goes from the selected rows to the
 * active CAN interface, and SendCyclic shares that interface through the CANInterface setter.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BraveNex.TreeListInplaceEdit;
using Command;
using CanComm;
using CanOpenProtocol;
using System.Collections.Generic;
using XmlFileTools;
using System.Linq;
using UI = ControlsBase.UI;

namespace SysaTix.CANOpenTree
{
    /// <summary>
    /// The tree passes itself as both the command processor and the CAN-interface user to each
    /// model item it creates, so model changes report back here and mark the document modified.
    /// </summary>
    public class CommandTree : EditableTree, ControlsBase.IDocument, ControlsBase.IExtendMenu, ICommandProcessor, IUseCanInterface
	{
        /// <summary>
        /// Model root. Its top-level items map in order to the rows in Items, because ItemAdded
        /// inserts each new row at the item's index in this folder.
        /// </summary>
        public CANFolder CANRootFolder;
        private ActiveCanInterface canInterface;
        /// <summary>
        /// Load hands an element to the entry whose GetSectionName equals the element name, and
        /// Save writes every entry in list order. Entries must be registered before Load to be read
        /// back.
        /// </summary>
        public List<IHavePersistantData> PersistData { get; }
        /// <summary>
        /// Send and CanInterface dereference the Active member of this object, so it must be set
        /// before anything is sent.
        /// </summary>
        public ActiveCanInterface CANInterface
        {
            get { return canInterface; }
            set
            {
                canInterface = value;
                // Forwarding the interface keeps cyclic sending on the same interface as single
                // sends.
                SendCyclic.CANInterface = value;
            }
        }

        private CommandTreeItemFactory itemFactory;
        private CommandTreeDragDrop dragDrop;
        public ControlsBase.IPropertyEditor PropertyEditor;
        private XmlFileInfo fileInfo;

        public XmlFileInfo FileInfo
        {
            get { return fileInfo; }
        }

        private HelpProvider helpProvider1;

        public SendCyclic SendCyclic;

        /// <summary>
        /// Controls whether the constructor adds the fourth, ASCII column that EditFactory serves
        /// with the ASCII edit box.
        /// </summary>
        public bool ASCIIColumn;
        private bool disposed = false;

        public static Font FixedWidthFont = new Font (FontFamily.GenericMonospace, Control.DefaultFont.Size);

		/// <summary>
		/// Used only in WndProc, with the HITTEST message, to find which visible row lies under a
		/// left click.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref LVHITTESTINFO lParam);
		private const int HITTEST = 0x1012;

		[Flags]
		private enum WM_MOUSE_BUTTON
		{
			MK_LBUTTON		= 1,
			MK_RBUTTON		= 2,
			MK_SHIFT		= 4,
			MK_CONTROL		= 8,
			MK_MBUTTON		= 16
		}
		private enum WM_MESSAGE
		{
			WM_LBUTTONDOWN		= 0x201,
			WM_LBUTTONDBLCLK	= 0x203
		}
		/// <summary>
		/// Passed by reference to the native hit test, so the field order and types must stay as
		/// they are.
		/// </summary>
		public struct LVHITTESTINFO
		{
			public POINTAPI pt;
			public FLAGS flags;
			public int iItem;
			public int iSubItem;

			[Flags]
			public enum FLAGS
			{
				LVHT_NOWHERE		= 1,
				LVHT_ONITEMICON		= 2,
				LVHT_ONITEMLABEL	= 4,
				LVHT_ONITEMSTATEICON= 8,
				LVHT_ONITEM			= (LVHT_ONITEMICON|LVHT_ONITEMLABEL|LVHT_ONITEMSTATEICON),
				LVHT_ABOVE			= 8,
				LVHT_BELOW			= 16,
				LVHT_TORIGHT		= 32,
				LVHT_TOLEFT			= 64
			}
		}
		/// <summary>
		/// Each value is cast to int and used as an index into MainFrame.Images, for example
		/// Images.Send. Reordering the values changes which picture each menu item gets.
		/// </summary>
		public enum Images
		{
			FileSave, FileOpen, FolderClosed, FolderOpened, NewFolder, NewCommand, DelItem, LogFreeze, EditCut, EditCopy, EditPaste, Undo, Redo, Help,
			FilterDisplay, FilterDiscard,
			FilterFreezeLog,
			Close, Time, TimeActive, Action, ActionActive, TimeAction, TimeActionActive, TimeActionExecuting, CanCommand, ActionInvalid,
			CycleStopped, FilterDiscardAll,
			Send, NetInit, SysaTixLogo, ResetInterface, NewFile, FileSaveAll, FilterDumpLog, FilterDumpLogWhenMissing, ColorPacket, Options, FileSaveAs,
			Tag, LogMessage, LogMessageDisabled
		}

		/// <summary>
		/// Column indexes of the rows. ASCII exists only when the tree was built with ASCIIColumn
		/// set.
		/// </summary>
		public enum COLUMN
		{
			NAME = 0,
			COBID = 1,
			BINARY = 2,
			ASCII = 3,
			COUNT = 4
		}

		public struct POINTAPI
		{
			public int x;
			public int y;
			public POINTAPI (Point p)
			{
				x = p.X;
				y = p.Y;
			}
			public POINTAPI (int X, int Y)
			{
				x = X;
				y = Y;
			}
		}

		/// <summary>
		/// Picks the in-place editor for a cell. Column 0 starts from the row's Text, other columns
		/// start from their sub-item text, and column 3 gets the ASCII edit box.
		/// </summary>
		private class EditFactory : ITreeEditControlFactory
		{
			public BraveNex.TreeListInplaceEdit.ITreeEditControl Create (IEditableTreeItem item, int column)
			{
				string text = string.Empty;
				if (column == 0) text = ((TreeListViewItem)item).Text;
				else text = ((TreeListViewItem)item).SubItems[column].Text;

				if (column == 3)
				{
					return new EditableTreeItem.ASCIIInplaceEditBox ((EditableTreeItem)item, column, text);
				} else
                {
					return new EditableTreeItem.InplaceEditBox ((EditableTreeItem)item, column, text);
                }
			}

				
		}

		private CommandTree.EditFactory editControlFactory = new CommandTree.EditFactory();
		public override BraveNex.TreeListInplaceEdit.ITreeEditControlFactory EditControlFactory
		{
			get { return editControlFactory; }
		}

		/// <summary>
		/// The root folder is created before its event handlers are attached, and the Idle handler
		/// attached here is removed again in Dispose.
		/// </summary>
		public CommandTree (bool ASCIIColumn)
		{
			helpProvider1 = new HelpProvider();
			helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
			helpProvider1.SetHelpKeyword (this, "commandeditor.html");
			helpProvider1.SetHelpNavigator (this, HelpNavigator.Topic);

			PersistData = new List<IHavePersistantData>();
			// The root receives this tree both as command processor and as interface user, like
			// every item created later.
			CANRootFolder = new CANFolder ((ICommandProcessor)this, (IUseCanInterface)this, "root");
			SendCyclic = new SendCyclic ();
			this.ASCIIColumn = ASCIIColumn;

			itemFactory = new CommandTreeItemFactory (this);
			ExpandMethod = TreeListViewExpandMethod.AllLevels;
			FullRowSelect = true;
			GridLines = true;
			HideSelection = false;
			Sorting = SortOrder.None;
			HeaderStyle = ColumnHeaderStyle.Nonclickable;

			ColumnHeader ch;

			//Name column
			ch = new ColumnHeader();
			ch.Text = RM.GetString ("properties.name");
			ch.Width = 240;
			Columns.Add (ch);
			//CobID column
			ch = new ColumnHeader();
			ch.Text = "COBID";
			Columns.Add (ch);
			//Binary column
			ch = new ColumnHeader();
			ch.Text = RM.GetString ("binary");
			ch.Width = 220;
			Columns.Add (ch);
			//ASCII column
			if (ASCIIColumn)
			{
				ch = new ColumnHeader();
				ch.Text = "ASCII";
				ch.Width = 100;
				Columns.Add (ch);
			}

			//drag & drop support
			dragDrop = new CommandTreeDragDrop(this);
			AllowDrop = true;

			// These three handlers are what keep the top-level rows in step with the root folder.
			// Without them, commands would change the model but not the rows.
			CANRootFolder.ItemAdded += new CANFolder.CANFolderDelegate (this.CANRootFolder_ItemAdded);
			CANRootFolder.ItemRemoved += new CANFolder.CANFolderDelegate (this.CANRootFolder_ItemRemoved);
			CANRootFolder.ItemsCleared += new EventHandler (this.CANRootFolder_ItemsCleared);

			// The idle handler refreshes the property editor whenever bUpdateProperties has been
			// set.
			Application.Idle += new EventHandler (this.Application_Idle);
			CreateEntryDblClicked += CreateEntry_DblClick;

			fileInfo = new XmlFileInfo();
		}

		/// <summary>
		/// The disposed flag makes a second call do nothing, so the Idle handler is detached and
		/// SendCyclic disposed at most once.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposed) return;
			disposed = true;

			if (disposing)
			{
				Application.Idle -= new EventHandler (this.Application_Idle);
				SendCyclic.Dispose();
			}

			base.Dispose (disposing);
		}

		public ICTBase CreateItem (ICANBase canBase)
		{
			return itemFactory.Create (canBase);
		}

		/// <summary>
		/// Inserts one row per item of virtualRoot, either into the given row's children or at top
		/// level. The rows go before the given row, or at the end when it is null. The index grows
		/// by one per item to keep their order: with the before row at index 2 and three items, the
		/// rows land at 2, 3 and 4.
		/// </summary>
		public void Insert (CANFolder virtualRoot, TreeListViewItem into, TreeListViewItem before)
		{
			TreeListViewItemCollection items = (into != null) ? (into.Items) : Items;
			int index = (before != null) ? before.Container.GetIndexOf (before) : items.Count;

			foreach (ICANBase o in virtualRoot.Items) items.MyInsert (index++, this.CreateItem (o).TreeItem);
		}

		/// <summary>
		/// The row index is taken from the item's position in the model folder, which matches the
		/// row order at top level.
		/// </summary>
		private void	CANRootFolder_ItemAdded (CANFolder folder, ICANBase item)
		{
			ICTBase ct = CreateItem(item);
			Items.MyInsert(folder.Items.IndexOf(item), ct.TreeItem);
				
			Check();
		}
		/// <summary>
		/// Searches only the top-level rows and removes the first row whose model item is the
		/// removed one.
		/// </summary>
		private void	CANRootFolder_ItemRemoved (CANFolder folder, ICANBase item)
		{
			foreach (TreeListViewItem tie in Items)
			{
				if (((ICTBase)tie).CANBase == item)
				{
					tie.Remove();
					return;
				}
			}
			Check();
		}
		private void	CANRootFolder_ItemsCleared (object sender, EventArgs e)
		{
			Items.Clear();
		}

		/// <summary>
		/// Set when the right button goes down over the tree. The context menu opens only if the
		/// matching button-up is also right.
		/// </summary>
		private bool rDown = false;

		/// <summary>
		/// Placement follows the focused row. With no row focused, the folder goes at the end of
		/// the root. With a command or symbol focused, it goes right after that row in the same
		/// owner. With a folder focused, it goes at the end of that folder, which is expanded. For
		/// any other row nothing happens. The new folder is then selected and its name property
		/// focused for editing.
		/// </summary>
		public void OnNewFolder (object sender, EventArgs e)
		{
			CANFolder newFolder = new CANFolder (this, this, RM.GetString ("newFolder"));
			ICommand command = null;

			TreeListViewItem selectedItem = (TreeListViewItem)this.FocusedItem;

			if (selectedItem == null) command = this.CreateInsertCANBaseCommand (newFolder, CANRootFolder, null);
			else if (((ICTBase)selectedItem).castCTCommand() != null)
			{
				CTCommand ctCommand = (CTCommand)selectedItem;
				CANFolder into = ctCommand.canCommand.Owner;
				int indexOfBefore = into.Items.IndexOf (ctCommand.canCommand);
				// Example: if the owner holds 5 items and the focused one is at index 2, the new
				// folder goes before item 3. If the focused one is at index 4, before is null and
				// the folder is appended.
				ICANBase before = (into.Items.Count > (indexOfBefore + 1)) ? into.Items[indexOfBefore + 1] : null;

				command = CreateInsertCANBaseCommand (newFolder, into, before);
			}
			else if (((ICTBase)selectedItem).castCTSymbol() != null)
			{
				CTSymbol ctFolder = (CTSymbol)selectedItem;
				CANFolder into = ctFolder.symbol.Owner;
				int indexOfBefore = into.Items.IndexOf (ctFolder.symbol);
				ICANBase before = (into.Items.Count > (indexOfBefore + 1)) ? into.Items[indexOfBefore + 1] : null;

				command = CreateInsertCANBaseCommand (newFolder, into, before);
			}
			else if (((ICTBase)selectedItem).castCTFolder() != null)
			{
				CTFolder ctFolder = (CTFolder)selectedItem;
				command = CreateInsertCANBaseCommand (newFolder, ctFolder.canFolder, null);
				selectedItem.Expand();
			}
			else return;

			Do (command);

			SetModified (true);

			// Find expands the ancestor folders on the way down, so the new row is visible before
			// it is selected by index.
			ICTBase insertedItem = this.Find (newFolder);
			SingleSelect (insertedItem.TreeItem.Index);
			UpdatePropertyGrid();
			PropertyEditor.Select (RM.GetString ("properties.name"));
			PropertyEditor.Focus();
		}

		/// <summary>
		/// Builds a raw command and places it with the same rules as HandleNewItem.
		/// </summary>
		public void OnNewCommand (object sender, EventArgs e)
		{
			CANCommand newCommand = new CANCommand (this, this, RM.GetString ("newCommand"), 0, "", 0, CANCommand.CMDType.Raw);

			HandleNewItem (newCommand);
		}

		public void OnNewSymbol(object sender, EventArgs e)
		{
			Symbol newSymbol = new Symbol(this, this, RM.GetString("newSymbol"));

			HandleNewItem(newSymbol);
		}

		/// <summary>
		/// Uses the same placement rules as OnNewFolder. Focus is taken first because
		/// UpdatePropertyGrid does nothing while the tree is unfocused.
		/// </summary>
		public void HandleNewItem (ICANBase newItem)
		{
			Focus();

			TreeListViewItem selectedItem = (TreeListViewItem)this.FocusedItem;
			ICommand command = null;

			if (selectedItem == null) command = this.CreateInsertCANBaseCommand (newItem, CANRootFolder, null);
			else if (((ICTBase)selectedItem).castCTCommand() != null)
			{
				CTCommand ctCommand = (CTCommand)selectedItem;
				CANFolder into = ctCommand.canCommand.Owner;
				int indexOfBefore = into.Items.IndexOf (ctCommand.canCommand);
				ICANBase before = (into.Items.Count > (indexOfBefore + 1)) ? into.Items[indexOfBefore + 1] : null;

				command = CreateInsertCANBaseCommand (newItem, into, before);
			}
			else if (((ICTBase)selectedItem).castCTSymbol() != null)
			{
				CTSymbol ctSymbol = (CTSymbol)selectedItem;
				CANFolder into = ctSymbol.symbol.Owner;
				int indexOfBefore = into.Items.IndexOf (ctSymbol.symbol);
				ICANBase before = (into.Items.Count > (indexOfBefore + 1)) ? into.Items[indexOfBefore + 1] : null;

				command = CreateInsertCANBaseCommand(newItem, into, before);
			}
			else if (((ICTBase)selectedItem).castCTFolder() != null)
			{
				CTFolder ctFolder = (CTFolder)selectedItem;
				command = CreateInsertCANBaseCommand (newItem, ctFolder.canFolder, null);
				selectedItem.Expand();
			}
			else return;

			Do (command);

			SetModified (true);

			ICTBase insertedItem = this.Find (newItem);
			SingleSelect (insertedItem.TreeItem.Index);
			UpdatePropertyGrid();
			PropertyEditor.Select (RM.GetString ("properties.name"));
			PropertyEditor.Focus();
		}

		public void OnDelete (object sender, EventArgs e)
		{
			DeleteSelected();
		}

		/// <summary>
		/// Walks the top-level rows alongside the root's items by position. It recurses into each
		/// non-empty folder row together with the model folder at the same index.
		/// </summary>
		private void Check()
		{
			int i = 0;
			foreach (ICTBase tie in Items)
			{
				if (tie.castCTFolder() != null)
				{
					if (tie.TreeItem.Items.Count > 0) Check (CANRootFolder.Items[i].castCANFolder(), tie.castCTFolder());
				}
				i++;
			}
		}

		public void Check (CANFolder canFolder, CTFolder ctFolder)
		{
			int i=0;
			foreach (ICTBase tie in ctFolder.TreeItem.Items)
			{
				if (tie.castCTFolder() != null)
				{
					if (tie.TreeItem.Items.Count > 0) Check (canFolder.Items[i].castCANFolder(), tie.castCTFolder());
				}
				i++;
			}
		}

		/// <summary>
		/// True only when every selected row is ready to send. An empty selection also yields true.
		/// </summary>
		private bool ItemsHaveSend
		{
			get
			{
				foreach (TreeListViewItem tie in SelectedItems)
				{
					if (!((ICTBase)tie).IsToSend) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True when at least one selected row is currently being sent. An empty selection yields
		/// false.
		/// </summary>
		private bool ItemsHaveStop
		{
			get
			{
				foreach (TreeListViewItem tie in SelectedItems)
				{
					if (((ICTBase)tie).IsSended) return true;
				}
				return false;
			}
		}

		public void Send()
		{
			Send (false);
		}

		/// <summary>
		/// The Return key and a double click pass false. The context-menu Send passes true, which
		/// lets each row also send folder contents.
		/// </summary>
		private void Send (bool bWithFolders)
		{
			foreach (TreeListViewItem tie in SelectedItems) ((ICTBase)tie).Send (CANInterface.Active, bWithFolders);
		}

		public void Stop()
		{
			foreach (TreeListViewItem tie in SelectedItems) ((ICTBase)tie).Stop();
		}

		/// <summary>
		/// Ignored unless the tree has focus, so a Delete meant for another control does not remove
		/// tree items.
		/// </summary>
		private void DeleteSelected()
		{
			if (this.Focused == false) return;

			SelectedTreeListViewItemCollection selected = this.SelectedItems;

			if (selected.Count == 0) return;

			//remove items whose parent is already included

			ArrayList selectedItems = new ArrayList();
			foreach (TreeListViewItem tie in selected) selectedItems.Add (tie);

			// Drops every row that has an earlier entry in the list as an ancestor, because
			// deleting the ancestor already removes it. Example: for [FolderA, command inside A,
			// CommandB], the middle entry is removed and --i re-examines the entry that moved into
			// its place.
			for (int i=0; i<selectedItems.Count; ++i)
			{
				TreeListViewItem tie = (TreeListViewItem)selectedItems[i];
				for (int j=0; j<i; ++j)
				{
					if (((TreeListViewItem)selectedItems[j]).IsAParentOf (tie))
					{
						selectedItems.RemoveAt (i);
						--i;
						break;
					}
				}
			}

			CANBaseCollection items = new CANBaseCollection();

			// Only rows that are ICTBase contribute a model item.
			foreach (TreeListViewItem tie in selectedItems) if (tie is ICTBase) items.Add (((ICTBase)tie).CANBase);

			Delete (items);
		}

		/// <summary>
		/// Deletes all items in one compound command, so a single undo restores them together.
		/// PostSerialize is called on each item before its delete command is built. Null or empty
		/// input does nothing.
		/// </summary>
		private void Delete (CANBaseCollection items)
		{
			if ((items == null) || (!(items.Count > 0))) return;

			CANOpenTreeCompoundCommand command = new CANOpenTreeCompoundCommand (string.Format (RM.GetString ("command.cutItems"), items.Count));
			foreach (ICANBase canBase in items)
			{
				canBase.PostSerialize (this, this);
				command.Add (CreateDeleteCANBaseCommand (canBase));
			}

			Do (command);

			SetModified (true);

			Check();
		}

		/// <summary>
		/// Builds the chain from the item up to the root, then walks it back down from the
		/// top-level rows, skipping the root (Count-2). Example: for a command in FolderB inside
		/// FolderA, the list is [cmd, B, A, root]. A is found among Items and expanded, B among A's
		/// rows and expanded, then cmd among B's rows. Null comes back if a step is missing or a
		/// middle step is not a folder. For the root itself the loop never runs.
		/// </summary>
		public ICTBase Find (ICANBase canBase)
		{
			//create a list of parents starting with canBase
			ArrayList list = new ArrayList();

			ICANBase a = canBase;
			list.Add (a);
			for (; a.Owner != null; a = a.Owner)
			{
				list.Add (a.Owner);
			}

			//parse the list in reverse order, start with the root
			ICTBase result = null;
			TreeListViewItemCollection findIn = Items;

			for (int i=list.Count-2; i>=0; i--)
			{
				//result contains the ItemTreeListViewItem that is a folder
				//this will be the startingpoint in the next search
				if ((result != null) && (result.castCTFolder() == null)) return null;

				result = Find ((ICANBase)list[i], findIn);
				if (result == null) return null;

				// The final item is not expanded, only its ancestors.
				if (i > 0) result.TreeItem.Expand();

				findIn = result.TreeItem.Items;
			}

			//if result points to the top item, put it to null
			if (result == this.CANRootFolder) result = null;

			return result;
		}

		/// <summary>
		/// Compares by reference with each row's model item, in one row collection only.
		/// </summary>
		private ICTBase Find (ICANBase canBase, TreeListViewItemCollection findIn)
		{
			foreach (ICTBase tie in findIn)
			{
				if (tie.CANBase == canBase) return tie;
			}
			return null;
		}

		#region Handle keys

		/// <summary>
		/// Cases that return false skip the base handling. X, C and V pressed without Ctrl fall
		/// through to the base class.
		/// </summary>
		protected override bool KeyPressed(Keys key)
		{	// handle keys
			switch (key)
			{
			  case (Keys.Delete):
				  DeleteSelected();
				  return false;
			  case Keys.Return:
				  Send();
				  return false;

			  case (Keys.X):
				  if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				  {
					  EditCut();
					  return false;
				  }
				  break;
			  case (Keys.C):
				  if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				  {
					  EditCopy();
					  return false;
				  }
				  break;
			  case (Keys.V):
				  if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				  {
					  EditPaste();
					  return false;
				  }
				  break;
			}

			return base.KeyPressed(key);
		}
		#endregion

		#region Overrides
		protected override void WndProc (ref Message m)
		{
			switch ((WM_MESSAGE)m.Msg)
			{
				case WM_MESSAGE.WM_LBUTTONDBLCLK:
					// The selection is read before the base class handles the double click, and
					// the send happens only if exactly one command row was selected at that
					// moment.
					bool doSend = true;
					SelectedTreeListViewItemCollection selection = SelectedItems;
					if ((selection.Count != 1) || (!(selection[0] is CTCommand))) doSend = false;
					
					base.WndProc (ref m);

					if (doSend) Send();
					return;
				case WM_MESSAGE.WM_LBUTTONDOWN:
					if (Columns.Count < 1)
					{
						break;
					}
					// The low 16 bits of LParam hold x and the high 16 bits hold y. For example,
					// 0x00320064 gives x = 100 and y = 50.
					ushort lower = (ushort)((int)m.LParam & 0xFFFF);
					ushort upper = (ushort)(((int)m.LParam & 0xffff0000) >> 16);

					Point p = new Point (lower, upper);

					LVHITTESTINFO lParam;
					lParam = new LVHITTESTINFO ();
					lParam.pt = new POINTAPI (lower, upper);
					int i = SendMessage (Handle, HITTEST, 0, ref lParam);
					// Acts only when the hit test found a row, the point is on the item, and x
					// lies inside the name column after subtracting the horizontal scroll position
					// and one pixel.
					if ((i != -1) && (lower < (Columns[0].Width - GetScrollPos() -1)) && ((lParam.flags & LVHITTESTINFO.FLAGS.LVHT_ONITEM) != 0))
					{
						TreeListViewItem item = (TreeListViewItem)VisibleItems[i];

						int labelLeft = GetItemRect (i, ItemBoundsPortion.Label).Left;

						if (ShowPlusMinus && item.DrawPlus)
						{
							Rectangle plusMinusRect = GetPlusMinusRect (item);

							// Clicks on the plus/minus box go to the base handling so expanding
							// and collapsing still work.
							if (plusMinusRect.Contains (new Point (lower,upper)))
							{
								break;
							}
							labelLeft = Math.Max (labelLeft, plusMinusRect.Right);
						}

						//mouse down is on the text itself
						lower = (ushort)(labelLeft + 1);
						// The click is moved to just right of the label's left edge, so a click in
						// the indentation or blank part of the name column acts like a click on
						// the label. Example: with labelLeft 40, LParam becomes 41 | (y << 16).
						m.LParam = (IntPtr)((int)lower | (upper << 16));

						if (this.Focused == false) this.Focus();

						// A true result means the click was already handled, so no selection
						// change follows.
						if (OnLButtonDown (p)) return;

						// With Shift or Ctrl held, the list view's own range or added selection is used;
						// otherwise the item is selected alone and a possible drag is started.
						if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) != 0)		// shift or ctrl was down
						{
							InvokeTreeListViewWndProc (ref m);
						}
						else
						{
							SingleSelect (i);
							dragDrop.MouseDown (this, new MouseEventArgs (MouseButtons.Left, 1, p.X, p.Y, 0));
						}
						return;
					}
					break;
			}

			base.WndProc (ref m);
		}

		protected override void OnSelectedIndexChanged (EventArgs e)
		{
			UpdatePropertyEditor();
			base.OnSelectedIndexChanged (e);
		}

		protected override void OnMouseDown (MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// Remembers whether this press was the right button, for OnMouseUp.
			rDown = (e.Button == MouseButtons.Right);
		}

		protected override void OnMouseUp (MouseEventArgs e)
		{
			base.OnMouseUp (e);

			bool right = rDown;
			rDown = false;

			// The menu is rebuilt on every right click. Each item's Tag is a key of UpdateUI, so
			// its enabled and checked state comes from the same switch as the main menus.
			if ((e.Button == MouseButtons.Right)&&(right))
			{
				ToolStripMenuItem editcut = new ToolStripMenuItem (RM.GetString("menu.edit.cut"), null, new EventHandler (this.OnEditCut));
				editcut.Tag = "C&ut";
				editcut.Image = global::SysaTix.Properties.Resources.cut;

				ToolStripMenuItem editcopy = new ToolStripMenuItem (RM.GetString("menu.edit.copy"), null, new EventHandler (this.OnEditCopy));
				editcopy.Tag = "&Copy";
				editcopy.Image = global::SysaTix.Properties.Resources.copy;

				ToolStripMenuItem editpaste = new ToolStripMenuItem (RM.GetString("menu.edit.paste"), null, new EventHandler (this.OnEditPaste));
				editpaste.Tag = "&Paste";
				editpaste.Image = global::SysaTix.Properties.Resources.Paste;

				ContextMenuStrip menu = new ContextMenuStrip();
				menu.Items.AddRange (new ToolStripMenuItem[] {editcut, editcopy, editpaste});

				bool bSep = false;
				if (this.ItemsHaveSend)
				{
					bSep = true;
					menu.Items.Add (new ToolStripSeparator());

					ToolStripMenuItem send = new ToolStripMenuItem (RM.GetString ("menu.send"), null, new EventHandler (this.OnSendItems));
					send.Tag = "Send";
					send.Image = MainFrame.Images.Images[ (int)Images.Send ];
					menu.Items.Add (send);
				}

				if (this.ItemsHaveStop)
				{
					// Adds the separator only when the Send block did not already add one.
					if (!bSep) menu.Items.Add (new ToolStripSeparator());

					ToolStripMenuItem stop = new ToolStripMenuItem (RM.GetString ("menu.stop"), null, new EventHandler (this.OnStopItems));
					stop.Tag = "Stop";
					menu.Items.Add (stop);
				}

				// Separators are not ToolStripMenuItem and are skipped by the cast.
				foreach (ToolStripItem i in menu.Items)
				{
					ToolStripMenuItem x = i as ToolStripMenuItem;
					if (x == null) continue;

					UI.Status status = UpdateUI ((string)x.Tag);

					x.Enabled = ((status & UI.Status.Enabled) == UI.Status.Enabled);
					x.Checked = ((status & UI.Status.Checked) == UI.Status.Checked);
				}

				menu.Show (PointToScreen (new Point (e.X, e.Y)));
			}
		}

		private void OnEditCut (object sender, System.EventArgs e)
		{
			EditCut();
		}

		private void OnEditCopy (object sender, System.EventArgs e)
		{
			EditCopy();
		}

		private void OnEditPaste (object sender, System.EventArgs e)
		{
			EditPaste();
		}

		private void OnSendItems (object sender, System.EventArgs e)
		{
			this.Send (true);
		}

		private void OnStopItems (object sender, System.EventArgs e)
		{
			Stop();
		}
		#endregion

		#region IDocument implementation

		public string FileName
		{
			get { return fileName; }
		}
		public string SaveFilter
		{
			get { return RM.GetString ("saveFilter.cmdTree"); }
		}

		/// <summary>
		/// Set by UpdatePropertyEditor and cleared by UpdatePropertyGrid, so several selection
		/// changes lead to one property refresh.
		/// </summary>
		bool bUpdateProperties = false;

		private string fileName = string.Empty;
		private bool modified = false;
		public bool Modified
		{
			get { return modified; }
			set { SetModified (value); }
		}
		public event EventHandler ModifiedChanged;
		/// <summary>
		/// Raises ModifiedChanged only when the value really changes.
		/// </summary>
		private void SetModified (bool modified)
		{
			if (this.modified == modified) return;

			this.modified = modified;

			RaiseModifiedChanged();
		}
		private void RaiseModifiedChanged()
		{
			if (ModifiedChanged != null) ModifiedChanged (this, new EventArgs());
		}

		/// <summary>
		/// Reads an optional "ccd" wrapper and the root folder, then loops over the following
		/// sibling elements. A fileinfo element is read along with its fileinfohistory children, a
		/// persistent-data section is handed to its owner, and any other node is skipped. Any
		/// exception shows a message and returns false, and fileName is left unchanged. The finally
		/// block guarantees fileInfo is never null afterwards.
		/// </summary>
		public bool Load (string fileName)
		{
			XmlTextReader xmlReader = null;

			try
			{
				xmlReader = new XmlTextReader (fileName);
				// A null resolver keeps the reader from fetching external resources the XML refers
				// to.
				xmlReader.XmlResolver = null;
				xmlReader.WhitespaceHandling = WhitespaceHandling.None;
				xmlReader.MoveToContent();

                //for backwards compatibility
                if (xmlReader.Name == "ccd") xmlReader.ReadStartElement("ccd");

                CANRootFolder.Serialize(xmlReader);
				xmlReader.Read();

                // The root keeps the name "root" whatever name the file held.
                CANRootFolder.Name = "root";

                while (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "fileinfo")
                    {
                        // isEmpty is true when the fileinfo element has content, and only then is
                        // its end tag consumed after the history items.
                        bool isEmpty = !xmlReader.IsEmptyElement;
                        fileInfo = new XmlFileInfo(xmlReader);
                        xmlReader.Read();

                        while (xmlReader.Name == "fileinfohistory")
                        {
                            fileInfo.History.Add(new XmlHistoryItem(xmlReader));
                            xmlReader.Read();
                        }

                        if (isEmpty)
                        {
                            xmlReader.ReadEndElement();
                        }

                        fileInfo.CheckVersion(ApplicationSettings.Settings.Instance.CcdFormatVersion);
                    }

                    // After a fileinfo element has been read, the same pass still looks up a
                    // persistent-data owner for whatever element the reader now sits on.
                    IHavePersistantData data;
                    if ((data = PersistData.FirstOrDefault(p => p.GetSectionName() == xmlReader.Name)) != null)
                    {
                        data.Serialize(xmlReader);
                    }
                    else
                    {
                        // Unknown nodes are passed over one Read at a time, so the loop keeps
                        // moving.
                        xmlReader.Read();
                    }
                }
			}
			catch (System.Exception e)
			{
				MessageBox.Show (string.Format (RM.GetString ("mb.errorReadingFile"), fileName, e.Message), "Error reading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				if (xmlReader != null) xmlReader.Close();

                if (fileInfo == null)
                {
                    fileInfo = new XmlFileInfo();
                }
			}

			this.fileName = fileName;
			Modified = false;
		
			return true;
		
		}
		/// <summary>
		/// The new path is stored before writing, so FileName reflects it even when writing fails.
		/// The element order written here is the order Load expects.
		/// </summary>
		public bool Save (string fileName)
		{
			this.fileName = fileName;

			XmlTextWriter xmlWriter = null;

			try
			{
				xmlWriter = new XmlTextWriter (fileName, Encoding.UTF8);
				xmlWriter.Formatting = Formatting.Indented;
				// Writes the XML declaration with standalone="yes".
				xmlWriter.WriteStartDocument (true);
				xmlWriter.WriteStartElement ("ccd");
				xmlWriter.WriteAttributeString ("version", "1.0");

				CANRootFolder.Serialize(xmlWriter);

                fileInfo.Write(xmlWriter, ApplicationSettings.Settings.Instance.CcdFormatVersion);

                foreach (IHavePersistantData p in PersistData)
                {
                    p.Serialize(xmlWriter);
                }

				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndDocument();
			}
			catch (System.Exception e)
			{
				MessageBox.Show (string.Format (RM.GetString ("mb.errorWritingFile"), fileName, e.Message), "Error writing file", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			finally
			{
				if (xmlWriter != null) xmlWriter.Close();
			}

			Modified = false;

			return true;
		}
		public void ShowError (int line, int column, string message) {}

		/// <summary>
		/// Keys are menu item tags, accelerator ampersands included. Any unknown key is Disabled.
		/// Example: "&amp;Paste" is enabled only while the clipboard yields a CANBaseCollection.
		/// </summary>
		public UI.Status UpdateUI (string UIElement)
		{
			switch (UIElement)
			{
				case "&Save":
					return Modified ? UI.Status.Enabled : UI.Status.Disabled;
				case "New Folder":
				case "New Item":
				case "Delete Item":
				case "P&roperties":
				case "Save All":
					return UI.Status.Enabled;
				case "C&ut":
				case "&Copy":
					if (dragDrop.SelectionValid (SelectedItems)) return UI.Status.Enabled; else return UI.Status.Disabled;
				case "&Paste":
					return (GetClipboardData() != null) ? UI.Status.Enabled : UI.Status.Disabled;
				case "Undo":
					return (commandProcessor.UndoStack.Length != 0) ? UI.Status.Enabled : UI.Status.Disabled;
				case "Redo":
					return (commandProcessor.RedoStack.Length != 0) ? UI.Status.Enabled : UI.Status.Disabled;
				case "Send":
					return (this.ItemsHaveSend) ? UI.Status.Enabled : UI.Status.Disabled;
				case "Stop":
					return (this.ItemsHaveStop) ? UI.Status.Enabled : UI.Status.Disabled;
                case "New Symbol":
                    return UI.Status.Enabled;
				default:
					return UI.Status.Disabled;
			}
		}


		#region clipboard and drag&drop
		public void EditCut()
		{
			if (!dragDrop.SelectionValid (SelectedItems)) return;

			CANBaseCollection items = dragDrop.GetDragItems (SelectedItems);

			if (items == null) return;

			// The cut items are placed on the clipboard before they are deleted; unlike copy, the
			// data is not kept after the application exits. The data object holds them under their
			// type's name (Mono's clipboard takes no other objects).
			Clipboard.SetDataObject (new DataObject (items));

			// The delete goes through the undo stack, so a cut can be undone while the clipboard
			// keeps the items.
			Delete (items);
		}
		public void EditCopy()
		{
			if (!dragDrop.SelectionValid (SelectedItems)) return;

			CANBaseCollection items = dragDrop.GetDragItems (SelectedItems);

			if (items == null) return;

			Clipboard.SetDataObject (new DataObject (items), true);
		}
		/// <summary>
		/// Returns the clipboard's CANBaseCollection, or null when there is none or reading fails.
		/// FixOwner is called on every folder so the nested items' Owner links point at the folder
		/// that holds them.
		/// </summary>
		private CANBaseCollection GetClipboardData()
		{
			try
			{
				IDataObject data = Clipboard.GetDataObject();
				if (data == null) return null;

				if (!data.GetDataPresent (typeof (CANBaseCollection))) return null;

				CANBaseCollection canBases = (CANBaseCollection)data.GetData (typeof (CANBaseCollection));
				foreach (ICANBase i in canBases)
				{
					if (i is CANFolder) ((CANFolder)i).Items.FixOwner();
				}
				return canBases;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Pastes into the focused row's parent folder, or the root for a top-level row, right
		/// after the focused row. With no focused row, items go at the end of the root. Example:
		/// with the focused row at index 2 in a folder of 5 items, the items go before item 3.
		/// Every item uses the same before item, so the clipboard order is kept.
		/// </summary>
		public void EditPaste()
		{
			CANBaseCollection canBases = GetClipboardData();
			if (canBases == null) return;

			CANFolder destinationFolder = null;
			ICANBase beforeCommand = null;

			if (FocusedItem != null)
			{
				TreeListViewItem tieFocused = (TreeListViewItem)FocusedItem;
				int focusedIndex = -1;

				if (tieFocused.Parent != null)
				{
					// A row with a parent is cast to CTFolder, because only folder rows hold child
					// rows here.
					CTFolder parent = (CTFolder)tieFocused.Parent;
					destinationFolder = parent.canFolder;
					focusedIndex = parent.TreeItem.Items.GetIndexOf (tieFocused);
				}
				else
				{
					destinationFolder = CANRootFolder;
					focusedIndex = Items.GetIndexOf(tieFocused);
				}

				if (destinationFolder.Items.Count > (focusedIndex+1)) beforeCommand = destinationFolder.Items[focusedIndex + 1];
				else beforeCommand = null;
			}
			else
			{
				destinationFolder = CANRootFolder;
				beforeCommand = null;
			}

			CANOpenTreeCompoundCommand command = new CANOpenTreeCompoundCommand (string.Format (RM.GetString ("command.pasteItems"), canBases.Count));
			foreach (ICANBase canBase in canBases)
			{
				// Each item gets PostSerialize with this tree before its insert command is built,
				// as in Delete.
				canBase.PostSerialize (this, this);
				command.Add (CreateInsertCANBaseCommand (canBase, destinationFolder, beforeCommand));
			}

			Do (command);

			SetModified (true);

			// After the paste only the pasted rows are selected. The loop stops at the first item
			// whose row cannot be found.
			RemoveSelection();
			foreach (ICANBase cb in canBases) 
			{
				ICTBase cti = Find (cb);
				if (cti == null)
				{
					System.Diagnostics.Debug.WriteLine ("CommandTree::CANRoot_OnNewCommand ... Hmmm, il manque un tie.");
					return;
				}
				cti.TreeItem.Selected = true;
				cti.TreeItem.Focused = true;
			}
		}
		#endregion


		#endregion

		/// <summary>
		/// Unselects every row.
		/// </summary>
		private void RemoveSelection()
		{
			((ListView)this).SelectedItems.Clear();
		}

		#region Entry point
		/// <summary>
		/// Sets the refresh flag, then refreshes on the control's own thread, through BeginInvoke
		/// when called from another thread.
		/// </summary>
		public void UpdatePropertyEditor()
		{
			bUpdateProperties = true;

			ISynchronizeInvoke si = this;
			if (si != null && si.InvokeRequired) 
			{
				si.BeginInvoke (new Action (() =>
				{
					UpdatePropertyGrid();
				}), null);
			}
			else 
			{
				UpdatePropertyGrid();
			}
		}
		#endregion

		#region IDocument implementation
		public ControlsBase.DocumentType Type
		{
			get { return ControlsBase.DocumentType.CAN; }
		}

		public CanComm.ICanInterface CanInterface
		{
			get { return canInterface.Active; }
		}
		#endregion

		#region INodeNumberProvider implementation
		public delegate void FolderDelegate (CANFolder folder);
		public delegate void ItemDelegate (CANCommand command);

		/// <summary>
		/// Node number used by commands whose COB-ID node is automatic. Setting it updates those
		/// COB-IDs in every row, recursing through folders.
		/// </summary>
		private int preferedNode = 1;
		public int NodeNumber
		{
			get { return preferedNode; }
			set
			{
				preferedNode = value;

				//update all cobid's
				foreach (ICTBase ctTie in Items)
				{
					if (ctTie is CTFolder) UpdateAutoNodeCOBID ((CTFolder)ctTie);
					else if (ctTie is CTCommand)
					{
						if (((CTCommand)ctTie).canCommand.cobID.IsNodeAuto) ((CTCommand)ctTie).UpdateCOBID();
					}
				}

				UpdatePropertyEditor();
			}
		}

		private void UpdateAutoNodeCOBID (CTFolder folder)
		{
			foreach (ICTBase ctTie in folder.TreeItem.Items)
			{
				if (ctTie is CTFolder) UpdateAutoNodeCOBID ((CTFolder)ctTie);
				else if (ctTie is CTCommand)
				{
					if (((CTCommand)ctTie).canCommand.cobID.IsNodeAuto) ((CTCommand)ctTie).UpdateCOBID();
				}
			}
		}

		public string GetVersatileMenuText ()
		{
			return RM.GetString ("menu.commands");
		}

		/// <summary>
		/// Send is enabled only when the interface is active, at least one row is selected, and
		/// every selected row is a command.
		/// </summary>
		public void ExtendVersatileMenu (ToolStripMenuItem item)
		{
			ToolStripMenuItem send = new ToolStripMenuItem (RM.GetString ("menu.send"), null, new EventHandler (MainFrame.instance.OnInterfaceSend));
			send.Tag = "Send";
			send.Image = MainFrame.Images.Images[ (int)Images.Send ];
			send.Enabled = (canInterface.IsActive && (SelectedItems.Count > 0));
			foreach (object o in SelectedItems)
			{
				if (!(o is CTCommand))
				{
					send.Enabled = false;
					break;
				}
			}

			ToolStripMenuItem changeNodeNr = new ToolStripMenuItem (RM.GetString ("menu.commands.changeNodeNumbers"), null, new EventHandler (OnChangeNodeNr));

			item.DropDownItems.AddRange (new ToolStripItem[] {send, new ToolStripSeparator(), changeNodeNr});
		}

		/// <summary>
		/// Offers the sorted set of node numbers set explicitly on commands. When the dialog is
		/// accepted with a different number, the renumbering runs as one undoable command.
		/// </summary>
		private void OnChangeNodeNr (object sender, EventArgs e)
		{
			ArrayList arr = new ArrayList();
			CollectUsedNodeNr (CANRootFolder, ref arr);

			using (ChangeNodeNumbersDlg dlg = new ChangeNodeNumbersDlg())
			{
				dlg.currentNumbers = (int[])arr.ToArray (typeof (int));
				if (dlg.ShowDialog() != DialogResult.OK) return;

				if (dlg.numberToChange == dlg.newNumber) return;

				ChangeNodeNr (CANRootFolder, dlg.numberToChange, dlg.newNumber);
			}
		}

		private void ChangeNodeNr (CANFolder folder, int oldNr, int newNr)
		{
			Do (CreateChangeNodeNrCommand (folder, oldNr, newNr));
		}
		private void CollectUsedNodeNr (CANFolder folder, ref ArrayList nodeNumbers)
		{
			foreach (ICANBase o in folder.Items)
			{
				if (o.castCANFolder() != null)
				{
					CollectUsedNodeNr (o.castCANFolder(), ref nodeNumbers);
				}
				else
				{
					CANCommand c = o as CANCommand;

					if (c == null)
					{
						continue;
					}
					if (c.cobID.IsNodeAuto)
					{
						continue;
					}

					// Keeps the list sorted and free of duplicates. Example: for [1, 5] and node
					// 3, BinarySearch returns ~1, so 3 is inserted at index 1, giving [1, 3, 5]. A
					// node already present gives a result of 0 or more and is skipped.
					int result = nodeNumbers.BinarySearch (c.cobID.Node);

					if (result < 0) nodeNumbers.Insert (~result, c.cobID.Node);
				}
			}
		}
		#endregion

		#region Drag&Drop
		public void OnBeginDragDrop (DataObject dataObject)
		{
			// Stops the double-click timer once a drag has started.
			StopDblClkTimer();
		}
		#endregion
		
		#region ICanOpenTreeEvents implementation
		/// <summary>
		/// Model change notifications all mark the document modified. Raising ModifiedChanged only
		/// on a real change keeps repeated calls cheap.
		/// </summary>
		public void	canCommand_CobIdChanged (CANCommand command)		
		{
			this.Modified = true;
		}
		public void	canCommand_CycleTimeChanged (CANCommand command) 
		{
			this.Modified = true;
		}
		public void	canCommand_DataChanged (CANCommand command)
		{
			this.Modified = true;
		}
		public void	canCommand_DLCChanged (CANCommand command)
		{
			this.Modified = true;
		}
		public void	canCommand_NameChanged (CANCommand command)
		{
			this.Modified = true;
		}
		public void	canCommand_TypeChanged (CANCommand command)
		{
			this.Modified = true;
		}
		public void	canCommand_SendActionChanged (CANCommand command)
		{
			this.Modified = true;
		}

		public void	canFolder_ItemAdded (CANFolder folder, ICANBase item)
		{
			this.Modified = true;
		}
		public void	canFolder_ItemRemoved (CANFolder folder, ICANBase item)
		{
			this.Modified = true;
		}
		public void	canFolder_NameChanged (CANFolder folder, ICANBase item)
		{
			this.Modified = true;
		}

        public void Symbol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Modified = true;
        }
        #endregion

        #region IUpdateable implementation
        private void Application_Idle (object sender, System.EventArgs e)
		{
			// While hidden, the flag stays set, so the refresh happens on the first idle after the
			// tree becomes visible.
			if (this.Visible == false)
			{
				return;
			}

			UpdatePropertyGrid();
		}

		/// <summary>
		/// The flag is cleared before the focus check, so a refresh requested while the tree is
		/// unfocused is dropped. An empty selection clears the editor, and exceptions are
		/// swallowed.
		/// </summary>
		private void UpdatePropertyGrid ()
		{
			if (bUpdateProperties == false) return;

			bUpdateProperties = false;

			if (this.Focused == false) return;

			try
			{
				SelectedTreeListViewItemCollection items = SelectedItems;
				int count = items.Count;
				if (count == 0)
				{
					PropertyEditor.SelectProperties (null);
					return;
				}

				ControlsBase.CanPropertyBag[] ctls = new ControlsBase.CanPropertyBag[count];
				// Each selected row must implement IHaveProperties. A row that does not makes the
				// cast throw, and the refresh is silently skipped.
				for (int i=0; i<count; i++) ctls[i] = ((ControlsBase.IHaveProperties)items[i]).Property;

				PropertyEditor.SelectProperties (ctls);
			}
			catch (System.Exception) {}
		}

		#endregion

		#region Undo/redo
		private CommandProcessor commandProcessor = new CommandProcessor();

		public ICommand[] UndoStack
		{
			get { return commandProcessor.UndoStack; }
		}
		public ICommand[] RedoStack
		{
			get { return commandProcessor.RedoStack; }
		}

		/// <summary>
		/// Does not mark the document modified. Callers such as HandleNewItem, Delete and EditPaste
		/// do that after Do.
		/// </summary>
		public bool Do(ICommand command)
		{
			return commandProcessor.Do (command);
		}
		/// <summary>
		/// Marks the document modified after any undo, then selects the row of the most recent
		/// undone command that names a folder or command.
		/// </summary>
		public ICommand[] Undo (int commands)
		{
			ICommand[] commandsDone = commandProcessor.Undo (commands);

			SetModified (true);
			SetSelectionToModified (commandsDone);

			return commandsDone;
		}
		public ICommand[] Redo (int commands)
		{
			ICommand[] commandsDone = commandProcessor.Redo (commands);

			SetModified (true);
			SetSelectionToModified (commandsDone);

			return commandsDone;
		}
		/// <summary>
		/// Walks from the last command to the first and selects the first folder or command still
		/// found in the tree. Commands whose target is missing are passed over.
		/// </summary>
		private void SetSelectionToModified (ICommand[] commands)
		{
			for (int i=commands.Length-1; i>=0; i--)
			{
				if (!(commands[i] is ICANOpenTreeCommand)) continue;

				ICANOpenTreeCommand treeCommand = (ICANOpenTreeCommand)commands[i];

				if (treeCommand.SelectFolder != null)
				{
					ICTBase tie = Find (treeCommand.SelectFolder);
					if (tie == null) continue;
					SingleSelect (tie.TreeItem.Index);
					return;
				}
				if (treeCommand.SelectCommand != null)
				{
					ICTBase tie = Find (treeCommand.SelectCommand);
					if (tie == null) continue;
					SingleSelect (tie.TreeItem.Index);
					return;
				}
			}
		}
		/// <summary>
		/// Do records the owner and the next sibling, so Undo can put the item back before that
		/// sibling, or at the end when there was none. Example: in [a, b, c], deleting b records c,
		/// and Undo inserts b at IndexOf(c) = 1, restoring [a, b, c].
		/// </summary>
		private class DeleteCANBaseCommand : ICommand, ICANOpenTreeCommand
		{
			private CommandTree CommandTree;
			private ICANBase canBase;

			private CANFolder into;
			private ICANBase canBefore;

			public DeleteCANBaseCommand (CommandTree commandTree, ICANBase canBase)
			{
				this.CommandTree = commandTree;
				this.canBase = canBase;
			}

			public bool Reversible { get { return true; } }
			public string Name { get { return RM.GetString ("menu.deleteCategory") + canBase.Name; } }
			public bool Do ()
			{
				into = canBase.Owner;
				int indexOfBefore = into.Items.IndexOf (canBase);

				if ((indexOfBefore + 1) >= into.Items.Count) canBefore = null;
				else canBefore = into.Items[indexOfBefore + 1];

				canBase.Remove();

				done = true;

				return true;
			}
			public bool Undo ()
			{
				int i;

				if (canBefore != null) i = into.Items.IndexOf (canBefore);
				else i = into.Items.Count;

				into.Items.Insert (i, canBase);

				done = false;

				return true;
			}

			bool done = false;

			/// <summary>
			/// Names the item only after an undo (done is false), so undoing a delete selects the
			/// restored item, and redoing selects nothing.
			/// </summary>
			public CANCommand SelectCommand
			{
				get
				{
					if ((!done)&&(canBase is CANCommand)) return (CANCommand)canBase;
					else return null;
				}
			}
			public CANFolder SelectFolder
			{
				get
				{
					if ((!done) && (canBase is CANFolder)) return (CANFolder)canBase;
					else return null;
				}
			}
		}

		/// <summary>
		/// Do wraps the item in a one-element collection for the folder's Insert, and Undo removes
		/// the item from its owner again.
		/// </summary>
		private class InsertCANBaseCommand : ICommand
		{
			private ICANBase insert;
			private CANFolder into;
			private ICANBase before;
			public InsertCANBaseCommand (ICANBase insert, CANFolder into, ICANBase before)
			{
				this.insert = insert;
				this.into = into;
				this.before = before;
			}
			public bool Reversible { get { return true; } }
			public string Name { get { return string.Format (RM.GetString ("command.insert"), insert.Name); } }
			public bool Do ()
			{
				CANBaseCollection inserted = new CANBaseCollection();
				inserted.Add (insert);
				into.Insert (inserted, before);
				return true;
			}
			public bool Undo ()
			{
				insert.Remove();
				return true;
			}
		}

		private class ChangeNodeNrCommand : ICommand
		{
			private CANCommand canCommand;
			private int oldNode;
			private int newNode;
			/// <summary>
			/// The old node is read when the command is built, so Undo restores the value from
			/// before the first Do.
			/// </summary>
			public ChangeNodeNrCommand (CANCommand canCommand, int newNode)
			{
				this.canCommand = canCommand;
				this.newNode = newNode;
				this.oldNode = canCommand.cobID.Node;
			}
			public bool Reversible { get { return true; } }
			public string Name { get { return string.Format (RM.GetString ("command.changedNodeNo"), oldNode, newNode, canCommand.Name); } }
			public bool Do ()
			{
				canCommand.cobID.Node = newNode;
				return true;
			}
			public bool Undo ()
			{
				canCommand.cobID.Node = oldNode;
				return true;
			}
		}

		public ICommand CreateDeleteCANBaseCommand (ICANBase canBase)
		{
			return new CommandTree.DeleteCANBaseCommand (this, canBase);
		}

		public ICommand CreateInsertCANBaseCommand (ICANBase insert, CANFolder into, ICANBase before)
		{
			return new CommandTree.InsertCANBaseCommand (insert, into, before);
		}
		/// <summary>
		/// Builds a compound command that recurses into subfolders as nested compounds. Only
		/// commands whose node equals oldNr get a change.
		/// </summary>
		public ICommand CreateChangeNodeNrCommand (CANFolder folder, int oldNr, int newNr)
		{
			CompoundCommand command = new CompoundCommand (string.Format (RM.GetString ("command.changeNode"), oldNr, newNr));

			foreach (ICANBase o in folder.Items)
			{
				if (o.castCANFolder() != null)
				{
					command.Add (CreateChangeNodeNrCommand (o.castCANFolder(), oldNr, newNr));
				}
				else
				{
					// Symbols have no node; commands whose node follows the preferred node number
					// are left out, as in CollectUsedNodeNr.
					CANCommand c = o as CANCommand;
					if (c == null || c.cobID.IsNodeAuto) continue;
					if (c.cobID.Node == oldNr) command.Add (new ChangeNodeNrCommand (c, newNr));
				}
			}
			return command;
		}
		#endregion


		private void FilterManager_Modified (object sender, System.EventArgs e)
		{
			this.Modified = true;
		}

		/// <summary>
		/// Focuses the last top-level row, so the new command lands after it, or inside it when it
		/// is a folder. Then the in-place editor opens on the new row.
		/// </summary>
		private void CreateEntry_DblClick (object o, EventArgs e)
		{
			if (Items.Count > 0)
			{
				Items[Items.Count - 1].Focused = true;
			}

			OnNewCommand (o, e); 
			OpenEditBox();
		}
    }
}
