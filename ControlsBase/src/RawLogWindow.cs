/*
 * Shows communication packages as a tree: each package is a top-level row with its first 16 data
 * bytes, and expanding it shows one row for each further 16-byte block. Add queues packages under
 * lock(this), UpdateItems moves them into the model's ring buffer, and the Tree base draws the
 * rows through LogModel, which builds Node and SubNode wrappers on request. While FocusLast is
 * set, each paint focuses the newest row so new packages scroll into view; user focus changes
 * clear it and, on idle, pass the focused package to PropagateSelection listeners. Filtered
 * packages are counted in one extra last row. The ILogFileViewer methods load a fixed set of
 * packages for browsing, and PageUp, Home or Up on the first row raise EndReached so earlier
 * packages can be loaded.
 */
using System;
using System.Drawing.Imaging;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BravoVel;
using BravoVel.Header;
using CommBase;
using CommBase.Filter;
using ApplicationSettings;
using ControlsBase;
using SelveRel.Tools.EventHandling;
using System.Xml.Serialization;

namespace ControlsBase
{
	/// <summary>
	/// Window that shows log messages from Device or LRFDataModel
	/// </summary>
	public class RawLogWindow : Tree, ILogWindow, IDisplayCommPackages, IUseFilter, ILogFileViewer
	{
		private const int MAX_ITEM_COUNT = 5000;

		public RawLogWindow()
		{
			LevelIndention = 0;
			ShowRootLines = false;
			// The typed logModel field holds the same object as Model, so the model can be used
			// without a cast on each access.
			Model = new LogModel(this);
			logModel = ( (LogModel)Model );
			
			// The four columns follow the Column enum order (number, hex data, ASCII, time); the
			// header texts come from the localized resources.
			Columns.Add(new HeaderSection(RM.GetString("no"),100));
			Columns.Add(new HeaderSection( RM.GetString("data"),280));
			Columns.Add(new HeaderSection(RM.GetString("ascii"),140));
			Columns.Add(new HeaderSection(RM.GetString("time"),100));

			FocusedNodeChanged += new EventHandler(LogWindow_FocusedNodeChanged);
			// On idle, focus changes are passed on to the property editor and PropagateSelection,
			// outside of painting.
			Application.Idle += new EventHandler(Application_Idle);

			this.KeyDown += new KeyEventHandler(RawLogWindow_KeyDown);
			// Help for this control is routed to App.Help by topic.
			helpProvider1.HelpNamespace = App.Help;
			helpProvider1.SetHelpNavigator(this,HelpNavigator.Topic);

		}

		#region Focus last (Receive new packages)
		/// <summary>
		/// Set by user focus changes and by OnGotFocus; Application_Idle consumes it, so each
		/// change is handled once.
		/// </summary>
		bool updateProperties = false;
		/// <summary>
		/// FocusLast as seen by the previous idle pass, so Application_Idle can detect a switch
		/// from false to true.
		/// </summary>
		bool lastFocusLast = true;
		/// <summary>
		/// True while OnPaint runs, so the focus change made by FocusLastItem is not taken as user
		/// navigation.
		/// </summary>
		bool inPaint = false;
		private void LogWindow_FocusedNodeChanged(object sender, EventArgs e)
		{
			// Focus changes made during painting or on an empty model leave FocusLast as it is.
			if (inPaint || Model.Count <= 0) return; //Only when controlled updated

			updateProperties = true;
			// FocusLast becomes true only when the focus is on the newest package row while it is
			// collapsed, or on the last sub row of that row while it is expanded; any other focus
			// turns it off.
			INode[] selectedNode = FocusedNode;
			// FocusedNode is the path from the top level: one entry for a package row, two for a
			// package row and one of its sub rows.
			if (selectedNode == null || selectedNode.Length == 0) //is last node focused?
			{//not focused, focused selected
				FocusLast = false;
				return;
			}
			//focus last exists

			//is last focused?
			if ( //Lastnode, not expanded
				( selectedNode.Length == 1 && !IsExpanded(selectedNode) && selectedNode[0].Equals(Model.GetChild(Model.Count - 1)) ) ||
					//Lastnode, expanded, last subnode
				( selectedNode.Length == 2 && IsExpanded(new INode[] { selectedNode[0] }) && selectedNode[0].Equals(Model.GetChild(Model.Count-1)) && selectedNode[1].Equals(selectedNode[0].GetChild(selectedNode[0].Count-1))) 
				)
			FocusLast = true; else FocusLast = false;

		}

