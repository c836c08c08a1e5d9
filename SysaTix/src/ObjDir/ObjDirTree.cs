/*
 * Presents an object directory as an editable tree list and acts as a document that is loaded and
 * saved through EdsReader and EdsWriter. Assigning ObjectDirectory rebuilds six root rows and
 * subscribes to the directory's object collection. The root rows are file, device and dummy-usage
 * info, then the communication, manufacturer and device segments. Every object insert or delete,
 * whether from paste, import, the New command or undo, therefore reaches the tree through
 * ItemAdded and ItemRemoved rather than through direct row edits. Edits are wrapped in reversible
 * command objects run by the command processor, and ItemFactory hooks each entry's change event so
 * that any edit sets Modified. The same rows also drive SDO reads and writes to a CAN node on
 * worker threads, the import of dropped CODB entries, and curve channels derived from PDO mapping
 * objects.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Linq;
using Tools;
using ControlsBase;
using static ControlsBase.UI;
using System.Text;
using CanComm;
using System.Collections;
using Command;
using Eds.ObjDir;
using SysaTix.LogWindow;
using BraveNex.TreeListInplaceEdit;
using System.IO;
using SysaTix.CODB;
using Eds.CODB;
using ApplicationSettings;
using System.Threading;
using CanAccess;
using DataType = Tools.EndianHelpers.DataType;

namespace SysaTix.ObjDir
{
	/// <summary>
	/// Besides the tree, the class answers IDocument calls (load, save, modified state, menu status
	/// through UpdateUI), exposes the SDO settings and CAN interface for IUseCanInterface, and
	/// accepts CODB entries through Import.
	/// </summary>
	public class ObjDirTree : EditableTree, IDocument, CanOpenProtocol.IUseCanInterface, IImportCODBEntry
	{
		/// <summary>
		/// Changed only through the ObjectDirectory property, which moves the collection event
		/// subscriptions from the old directory to the new one.
		/// </summary>
		private Eds.ObjDir.ObjectDirectory objectDirectory = null;
		private ICommandProcessor cp;
		private ICommandProcessor CP {get {return cp;} }
		private ItemFactory factory;
		public ItemFactory Factory {get {return factory;} }
		private IPropertyEditor propertyEditor;
		private IMessageWindow messageWindow;
		/// <summary>
		/// Pending-update flag for the property grid. It is set by selection changes and by
		/// UpdatePropertyEditor and consumed by UpdatePropertyGrid, which clears it even when it
		/// then returns early because the tree lacks focus.
		/// </summary>
		private bool bUpdateProperties = false;
		private CanComm.ActiveCanInterface canInterface;
		/// <summary>
		/// Handed to EdsWriter on every Save; it stays null until the Codb setter is called.
		/// </summary>
		private Eds.CODB.Codb codb = null;

		/// <summary>
		/// Pairs an imported subindex with the object it goes into, so Import can find and select
		/// the new row after the command has run.
		/// </summary>
		private struct ImportedSubindex
		{
			public Eds.ObjDir.ObjectInfo objectInfo;
			public Eds.ObjDir.SubindexInfo subindexInfo;
			public ImportedSubindex(Eds.ObjDir.ObjectInfo objectInfo, Eds.ObjDir.SubindexInfo subindexInfo)
			{
				this.objectInfo = objectInfo;
				this.subindexInfo = subindexInfo;
			}
		}

		/// <summary>
		/// No in-place edit control is supplied; values are changed in the property editor that
		/// UpdatePropertyGrid fills.
		/// </summary>
		public override ITreeEditControlFactory EditControlFactory {get {return null;} }

		/// <summary>
		/// Raises ModifiedChanged only when the flag actually flips, so repeated Modified = true
		/// calls from the change callbacks fire the event once.
		/// </summary>
		private void SetModified(bool modified)
		{
			if (this.modified == modified) return;

			this.modified = modified;
			RaiseModifiedChanged();
		}

		private void RaiseModifiedChanged()
		{
			if (ModifiedChanged != null) ModifiedChanged(this, new EventArgs());
		}

		public ManufacturerSegmentItem ManufacturerSegmentItem {get {return manufacturerItem;} }
		public DeviceSegmentItem DeviceSegmentItem {get {return deviceItem;} }

		/// <summary>
		/// The directory itself is not set here; rows appear only when ObjectDirectory is assigned
		/// or Load runs. Afterwards two mouse-release paths exist: this MouseUp subscription for
		/// automatic SDO reads, and the OnMouseUp override for the context menu.
		/// </summary>
		public ObjDirTree(ICommandProcessor cp, IPropertyEditor propertyEditor, IMessageWindow messageWindow, ActiveCanInterface canInterface, CurveWindow curveWindow)
		{
			this.cp = cp;
			this.factory = new ItemFactory(this);
			this.propertyEditor = propertyEditor;
			this.messageWindow = messageWindow;
			this.canInterface = canInterface;
			this.CurveWindow = curveWindow;

			DragOver += new DragEventHandler(ObjDirTree_DragOver);
			DragDrop += new DragEventHandler(ObjDirTree_DragDrop);
			// Application.Idle is a static event, so it keeps this control referenced until
			// Dispose removes the handler.
			Application.Idle += new EventHandler(Application_Idle);
			helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
			helpProvider1.SetHelpKeyword(this, "edseditor.html");
			helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
			MouseUp += new MouseEventHandler(ObjDirTree_MouseUp);
		}

		/// <summary>
		/// Guards Dispose so the cleanup runs once even when Dispose is called repeatedly.
		/// </summary>
		private bool disposed = false;
		private HelpProvider helpProvider1 = new HelpProvider();
		/// <summary>
		/// Holds the node number and block-transfer options for SDO access; ShowSdoConfigDlg edits
		/// this instance through its dialog.
		/// </summary>
		private SDOConfig sdoConfig = new SDOConfig();
		/// <summary>
		/// Recreated by Load, and by OnMouseMove whenever the hovered comment changes.
		/// </summary>
		private ToolTip multilineCommentToolTip = new ToolTip();

		private global::SysaTix.LogWindow.CurveWindow CurveWindow { get; set; }

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				// Going through the property detaches the collection handlers; with null, the
				// setter returns before clearing or rebuilding any rows.
				ObjectDirectory = null;

				DragOver -= new DragEventHandler(ObjDirTree_DragOver);
				DragDrop -= new DragEventHandler(ObjDirTree_DragDrop);
				Application.Idle -= new EventHandler(Application_Idle);

				disposed = true;
			}

			base.Dispose(disposing);
		}

		private delegate void DelegateEnableDrops(bool enable);

		/// <summary>
		/// AllowDrop must be set on the control's own thread. Calls from other threads are
		/// marshalled with Invoke, which blocks the caller until the UI thread has applied the
		/// value.
		/// </summary>
		public void EnableDrops(bool enable)
		{
			if(this.InvokeRequired)
			{
				DelegateEnableDrops delegateEnableDrops = new DelegateEnableDrops(EnableDrops);
				this.Invoke(delegateEnableDrops, new object[] {enable});
			}
			else
			{
				InvokeEnableDrops(enable);
			}
		}

		private void InvokeEnableDrops(bool enable)
		{
			AllowDrop = enable;
		}

		/// <summary>
		/// Each assignment, even of the same directory, unhooks the old collection, hooks the new
		/// one and rebuilds all rows through Clear and Init. Assigning null only detaches: the rows
		/// already shown stay in place.
		/// </summary>
		public Eds.ObjDir.ObjectDirectory ObjectDirectory
		{
			get { return objectDirectory; }
			set
			{
				if (objectDirectory != null)
				{
					// remove "callbacks"
					objectDirectory.Objects.ItemAdded -= new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemAdded);
					objectDirectory.Objects.ItemRemoved -= new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemRemoved);
					objectDirectory.Objects.ItemsCleared -= new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemsCleared);
				}

				objectDirectory = value;

				if (objectDirectory == null) return;

				// "Callbacks"
				objectDirectory.Objects.ItemAdded += new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemAdded);
				objectDirectory.Objects.ItemRemoved += new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemRemoved);
				objectDirectory.Objects.ItemsCleared += new Eds.ObjDir.ObjDirInfoCollection.ObjDirDelegate(Objects_ItemsCleared);

				// Init appends columns and root rows, so the tree is emptied first.
				Clear();
				Init();
			}
		}

		/// <summary>
		/// Write-only; the value is used only when saving.
		/// </summary>
		public Eds.CODB.Codb Codb { set { codb = value; } }

		#region Initialization

		private TreeItem fileInfoItem = null, deviceInfoItem = null, dummyUsageInfoItem = null;
		private CommunicationSegmentItem communicationItem = null;
		private ManufacturerSegmentItem manufacturerItem = null;
		private DeviceSegmentItem deviceItem = null;

		public TreeItem FileInfoItem {get {return fileInfoItem;} }
		public TreeItem DeviceInfoItem {get {return deviceInfoItem;} }
		public TreeItem DummyUsageInfoItem {get {return dummyUsageInfoItem;} }
		public CommunicationSegmentItem CommunicationSegmentItem {get {return communicationItem;} }

		/// <summary>
		/// Needs a non-null ObjectDirectory, since the three info rows are built from its FileInfo,
		/// DeviceInfo and DummyUsageInfo. The three segment rows are added empty. Object rows
		/// appear under a segment once it is expanded, or later through Objects_ItemAdded while it
		/// is open.
		/// </summary>
		public void Init()
		{
			HeaderStyle = ColumnHeaderStyle.Nonclickable;

            // Column captions are localized; the name column is 350 pixels wide and the comment
            // column 300.
            ColumnHeader fileIinfoClmHead = new ColumnHeader();
            fileIinfoClmHead.Text = RM.GetString("properties.name");
            fileIinfoClmHead.Width = 350;
			Columns.Add(fileIinfoClmHead);
            fileIinfoClmHead = new ColumnHeader();
 			fileIinfoClmHead.Text = RM.GetString("properties.comment");
            fileIinfoClmHead.Width = 300;
			Columns.Add(fileIinfoClmHead);

			Name = "ObjectDirectory";
			// Rows expand only on a double-click of the item itself.
			ExpandMethod = TreeListViewExpandMethod.ItemOnlyDbleClick;
			HideSelection = false;
            
			// Factory.Create also subscribes each info object's change event, which is how edits
			// to file or device info mark the document as modified.
			Items.Add(fileInfoItem = Factory.Create(ObjectDirectory.FileInfo));
			Items.Add(deviceInfoItem = Factory.Create(ObjectDirectory.DeviceInfo));
			Items.Add(dummyUsageInfoItem = Factory.Create(ObjectDirectory.DummyUsageInfo));
			Items.Add(communicationItem = new CommunicationSegmentItem());
			Items.Add(manufacturerItem = new ManufacturerSegmentItem());
			Items.Add(deviceItem = new DeviceSegmentItem());
		}

		#endregion

		#region Idle

		/// <summary>
		/// Runs on every idle pass of the message loop. While the tree is hidden nothing is done,
		/// and UpdatePropertyGrid itself returns at once unless an update is pending.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (!Visible) return;
			UpdatePropertyGrid();
		}

		#endregion

		#region Modified-Callbacks

		/// <summary>
		/// These four handlers are attached by ItemFactory.Create. Each only sets Modified, and
		/// SetModified raises ModifiedChanged only on the first change.
		/// </summary>
		public void FileInfo_ChangedEvent(Eds.ObjDir.FileInfo sender, Eds.ObjDir.FileInfo.FileInfoEventArgs args)
		{
			// This is the Modified-Callback. We need to Mark the tree as Modified.
			Modified = true;
		}

		public void DeviceInfo_ChangedEvent(Eds.ObjDir.DeviceInfo sender, Eds.ObjDir.DeviceInfo.DeviceInfoEventArgs args)
		{
			// This is the Modified-Callback. We need to Mark the tree as Modified.
			Modified = true;
		}

		public void DummyUsageInfo_ChangedEvent(Eds.ObjDir.DummyUsageInfo sender, Eds.ObjDir.DummyUsageInfo.DummyUsageInfoEventArgs args)
		{
			// This is the Modified-Callback. We need to Mark the tree as Modified.
			Modified = true;
		}

		public void ObjectInfo_ChangedEvent(Eds.ObjDir.ObjectInfoBase sender, Eds.ObjDir.ObjectInfoBase.ObjectInfoEventArgs args)
		{
			// This is the Modified-Callback. We need to Mark the tree as Modified.
			Modified = true;
		}

		#endregion

		#region Selection

		/// <summary>
		/// Marks the grid as stale and refreshes it at once; otherwise the idle handler would pick
		/// the change up later.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			bUpdateProperties = true;
			UpdatePropertyGrid();
			base.OnSelectedIndexChanged(e);
		}

		#endregion

		#region "Find-Functions"

		// This function finds a specific ObjectItem by his ObjectID.
		// It looks first for the Comm-Item, then for the Manufacturer-Item
		// and last for the Device-Item.
		private SegmentItem GetSegmentItem(ushort objectIndex)
		{
			// The last branch has no InSection test, so any index outside the communication and
			// manufacturer ranges lands in the device segment.
			if (communicationItem.InSection(objectIndex))
				return communicationItem;
			else if (manufacturerItem.InSection(objectIndex))
				return manufacturerItem;
			else
				return deviceItem;
		}

		/// <summary>
		/// A collapsed segment is not searched. With bExpand false the caller gets null; with true
		/// the segment is expanded first so its object rows exist. Callers check for null either
		/// way.
		/// </summary>
		public ObjectItem GetObjectItem(ushort objectIndex, bool bExpand)
		{
			SegmentItem segmentItem = GetSegmentItem(objectIndex);
			if (!segmentItem.IsExpanded)
			{
				if (bExpand) segmentItem.Expand();
				else return null;
			}
			return segmentItem.GetObjectItem(objectIndex);
		}

		/// <summary>
		/// Same lookup, but the row is matched by the ObjectInfo reference instead of by index
		/// number; the segment is still chosen from its ObjectID.
		/// </summary>
		public ObjectItem GetObjectItem(Eds.ObjDir.ObjectInfo objectInfo, bool bExpand)
		{
			SegmentItem segmentItem = GetSegmentItem(objectInfo.ObjectID);
			if (!segmentItem.IsExpanded)
			{
				if (bExpand) segmentItem.Expand();
				else return null;
			}
			return segmentItem.GetObjectItem(objectInfo);
		}

		// This function checks the correct position of the subindexItem.
		// If not (item before control does not have a subindex smaller the control) remove the item and
		// add a new item at the correct position
		public SubindexItem CheckItem(SubindexItem subindexItem)
		{
			// The parent must be an ObjectItem; the cast throws for any other parent.
			ObjectItem objectItem = (ObjectItem) subindexItem.Parent;
			byte subindex = subindexItem.SubindexInfo.Subindex;
			int i = objectItem.Items.GetIndexOf(subindexItem);
			// is this item in the correct position ?
			if ((i == 0 || ((SubindexItem) objectItem.Items[i]).SubindexInfo.Subindex < subindex) &&
				(i == objectItem.Items.Count - 1 || ((SubindexItem) objectItem.Items[i]).SubindexInfo.Subindex > subindex))
				return subindexItem;
				// ok it s in the right position, nothing more to do
			else
			{
				// remove this item and create a new one on the correct position
				subindexItem.Remove();
				// The replacement row is built from the same SubindexInfo, so only the row is
				// recreated. Callers must continue with the returned item, since the one passed in
				// has been removed.
				return objectItem.CreateNewSubindexItem(subindexItem.SubindexInfo);
			}
		}

		// This function checks the correct position of the objectItem.
		// If not (item before control does not have an id smaller the control) remove the item and
		// add a new item at the correct position
		public ObjectItem CheckItem(ObjectItem objectItem, bool bExpand)
		{
			// If the row sits under a different segment than its ObjectID now maps to, for example
			// after the index was edited into another range, the position test is skipped and the
			// row is always moved.
			ushort id = objectItem.ObjectInfo.ObjectID;
			SegmentItem sectionItem = GetSegmentItem(id);
			int i = 0;
			if (sectionItem == objectItem.Parent)
			{
				i = sectionItem.Items.GetIndexOf(objectItem);
				if ((i == 0 || ((ObjectItem) sectionItem.Items[i]).ObjectInfo.ObjectID < id) &&
					(i == sectionItem.Items.Count - 1 || ((ObjectItem) sectionItem.Items[i]).ObjectInfo.ObjectID > id))
				{
					return objectItem;
				}
			}

			// remove this item and create a new one on the correct position
			objectItem.Remove();
			// When the target segment is collapsed, the old row is removed and no new one is
			// inserted here. With bExpand set, the segment is expanded and the moved object is
			// looked up among its rows instead of being inserted by CreateNewItem.
			if (!sectionItem.IsExpanded)
			{
				if (bExpand)
				{
					sectionItem.Expand();
					return sectionItem.GetObjectItem(id);
				}
				else return null;
			}

			return CreateNewItem(objectItem.ObjectInfo);
		}

		/// <summary>
		/// Finds the first row whose ObjectID is not smaller and inserts before it, which keeps
		/// each segment in ascending order. Example: with rows 0x1000, 0x1008 and 0x1018, a new
		/// 0x1010 stops the scan at i = 2, so the row goes between 0x1008 and 0x1018. An ID equal
		/// to an existing one goes before it; an ID larger than all goes at the end.
		/// </summary>
		private ObjectItem CreateNewItem(Eds.ObjDir.ObjectInfo objectInfo)
		{
			ushort id = objectInfo.ObjectID;
			SegmentItem sectionItem = GetSegmentItem(id);
			int i = 0;
			while (i < sectionItem.Items.Count && ((ObjectItem) sectionItem.Items[i]).ObjectInfo.ObjectID < id)
			{
				i++;
			}

			// The factory also subscribes the object's change event to ObjectInfo_ChangedEvent.
			ObjectItem newObjectItem = (ObjectItem) Factory.Create(objectInfo);
			sectionItem.Items.MyInsert(i, newObjectItem);
			return newObjectItem;
		}

		#endregion

		#region IDocument Members

		// Location of the file.
		private string fileName = string.Empty;
		// Modified flag.
		private bool modified = false;

		/// <summary>
		/// Raised only from SetModified, that is, only on a real change of the flag.
		/// </summary>
		public event EventHandler ModifiedChanged;

		public string FileName
		{
			get { return fileName; }
		}

		public string SaveFilter
		{
			get { return RM.GetString("saveFilterEDD"); }
		}

		public bool Modified
		{
			get { return modified; }
			set { SetModified(value); }
		}

		public DocumentType Type
		{
			get { return DocumentType.Eds; }
		}

		/// <summary>
		/// Returns false after showing an error message when reading fails; the tree then shows an
		/// empty directory.
		/// </summary>
		public bool Load(string p_filename)
		{
			bool bOTLoaded = true;

			// The reader reports through a statically set message window, so it is assigned before
			// each read.
			EdsReader.SetMessageWindow(messageWindow);
			EdsReader reader = new EdsReader(this.CP);
			try
			{
				// On a read failure an empty directory replaces the old one and no file name is
				// kept, so a later Save asks for one instead of writing over the file that failed.
				ObjectDirectory = reader.Read(p_filename);
			}
			catch (Exception e)
			{
				MessageBox.Show(string.Format(RM.GetString("mb.errRead"), p_filename, e.Message));
				ObjectDirectory = new Eds.ObjDir.ObjectDirectory(CP);
				bOTLoaded = false;
			}

			// A fresh tooltip is created after every load, using the settings from CreateTooltip.
			multilineCommentToolTip = CreateTooltip();
			fileName = bOTLoaded ? p_filename : string.Empty;
			// Both a freshly read directory and an empty replacement start out unmodified.
			SetModified(false);
			return bOTLoaded;
		}

		/// <summary>
		/// ShowAlways lets the balloon appear even when the form is not active; all delays are in
		/// milliseconds.
		/// </summary>
		private static ToolTip CreateTooltip()
		{
			var multilineCommentToolTip = new ToolTip();
			multilineCommentToolTip.ShowAlways = true;
			multilineCommentToolTip.AutoPopDelay = 30000; // 30s
			multilineCommentToolTip.InitialDelay = 1500;  // 1.5s
			multilineCommentToolTip.ReshowDelay = 500;    // 0.5s
			multilineCommentToolTip.IsBalloon = true;
			return multilineCommentToolTip;
		}

		/// <summary>
		/// The file name and modified flag change only when EdsWriter reports success. On false the
		/// document keeps its modified state and its old name.
		/// </summary>
		public bool Save(string p_filename)
		{
			if (!new EdsWriter().Write(p_filename, ObjectDirectory, codb, false)) return false;

			fileName = p_filename;
			SetModified(false);
			return true;
		}

		/// <summary>
		/// Only the first '[' and the first ']' of the message are used, and line and column are
		/// ignored. Example: "value missing in [FileInfo]" yields the keyword "[FileInfo]",
		/// brackets included, which is matched case-insensitively and selects the file-info row.
		/// "a] b[" has its ']' before its '[' and does nothing.
		/// </summary>
		public void ShowError(int line, int column, string message)
		{
			int index1 = message.IndexOf('[');
			int index2 = message.IndexOf(']');
			if (!(index1 != -1 && index2 != -1) || index2 < index1) return;
			string keyword = message.Substring(index1, index2 - index1 + 1);
			ushort objectIndex;
			byte subindex;
			// Object and subindex keywords are recognised by EdsReader; the matching rows are
			// reached by expanding their segment and object.
			if (EdsReader.IsObject(keyword, out objectIndex))
			{
				ObjectItem objectItem = GetObjectItem(objectIndex, true);
				if (objectItem == null) return;
				SingleSelect(objectItem.Index);
			}
			else if (EdsReader.IsSubindex(keyword, out objectIndex, out subindex))
			{
				ObjectItem objectItem = GetObjectItem(objectIndex, true);
				if (objectItem == null) return;
				SubindexItem subindexItem = objectItem.GetSubindexItem(subindex, true);
				if (subindexItem == null) return;
				SingleSelect(subindexItem.Index);
			}
			else if (string.Compare(keyword, "[FileInfo]", true) == 0)
				SingleSelect(FileInfoItem.Index);
			else if (string.Compare(keyword, "[DeviceInfo]", true) == 0)
				SingleSelect(DeviceInfoItem.Index);
			else return;
			// Focus is taken only when one of the branches selected a row; an unknown keyword
			// returns earlier.
			Focus();
		}

		/// <summary>
		/// The strings are the Tag values of the context-menu items built in OnMouseUp. Cut and
		/// Copy are enabled only when the selection yields copyable entries, and Paste only when
		/// the clipboard holds an entry array. The SDO entries always report enabled because
		/// OnMouseUp adds them to the menu only when a read or write is possible. Any other name is
		/// disabled.
		/// </summary>
		public Status UpdateUI(string UIElement)
		{
			switch (UIElement)
			{
				case "C&ut":
				case "&Copy":
					return (GetCopyItems(SelectedItems).Length == 0 ? Status.Disabled : Status.Enabled);
				case "&Paste":
					return (GetClipboardData().Length == 0 ? Status.Disabled : Status.Enabled);
				case "SDO read":
				case "SDO write":
				case "SDO write (Block-Transfer)":
					return Status.Enabled;
				default:
					return Status.Disabled;
			}
		}
		#endregion

		#region Cut, Copy und Paste

		private void OnEditCut(object sender, EventArgs e)
		{
			EditCut();
		}

		private void OnEditCopy(object sender, EventArgs e)
		{
			EditCopy();
		}

		private void OnEditPaste(object sender, EventArgs e)
		{
			EditPaste();
		}

		/// <summary>
		/// Copies first, then deletes exactly the entries that went to the clipboard as one
		/// compound delete command, so a single undo restores them. With nothing copyable, nothing
		/// is deleted.
		/// </summary>
		public void EditCut()
		{
			ObjectInfoBase[] items = DoEditCopy();
			if (items.Length == 0) return;
			Delete(items);
		}

		public void EditCopy()
		{
			DoEditCopy();
		}

		/// <summary>
		/// Returns the copied entries so EditCut can delete the same set.
		/// </summary>
		private ObjectInfoBase[] DoEditCopy()
		{
			ObjectInfoBase[] items = GetCopyItems(SelectedItems);
			if (items.Length == 0) return items;
			// The array goes onto the clipboard with copy set to true, so it stays available after
			// the application exits; the entry types must therefore be serializable.
			// A data object holds it under its type's name (Mono's clipboard takes no other objects).
			Clipboard.SetDataObject(new DataObject(items), true);
			return items;
		}

		/// <summary>
		/// Pasted entries are deserialized copies, so each one is reattached to the command
		/// processor before use. Objects are inserted under their own ObjectID wherever the focus
		/// is. Subindexes go into the focused object, or into the object of the focused subindex.
		/// </summary>
		public void EditPaste()
		{
			ObjectInfoBase[] items = GetClipboardData();
			if (items.Length == 0) return;

			foreach (ObjectInfoBase item in items) item.InitDeserialized(CP);

			// check destination
			Eds.ObjDir.ObjectInfo destination = null;
			if (FocusedItem != null)
			{
				if (FocusedItem is ObjectItem) destination = ((ObjectItem) FocusedItem).ObjectInfo;
				else if (FocusedItem is SubindexItem) destination = ((SubindexItem) FocusedItem).SubindexInfo.ObjectInfo;
			}
			ObjDirCompoundCommand pasteCommand = new ObjDirCompoundCommand(RM.GetString("menu.edit.paste"));
			foreach (ObjectInfoBase item in items)
			{
				if (item is Eds.ObjDir.ObjectInfo)
				{
					pasteCommand.Add(CreateInsertObjectCommand(objectDirectory, (Eds.ObjDir.ObjectInfo) item));
				}
				else if (item is Eds.ObjDir.SubindexInfo)
				{
					// With subindexes on the clipboard but no object row focused, the paste stops
					// here before any command has run, so nothing is inserted.
					if (destination == null) return;
					pasteCommand.Add(CreateInsertSubindexCommand(destination, (Eds.ObjDir.SubindexInfo) item));
				}
			}
			// All inserts run as one compound command, so the whole paste is a single reversible
			// step.
			CP.Do(pasteCommand);
			Modified = true;

			// select the new item
			RemoveSelection();
			// The first row found gets the focus and every row found is selected; segments and
			// objects are expanded as needed to reach them.
			bool setFocus = false;
			foreach (ObjectInfoBase item in items)
			{
				TreeListViewItem newItem;
				if (item is Eds.ObjDir.ObjectInfo)
				{
					ObjectItem objectItem = GetObjectItem((Eds.ObjDir.ObjectInfo) item, true);
					if (objectItem == null) continue;
					newItem = objectItem;
				}
				else if (item is Eds.ObjDir.SubindexInfo)
				{
					if (destination == null) return;
					ObjectItem objectItem = GetObjectItem(destination, true);
					if (objectItem == null) continue;
					SubindexItem subindexItem = objectItem.GetSubindexItem((Eds.ObjDir.SubindexInfo) item, true);
					if (subindexItem == null) continue;
					newItem = subindexItem;
				}
				else continue;
				if (!setFocus)
				{
					newItem.Focused = true;
					setFocus = true;
				}
				newItem.Selected = true;
			}
		}

		// Either objects or subindexes are copied, never both at once.
		private ObjectInfoBase[] GetCopyItems(SelectedTreeListViewItemCollection selected)
		{
			// The result follows the selection order. Example: rows [object A, subindex s, object
			// B] give A and B, and s is skipped because an object was already taken. Rows
			// [subindex s, object A, subindex t] give only s, because the loop stops at A. Info
			// and segment rows are ignored.
			ArrayList items = new ArrayList();
			bool hasObjects = false;
			bool hasSubindexes = false;
			foreach (TreeListViewItem item in selected)
			{
				if (item is ObjectItem)
				{
					if (hasSubindexes) break;
					items.Add(((ObjectItem) item).ObjectInfo);
					hasObjects = true;
				}
				else if (item is SubindexItem && !hasObjects)
				{
					items.Add(((SubindexItem) item).SubindexInfo);
					hasSubindexes = true;
				}
			}
			return (ObjectInfoBase[]) items.ToArray(typeof (ObjectInfoBase));
		}

		private ObjectInfoBase[] GetClipboardData()
		{
			// Any exception while reading the clipboard, such as another process holding it, gives
			// an empty array, so callers only need to test Length.
			IDataObject data;
			try
			{
				data = Clipboard.GetDataObject();
			}
			catch (Exception)
			{
				return new ObjectInfoBase[0];
			}
			if (data == null || !data.GetDataPresent(typeof (ObjectInfoBase[]))) return new ObjectInfoBase[0];
			return (ObjectInfoBase[]) data.GetData(typeof (ObjectInfoBase[]));
		}

		/// <summary>
		/// Unselects every row.
		/// </summary>
		private void RemoveSelection()
		{
			((ListView)this).SelectedItems.Clear();
		}

		#endregion

		#region Edit

		public void OnNew(object sender, EventArgs e)
		{
			// Focus is taken first so the property-grid update at the end is not skipped for lack
			// of focus.
			Focus();
			TreeListViewItem fItem = FocusedItem;
			// With an object or subindex row focused, a new subindex is added; otherwise a new
			// object is added.
			if (fItem is ObjectItem || fItem is SubindexItem)
			{
				ObjectItem fObjectItem = (ObjectItem) (fItem is ObjectItem ? fItem : fItem.Parent);
				// The object is expanded so its subindex rows exist before they are counted.
				if (!fObjectItem.IsExpanded) fObjectItem.Expand();
				int subindexItemCount = fObjectItem.Items.Count;
				// The new number is one past the last row's subindex, or 0 for an empty object.
				// Example: a last row with subindex 5 gives 6; after 255, the byte cast below
				// turns 256 into 0.
				int subindex = subindexItemCount > 0 ? ((SubindexItem) fObjectItem.Items[subindexItemCount - 1]).SubindexInfo.Subindex + 1 : 0;
				Eds.ObjDir.SubindexInfo subindexInfo = new Eds.ObjDir.SubindexInfo(CP, (byte) subindex);
				CP.Do(CreateInsertSubindexCommand(fObjectItem.ObjectInfo, subindexInfo));
				SingleSelect(fObjectItem.GetSubindexItem(subindexInfo, true).Index);
			}
			else
			{
				// A new object always starts as a VAR at index 0x1000. The property editor is then
				// focused on the Index property so the real index can be typed.
				Eds.ObjDir.ObjectInfo objectInfo = new Eds.ObjDir.ObjectInfo(CP, (ushort) 0x1000);
				objectInfo.ObjectType = Eds.ObjDir.ObjectInfoBase.Type.VAR;
				CP.Do(CreateInsertObjectCommand(objectDirectory, objectInfo));
				SingleSelect(GetObjectItem(objectInfo, true).Index);
			}
			UpdatePropertyGrid();
			propertyEditor.Select(RM.GetString("properties.index"));
			propertyEditor.Focus();
			Modified = true;
		}

		/// <summary>
		/// Unlike copying, objects and subindexes may be mixed here.
		/// </summary>
		private void DeleteSelected()
		{
			ArrayList items = new ArrayList();
			foreach (TreeListViewItem item in SelectedItems)
				if (item is ObjectItem) items.Add(((ObjectItem) item).ObjectInfo);
				else if (item is SubindexItem) items.Add(((SubindexItem) item).SubindexInfo);
			Delete((ObjectInfoBase[]) items.ToArray(typeof (ObjectInfoBase)));
		}

		/// <summary>
		/// The whole set forms one compound command, so one undo brings all the entries back.
		/// </summary>
		private void Delete(ObjectInfoBase[] items)
		{
			ObjDirCompoundCommand deleteCommand = new ObjDirCompoundCommand(RM.GetString("command.delete"));
			foreach (ObjectInfoBase item in items)
			{
				if (item is Eds.ObjDir.ObjectInfo)
				{
					deleteCommand.Add(CreateDeleteObjectCommand(objectDirectory, (Eds.ObjDir.ObjectInfo) item)); // indirectly removes item from tree
				}
				else if (item is Eds.ObjDir.SubindexInfo)
				{
					Eds.ObjDir.SubindexInfo subindexInfo = (Eds.ObjDir.SubindexInfo) item;
					deleteCommand.Add(CreateDeleteSubindexCommand(subindexInfo.ObjectInfo, subindexInfo)); // indirectly removes item from tree
				}
			}
			CP.Do(deleteCommand);
			Modified = true;
		}

		public void OnDelete(object sender, EventArgs e)
		{
			DeleteSelected();
		}

		#endregion

		/// <summary>
		/// Delete, Ctrl+X, Ctrl+C and Ctrl+V are handled here. X, C and V without Ctrl are
		/// swallowed as well, so only keys outside these four reach base.KeyPressed.
		/// </summary>
		protected override bool KeyPressed(Keys key)
		{
			switch (key)
			{
				case Keys.Delete:
					OnDelete(this, new EventArgs());
					break;
				default:
					return base.KeyPressed(key);
				case Keys.X:
					if ((ModifierKeys & Keys.Control) == Keys.Control)
					{
						EditCut();
						return false;
					}
					break;
				case Keys.C:
					if ((ModifierKeys & Keys.Control) == Keys.Control)
					{
						EditCopy();
						return false;
					}
					break;
				case Keys.V:
					if ((ModifierKeys & Keys.Control) == Keys.Control)
					{
						EditPaste();
						return false;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Every entry of Objects is treated as an ObjectInfo. A collapsed segment gets no row now;
		/// its rows come from expanding it later.
		/// </summary>
		private void Objects_ItemAdded(Eds.ObjDir.ObjDirInfoCollection collection, Eds.ObjDir.ObjDirInfo item)
		{
			if (GetSegmentItem(((Eds.ObjDir.ObjectInfo) item).ObjectID).IsExpanded)
				CreateNewItem((Eds.ObjDir.ObjectInfo) item);
		}

		private void Objects_ItemRemoved(Eds.ObjDir.ObjDirInfoCollection collection, Eds.ObjDir.ObjDirInfo item)
		{
			// Passing false means a collapsed segment is not expanded just to remove a row; in
			// that case there is no row to remove.
			ObjectItem objectItem = GetObjectItem((Eds.ObjDir.ObjectInfo) item, false);
			if (objectItem == null) return;

			objectItem.Remove();
		}

		private void Objects_ItemsCleared(Eds.ObjDir.ObjDirInfoCollection collection, Eds.ObjDir.ObjDirInfo item)
		{
		}

		public void RefreshPropertiesEditor()
		{
			propertyEditor.Refresh();
		}

		/// <summary>
		/// Callable from any thread. Off the UI thread, the refresh is posted with BeginInvoke and
		/// runs later without blocking the caller.
		/// </summary>
		public void UpdatePropertyEditor()
		{
			bUpdateProperties = true;
			if (InvokeRequired)
			{
				BeginInvoke(new Action(() => UpdatePropertyGrid()));
			}
			else
			{
				UpdatePropertyGrid();
			}
		}

		/// <summary>
		/// The pending flag is cleared before the focus test, so a request made while the tree is
		/// unfocused is dropped rather than kept. Each selected row that implements IHaveProperties
		/// adds its property bag, so several rows are shown together. An empty selection clears the
		/// grid, and any exception is swallowed.
		/// </summary>
		private void UpdatePropertyGrid()
		{
			if (!bUpdateProperties) return;
			bUpdateProperties = false;

			if(!Focused)
			{
				return;
			}

			try
			{
				SelectedTreeListViewItemCollection selected = SelectedItems;
				int count = selected.Count;
				if (count == 0)
				{
					// this displays nothing
					propertyEditor.SelectProperties(null);
					return;
				}

				// collect all properties we have to display
				ArrayList properties = new ArrayList();
				for (int i = 0; i < count; i++)
					if (selected[i] is IHaveProperties)
						properties.Add(((IHaveProperties) selected[i]).Property);

				propertyEditor.SelectProperties((CanPropertyBag[]) properties.ToArray(typeof (CanPropertyBag)));
			}
			catch (Exception)
			{
				// ignore, no matter
			}
		}

		/// <summary>
		/// Over an object or subindex row, the tooltip shows that entry's comment; other rows get
		/// an empty text. Outside all rows, the tooltip is cleared and base.OnMouseMove is not
		/// called. The tooltip is disposed and rebuilt only when the text differs from the current
		/// one, so moving within one row does not reset it.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			int idx = ItemHit(new Point(e.X, e.Y));

			if (idx == -1)
			{
				multilineCommentToolTip.RemoveAll();
			}
			else
			{
				string comment = string.Empty;
				if (VisibleItems[idx] is ObjectItem)
				{
					comment = ((ObjectItem)VisibleItems[idx]).ObjectInfo.Comment;
				}

				if (VisibleItems[idx] is SubindexItem)
				{
					comment = ((SubindexItem)VisibleItems[idx]).SubindexInfo.Comment;
				}

				if (multilineCommentToolTip.GetToolTip(this) != comment)
				{
					multilineCommentToolTip.Dispose();
					multilineCommentToolTip = CreateTooltip();
					multilineCommentToolTip.SetToolTip(this, comment);
				}

				base.OnMouseMove(e);
			}			
		}
		/// <summary>
		/// Clears the tooltip so the balloon does not linger after the pointer leaves the tree.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			multilineCommentToolTip.RemoveAll();
			base.OnMouseLeave(e);
		}

		#region Import

		/// <summary>
		/// Object entries whose ID already exists are skipped with a message; the rest are inserted
		/// together with their subindexes. Subindex entries need their object to exist and their
		/// subindex to be free. All inserts are collected in one compound command, which runs once
		/// after both loops, even when every entry was skipped, so a single undo reverts the whole
		/// import.
		/// </summary>
		public void Import(ObjectEntry[] objectEntrys, ImportSubindexEntry[] subindexEntrys)
		{
			ArrayList objectInfos = new ArrayList();
			ArrayList importedSubindexes = new ArrayList();
			CompoundCommand cc = new ObjDirCompoundCommand(RM.GetString("command.import"));

			foreach (ObjectEntry objectEntry in objectEntrys)
			{
				if (objectDirectory.FindObject(objectEntry.ObjectID) != null)
				{
					MessageBox.Show(string.Format(RM.GetString("mb.objExists"), objectEntry.ObjectID));
					continue;
				}
				Eds.ObjDir.ObjectInfo objectInfo = new Eds.ObjDir.ObjectInfo(CP, objectEntry);
				objectInfos.Add(objectInfo);
				cc.Add(CreateInsertObjectCommand(objectDirectory, objectInfo));
				cc.Add(ImportSubindexItems(objectInfo, objectEntry));
			}
			foreach (ImportSubindexEntry importedEntry in subindexEntrys)
			{
				SubindexEntry newSubindexEntry = importedEntry.SubindexEntry;
				ushort objectID = importedEntry.ObjectID;

				// The lookup sees the directory as it was before this import, because cc has not
				// run yet. A subindex aimed at an object imported in the same call is therefore
				// reported as missing.
				var objectInfo = objectDirectory.FindObject(objectID);
				if (objectInfo == null)
				{
					MessageBox.Show(string.Format(RM.GetString("mb.objNotExist"), importedEntry.ObjectID));
					continue;
				}

				if (objectInfo.Items.Find(newSubindexEntry.Data.SubindexID) != null)
				{
					MessageBox.Show(string.Format(RM.GetString("mb.subindexExist"), objectID,
						newSubindexEntry.Data.SubindexID));
					continue;
				}
				Eds.ObjDir.SubindexInfo subindexInfo = new Eds.ObjDir.SubindexInfo(CP, newSubindexEntry);
				importedSubindexes.Add(new ImportedSubindex(objectInfo, subindexInfo));
				cc.Add(CreateInsertSubindexCommand(objectInfo, subindexInfo));
			}

			// commit all changes already made
			CP.Do(cc);

			// any imported entries ?
			if (objectInfos.Count == 0 && importedSubindexes.Count == 0) return;

			// select an imported entry
			RemoveSelection();

			// The first imported object gets the single selection. With fewer than 20 objects, all
			// of them are selected as well, each lookup expanding its segment; larger imports keep
			// only the first one selected.
			if (objectInfos.Count >= 1)
			{
				ObjectItem item = GetObjectItem((Eds.ObjDir.ObjectInfo) objectInfos[0], true);
				if (item != null) SingleSelect(item.Index);
			}

			if (objectInfos.Count < 20)
			{
				foreach (Eds.ObjDir.ObjectInfo objectInfo in objectInfos)
				{
					ObjectItem item = GetObjectItem(objectInfo, true);
					if (item != null) item.Selected = true;
				}
			}

			// Subindexes are used for the single selection only when no object was imported; the
			// same limit of 20 applies to selecting all of them.
			if (objectInfos.Count == 0 && importedSubindexes.Count >= 1)
			{
				ImportedSubindex subItem = ((ImportedSubindex) importedSubindexes[0]);
				ObjectItem item = GetObjectItem(subItem.objectInfo, true);
				if (item != null)
				{
					SubindexItem subindexItem = item.GetSubindexItem(subItem.subindexInfo, true);
					if (subindexItem != null) SingleSelect(subindexItem.Index);
				}
			}

			if (importedSubindexes.Count < 20)
			{
				foreach (ImportedSubindex subItemA in importedSubindexes)
				{
					ObjectItem item = GetObjectItem(subItemA.objectInfo, true);
					if (item != null)
					{
						SubindexItem subindexItem = item.GetSubindexItem(subItemA.subindexInfo, true);
						if (subindexItem != null) subindexItem.Selected = true;
					}
				}
			}

			Focus();
			Modified = true;
		}

		/// <summary>
		/// Subindex is a dictionary whose values are SubindexEntry objects; each becomes an insert
		/// command, and all of them are returned as one nested compound command.
		/// </summary>
		private ICommand ImportSubindexItems(Eds.ObjDir.ObjectInfo objectInfo, ObjectEntry objectEntry)
		{
			CompoundCommand cc = new ObjDirCompoundCommand(RM.GetString("command.importSubindexItems"));
			foreach (DictionaryEntry entry in objectEntry.Entry.Subindex)
				cc.Add(CreateInsertSubindexCommand(objectInfo, new Eds.ObjDir.SubindexInfo(CP, (SubindexEntry) entry.Value)));
			return cc;
		}

		/// <summary>
		/// Only data in the CODB format is accepted, and the drop is offered as a copy; anything
		/// else shows the no-drop cursor.
		/// </summary>
		private void ObjDirTree_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None; // normally we can't drop

			if (!e.Data.GetDataPresent(CODBDataObject.Format.Name))
				return;

			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// The CODB entries go through Import, which reports rejected entries and records one
		/// undoable command.
		/// </summary>
		private void ObjDirTree_DragDrop(object sender, DragEventArgs e)
		{
			CODBDataObject data = (CODBDataObject) e.Data.GetData(CODBDataObject.Format.Name);
			if (data == null) return;

			Import(data.ObjectEntrys, data.SubindexEntrys); // indirectly adds items to the tree
		}

		#endregion

		#region SDO

        /// <summary>
        /// SDO config property for the node number.
        /// </summary>
        public event EventHandler NodeNumberChanged;

		public ICanInterface CanInterface
        {
			// Read from the ActiveCanInterface wrapper on each access rather than cached.
			get { return canInterface.Active; }
		}

        /// <summary>
        /// The node number of the device which should be configured
        /// (Use -1 for not set)
        /// </summary>
        public int NodeNumber
		{
			// Each setter in this region writes into sdoConfig and raises its change event only
			// when the value differs.
			get { return sdoConfig.NodeNumber; }
			set
			{
				if (sdoConfig.NodeNumber == value) return;
				sdoConfig.NodeNumber = value;
				RaiseNodeNumberChanged();
			}
		}

		public event EventHandler<EventArgs> UseSdoBlockTransferChanged;

		public bool UseSdoBlockTransfer
		{
			get => sdoConfig.UseSdoBlockTransfer;
			set
			{
				if (sdoConfig.UseSdoBlockTransfer == value) return;
				sdoConfig.UseSdoBlockTransfer = value;
				RaiseUseSdoBlockTransferChanged();
			}
		}

		public event EventHandler<EventArgs> SdoBlockTransferSizeChanged;

		public int SdoBlockTransferSize
		{
			get => sdoConfig.SdoBlockTransferSize;
			set
			{
				if (sdoConfig.SdoBlockTransferSize == value) return;
				sdoConfig.SdoBlockTransferSize = value;
				RaiseSdoBlockTransferSizeChanged();
			}
		}

		public event EventHandler<EventArgs> UseSdoBlockTransferFallbackChanged;

		public bool UseSdoBlockTransferFallback
		{
			get => sdoConfig.UseSdoBlockTransferFallback;
			set
			{
				if (sdoConfig.UseSdoBlockTransferFallback == value) return;
				sdoConfig.UseSdoBlockTransferFallback = value;
				RaiseUseSdoBlockTransferFallbackChanged();
			}
		}

		private void RaiseNodeNumberChanged()
        {
			// Unlike the other three events, NodeNumberChanged passes null as its EventArgs.
			if (NodeNumberChanged != null) NodeNumberChanged(this, null);
		}
		private void RaiseUseSdoBlockTransferChanged()
		{
			UseSdoBlockTransferChanged?.Invoke(this, EventArgs.Empty);
		}
		private void RaiseSdoBlockTransferSizeChanged()
		{
			SdoBlockTransferSizeChanged?.Invoke(this, EventArgs.Empty);
		}
		private void RaiseUseSdoBlockTransferFallbackChanged()
		{
			UseSdoBlockTransferFallbackChanged?.Invoke(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// A set node number (not -1) lets the SDO action proceed at once. Otherwise the
		/// configuration dialog is shown, and cancelling it aborts the read or write.
		/// </summary>
		private bool ValidateSDOConfig()
		{
			if (sdoConfig != null && sdoConfig.NodeNumber != -1) return true;
			return ShowSdoConfigDlg();
		}

		/// <summary>
		/// The old values are captured through the properties before the dialog edits the same
		/// SDOConfig instance, so after OK the events fire only for values that differ. Returns
		/// false when the dialog is not confirmed with OK.
		/// </summary>
		public bool ShowSdoConfigDlg()
		{
			// copy old settings
			int oldNodeNumber = NodeNumber;
			bool oldSdoBlockTransfer = UseSdoBlockTransfer;
			int oldSdoBlockTransferSize = SdoBlockTransferSize;
			bool oldUseSdoBlockTransferFallback = UseSdoBlockTransferFallback;

			var newSdoConfig = sdoConfig ?? new SDOConfig();
			if (new SDOAccess.SDOConfigDlg(newSdoConfig).ShowDialog() != DialogResult.OK) return false;

			// check for changes
			sdoConfig = newSdoConfig;
			if (NodeNumber != oldNodeNumber) RaiseNodeNumberChanged();
			if (UseSdoBlockTransfer != oldSdoBlockTransfer) RaiseUseSdoBlockTransferChanged();
			if(SdoBlockTransferSize != oldSdoBlockTransferSize) RaiseSdoBlockTransferSizeChanged();
			if(UseSdoBlockTransferFallback != oldUseSdoBlockTransferFallback) RaiseUseSdoBlockTransferFallbackChanged();
			return true;
		}

		private void OnSDORead(object sender, EventArgs e)
		{
			// Acts only with an active CAN interface and exactly one object or subindex row
			// selected; OnSDOWrite and the context menu use the same guard.
			if (!canInterface.IsActive || SelectedItems.Count != 1 || !(SelectedItems[0] is ObjectItem || SelectedItems[0] is SubindexItem)) return;
			ushort objectIndex;
			byte subindex;
			string name;
			ushort dataType;
			// An object row reads subindex 0 of its index; for example, selecting object 0x1018
			// reads 0x1018 sub 0.
			if (SelectedItems[0] is ObjectItem)
			{
				Eds.ObjDir.ObjectInfo objectInfo = ((ObjectItem) SelectedItems[0]).ObjectInfo;
				objectIndex = objectInfo.ObjectID;
				subindex = 0;
				name = objectInfo.ParameterName;
				dataType = objectInfo.DataType;
			}
			else
			{
				Eds.ObjDir.SubindexInfo subindexInfo = ((SubindexItem) SelectedItems[0]).SubindexInfo;
				objectIndex = subindexInfo.ObjectInfo.ObjectID;
				subindex = subindexInfo.Subindex;
				name = subindexInfo.ParameterName;
				dataType = subindexInfo.DataType;
			}

			// The node number is checked only after the row was accepted, so the configuration
			// dialog appears only for a readable row.
			if (!ValidateSDOConfig()) return;

			SDOReadThread thread = new SDOReadThread(sdoConfig, canInterface.Active, name, objectIndex, subindex, messageWindow, UseSdoBlockTransfer, UseSdoBlockTransferFallback);
			// String and integer types are shown as text and never saved; every other type raises
			// a save dialog through the static SaveData event once the read completes.
			switch ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType)
			{
				case Eds.ObjDir.ObjectInfoBase.DataTypes.VISIBLE_STRING:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer8:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer16:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer24:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer32:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer40:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer48:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer56:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer64:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned8:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned16:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned24:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned32:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned40:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned48:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned56:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned64:
                    thread.DisplayASCII = true;
					thread.Save = SDOReadThread.SaveToFile.None;
					break;
				default:
					thread.Save = SDOReadThread.SaveToFile.Function;
					// SaveData is static, so the handler is added here for each read and removes
					// itself when it runs.
					SDOReadThread.SaveData += new EventHandler<ByteArrayEventArgs>(SDOReadThread_SaveData);
					break;
			}
			// Integer8 and Integer16 map to their own sizes, and every wider signed type maps to
			// SInt32; the unsigned types follow the same pattern below. Example: Integer40 leaves
			// the thread with DataType SInt32. Types outside these groups keep the thread's
			// default.
			if ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType == Eds.ObjDir.ObjectInfoBase.DataTypes.Integer8)
			{
				thread.DataType = DataType.SInt8;
			}
			if ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType == Eds.ObjDir.ObjectInfoBase.DataTypes.Integer16)
			{
				thread.DataType = DataType.SInt16;
			}
			switch ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType)
			{
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer24:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer32:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer40:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer48:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer56:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Integer64:
					thread.DataType = DataType.SInt32;
					break;
			}
			if ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType == Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned8)
			{
				thread.DataType = DataType.UInt8;
			}
			if ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType == Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned16)
			{
				thread.DataType = DataType.UInt16;
			}
			switch ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType)
			{
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned24:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned32:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned40:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned48:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned56:
				case Eds.ObjDir.ObjectInfoBase.DataTypes.Unsigned64:
					thread.DataType = DataType.UInt32;
					break;
			}
            // Reads run on a highest-priority worker thread, which is registered with
            // AbortOnAppExit before it starts.
            var tempthread = new Thread(thread.ThreadProc) { Priority = ThreadPriority.Highest };
			thread.AbortOnAppExit(tempthread);
			tempthread.Start();
		}

		/// <summary>
		/// Unsubscribes first, so each subscription made in OnSDORead serves one save. The received
		/// bytes are written unchanged to the chosen file; a cancelled dialog writes nothing, and
		/// errors are printed to the message window.
		/// </summary>
		private void SDOReadThread_SaveData(object sender, ByteArrayEventArgs e)
		{
			SDOReadThread.SaveData -= new EventHandler<ByteArrayEventArgs>(SDOReadThread_SaveData);
			try
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Filter = RM.GetString("saveFilterUpload");
				if (sfd.ShowDialog() == DialogResult.OK)
				{
                    Stream stream = null;
                    if ((stream = sfd.OpenFile()) != null)
				    {
				        stream.Write(e.Data, 0, e.Data.Length);
				        stream.Close();
				    }
				}
			}
			catch (Exception exception)
			{
				messageWindow.Print("Write file", 0, 0, "Error while writing file: " + exception.Message);
			}
		}

		/// <summary>
		/// Shares OnSDORead's guard and row handling; the data to send comes from one of three
		/// sources chosen by the data type.
		/// </summary>
		private void OnSDOWrite(object sender, EventArgs e)
		{
			if (!canInterface.IsActive || SelectedItems.Count != 1 || !(SelectedItems[0] is ObjectItem || SelectedItems[0] is SubindexItem)) return;
			ushort objectIndex;
			byte subindex;
			string name;
			ushort dataType;
			if (SelectedItems[0] is ObjectItem)
			{
				Eds.ObjDir.ObjectInfo objectInfo = ((ObjectItem) SelectedItems[0]).ObjectInfo;
				objectIndex = objectInfo.ObjectID;
				subindex = 0;
				name = objectInfo.ParameterName;
				dataType = objectInfo.DataType;
			}
			else
			{
				Eds.ObjDir.SubindexInfo subindexInfo = ((SubindexItem) SelectedItems[0]).SubindexInfo;
				objectIndex = subindexInfo.ObjectInfo.ObjectID;
				subindex = subindexInfo.Subindex;
				name = subindexInfo.ParameterName;
				dataType = subindexInfo.DataType;
			}

			if (!ValidateSDOConfig()) return;

			byte[] data;
			// A non-null size means a fixed-size type, and the value dialog's bytes are padded
			// with zeros or cut to that size. Example: with size 4, dialog bytes 34 12 become 34
			// 12 00 00, while six bytes keep only the first four.
			object dataObject = Eds.ObjDir.ObjectInfoBase.GetTypeSizeObject(dataType);
			int dataSize = 0;
			if (dataObject != null)
			{
				dataSize = (int) dataObject;
				global::SysaTix.ObjDir.SDOAccess.SDOWriteValue dlg = new SDOAccess.SDOWriteValue((Eds.ObjDir.ObjectInfoBase.DataTypes) dataType);
				// The title shows the index as four hex digits, for example "Set: 1018sub2 - ..."
				// for 0x1018 subindex 2; the subindex is shown in decimal.
				dlg.Text = String.Format("Set: {0:X4}sub{1} - {2}", objectIndex, subindex, name);
				if (dlg.ShowDialog() != DialogResult.OK) return;

				byte[] newData = dlg.Data;
				if (newData.Length != dataSize)
				{
					byte[] adaptedData = new byte[dataSize];
					Array.Copy(newData, 0, adaptedData, 0, Math.Min(dataSize, newData.Length));
					newData = adaptedData;
				}
				data = newData;
			}
			else if ((Eds.ObjDir.ObjectInfoBase.DataTypes)dataType == Eds.ObjDir.ObjectInfoBase.DataTypes.VISIBLE_STRING)
			{
				global::SysaTix.ObjDir.SDOAccess.SdoWriteString dlg = new SDOAccess.SdoWriteString();
				dlg.Text = String.Format("Set: {0:X4}sub{1} - {2}", objectIndex, subindex, name);
				if (dlg.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				// Each character is cast to a byte, keeping only its low 8 bits: U+00E9 stays
				// 0xE9, while U+20AC becomes 0xAC.
				data = dlg.Message.ToCharArray().ToList().Select(c => (byte) c).ToArray();
			}
            else
            {
				// Any other type is sent as the raw contents of a file chosen by the user; read
				// errors are shown and abort the write.
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = RM.GetString("openFilterRaw");
				if (dlg.ShowDialog() != DialogResult.OK) return;

				try
				{
                    using (Stream stream = dlg.OpenFile())
                    {
                        data = new byte[stream.Length];
                        stream.Read(data, 0, (int) stream.Length);
                    }
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
					return;
				}
				finally
				{
					try
					{
						// The file dialog can change the process's current directory, so it is set
						// back to the application directory; a failure to do so is ignored.
						Directory.SetCurrentDirectory(ApplicationSettings.App.Dir);
					}
					catch
					{
					}
				}
			}
			// Like reads, writes run on a highest-priority worker thread that is registered with
			// AbortOnAppExit before it starts.
			SDOWriteThread writeThread = new SDOWriteThread(sdoConfig, canInterface.Active, name, objectIndex, subindex, data, messageWindow, UseSdoBlockTransfer,
				UseSdoBlockTransferFallback);
            var thread = new Thread(writeThread.ThreadProc) {Priority = ThreadPriority.Highest};
            writeThread.AbortOnAppExit(thread);
			thread.Start();
		}

		#endregion

		#region Open PDO mapping of selected subindex dialog (or add it to an already open dialog)

		/// <summary>
		/// The menu item's Tag carries the selected mapping subindex, set in OnMouseUp. Nothing
		/// happens without a curve window or a node number, and any parse error is printed to the
		/// message window.
		/// </summary>
		private void OnCreateCurveChannel(object sender, EventArgs e)
		{
            try
            {
				ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
				Eds.ObjDir.SubindexInfo subindex = menuItem?.Tag as Eds.ObjDir.SubindexInfo;
				
				if (CurveWindow == null || subindex == null || NodeNumber < 0)
				{
					return;
                }

				// A PDO mapping object is paired with its communication parameter: 0x1600–0x17FF
				// map to 0x1400–0x15FF, and 0x1A00–0x1BFF map to 0x1800–0x19FF, so 0x1A01 maps to
				// 0x1801. Other indexes find no parameter and create no channel.
				ushort index = subindex.ObjectInfo.ObjectID;
                Eds.ObjDir.ObjectInfo mappingParameter = null;
                // Find the mapping parameter object index for this parameter
                if (index >= 0x1600 && index <= 0x17FF)
				{
                    mappingParameter = ObjectDirectory.FindObject((ushort)(index - 0x1600 + 0x1400));
                }
                else if (index >= 0x1A00 && index <= 0x1BFF)
                {
                    mappingParameter = ObjectDirectory.FindObject((ushort)(index - 0x1A00 + 0x1800));
                }

				// Create Channel
                if (mappingParameter != null && mappingParameter.Items.Count > 1)
                {
                    // The COB-ID is the default value of the parameter's second row, with $NODEID
                    // replaced by the node number in hex and every '+' part added as hex. Example:
                    // "$NODEID+0x180" with node 5 becomes "5+0x180", giving 0x185.
                    string uiCobID = mappingParameter.Items[1].DefaultValue.Trim().Replace("$NODEID", NodeNumber.ToString("X"));
                    string[] parts = uiCobID.Split('+');
                    int cobid = 0;
                    foreach (var part in parts)
                    {
                        cobid += int.Parse(part.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                    }

                    // The start is the sum of the lengths of the mapping rows before the selected
                    // one, beginning at row 1 because row 0 holds the entry count. A length is the
                    // last two hex digits of a mapping value, which give the size in bits.
                    // Example: rows 0x60410010 and 0x60640020 with the second selected give start
                    // 0x10 = 16 and length 0x20 = 32.
                    int offset = 0;
                    Eds.ObjDir.SubindexInfo si = null;
				    for (int i = 1; i < subindex.ObjectInfo.Items.Count; i++)
                    {
                        si = subindex.ObjectInfo.Items[i];
                        if (si == subindex)
                        {
                            break;
                        }
                        string length = si.DefaultValue.Substring(si.DefaultValue.Length - 2); // Only for 8 bit
                        offset += int.Parse(length, System.Globalization.NumberStyles.HexNumber); 
                    }
                    string lengthSubindex = subindex.DefaultValue.Substring(subindex.DefaultValue.Length - 2); // Only for 8 bit
                    int length2 = int.Parse(lengthSubindex, System.Globalization.NumberStyles.HexNumber);

                    //             COB-ID, start,   length,   title
                    CurveWindow.CreateChannel(cobid, offset,  length2, "0x" + index.ToString("X") + " - " + subindex.ParameterName);
			}
            }
            catch (Exception ex)
            {
                messageWindow.Print("interpret eds", 0, 0, "Error while interpreting PDOs: " + ex.Message);
			}
		}

		#endregion

		#region Context menu

		/// <summary>
		/// Set on a right-button press and consumed on release, so the menu opens only when both
		/// the press and the release on this control used the right button.
		/// </summary>
		bool rDown = false;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			rDown = (e.Button == MouseButtons.Right);
		}

		/// <summary>
		/// base.OnMouseUp runs first and raises MouseUp, so an automatic SDO read from
		/// ObjDirTree_MouseUp starts before the menu appears. The menu is rebuilt on every right
		/// click.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			bool show = rDown;
			rDown = false;
			if ((e.Button == MouseButtons.Right) && show)
			{
                ToolStripMenuItem cutItem = new ToolStripMenuItem(RM.GetString("menu.edit.cut"));
				cutItem.Tag = "C&ut";
				cutItem.Image = Properties.Resources.cut;
				cutItem.Click += new EventHandler(OnEditCut);
                ToolStripMenuItem copyItem = new ToolStripMenuItem(RM.GetString("menu.edit.copy"));
				copyItem.Tag = "&Copy";

				copyItem.Image = Properties.Resources.copy;
                copyItem.Click += new EventHandler(OnEditCopy);
                ToolStripMenuItem pasteItem = new ToolStripMenuItem(RM.GetString("menu.edit.paste"));
				pasteItem.Tag = "&Paste";
				pasteItem.Image = Properties.Resources.Paste;
				pasteItem.Click += new EventHandler(OnEditPaste);
                ToolStripMenuItem readItem = new ToolStripMenuItem(RM.GetString("menu.sdoRead"));
				readItem.Tag = "SDO read";
                readItem.Click += new EventHandler(OnSDORead);
                ToolStripMenuItem writeItem = new ToolStripMenuItem(RM.GetString("menu.sdoWrite"));
				writeItem.Tag = "SDO write";
                writeItem.Click += new EventHandler(OnSDOWrite);
                ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
				contextMenuStrip.Items.AddRange(new ToolStripItem[] {cutItem, copyItem, pasteItem});
				// Cut, Copy and Paste are always listed; the SDO items appear only for an active
				// interface and a single object or subindex row.
				if (canInterface.IsActive && SelectedItems.Count == 1 && (SelectedItems[0] is ObjectItem || SelectedItems[0] is SubindexItem))
				{

					contextMenuStrip.Items.AddRange(new ToolStripItem[] {new ToolStripSeparator(), readItem, writeItem});
				}

				// The curve entry is offered only for a single subindex row other than row 0 of
				// its object, and only when a curve window and a node number exist. The object
				// must also be a PDO mapping object whose communication parameter has at least two
				// rows, which OnCreateCurveChannel needs for the COB-ID.
				if (SelectedItems.Count == 1 && !(SelectedItems[0] is ObjectItem) && SelectedItems[0] is SubindexItem && CurveWindow != null && NodeNumber > -1)
				{
                    try
                    {
                        Eds.ObjDir.SubindexInfo subindex = ((SubindexItem)SelectedItems[0]).SubindexInfo;
                        if (subindex != null && subindex != subindex.ObjectInfo.Items[0])
                        {
                            ushort index = subindex.ObjectInfo.ObjectID;
                            Eds.ObjDir.ObjectInfo mappingParameter = null;
                            // Find the mapping parameter object index for this parameter
                            if (index >= 0x1600 && index <= 0x17FF)
                            {
                                mappingParameter = ObjectDirectory.FindObject((ushort)(index - 0x1600 + 0x1400));
                            }
                            else if (index >= 0x1A00 && index <= 0x1BFF)
                            {
                                mappingParameter = ObjectDirectory.FindObject((ushort)(index - 0x1A00 + 0x1800));
                            }
                            if (mappingParameter != null && mappingParameter.Items.Count > 1)
                            {
                                ToolStripMenuItem createCurveItem = new ToolStripMenuItem(string.Format(RM.GetString("menu.curvePdoMapping"), 
                                    "\"" + subindex.ObjectInfo.ParameterName + " - " + subindex.ParameterName + "\""))
                                {
                                    Tag = subindex
                                };
                                createCurveItem.Click += new EventHandler(OnCreateCurveChannel);
                                contextMenuStrip.Items.AddRange(new ToolStripItem[] {
                                    new ToolStripSeparator(), createCurveItem});
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        messageWindow.Print("interpret eds", 0, 0, "Error while interpreting PDOs: " + ex.Message);
                    }
                }

				#region Update Status

				// Items whose Tag is a string take their Enabled and Checked state from UpdateUI.
				// Separators and the curve item, whose Tag is a SubindexInfo, are left enabled.
				foreach (ToolStripItem item in contextMenuStrip.Items)
				{
                    ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                    if (menuItem == null || !(menuItem.Tag is string)) continue;
					
					var status = UpdateUI((string)menuItem.Tag);
					menuItem.Enabled = (status & Status.Enabled) == Status.Enabled;
					menuItem.Checked = (status & Status.Checked) == Status.Checked;
					
				}

				#endregion

				// Opened at the click position, converted to screen coordinates.
				contextMenuStrip.Show(PointToScreen(new Point(e.X, e.Y)));
			}
		}

		#region Auto SDO read

		/// <summary>
		/// Runs on every mouse release when automatic reading is on, including right clicks unless
		/// the left-only setting is enabled. OnSDORead ignores the call without an active interface
		/// and a single object or subindex row, and may show the SDO configuration dialog if no
		/// node number is set.
		/// </summary>
		private void ObjDirTree_MouseUp(object sender, MouseEventArgs e)
		{
            if (ApplicationSettings.Settings.Instance.SdoAutoRead)
            {
                // optionally only the left mouse button triggers the read
                if (ApplicationSettings.Settings.Instance.SdoAutoReadOnlyOnLeftMouseButton && e.Button != MouseButtons.Left)
                {
                    return;
                }
                OnSDORead(this, EventArgs.Empty);
            }
        }
		#endregion

		#endregion

		#region Item factory

		/// <summary>
		/// Maps each directory entry type to its row class and subscribes the entry's change event
		/// to the tree's modified callbacks; any other type yields null. Used for the info rows in
		/// Init and for object rows in CreateNewItem.
		/// </summary>
		public class ItemFactory
		{
			ObjDirTree objDirTree;

			public ItemFactory(ObjDirTree objDirTree)
			{
				this.objDirTree = objDirTree;
			}

			public TreeItem Create(Eds.ObjDir.ObjDirInfo item)
			{
				if (item is Eds.ObjDir.FileInfo)
				{
					((Eds.ObjDir.FileInfo) item).ChangedEvent += new Eds.ObjDir.FileInfo.FileInfoDelegate(objDirTree.FileInfo_ChangedEvent);
					return new FileItem((Eds.ObjDir.FileInfo) item);
				}
				if (item is Eds.ObjDir.DeviceInfo)
				{
					((Eds.ObjDir.DeviceInfo) item).ChangedEvent += new Eds.ObjDir.DeviceInfo.DeviceInfoDelegate(objDirTree.DeviceInfo_ChangedEvent);
					return new DeviceItem((Eds.ObjDir.DeviceInfo) item);
				}
				if (item is Eds.ObjDir.DummyUsageInfo)
				{
					((Eds.ObjDir.DummyUsageInfo) item).ChangedEvent += new Eds.ObjDir.DummyUsageInfo.DummyUsageInfoDelegate(objDirTree.DummyUsageInfo_ChangedEvent);
					return new DummyUsageItem((Eds.ObjDir.DummyUsageInfo) item);
				}
				if (item is Eds.ObjDir.ObjectInfo)
				{
					((Eds.ObjDir.ObjectInfoBase) (Eds.ObjDir.ObjectInfo) item).ChangedEvent += new Eds.ObjDir.ObjectInfoBase.ObjectInfoDelegate(objDirTree.ObjectInfo_ChangedEvent);
					return new ObjectItem((Eds.ObjDir.ObjectInfo) item);
				}
				if (item is Eds.ObjDir.SubindexInfo)
				{
					((Eds.ObjDir.ObjectInfoBase) (Eds.ObjDir.SubindexInfo) item).ChangedEvent += new Eds.ObjDir.ObjectInfoBase.ObjectInfoDelegate(objDirTree.ObjectInfo_ChangedEvent);
					return new SubindexItem((Eds.ObjDir.SubindexInfo) item);
				}
				return null;
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// The four command classes below change only the directory collections, and the tree
		/// follows through collection events. Do and Undo are exact opposites and always report
		/// success.
		/// </summary>
		public Command.ICommand CreateInsertObjectCommand(Eds.ObjDir.ObjectDirectory into, Eds.ObjDir.ObjectInfo insert)
		{
			return new InsertObjectCommand(into, insert);
		}

		/// <summary>
		/// Adds the object to the directory's Objects on Do and removes it on Undo.
		/// </summary>
		private class InsertObjectCommand : Command.ICommand, IObjDirCommand
		{
			private Eds.ObjDir.ObjectDirectory into;
			private Eds.ObjDir.ObjectInfo insert;
			private bool done = false;

			public InsertObjectCommand(Eds.ObjDir.ObjectDirectory into, Eds.ObjDir.ObjectInfo insert)
			{
				this.into = into;
				this.insert = insert;
			}

			#region ICommand Members

			public bool Reversible
			{
				get { return true; }
			}

			public string Name
			{
				get { return RM.GetString("command.insertObjIdx"); }
			}

			public bool Do()
			{
				into.Objects.Add(insert);
				done = true;
				return true;
			}

			public bool Undo()
			{
				into.Objects.Remove(insert);
				done = false;
				return true;
			}

			#endregion

			#region IObjDirCommand Members

			/// <summary>
			/// Reports the inserted object while it is present, that is after Do, and null after
			/// Undo.
			/// </summary>
			public Eds.ObjDir.ObjectInfoBase SelectObject
			{
				get { return (done ? insert : null); }
			}

			/// <summary>
			/// Every command here reports CommandSelect.Object as its selection kind.
			/// </summary>
			public CommandSelect SelectItem
			{
				get { return CommandSelect.Object; }
			}

			#endregion
		}

		public Command.ICommand CreateInsertSubindexCommand(Eds.ObjDir.ObjectInfo into, Eds.ObjDir.SubindexInfo insert)
		{
			return new InsertSubindexCommand(into, insert);
		}

		/// <summary>
		/// Same as InsertObjectCommand, but for a subindex in an object's Items.
		/// </summary>
		private class InsertSubindexCommand : Command.ICommand, IObjDirCommand
		{
			private Eds.ObjDir.ObjectInfo into;
			private Eds.ObjDir.SubindexInfo insert;
			private bool done = false;

			public InsertSubindexCommand(Eds.ObjDir.ObjectInfo into, Eds.ObjDir.SubindexInfo insert)
			{
				this.into = into;
				this.insert = insert;
			}

			#region ICommand Members

			public bool Reversible
			{
				get { return true; }
			}

			public string Name
			{
				get { return RM.GetString("command.insertSubindex"); }
			}

			public bool Do()
			{
				into.Items.Add(insert);
				done = true;
				return true;
			}

			public bool Undo()
			{
				into.Items.Remove(insert);
				done = false;
				return true;
			}

			#endregion

			#region IObjDirCommand Members

			public Eds.ObjDir.ObjectInfoBase SelectObject
			{
				get { return (done ? insert : null); }
			}

			public CommandSelect SelectItem
			{
				get { return CommandSelect.Object; }
			}

			#endregion
		}

		public Command.ICommand CreateDeleteObjectCommand(Eds.ObjDir.ObjectDirectory parent, Eds.ObjDir.ObjectInfo delete)
		{
			return new DeleteObjectCommand(parent, delete);
		}

		/// <summary>
		/// Mirror of InsertObjectCommand: Do removes the object and Undo adds it back.
		/// </summary>
		private class DeleteObjectCommand : Command.ICommand, IObjDirCommand
		{
			private Eds.ObjDir.ObjectDirectory parent;
			private Eds.ObjDir.ObjectInfo delete;
			private bool done = false;

			public DeleteObjectCommand(Eds.ObjDir.ObjectDirectory parent, Eds.ObjDir.ObjectInfo delete)
			{
				this.parent = parent;
				this.delete = delete;
			}

			#region ICommand Members

			public bool Reversible
			{
				get { return true; }
			}

			public string Name
			{
				get { return RM.GetString("command.deleteObjectIndex"); }
			}

			public bool Do()
			{
				parent.Objects.Remove(delete);
				done = true;
				return true;
			}

			public bool Undo()
			{
				parent.Objects.Add(delete);
				done = false;
				return true;
			}

			#endregion

			#region IObjDirCommand Members

			/// <summary>
			/// Reports the object only while it is back in the directory, that is after Undo.
			/// </summary>
			public Eds.ObjDir.ObjectInfoBase SelectObject
			{
				get { return (done ? null : delete); }
			}

			public CommandSelect SelectItem
			{
				get { return CommandSelect.Object; }
			}

			#endregion
		}

		public Command.ICommand CreateDeleteSubindexCommand(Eds.ObjDir.ObjectInfo parent, Eds.ObjDir.SubindexInfo delete)
		{
			return new DeleteSubindexCommand(parent, delete);
		}

		/// <summary>
		/// Mirror of InsertSubindexCommand, deleting one subindex of an object.
		/// </summary>
		private class DeleteSubindexCommand : Command.ICommand, IObjDirCommand
		{
			private Eds.ObjDir.ObjectInfo parent;
			private Eds.ObjDir.SubindexInfo delete;
			private bool done = false;

			public DeleteSubindexCommand(Eds.ObjDir.ObjectInfo parent, Eds.ObjDir.SubindexInfo delete)
			{
				this.parent = parent;
				this.delete = delete;
			}

			#region ICommand Members

			public bool Reversible
			{
				get { return true; }
			}

			public string Name
			{
				get { return RM.GetString("command.deleteSubindex"); }
			}

			public bool Do()
			{
				parent.Items.Remove(delete);
				done = true;
				return true;
			}

			public bool Undo()
			{
				parent.Items.Add(delete);
				done = false;
				return true;
			}

			#endregion

			#region IObjDirCommand Members

			/// <summary>
			/// As in DeleteObjectCommand, the entry is reported only after Undo has restored it.
			/// </summary>
			public Eds.ObjDir.ObjectInfoBase SelectObject
			{
				get { return (done ? null : delete); }
			}

			public CommandSelect SelectItem
			{
				get { return CommandSelect.Object; }
			}

			#endregion
		}

		#endregion
	}
}
