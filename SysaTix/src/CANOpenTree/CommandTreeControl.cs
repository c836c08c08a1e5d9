/*
 * Hosts a command tree in the upper panel and, below it, a list of symbol interpreters beside a
 * curve, while most document, undo/redo, menu and CAN interface members just forward to the tree.
 * Incoming packages arrive through Add or Filtered, where CAN packages are shown at once on
 * matching enabled interpreter items and every package is queued with its arrival time. On each
 * realtime tick after a paint, UpdateCurve drains the queue under dataAssignmentLocker, appending
 * one timestamp to XAxisData and one value to each item's Data per package. It then rebuilds the
 * curve from the slice inside ShownDuration. Load defers the first rebuild and the restore of the
 * curve settings read by Serialize(XmlReader) until the load sequence has finished.
 */
using Command;
using CommBase;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;

using CanComm;
using Curve;
using SelveRel.Tools.EventHandling;
using ControlsBase;
using XmlFileTools;
using SysaTix;
using SysaTix.LogWindow;


namespace SysaTix.CANOpenTree
{
	public partial class CommandTreeControl : UserControl, IDocument, CanOpenProtocol.IUseCanInterface, IExtendMenu, ICommandProcessor, ILogWindow, IHavePersistantData, ILogFileViewer
	{
		#region helper classes
		/// <summary>
		/// Pairs a received package with the time it was added; UpdateXAxisData uses that time as
		/// the x value.
		/// </summary>
		private class IncomingPackage
		{
			public ICommPackage Package { get; set; }
			public DateTime DateTime { get; set; }

			public IncomingPackage(ICommPackage package, DateTime timeStamp)
			{ Package = package; DateTime = timeStamp; }
		}
		#endregion

		#region private fields
		/// <summary>
		/// The hosted tree; it is placed in the upper panel and takes part in persistence together
		/// with this control and the interpreter list.
		/// </summary>
		private CommandTree tree;
		/// <summary>
		/// Replaced by a new form on each info click and disposed when that form closes.
		/// </summary>
		private XmlFilePropertyForm propertyForm;
		/// <summary>
		/// Timestamps of processed packages, capped at MaxPacketsInCurveQueues; UpdateCurve slices
		/// it and every item's Data with the same start index.
		/// </summary>
		private List<DateTime> XAxisData;
		private CCAxis XAxis;
		private CCValues XAxisValues;
		/// <summary>
		/// Curve configuration read by Serialize(XmlReader); applied in the action deferred by Load
		/// when not null or empty.
		/// </summary>
		private string loadedCurvePersistence;
		/// <summary>
		/// Set by each Paint and cleared by Curve_DoUpdateData, so data is rebuilt at most once per
		/// paint.
		/// </summary>
		private bool curveIsPainting = false;
		#endregion

		#region public properties
		/// <summary>
		/// The setter posts through BeginInvoke so it may be called off the UI thread;
		/// SetRealtimeInterval also switches realtime back on.
		/// </summary>
		public int CurveRefreshInterval
		{
			get { return (int)this.curve.RealTimeIntervall; }
			set { this.BeginInvoke(new SetRealtimeIntervalDelegate(SetRealtimeInterval), new object[] { value }); }
		}

		/// <summary>
		/// The picker's time of day stands for a duration measured from MinDate; a value of 10 s is
		/// stored as MinDate plus 10 s and read back as 00:00:10, so a day or more wraps.
		/// </summary>
		public TimeSpan ShownDuration
		{
			get { return this.dtpDuration.Value.TimeOfDay; }
			set { this.dtpDuration.Value = this.dtpDuration.MinDate.Add(value); }
		}
		#endregion

		#region constructors
		/// <summary>
		/// Subscribed once for the type, so every SymbolInterpreterItem's symbol lookup lands in
		/// Item_EnumerateSymbolNames, which takes the tree from the event arguments.
		/// </summary>
		static CommandTreeControl()
		{
			SymbolInterpreterItem.EnumerateSymbolNames += Item_EnumerateSymbolNames;
		}

		public CommandTreeControl(CommandTree tree)
		{
			InitializeComponent();

			//gefälschter Startwert damit man die 10 s am Anfang sieht
			dtpDuration.Value = dtpDuration.MinDate.Date.AddSeconds(10);

			// Label and tooltips hold resource keys from the designer that are replaced by
			// translated text here.
			lbVisibleTimespan.Text = RM.GetString("curve.visibleTimespan");

			// Tree hinzufügen
			mainContainer.Panel1.Controls.Add(tree);

			///////////////////////////////////////////////////////////////////////
			foreach (object item in toolStrip1.Items)
			{
				// Only buttons carry a key to translate; other strip items are skipped.
				ToolStripButton button = item as ToolStripButton;
				if (button == null)
					continue;
				button.ToolTipText = RM.GetString(button.ToolTipText);
			}
			///////////////////////////////////////////////////////////////////////

			this.tree = tree;

			// Dock Fill below makes the tree fill the panel, taking over from the bounds and
			// anchor set first.
			this.tree.Bounds = new System.Drawing.Rectangle(0, 30, 150, 120);
			this.tree.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right));
			this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tree.Visible = true;