		/// <summary>
		/// Packages queued by Add under lock(this); UpdateItems moves them into the ring buffer, so
		/// adding never touches the buffer that painting reads under lock(Model).
		/// </summary>
		System.Collections.ArrayList newPackages = new System.Collections.ArrayList();
		
		protected override void OnPaint(PaintEventArgs e)
		{
			inPaint = true;
			// The model lock keeps UpdateItems, Clear and Select from changing the buffer while
			// the newest row is focused and the rows are drawn.
			lock (Model) {
				if ( FocusLast) FocusLastItem();
				base.OnPaint(e);					
			}
			inPaint = false;
		}

		/// <summary>
		/// Draws the data column in the fixed-width font with a gray offset strip: sub rows show
		/// their byte offset in hex, an expanded package row shows offset 00 and a line on top, and
		/// the last sub row gets a line at the bottom, so each expanded package is framed. The
		/// ASCII column also uses the fixed font and adds the frame lines; other columns are left
		/// to the base.
		/// </summary>
		protected override void DrawItem (Graphics g, INode node, int column, bool focused, bool selected, bool expanded, Font font, Brush textBrush, StringFormat format, Rectangle rect, string text)
		{
			if (column ==  1) // Data
			{
				// The strip width is measured once from three digits, so offsets up to 0xFFF fit.
				if (offsetWidth == 0 ) offsetWidth = (int)g.MeasureString("000",fixedWidthFont).Width+2;

				Rectangle boundRectangle = rect;

				// When focused, the filled area starts one pixel lower and is two pixels shorter
				// than the cell.
				if (focused)
				{
					boundRectangle.Y++;
					boundRectangle.Height -= 2;
					if ( column == 0) boundRectangle.X++;
					if (column == 3) boundRectangle.Width -= 1;
				}

				
				LogModel.SubNode subNode = node as LogModel.SubNode;
				if (subNode != null)
				{
					// Offsets below 256 get two hex digits after a space, so both forms are three
					// characters wide: offset 16 gives " 10", offset 272 gives "110".
					if ( subNode.Offset < 256 ) text = string.Format(" {0:X2} {1}",subNode.Offset,text); else text = string.Format("{0:X3} {1}",subNode.Offset,text);
					Rectangle offsetRect = boundRectangle;
					offsetRect.Width = offsetWidth;
					boundRectangle.X += offsetWidth;
					boundRectangle.Width -= offsetWidth;
					// The offset strip always stays gray; only the byte area to its right shows
					// the selection.
					g.FillRectangle(packetBoundBrush, offsetRect);
					if (!selected)
					{
						g.FillRectangle(WindowBrush, boundRectangle);
						// Closes the package's frame under its last 16-byte row.
						if ( subNode.isLastChild() )
							g.DrawLine(packetBoundPen, rect.Left, rect.Bottom -1, rect.Right-1, rect.Bottom-1);
					}
					else g.FillRectangle( this.Focused ? FocusedSelectedBrush : SelectedBrush  , boundRectangle);
					// The text is drawn over the whole cell, so its offset prefix lands in the
					// gray strip.
					g.DrawString(text, fixedWidthFont, textBrush, rect, format);
				}
				else if (expanded)
				{
					// An expanded package row holds the first 16 bytes, so its offset is 00; the
					// line on top opens the package's frame.
					text = " 00 " + text;
					Rectangle offsetRect = boundRectangle;
					offsetRect.Width = offsetWidth;
					boundRectangle.X += offsetWidth;
					boundRectangle.Width -= offsetWidth;
					g.FillRectangle(packetBoundBrush, offsetRect);
					if (!selected)
					{
						g.FillRectangle(WindowBrush, boundRectangle);
						g.DrawLine(packetBoundPen, rect.Left, rect.Top, rect.Right, rect.Top);
					}
					else g.FillRectangle( this.Focused ? FocusedSelectedBrush : SelectedBrush , boundRectangle); 				
					g.DrawString(text, fixedWidthFont, textBrush, rect, format);
				}
				else
				{
					// Collapsed rows get no offset strip.
					g.FillRectangle(selected ? ( this.Focused ? FocusedSelectedBrush : SelectedBrush ) : WindowBrush, boundRectangle);
					g.DrawString(text, fixedWidthFont, textBrush, rect, format);					
				}
			}// data
			else if ( column == 2) // draw ascii column
			{
				// The base draws the ASCII text with the fixed-width font; selected rows get no
				// frame lines.
				base.DrawItem (g, node, column , focused, selected, expanded, fixedWidthFont, textBrush, format,  rect, text);
				if (selected) return;
				LogModel.SubNode subNode = node as LogModel.SubNode;
				if (subNode != null)
				{
					// Right-hand frame line for every row inside an expanded package.
					g.DrawLine(packetBoundPen, rect.Right -1, rect.Top, rect.Right-1, rect.Bottom);					
					if ( subNode.isLastChild() )
						g.DrawLine(packetBoundPen, rect.Left, rect.Bottom -1, rect.Right-1, rect.Bottom-1);					
				}
				else if (expanded)
				{
					g.DrawLine(packetBoundPen, rect.Right -1, rect.Top, rect.Right-1, rect.Bottom);					
					g.DrawLine(packetBoundPen, rect.Left, rect.Top, rect.Right, rect.Top);					
				}
			}
			else
			{
				base.DrawItem (g, node, column , focused, selected, expanded, font, textBrush, format,  rect, text);			
			}// data
		}

		
		/// <summary>
		/// Focuses, selects and scrolls to the newest row: the last sub row if the newest package
		/// has sub rows and is expanded, otherwise the top-level row. When the filtered row is
		/// shown it is the last child, so it takes the focus. Called from OnPaint under the model
		/// lock.
		/// </summary>
		private void FocusLastItem()
		{
			// Checks the buffer, not Model.Count, so nothing is focused while no package is
			// buffered.
			if (logModel.ItemBuffer.Count > 0)
			{
				INode lastNode = Model.GetChild(Model.Count - 1);
				if ( lastNode.Count > 0 && IsExpanded(new INode[] { lastNode }) ) FocusedNode = new INode[] { lastNode, lastNode.GetChild(lastNode.Count-1) };
				else FocusedNode = new INode[] { lastNode };
				RemoveSelection();
				SetSelected(FocusedNode,true);
				EnsureVisible(FocusedNode);
			}
		}
		#endregion

		#region Navigation with keys - don't send pgup if it is the begin of the window.
		//If it is the begin of the window, raise the EndReached event so that the previous packets can be loaded.
		protected override bool KeyPressed(Keys key)
		{
			// PageUp, Home or Up on the first row raise EndReached with the oldest buffered
			// package ID and consume the key, so a listener can load earlier packages; all other
			// cases go to the base navigation.
			switch( key )
			{
				case Keys.PageUp: 
				case Keys.Home:
				case Keys.Up :
					lock (Model) {				
						INode[] selectedNodes = FocusedNode;
						// Only a single-entry path, a top-level row, can be the first row.
						if (selectedNodes == null || selectedNodes.Length != 1) break;
						//Display first package
						if (Model.Count > 0 && selectedNodes[0].Equals(Model.GetChild(0)))
						{
							RaiseEndReached(true,((CommBase.ICommPackage)logModel.ItemBuffer[0]).ID);
							return true;
						}
					}					
					break;
				// Downward keys need no special handling.
				case Keys.PageDown :
				case Keys.End:
				case Keys.Down:
					break;
			}
			return base.KeyPressed (key);
		}
		#endregion

		#region Copy and Paste functions!!
		private void RawLogWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+C copies the focused package.
			if (e.KeyCode == Keys.C && e.Control) EditCopy();
		}

		/// <summary>
		/// Occurs when the begin of the window is reached.
		/// </summary>
		public event EndReachedDelegate EndReached;

		private void  RaiseEndReached(bool top, uint packageNumber)
		{
			// The arguments carry the direction and the ID of the package at the edge of the
			// window.
			if ( EndReached != null ) EndReached(this,new EndReachedArgs(top,packageNumber));
		}

		/// <summary>
		/// Turns focus changes into updates once the control is idle and visible: when FocusLast
		/// has just switched from false to true the property editor is cleared; when the user
		/// focuses a row other than the newest, the selection is propagated and the editor cleared.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (!Visible) return; //only when control is visible!
			