			// Tree modifications are re-raised as this document's ModifiedChanged.
			this.tree.ModifiedChanged += new System.EventHandler(this.tree_ModifiedChanged);

			// Translator-Control
			this.lvSymbolInterpreter.PropertyEditor = this.tree.PropertyEditor;
			// The list view needs the tree and property editor before use; adding it and this
			// control to PersistData lets their settings be saved and loaded with the tree file.
			this.lvSymbolInterpreter.CommandTree = this.tree;
			// this to persistence
			this.tree.PersistData.Add(this.lvSymbolInterpreter);
			// curve settings to persistence
			this.tree.PersistData.Add(this);

			//Kurve
			this.curve.ShowErrorsAsMessageBox = false;
			this.curve.BackColor = System.Drawing.Color.White;
			// Curve CSV export uses tab as field separator.
			this.curve.Export.CsvExportFieldDelimiter = "\t";
			this.curve.ShowLegend = true;
			this.curve.Legend.AutoSize = true;
			// Legendentitel
			this.curve.Legend.Text = RM.GetString("cw.key");
			this.curve.Title.Top = 80;
			this.curve.Legend.MaxRowCount = 5;
			this.curve.Legend.MaxRowHeight = 30;
			this.curve.Legend.MinRowHeight = 20;
			// The refresh interval comes from application settings; DoUpdateData is attached
			// before realtime is enabled so the first tick already reaches Curve_DoUpdateData.
			this.curve.RealTimeIntervall = (uint)ApplicationSettings.Settings.Instance.CurveRefreshInterval;
			this.curve.DoUpdateData += Curve_DoUpdateData;
			this.curve.RealTimeEnabled = true;
			// NameChanged
			this.curve.Name = "CommandTreeCurveWindow";
			// Clears any series so the curve starts empty until UpdateCurve adds the x axis and
			// item values.
			this.curve.RemoveAll();
			// Paint arms curveIsPainting, which gates the realtime data update.
			this.curve.Paint += new System.Windows.Forms.PaintEventHandler(this.Curve_Paint);

			//ErrorEvent
			Curve.Log.SetError += CurveLog_SetError;

			//X-Achse erstellen
			XAxisData = new List<DateTime>(ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues);
			// The x axis and its value set are created once and refilled by each UpdateCurve; a
			// style change on them marks the document modified.
			XAxis = new CCAxis(RM.GetString("cw.xaxis.name"));
			XAxis.Style.ShowBeginAndEnd = false;
			this.XAxisValues = new CCValues(XAxis);
			this.XAxisValues.Style.ShowUnits = false;
			XAxisValues.Style.Changed += Style_Changed;

			// Drop-down entries are later told apart by their translated text, so
			// ButtonViewmode_DropDownItemClicked must compare with the same resource keys.
			this.buttonViewmode.ToolTipText = RM.GetString("viewmode.tooltip");
			this.buttonViewmode.DropDownItems.Add(RM.GetString("viewmode.standard"), global::SysaTix.Properties.Resources.document_32xLG);
			this.buttonViewmode.DropDownItems.Add(RM.GetString("viewmode.command"), global::SysaTix.Properties.Resources.CANCommand);
			this.buttonViewmode.DropDownItems.Add(RM.GetString("viewmode.trend"), global::SysaTix.Properties.Resources.curve);
		}
		#endregion

		/// <summary>
		/// Modified writes through to the tree, which raises ModifiedChanged via
		/// tree_ModifiedChanged.
		/// </summary>
		private void Style_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{ Modified = true; }

		#region Eventverarbeitung
		private void tree_ModifiedChanged(object sender, EventArgs e)
		{
			this.OnModifiedChanged(this, e);
		}
		#endregion

		#region IDocument Member
		public event EventHandler ModifiedChanged;

		public string FileName
		{
			get
			{
				return this.tree.FileName;
			}
		}

		public String SaveFilter
		{
			get
			{
				return this.tree.SaveFilter;
			}
		}

		public bool Modified
		{
			get
			{
				return this.tree.Modified;
			}
			set
			{
				this.tree.Modified = value;
			}
		}

		public bool Load(String fileName)
		{
			// The curve is named after the text behind the last backslash, e.g. "dir\trend.xml"
			// gives "trend.xml".
			this.curve.Name = fileName.Split(new char[] { '\\' }).LastOrDefault();

			// On a failed tree load nothing else is wired up and no deferred update is posted.
			if (!this.tree.Load(fileName))
				return false;

			//update translator
			lock (interpreterItemsLocker)
			{
				// Items restored into the list view during the tree load are subscribed and added
				// to interpreterItems under its lock.
				foreach (object item in this.lvSymbolInterpreter.Items)
				{
					SymbolInterpreterListViewItem siLvItem = item as SymbolInterpreterListViewItem;
					if (siLvItem == null)
						continue;
					siLvItem.SymbolInterpreter.Changed += SymbolInterpreter_Changed;
					interpreterItems.Add(siLvItem.SymbolInterpreter);
				}
			}

			//this event is necessary because load event order: TreeControl -> FileTab -> CommandTreeControl
			//at this point not all trees are fully loaded. clearing channel lists is needed to prevent exceptions
			//this will be fired by the FileTab ending the load procedure
			this.BeginInvoke(new Action(() =>
			{
				// Runs after Load has returned, so the first curve rebuild sees the complete set
				// of interpreter items.
				UpdateCurve();

				if (!string.IsNullOrEmpty(loadedCurvePersistence))
				{
					try
					{
						// Toggling Persistence off and on with the buffer set applies the stored
						// configuration; any exception is swallowed and the curve keeps its
						// current settings.
						this.curve.Persistence = false;
						this.curve.PersistenceBuffer = loadedCurvePersistence;
						this.curve.Persistence = true;
					}
					catch
					{

					}
				}

				// Change notification is switched on only after rebuild and restore.
				interpreterItems.ForEach(i => i.ToggleChangeNotification(true));
			}));

			// Returns before the deferred curve work has run.
			return true;
		}

		public bool Save(String fileName)
		{
			// An empty or null name returns false without touching the tree or the curve name.
			if (string.IsNullOrEmpty(fileName))
				return false;
			this.curve.Name = fileName.Split(new char[] { '\\' }).LastOrDefault();
			return this.tree.Save(fileName);
		}
		#endregion

		#region IHavePersistentData Member
		/// <summary>
		/// Element name written by Serialize(XmlWriter) and expected by Serialize(XmlReader).
		/// </summary>
		public string GetSectionName()
		{ return "CommandTreeControl"; }

		public void Serialize(XmlWriter writer)
		{
			writer.WriteStartElement(GetSectionName());

			////save de configuration for the curve panel
			curve.Persistence = true;
			// The buffer is emptied so SaveSettings fills it fresh; the attribute is skipped when
			// it ends up null.
			curve.PersistenceBuffer = "";
			curve.SaveSettings();
			if (curve.PersistenceBuffer != null)
				writer.WriteAttributeString("curveConfig", curve.PersistenceBuffer);

			writer.WriteEndElement();
		}

		public void Serialize(XmlReader reader)
		{
			// When the reader is not on this section, nothing is read or consumed.
			if (!reader.IsStartElement(GetSectionName()))
				return;

			// A missing attribute yields null, which Load treats as nothing to restore.
			this.loadedCurvePersistence = reader["curveConfig"];

			// Moves the reader past this start element.
			reader.Read();
		}
		#endregion

		private void SymbolInterpreter_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Style changes only alter appearance, so they don't trigger a curve rebuild; any
			// other property change rebuilds immediately.
			if (e.PropertyName == "Style")
				return;

			this.UpdateCurve();
		}

		#region IDocument Member
		/// <summary>Setzt den kompletten Treecontrol in den Fehlerzustand.
		/// <para>Die Fehlerzeile des aktuellen Tripels wird rot dargestellt. Die Spalten werden nicht angezeigt.
		/// Der Editierungsprozess wird beendet.</para>
		/// </summary>
		/// <param name="line">Diese Fehlerzeile wird rot dargestellt</param>
		public void ShowError(int line, int column, string message)
		{
			this.tree.ShowError(line, column, message);
		}
		#endregion

		#region IConfigurableDocument Member

		/// <summary>
		/// This and the following edit members pass straight through to the tree.
		/// </summary>
		public UI.Status UpdateUI(string UIElement)
		{
			return this.tree.UpdateUI(UIElement);
		}

		public void EditCut()
		{
			this.tree.EditCut();
		}

		public void EditCopy()
		{
			this.tree.EditCopy();
		}

		public void EditPaste()
		{
			this.tree.EditPaste();
		}

		public void UpdatePropertyEditor()
		{
			this.tree.UpdatePropertyEditor();
		}
		#endregion

		#region ICsvExportable Member

		public DocumentType Type
		{
			get
			{
				return this.tree.Type;
			}
		}
		#endregion

		/// <summary>
		/// A new form is built on each click from the tree's file info, or from an empty
		/// XmlFileInfo when the tree has none.
		/// </summary>
		private void buttonInfo_Click(object sender, EventArgs e)
		{
			this.propertyForm = new XmlFilePropertyForm(this.tree.FileInfo != null ? this.tree.FileInfo : new XmlFileInfo());

			System.Drawing.Point screenPoint = PointToScreen(mainToolStrip.Location);

			// Shifts left by half the strip's own X offset; with the strip at X 0 the form opens
			// at the strip's screen position.
			screenPoint.X = screenPoint.X - mainToolStrip.Location.X / 2;
			this.propertyForm.Location = screenPoint;			
			
			propertyForm.Show();

			// The handler is attached after Show and disposes the form once it is closed.
			this.propertyForm.FormClosed += this.propertyForm_FormClosed;

		}

		private void propertyForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Acts on the form currently stored in the field.
			this.propertyForm.FormClosed -= this.propertyForm_FormClosed;
			this.propertyForm.Dispose();			
		}

		#region private helpers

		/// <summary>
		/// Calls each subscriber separately, marshalling to the owner's thread when the target is
		/// an ISynchronizeInvoke that requires it; an exception in one handler is swallowed so
		/// later handlers still run.
		/// </summary>
		private void OnModifiedChanged(object sender, EventArgs e)
		{
			if (this.ModifiedChanged == null)
				return;

			Delegate[] handlers = this.ModifiedChanged.GetInvocationList();

			foreach (EventHandler handler in handlers)
			{
				try
				{
					ISynchronizeInvoke invoke = handler.Target as ISynchronizeInvoke;
					if (invoke != null && invoke.InvokeRequired)
					{
						invoke.Invoke(handler, new object[] { sender, e });
					}
					else
					{
						handler(sender, e);
					}
				}
				catch
				{

				}
			}
		}
		#endregion

		#region Eventverarbeitung
		/***Änderungen***/
		public void OnDelete(object sender, EventArgs e)
		{
			// Tree editing and sending commands pass straight through to the tree.
			this.tree.OnDelete(sender, e);
		}

		/// <summary>
		/// Does add a new command to the CommandTree. If some CommandTreeItems are selected then a new command is added after the selected item, if not
		/// the item is appended at the end of the CommandTree.
		/// </summary>
		public void OnNewCommand(object sender, EventArgs e)
		{
			this.tree.OnNewCommand(sender, e);
		}

		/// <summary>
		/// Does add a new symbol to the CommandTree. If some CommandTreeItems are selected then a new command is added after the selected item, if not
		/// the item is appended at the end of the CommandTree.
		/// </summary>
		public void OnNewSymbol(object sender, EventArgs e)
		{
			this.tree.OnNewSymbol(sender, e);
		}

		/// <summary>
		/// Does add a new folder to the CommandTree. If some CommandTreeItems are selected then a new command is added after the selected item, if not
		/// the item is appended at the end of the CommandTree.
		/// </summary>
		public void OnNewFolder(object sender, EventArgs e)
		{
			this.tree.OnNewFolder(sender, e);
		}

		/// <summary>
		/// Sends the current CommandTree to the CAN-Bus.
		/// </summary>
		public void Send()
		{
			this.tree.Send();
		}
		#endregion

		#region IUseCanInterface Member
		public SelectedTreeListViewItemCollection SelectedItems { get { return this.tree.SelectedItems; } }

		public CanComm.ICanInterface CanInterface
		{
			get
			{
				return this.tree.CanInterface;
			}
		}

		public int NodeNumber
		{
			get
			{
				return this.tree.NodeNumber;
			}
			set
			{
				this.tree.NodeNumber = value;
			}
		}

		#endregion

		#region IExtendMenu Member
		public string GetVersatileMenuText()
		{
			return this.tree.GetVersatileMenuText();
		}

		public void ExtendVersatileMenu(ToolStripMenuItem item)
		{
			this.tree.ExtendVersatileMenu(item);
		}
		#endregion

		#region ICommandProcessor Member
		public ICommand[] UndoStack
		{
			get
			{
				return this.tree.UndoStack;
			}
		}

		public ICommand[] RedoStack
		{
			get
			{
				return this.tree.RedoStack;
			}
		}

		/// <summary>
		/// Undo and redo handling belong to the tree; this control only forwards.
		/// </summary>
		public bool Do(ICommand command)
		{
			return this.tree.Do(command);
		}

		public ICommand[] Undo(int commands)
		{
			return this.tree.Undo(commands);
		}

		public ICommand[] Redo(int commands)
		{
			return this.tree.Redo(commands);
		}
		#endregion

		#region property interpreter handling

		/// <summary>
		/// A null item is ignored; otherwise the item is subscribed, sized to match, listed and
		/// switched to notify.
		/// </summary>
		internal void AddItem(SymbolInterpreterItem item)
		{
			if (item == null)
				return;
			item.Changed += new EventHandler<System.ComponentModel.PropertyChangedEventArgs>(SymbolInterpreter_Changed);

			// A new item is padded with nulls up to the first existing item's Data count, e.g. 120
			// nulls when the others hold 120 values, so the slices taken by UpdateCurve line up.
			lock (interpreterItemsLocker)
			{
				//make sure the new interpreter data collection has the same count as the other data collections
				if (this.interpreterItems.Any())
					for (int i = this.interpreterItems.First().Data.Count, c = 0; c < i; c++)
						item.Data.Add(null);

				this.interpreterItems.Add(item);
			}

			SymbolInterpreterListViewItem lvItem = new SymbolInterpreterListViewItem(item);

			this.lvSymbolInterpreter.Items.Add(lvItem);
			// Notification is switched on only after the item is listed.
			item.ToggleChangeNotification(true);
		}

		private void ToolStripButtonAdd_Click(object sender, EventArgs e)
		{
			// The new item gets its own axis whose name is numbered against the list view's
			// existing axes.
			AddItem(new SymbolInterpreterItem(this.lvSymbolInterpreter, tree, new CCAxis(CurveWindow.CreateNumberedName(RM.GetString("ccpb.properties.axis.name"), this.lvSymbolInterpreter.AxisCollection))));
		}

		private void ToolStripButtonRemove_Click(object sender, EventArgs e)
		{
			//SymbolInterpreter should only be changeable between loads
			if (this.lvSymbolInterpreter.SelectedItems == null || this.lvSymbolInterpreter.SelectedItems.Count == 0)
				return;

			// Each selected entry is unsubscribed and removed from both interpreterItems and the
			// list view; non-interpreter entries are skipped.
			lock (interpreterItemsLocker)
			{
				//one item can't be selected twice
				foreach (object item in this.lvSymbolInterpreter.SelectedItems)
				{
					SymbolInterpreterListViewItem siLvItem = item as SymbolInterpreterListViewItem;
					if (siLvItem == null)
						continue;

					siLvItem.SymbolInterpreter.Changed -= SymbolInterpreter_Changed;
					this.interpreterItems.Remove(siLvItem.SymbolInterpreter);

					this.lvSymbolInterpreter.Items.Remove(siLvItem);
				}
			}
		}
		#endregion

		#region symbol list for property interpreter

		/// <summary>
		/// Collects top-level symbols and all symbols inside folders at any depth, in tree order;
		/// other item kinds are ignored and a null tree gives an empty list.
		/// </summary>
		private static void Item_EnumerateSymbolNames(object sender, SymbolListEventArgs e)
		{
			List<Symbol> result = new List<Symbol>();
			CommandTree tree = e.CommandTree;

			if (tree != null)
			{
				foreach (object item in tree.Items)
				{
					if (item is CTSymbol)
					{
						result.Add(((item as CTSymbol).CANBase as Symbol));
					}
					else if (item is CTFolder)
					{
						// The folder's first level is walked here; nested folders are handed to
						// GetSymbols.
						CANFolder folder = (item as CTFolder).CANBase as CANFolder;
						foreach (object folderItem in folder.Items)
						{
							if (folderItem is CANFolder)
							{
								result.AddRange(GetSymbols(folderItem as CANFolder));
							}
							else if (folderItem is Symbol)
							{
								result.Add(folderItem as Symbol);
							}
						}
					}
				}
			}
			e.SymbolList = result;
		}

		/// <summary>
		/// Depth-first walk that keeps the folder's item order.
		/// </summary>
		static IEnumerable<Symbol> GetSymbols(CANFolder folder)
		{
			List<Symbol> result = new List<Symbol>();

			foreach (object item in folder.Items)
			{
				if (item is CANFolder)
				{
					result.AddRange(GetSymbols(item as CANFolder));
				}
				else if (item is Symbol)
				{
					result.Add(item as Symbol);
				}
			}

			return result;
		}
		#endregion

		#region curve window
		private void Curve_Disposed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs on the UI thread through BeginInvoke from CurveRefreshInterval.
		/// </summary>
		private void SetRealtimeInterval(int interval)
		{
			this.curve.RealTimeIntervall = (uint)interval;
			this.curve.RealTimeEnabled = true;
		}
		#endregion

		#region curve data

		/// <summary>
		/// Drops the oldest timestamps until below the cap, then appends, so with a cap of 1000 the
		/// list never exceeds 1000; called under dataAssignmentLocker.
		/// </summary>
		private void UpdateXAxisData(IncomingPackage package)
		{
			//store x axis data
			while (XAxisData.Count >= ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues)
				XAxisData.RemoveAt(0);
			XAxisData.Add(package.DateTime);
		}

		#region repaint event handling

		private void Curve_Paint(object sender, PaintEventArgs e)
		{
			this.curveIsPainting = true;
		}

		/// <summary>
		/// The realtime callback does nothing unless a paint happened since the last update.
		/// </summary>
		private bool Curve_DoUpdateData()
		{
			if (!this.curveIsPainting)
				return false;

			this.curveIsPainting = false;
			return UpdateCurve();
		}
		#endregion

		/// <summary>
		/// updates data for selected interpreter properties and xaxis, updates actual curve content with updated data
		/// </summary>
		public bool UpdateCurve()
		{
			//abort on no data
			if (!(this.interpreterItems.Any(i => i.Enabled) && this.curve.Width != 0) || this.curve.Height == 0)
				return false;

			// Any exception is logged and reported as false so the realtime callback keeps
			// running.
			try
			{
				// One instant is used for every window bound in this update.
				DateTime now = DateTime.Now;
				int symbolDataStartIndex;

				List<DateTime> displayedXAxisValues = new List<DateTime>();
				List<CCValues> displayedYValues = new List<CCValues>();
				List<string> curveValueNames;
				uint tinterval;

				// Draining and slicing happen under the lock so Clear cannot empty the lists
				// mid-update.
				lock (this.dataAssignmentLocker)
				{
					IncomingPackage package;
					while (packageQueue.TryDequeue(out package))
					{
						// Packages without a valid time are dropped entirely, adding neither a
						// timestamp nor item values.
						if (package.Package.TimeValid)
						{
							UpdateXAxisData(package);
							UpdateChannelData(package);
						}
					}

					bool empty = false;

					// The window is empty when no timestamp is newer than now minus ShownDuration.
					if (XAxisData.Count(x => x > now.Add(-ShownDuration)) == 0)
						empty = true;

					//get data to show
					symbolDataStartIndex = (XAxisData.FindLastIndex(x => x < now.Add(-ShownDuration))) + 1;

					// Example with ShownDuration 10 s, now 12:00:20 and stamps 12:00:05, 12:00:08,
					// 12:00:15, 12:00:18: the last stamp before 12:00:10 is index 1, so the start
					// is 2 and the x values become 12:00:10, 12:00:15, 12:00:18, 12:00:20.
					if (empty)
					{
						// With no data the x axis still spans the whole window using two points.
						displayedXAxisValues.Add(now.Add(-ShownDuration));
						displayedXAxisValues.Add(now);
					}
					else
					{
						displayedXAxisValues = XAxisData.GetRange(symbolDataStartIndex, XAxisData.Count - symbolDataStartIndex);
						if (displayedXAxisValues.Any() && displayedXAxisValues.First() > now.Add(-ShownDuration))
							displayedXAxisValues.Insert(0, now.Add(-ShownDuration));

						displayedXAxisValues.Add(now);
					}

					// index out of range fix
					if (symbolDataStartIndex <= 0)
						symbolDataStartIndex = 1;

					// The start index raised to at least 1 above applies only to the Data slices
					// below; the x slice was already taken.
					if (empty)
					{
						// Every enabled item gets one null per x value, so the empty window draws
						// no line.
						List<double?> res = new List<double?>();
						for (int i = 0; i < displayedXAxisValues.Count; i++)
						{
							res.Add(null);
						}
						foreach (SymbolInterpreterItem item in interpreterItems.Where(i => i.Enabled))
						{
							item.CurveValues.SetValues(res.ToArray());
							displayedYValues.Add(item.CurveValues);
						}
					}
					else
					{
						foreach (SymbolInterpreterItem item in interpreterItems.Where(i => i.Enabled))
						{
							// Items holding fewer values than the start index are left out of this
							// update.
							if (item.Data.Count < symbolDataStartIndex)
								continue;

							item.CurveValues.SetValues(item.Data.GetRange(symbolDataStartIndex, item.Data.Count - symbolDataStartIndex).ToArray());
							displayedYValues.Add(item.CurveValues);
						}
					}
				}

				// The values are copied into the shared x value set outside the lock, from the
				// local list.
				this.XAxisValues.SetValues(displayedXAxisValues.ToArray());

				// All series are removed and re-added on each update, bracketed so the curve
				// redraws once.
				this.curve.BeginUpdate();
				this.curve.RemoveAll();

				this.curve.AddX(this.XAxisValues);

				curveValueNames = new List<string>();
				foreach (CCValues val in displayedYValues)
				{
					// A clashing name gets "1" appended until unique: a second "Temp" becomes
					// "Temp1", a third becomes "Temp11".
					int j = 1;
					//prevent duplicate names
					while (curveValueNames.Contains(val.Name))
						val.Name = val.Name + j.ToString(CultureInfo.CurrentCulture);

					curveValueNames.Add(val.Name);
					this.curve.AddY(val);
				}

				this.curve.EndUpdate();

				// refresh duration == cycletimeevalfreq
				tinterval = (uint)ApplicationSettings.Settings.Instance.CurveRefreshInterval;
				//only refresh if interval changed
				if (tinterval != this.curve.RealTimeIntervall && this.curve.RealTimeEnabled)
				{
					// The timer is restarted only when the configured interval differs and
					// realtime is on; a frozen curve picks up the new interval later.
					this.curve.RealTimeEnabled = false;
					this.curve.RealTimeIntervall = tinterval;
					this.curve.RealTimeEnabled = true;
				}

				return true;
			}
			catch (Exception e)
			{
				ILog logger = log4net.LogManager.GetLogger("ccd");
				logger.Error(e.Message, e);
				return false;
			}
		}

		/// <summary>
		/// updates the channel data with the incoming package
		/// </summary>
		private void UpdateChannelData(IncomingPackage package)
		{
			// Non-CAN packages give null here, so every item just repeats its last value.
			CanComm.ICanPackage symbolPackage = package.Package as ICanPackage;

			// Each item gets exactly one new value per processed package, matching the one
			// timestamp UpdateXAxisData adds.
			foreach (SymbolInterpreterItem item in interpreterItems)
			{
				//store data valueset
				while (item.Data.Count >= ApplicationSettings.Settings.Instance.MaxPacketsInCurveQueues)
					item.Data.RemoveAt(0);

				//when the channel does not have data yet, it has a length of 0.
				//all data arrays have to be filled up to have the same length. Empty values have to be "null"
				if (item.Data.Count() > 1 && !item.Data.First().HasValue)
				{
					// Leading nulls are replaced by the first real value: [null, null, 3.5, 4]
					// gives offset 2 and becomes [3.5, 3.5, 3.5, 4]; an all-null list gives -1 and
					// stays as is.
					int offset = item.Data.FindIndex(d => d.HasValue);
					if (offset > 0)
					{
						double? firstValue = item.Data[offset];
						item.Data.RemoveRange(0, offset);
						for (int i = 0; i < offset; i++)
						{
							item.Data.Insert(0, firstValue);
						}
					}
				}

				// Only items whose COB-ID matches interpret the package; an uninterpretable
				// payload repeats the last value, or null when there is none.
				if (symbolPackage != null && item.CobID == symbolPackage.COBID)
				{
					//add new valueset
					double? dValue = item.InterpretData(package.Package.Data);
					if (!dValue.HasValue)
						dValue = item.Data.LastOrDefault();
					item.Data.Add(dValue);

					continue;
				}
				// no data avaiable, add copy of last
				item.Data.Add(item.Data.LastOrDefault());
			}
		}
		#endregion

		#region symbol value data packets
		#region queues
		/// <summary>
		/// received packets will be stored here until the curve is updated
		/// </summary>
		private ConcurrentQueue<IncomingPackage> packageQueue = new ConcurrentQueue<IncomingPackage>();
		#endregion
		#endregion

		#region interpreterItems

		/// <summary>All the transformed values are shown here</summary>
		private List<SymbolInterpreterItem> interpreterItems = new List<SymbolInterpreterItem>();
		/// <summary>
		/// a lock for the interpreter items
		/// </summary>
		private object interpreterItemsLocker = new object();
		#endregion

		/// <summary>
		/// a lock for writing to and reading from caches
		/// </summary>
		private object dataAssignmentLocker = new object();

		#region DtpDurationValueChanged

		/// <summary>
		/// While realtime runs the next tick already uses the new duration; when frozen, a refresh
		/// repaints and its Paint sets curveIsPainting.
		/// </summary>
		private void DtpDuration_ValueChanged(object sender, EventArgs e)
		{
			if (this.curve.RealTimeEnabled)
				return;
			this.curve.Refresh();
		}
		#endregion

		#region buttonViewmode
		/// <summary>
		/// Standard view gives the upper panel two thirds of the height, e.g. 400 of 600, and the
		/// list 375 px or half the width when narrower.
		/// </summary>
		private void ButtonViewmode_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Text == RM.GetString("viewmode.standard"))
			{
				this.mainContainer.SplitterDistance = this.Height * 2/3;
				if (this.splitContainerInterpreter.Width > 375)
				{
					this.splitContainerInterpreter.SplitterDistance = 375;
				}
				else
				{
					this.splitContainerInterpreter.SplitterDistance = this.splitContainerInterpreter.Width / 2;
				}
			}

			if (e.ClickedItem.Text == RM.GetString("viewmode.command"))
			{
				// Command view pushes the splitter down so the lower panel keeps only its minimum
				// size.
				this.mainContainer.SplitterDistance = this.mainContainer.Height - this.mainContainer.Panel2MinSize - this.mainContainer.SplitterWidth;
			}

			if (e.ClickedItem.Text == RM.GetString("viewmode.trend"))
			{
				this.mainContainer.SplitterDistance = 0;
				this.splitContainerInterpreter.SplitterDistance = 0;
			}
		}
		#endregion

		#region CurveLog_SetError
		/// <summary>
		/// Curve library errors arrive with the exception as sender; other senders are ignored.
		/// </summary>
		private void CurveLog_SetError(object sender, EventArgs e)
		{
			Exception ex = sender as Exception;

			if (ex == null)
				return;

			ILog logger = log4net.LogManager.GetLogger("ccd");
			logger.Error(ex.Message, ex);
		}
		#endregion

		#region delegates

		/// <summary>
		/// Used by CurveRefreshInterval to post SetRealtimeInterval.
		/// </summary>
		delegate void SetRealtimeIntervalDelegate(int interval);

		#endregion

		#region public events

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.FocusLastChanged"/>.</summary>
		public event EventHandler<EventArgs> FocusLastChanged;

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.PropagateSelection"/>.</summary>
		public event LogWindowDelegates.PropagateSelection PropagateSelection;

		#endregion

		#region public properties

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.Freeze"/>.</summary>
		public bool Freeze
		{
			// Frozen means the curve's realtime updating is off; the setter switches it
			// synchronously on the UI thread.
			get { return !this.curve.RealTimeEnabled; }
			set
			{
				if (this.InvokeRequired)
				{
					this.Invoke(
						new MethodInvoker(delegate { this.curve.RealTimeEnabled = !value; }),
						null
					);
				}
				else
				{
					this.curve.RealTimeEnabled = !value;
				}
			}
		}

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.FocusLast"/>.</summary>
		public bool FocusLast { get; set; }

		#endregion

		#region public functions

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.Add"/>.</summary>
		public void Add(ICommPackage package)
		{
			// Live and filtered packages are both stamped with the arrival time.
			AddPackage(package, DateTime.Now);
		}

		/// <summary>
		/// Touches only interpreterItemsLocker and the concurrent queue; the timestamped data lists
		/// are updated later by UpdateCurve.
		/// </summary>
		private void AddPackage(ICommPackage package, DateTime timeStamp)
		{
			ICanPackage canPackage = package as ICanPackage;

			if (canPackage != null)
			{
				lock (interpreterItemsLocker)
				{
					// Matching enabled items show the package at once; ToList takes a snapshot
					// before ShowPackage runs.
					interpreterItems
						.Where(i => i.CobID == canPackage.COBID)
						.Where(i => i.Enabled)
						.ToList()
						.ForEach(i => i.ShowPackage(canPackage));
				}
			}

			// Oldest entries are dropped while above the limit, so with a limit of 500 the queue
			// holds at most 501 after enqueueing.
			while (this.packageQueue.Count > ApplicationSettings.Settings.Instance.MaxPacketsInIntermediateCurveQueues)
			{
				IncomingPackage package1;
				packageQueue.TryDequeue(out package1);
			}
			packageQueue.Enqueue(new IncomingPackage(package, timeStamp));
		}

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.UpdateItems"/>.</summary>
		public void UpdateItems()
		{ }

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.Filtered"/>.</summary>
		public void Filtered(ICommPackage package)
		{
			AddPackage(package, DateTime.Now);
		}

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.Clear"/>.</summary>
		public void Clear()
		{
			// Empties timestamps and item data under the data lock; queued packages stay and are
			// processed on the next update.
			lock (dataAssignmentLocker)
			{
				this.XAxisData.Clear();
				this.interpreterItems.ForEach(i => i.Clear());
			}
		}
		#endregion

		#region ILogFileViewer Member

		public event EndReachedDelegate EndReached;

		public void Reset()
		{
		}

		void ILogFileViewer.Load(ICommPackage[] packages, bool up)
		{
		}

		public void EndLogMode()
		{
		}

		#endregion

		#region protected event-raising functions

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.OnFocusLastChanged"/>.</summary>
		protected virtual void OnFocusLastChanged()
		{
			// FocusLastChanged is signalled asynchronously through EventHelpers.
			EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
		}

		/// <summary>See <seealso cref="ControlsBase.ILogWindow.OnPropagateSelection"/>.</summary>
		protected virtual void OnPropagateSelection(ICommPackage[] packages)
		{
			if (PropagateSelection != null)
				PropagateSelection(this, new LogWindowDelegates.PropagateArgs(packages));
		}

		protected virtual void OnEndReached(bool top, uint packageNumber)
		{
			if (EndReached != null)
				EndReached(this, new EndReachedArgs(top, packageNumber));
		}
		#endregion

	}
}