			if (this.Focused && FocusLast && !lastFocusLast && updateProperties) 
			{
				CommonWindows.Instance.PropertyEditor.SelectProperties(null);
				updateProperties = false;
			}
			// Stored for the next pass, so the transition check above fires only once per switch.
			lastFocusLast = FocusLast;

			if (this.Focused && !FocusLast && updateProperties) 
			{
				RaisePropagateSelection();
				CommonWindows.Instance.PropertyEditor.SelectProperties(null);
				updateProperties = false;
			}
		}

		/// <summary>
		/// Sends the package behind the deepest focused node; for the filtered row neither type
		/// matches and the arguments carry a null array.
		/// </summary>
		private void RaisePropagateSelection()
		{
			
			if ( PropagateSelection== null ) return;
			lock (Model) {
				INode[] selectedNodes = FocusedNode;
				if (selectedNodes == null || selectedNodes.Length == 0) return; //nothing selected
				CommBase.ICommPackage[] package = null;
				if (  selectedNodes[selectedNodes.Length-1] is LogModel.Node)
				{
					LogModel.Node node = (LogModel.Node)selectedNodes[selectedNodes.Length-1];
					package = new CommBase.ICommPackage[] { node.CommPackage};
				}
				else if (   selectedNodes[selectedNodes.Length-1] is LogModel.SubNode)
				{
					LogModel.SubNode node = (LogModel.SubNode)selectedNodes[selectedNodes.Length-1];
					package = new CommBase.ICommPackage[] { node.CommPackage};

				}				
				PropagateSelection( this, new LogWindowDelegates.PropagateArgs(package));
			}

		}


		/// <summary>
		/// Copies only the first entry of the focus path, the top-level row even when a sub row is
		/// focused, so the whole package data is copied both as a ClipStruct and as text.
		/// </summary>
		private void EditCopy()
		{

			INode[] nodes = FocusedNode;
			if ( nodes == null || nodes.Length < 1) return;

			IDataObject data = new DataObject();
			ClipStruct info = new ClipStruct("root");
			StringBuilder text = new StringBuilder();

			INode node = nodes[0];
			AddToClipInfo(info, node, text );
		
			data.SetData(typeof(ClipStruct),info);
			data.SetData(typeof(string),text.ToString());
			Clipboard.SetDataObject(data);

		}
		
		/// <summary>
		/// Nodes that are not ICommNode, such as the filtered row, add nothing, leaving an empty
		/// root and empty text.
		/// </summary>
		private static void AddToClipInfo(ClipStruct info, INode node, StringBuilder text)
		{
			LogModel.ICommNode commNode = node as LogModel.ICommNode;
			if ( commNode != null )
			{
				byte[] package = commNode.CommPackage.Data;
				ClipStruct packageInfo = info.NewChild("package");
				// The package becomes a "package" child holding all its data formatted by
				// StringToBinary, and the same text is appended as one line ending in CRLF.
				packageInfo.SetData("data",StringToBinary.ToString(package));
				text.AppendFormat("{0}\r\n",StringToBinary.ToString(package));
			}
		}

		#endregion
		protected override void OnGotFocus(EventArgs e)
		{
			// Gaining focus marks the properties for update on the next idle pass.
			updateProperties = true;
			base.OnGotFocus(e);
		}

		#region ILogWindow implementation
		/// <summary>
		/// Occurs when package should be selected
		/// </summary>
		public event LogWindowDelegates.PropagateSelection PropagateSelection;

		/// <summary>
		/// LogWindow should focus (select) the specified packages.
		/// </summary>
		public void Select(CommBase.ICommPackage[] packages)
		{
			// The old selection is removed even when the window is hidden; an empty array selects
			// nothing, and Invalidate runs in finally on every path.
			RemoveSelection();
			if (!Visible) return;
			try {
				if (packages.Length == 0) return;
				lock (Model) {
					// Node equality compares packages, so these new wrappers equal the rows that
					// GetChild builds.
					INode[] nodes = logModel.GetNodes(packages);
					if (nodes == null || nodes.Length == 0) return;
					SetSelected(nodes, true);				
					EnsureVisible(nodes);
				}
			}
			finally {
				Invalidate();
			}
		}

		/// <summary>
		/// Package sources call this method to update displayed items (packages).
		/// </summary>
		public void UpdateItems()
		{
			// Locks this before Model, the same order as ILogFileViewer.Load; when the ring buffer
			// is full, the oldest packages are overwritten.
			lock (this) {
				lock (Model) {
					int count = newPackages.Count;
					logModel.ItemBuffer.AddRange(newPackages.ToArray());
					newPackages.Clear();
					// ItemIDOffset -1 marks a cleared log; the first package after it sets the
					// base, so row numbers start at 0: a first ID of 120 makes package 125 show as
					// 5.
					if (logModel.ItemIDOffset == -1 && logModel.ItemBuffer.Count  > 0) logModel.ItemIDOffset  = (int)( (CommBase.ICommPackage)logModel.ItemBuffer[0]).ID;

				}
			}

			Invalidate();

		}

		/// <summary>
		/// Clear all items and reset counter.
		/// </summary>
		public void Clear()
		{
			// Queued packages that UpdateItems has not moved yet stay in newPackages and show up
			// after the next UpdateItems.
			lock (Model) {
				logModel.ItemIDOffset = -1;
				logModel.ItemBuffer.Clear();
				FocusedNode = null;
				RemoveSelection();				
				Invalidate();
			}
		}

		/// <summary>
		/// Do not send read rom (incomming) or write to (outgoing) device
		/// </summary>
		public bool Freeze {get;set;} 


		/// <summary>
		/// Add command package for display or uppdate. Call UpdateItems afterwards.
		/// Packages with error codes are not added in LogWindow.
		/// </summary>
		/// <param name="package">Package to add.</param>
		public void Add(CommBase.ICommPackage package)
		{
			// Error packages are dropped; every added package also resets the filtered count, so
			// the filtered row disappears until another package is filtered.
			if (package is ICommOutgoingErr) return; //never add exceptions!!
			LogModel.FilteredNode.Instance.Clear();
			lock (this)
			{
				newPackages.Add(package);
			}
		}
		
		/// <summary>
		/// True once a package has been filtered since the last Add or reset, outside log-file
		/// mode; LogModel then adds one extra last row.
		/// </summary>
		bool IsFiltered {get {return !displayingLogData && LogModel.FilteredNode.Instance.ID != uint.MaxValue;}}

		/// <summary>
		/// Adds a package that is filtered.
		/// This method displayes the number of the last filtered package.
		/// </summary>
		/// <param name="package">Package that was filtered.</param>
		public void Filtered(CommBase.ICommPackage package)
		{
			// Counts the package and keeps its ID, which makes IsFiltered true.
			LogModel.FilteredNode.Instance.Add(package);
		}


		#endregion
		#region Focus last
		/// <summary>
		/// While FocusLast is true, the last logged node is focused and invisible to the user.
		/// LogWindow automatically shows newly logged packages.
		/// </summary>
		public event EventHandler<EventArgs> FocusLastChanged;

		private void RaiseFocusLastChanged()
		{
			EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
		}

		/// <summary>
		/// While FocusLast is true, the last logged node is focused and invisible to the user.
		/// LogWindow automatically shows newly logged packages.
		/// </summary>
		public bool FocusLast
		{
			get 
			{
				return focusLast;
			}
			set
			{
				// Only a real change raises FocusLastChanged and repaints; when set to true, the
				// repaint focuses the newest row.
				if (focusLast == value) return;
				focusLast = value;
				RaiseFocusLastChanged();
				Invalidate();
			}

		}

		public IFilterManager Filter
		{
			get { 
				return filterManager; 
			}
		}
		#endregion
		private IFilterManager filterManager = null;

		#region colors
		/// <summary>
		/// Starts true, so a new window follows incoming packages.
		/// </summary>
		private bool focusLast = true;
		/// <summary>
		/// Zero until the first data cell is drawn, when DrawItem measures it.
		/// </summary>
		private int offsetWidth = 0;
		/// <summary>
		/// Shared by all instances; monospaced so the hex and ASCII columns line up.
		/// </summary>
		private static Font fixedWidthFont = new Font(FontFamily.GenericMonospace,  Control.DefaultFont.Size);		
		private Brush packetBoundBrush = new SolidBrush(Color.LightGray);
		private Pen packetBoundPen = new Pen(new SolidBrush(Color.LightGray) );

		#endregion


		#region ILogFileViewer
		/// <summary>
		/// A base of 0 makes rows show the package IDs unchanged.
		/// </summary>
		void ILogFileViewer.Reset()
		{
			logModel.ItemIDOffset = 0;
		}


		/// <summary>
		/// Replaces the content with the given packages and focuses the last row when up is true
		/// (its last sub row if expanded), otherwise the first row; then enters log-file mode,
		/// which hides the filtered row.
		/// </summary>
		void ILogFileViewer.Load(CommBase.ICommPackage[] packages, bool up)
		{
			lock (this)
			{
				lock (Model)
				{
					// Queued live packages are dropped, so only the loaded packages are shown.
					newPackages.Clear();
					Clear();
					foreach ( ICommPackage p in packages ) Add(p);
					UpdateItems();
				INode[] selected;
				if (up) {
					INode last = Model.GetChild(Model.Count-1);
					selected = new INode[] { last};
					if ( last.Count > 0 && IsExpanded(selected) ) selected = new INode[] {last, last.GetChild(last.Count-1)};
				}
				else 	selected = new INode[] {  Model.GetChild(0) };
				FocusedNode = selected;				
				SetSelected(FocusedNode,true);				
				EnsureVisible(FocusedNode);
				Invalidate();
				// Set last; IsFiltered reads it from here on.
				displayingLogData = true;
				}
			}

		}

		/// <summary>
		/// Leaves log-file mode and resets the filtered count; the loaded rows stay until cleared
		/// or replaced.
		/// </summary>
		void ILogFileViewer.EndLogMode()
		{
			LogModel.FilteredNode.Instance.Clear();
			displayingLogData = false;
		}

		private bool displayingLogData = false;
		#endregion

		#region Treemodel
		enum Column
		{
			/// <summary>
			/// Column indexes as used by DrawItem and the GetText arrays; COUNT is the number of
			/// columns.
			/// </summary>
			No = 0,
			Data,
			Ascii,
			Time,
			COUNT
		}


		/** Treemodel for LogWindow */
		private LogModel logModel;
		/// <summary>
		/// Root of the tree: its children are the buffered packages in buffer order, plus the
		/// filtered row as the last child while IsFiltered. Node and SubNode objects are created on
		/// each request and compared by package and offset, not by reference.
		/// </summary>
		private class LogModel : INode
		{
			private RawLogWindow logWindow;

			public RingBuffer ItemBuffer {get{return itemBuffer;}}
			/// <summary>
			/// Holds at most 5000 packages; adding more overwrites the oldest.
			/// </summary>
			private RingBuffer itemBuffer = new RingBuffer(5000);
			
			private int itemIDOffset = 0;
			public LogModel(RawLogWindow logWindow)
			{
				this.logWindow = logWindow;
				// Each new model replaces the shared FilteredNode instance with one bound to this
				// window.
				LogModel.FilteredNode.InitInstance(logWindow);
			}

			public void GetText(string[] text)
			{
			}
			public int Count {get {return ItemBuffer.Count + (logWindow.IsFiltered ?  1 : 0 ); } }

			/// <summary>
			/// Each call makes a new Node for buffer index childIndex.
			/// </summary>
			public INode GetChild(int childIndex)
			{
				if ( logWindow.IsFiltered && childIndex == Count-1 ) return LogModel.FilteredNode.Instance;
				else  return new Node(this,childIndex);
			}

			/// <summary>
			/// Finds the buffer position of the node's package by reference; returns -1 for an
			/// empty buffer or a package older than the oldest buffered one.
			/// </summary>
			public int GetIndexOfChild(INode node)
			{
				if ( node is LogModel.FilteredNode ) //last node
				{
					return Count-1;
				}
				else
				{
					Node cNode = node as Node;
					if (itemBuffer.Count < 1 || ((CommBase.ICommPackage)itemBuffer[0]).ID > cNode.CommPackage.ID  ) return -1;
					CommBase.ICommPackage package = cNode.CommPackage;
					int count = itemBuffer.Count;
					for (int i = 0; i < count; i++) 
						if ( (CommBase.ICommPackage)itemBuffer[i] == package ) return i;
					return -1;
				}
			}

			public  LogModel.Node[] GetNodes(CommBase.ICommPackage[] packages)
			{
				LogModel.Node[] nodes = new Node[packages.Length];
				for (int i = 0; i < packages.Length; i++)
					nodes[i] = new Node(this, packages[i]);
				return nodes;
			}

			public int ItemIDOffset
			{
				get{return itemIDOffset;}
				set{itemIDOffset = value;}
			}
			public Brush GetBrush()
			{
				return Brushes.Black;
			}

			/// <summary>
			/// Represents one filtered node.
			/// </summary>
			public class FilteredNode : INode
			{
				/// <summary>
				/// Single row that reports how many packages were filtered since the last reset.
				/// </summary>
				private RawLogWindow logWindow;
				/// <summary>
				/// Only one instancen is needed!
				/// </summary>
				private static FilteredNode theNode;	
				private int cnt;
				/// <summary>
				/// uint.MaxValue means that nothing was filtered; IsFiltered tests for it.
				/// </summary>
				private uint lastFilteredID;


				/// <summary>
				/// A new instance
				/// </summary>
				/// <param name="logWin">Rawlogwindows</param>
				public static void  InitInstance(RawLogWindow logWin)
				{
					theNode = new FilteredNode(logWin);
				}

				/// <summary>
				/// FilterNote is singelton property - use this always.
				/// </summary>
				public static FilteredNode Instance {get {return theNode;} }

				private FilteredNode(RawLogWindow logWindow)
				{
					this.logWindow = logWindow;
					cnt = 0;
					lastFilteredID = uint.MaxValue;
				}

				/// <summary>
				/// Every FilteredNode equals every other, so a focus path to the filtered row still
				/// matches after GetChild returns it again.
				/// </summary>
				public override bool Equals(object obj)
				{
					return obj is FilteredNode;
				}

				public override int GetHashCode()
				{
					return logWindow.GetHashCode();
				}


				/// <summary>
				/// Last ID
				/// </summary>
				public uint ID {get{return lastFilteredID;}}

				public void Add(CommBase.ICommPackage package)
				{
					cnt++;
					lastFilteredID = package.ID;
				}
				public void Clear()
				{
					cnt = 0;
					lastFilteredID = uint.MaxValue;
				}

				public void GetText(string[] text)
				{
					// Only the data column is filled, with the count put into a format string from
					// the resources.
					text[1] = string.Format(RM.GetString("filteredPackageCount"),cnt);
				}

				public int Count {get{return 0;}}

				public INode GetChild(int index)
				{
					return null;
				}

				public int GetIndexOfChild(INode node)
				{
					return - 1;
				}
		
				public Brush GetBrush()
				{
					return Brushes.Black;
				}

			}

			/// <summary>
			/// Common Node-Interface for Node and SubNode
			/// </summary>
			public interface ICommNode : INode
			{

				CommBase.ICommPackage CommPackage {get;}

			}

			/// <summary>
			/// Represents 1 node.
			/// </summary>
			public class Node : ICommNode, INode
			{
								
				/// <summary>
				/// Package row; it reads its package once when built, so it keeps that package
				/// after the buffer moves on.
				/// </summary>
				private CommBase.ICommPackage package;
				private LogModel model;
				/// <summary>
				/// 
				/// </summary>
				/// <param name="model">Model</param>
				/// <param name="index">Index into ItemBuffer</param>
				public Node(LogModel model, int index)
				{
					this.model = model;
					package = (CommBase.ICommPackage)model.itemBuffer[index];
				}
				public Node(LogModel model, CommBase.ICommPackage package)
				{
					this.model = model;
					this.package = package;
				}

				public CommBase.ICommPackage CommPackage {get {return package;} }

				public void GetText(string[] text)
				{
					CommBase.ICommPackage package = CommPackage;
					// Error packages show X; outgoing rows are marked "<-" and incoming "->",
					// followed by the ID minus ItemIDOffset; the data and ASCII columns show only
					// the first 16 bytes.
					if (package is ICommOutgoingErr) text[0] = "X";
					else if ( package is IOutgoingCommPackage ) text[0] = "<- " + (package.ID - model.ItemIDOffset).ToString();
					else if ( package is IIncomingCommPackage ) text[0] = "-> " + (package.ID - model.ItemIDOffset).ToString();
					text[1] = StringToBinary.ToString(package.Data,0,16,4,16);
					text[2] = StringToBinary.ToASCII(package.Data,0,16);
					// The time column stays empty when the package time is not valid.
					if ( package.TimeValid ) text[3] = package.Time.ToString(RM.GetString("log.timeFormat"));else text[3] = string.Empty;
				}

				public int Count 
				{
					get
					{
						if (model.itemBuffer.Count < 1 || ((CommBase.ICommPackage)model.itemBuffer[0]).ID > CommPackage.ID  ) return 0;
						// One sub row for each started 16-byte block after the first: 40 bytes
						// give ceil(40/16) - 1 = 2. Packages older than the oldest buffered one
						// get none.
						return (int) Math.Ceiling( CommPackage.Data.Length/16d) - 1;}
				}

				public INode GetChild(int childIndex)
				{
					if (model.itemBuffer.Count < 1 || ((CommBase.ICommPackage)model.itemBuffer[0]).ID > CommPackage.ID  ) return null;
					// Sub row i starts at byte (i + 1) * 16, so child 0 starts at 16 and child 1
					// at 32.
					return new SubNode(model,package, (childIndex + 1) * 16,this);
				}

				public int GetIndexOfChild(INode node)
				{
					SubNode subNode = node as SubNode;
					if (model.itemBuffer.Count < 1 || ((CommBase.ICommPackage)model.itemBuffer[0]).ID > CommPackage.ID  ) return -1;
					// Taken from the sub row's own offset, not from a search.
					return subNode.Index;
				}
		
				public Brush GetBrush()
				{
					return Brushes.Black;
				}

				/// <summary>
				/// Wrappers of the same package are equal, so freshly built nodes match the focused
				/// path.
				/// </summary>
				public override bool Equals(object obj)
				{
					Node node = obj as Node;
					if (node == null) return false;
					return node.CommPackage.Equals( CommPackage);
				}

				public override int GetHashCode()
				{
					return CommPackage.GetHashCode();
				}
			}


			/// <summary>
			/// Represents 1 sub node.
			/// </summary>
			public class SubNode : INode
			{			

				/// <summary>
				/// Byte offset of this row in the package data, a multiple of 16 starting at 16.
				/// </summary>
				private int offset;
				private Node parent;
				private LogModel model;
				private CommBase.ICommPackage package;

				public CommBase.ICommPackage CommPackage { get{return package;} }

				/// <summary>
				/// 
				/// </summary>
				/// <param name="model">Model</param>
				/// <param name="package">Package</param>
				/// <param name="offset">Offset into Package.Data</param>
				public SubNode(LogModel model,CommBase.ICommPackage package, int  offset, Node parent) //+
				{
					this.model = model;
					this.offset = offset;
					this.parent = parent;
					this.package = package;

				}

				public void GetText(string[] text)
				{
					CommBase.ICommPackage package = CommPackage;
					text[0] = string.Empty;
					text[1] = StringToBinary.ToString(package.Data,offset, 16,4,16);
					text[2] = StringToBinary.ToASCII(package.Data,offset,16);
					text[3] = string.Empty;
				}

				public int Count 
				{
					get{return 0;}
				}

				public INode GetChild(int childIndex)
				{
					return null;
				}

				public int GetIndexOfChild(INode node)
				{
					return -1;
				}
		
				public Brush GetBrush()
				{
					return Brushes.Black;

				}

				public int Index
				{
					get
					{
						// Inverse of Node.GetChild: offset 32 gives 32 / 16 - 1 = 1.
						return offset / 16-1;
					}
				}

				public Node Parent { get{return parent;} }

				public override bool Equals(object obj)
				{
					SubNode sNode = obj as SubNode;
					if (sNode == null) return false;
					// Equal when both wrap the same package at the same offset.
					return sNode.CommPackage.Equals( CommPackage) && sNode.offset == offset;
				}

				public override int GetHashCode()
				{
					return CommPackage.GetHashCode() + offset;
				}
				public int Offset { get {return offset;} }

				public bool isLastChild()
				{
					// True for the row that holds the final bytes: with 40 bytes, offset 32 gives
					// 48 >= 40.
					return offset + 16 >= CommPackage.Data.Length;
				}
			}
		}
		#endregion

		/// <summary>
		/// Set up in the constructor with App.Help as its help file.
		/// </summary>
		private HelpProvider helpProvider1 = new HelpProvider();			
	}
}
