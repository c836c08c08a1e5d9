/*
 * Shows DeviceNet packages taken from CAN traffic as rows of a tree control, paints rows with
 * protocol errors in red, and passes the focused package to the shared property editor and to
 * PropagateSelection listeners. Add and ProtocolError only queue data under lock(this).
 * UpdateItems drains that queue into LogModel and attaches the queued errors, skipping packages
 * that belong to a stream. LogModel turns its buffered packages into ItemNode rows, stream members
 * into StreamItemNode children, and, while filtered packages are pending in live mode, a trailing
 * FilteredNode row. ILogFileViewer.Load swaps in log file content and sets displayingLogData until
 * EndLogMode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BravoVel;
using BravoVel.Header;

using CommBase;
using CommBase.Protocol;
using CommBase.Filter;

using Can;
using CanComm;
using CanComm.Filter;

using DeviceNetProtocol;
using DeviceNetProtocol.Filter;

using ControlsBase;
using SelveRel.Tools;
using SelveRel.Tools.EventHandling;
using ApplicationSettings;
using System.Collections;
using System.Collections.Generic;

namespace ProtcolWindow.DeviceNet
{
	[CLSCompliant(false)]
	public class LogWindow : BravoVel.Tree, ILogWindow, ControlsBase.IDisplayCommPackages, IUseFilter, ILogFileViewer
	{
		private enum Column
		{
			Group,
			MsgID,
			SrcNode,
			DstNode,
			Description,
			COUNT
		}

		/// <summary>
		/// Capacity of the RingBuffer that holds the model's top-level rows.
		/// </summary>
		private const int MAX_ITEM_COUNT = 5000;

        private HelpProvider helpProvider1 = new HelpProvider();

		private Brush normalBrush;
		private Brush errorBrush;
		
		/// <summary>
		/// Set for the duration of OnPaint so that focus changes made by FocusLastItem during
		/// painting don't re-evaluate FocusLast in LogWindow_FocusedNodeChanged.
		/// </summary>
		private bool inPaint = false;
		
        /// <summary>
        /// Number of packages reported through Filtered since the last accepted Add, which resets
        /// it to zero.
        /// </summary>
        private int filteredPackages = 0;
        /// <summary>
        /// actFilteredPackages is written as packages are filtered; UpdateItems copies it into
        /// updFilteredPackages in live mode, and the filtered row reads only updFilteredPackages.
        /// </summary>
        private FilteredPackagesInfo actFilteredPackages = null;
        private FilteredPackagesInfo updFilteredPackages = null;

        private bool displayingLogData = false;

        /// <summary>
        /// Packages from Add wait here under lock(this) until UpdateItems moves them into the
        /// model.
        /// </summary>
        private Queue<CommBase.ICommPackage> updateList = new Queue<CommBase.ICommPackage>();
		
		#region FocusLast
		
		private bool focusLast = true;
		/// <summary>
		/// Set whenever focus changes or the control gains focus; Application_Idle clears it once
		/// the property editor has been refreshed.
		/// </summary>
		private bool updateProperties = false;
		/// <summary>
		/// FocusLast as seen on the previous idle pass, used to detect the moment focus-last mode
		/// switches on.
		/// </summary>
		private bool lastFocusLast = false;
		
		public event EventHandler<EventArgs> FocusLastChanged;

        private readonly System.Drawing.Font standardFont = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);

		private void RaiseFocusLastChanged()
		{
            // Raised asynchronously, so handlers may run after the setter has returned.
            EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
		}
		#endregion
		
        /// <summary>
        /// Errors from ProtocolError wait here until AssignProtocolErrors attaches them to model
        /// entries during UpdateItems.
        /// </summary>
        private ArrayList errorList = new ArrayList();
        private FilterManager filterManager = new FilterManager("DeviceNet", DeviceNetFilterFactory.Instance);

		public LogWindow()
		{
			this.LevelIndention = 0;
			this.ShowRootLines = false;

			Model = new LogModel(this);
			
			Columns.Add(new HeaderSection(RM.GetString("group"), 60));
			Columns.Add(new HeaderSection(RM.GetString("id"), 240));
			Columns.Add(new HeaderSection(RM.GetString("src"), 35));
			Columns.Add(new HeaderSection(RM.GetString("dst"), 35));
			Columns.Add(new HeaderSection(RM.GetString("description"), 260));

            Columns[0].Header.Font= standardFont;
            Font = standardFont;
			FocusedNodeChanged += LogWindow_FocusedNodeChanged;
			
			Application.Idle += Application_Idle;

            helpProvider1.HelpNamespace = App.Help;
            helpProvider1.SetHelpKeyword(this, "devicenetwindow.html");
            helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
	
			normalBrush = this.TextBrush;
			errorBrush = Brushes.Red;
		}

		/// <summary>
		/// Focus-last mode is kept only when the focus path matches what FocusLastItem would set:
		/// the last row while collapsed, or the last row expanded with its last stream item
		/// focused. Any other focus, including none, switches it off.
		/// </summary>
		private void LogWindow_FocusedNodeChanged(object sender, EventArgs e)
		{
			updateProperties = true;
			if(inPaint || Model.Count<=0)
				return;
			
			INode[] focusedNodes = FocusedNode;
			if(focusedNodes == null || focusedNodes.Length == 0)
			{
				FocusLast = false;
			}
			else if( (focusedNodes.Length == 1 && IsExpanded(focusedNodes) == false && focusedNodes[0].Equals(Model.GetChild(Model.Count-1)))
				 || (focusedNodes.Length == 2 && IsExpanded(new INode[]{focusedNodes[0]}) && focusedNodes[0].Equals(Model.GetChild(Model.Count-1)) && focusedNodes[1].Equals(focusedNodes[0].GetChild(focusedNodes[0].Count-1)) ) )
				FocusLast = true;
			else
				FocusLast = false;
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			// FocusLastItem runs inside the paint under the model lock, so newly added rows are
			// scrolled into view before they are drawn.
			inPaint = true;
			lock(Model)
			{
				if(focusLast)
					FocusLastItem();
				
				base.OnPaint(e);
			}
			inPaint = false;
		}
		
		protected override void DrawItem (Graphics g, INode node, int column, bool focused,
		                                  bool selected, bool expanded, System.Drawing.Font font, Brush textBrush,
		                                  StringFormat format, Rectangle rect, string text)
		{
			// A focused cell is inset by one pixel at top and bottom, and at the outer edge of the
			// first and last columns, before the background is filled.
			Rectangle r = rect;
			if(focused)
			{
				r.Y++;
				r.Height -= 2;
				if(column == 0)
					r.X++;
				if(column == (int)Column.COUNT-1)
					r.Width--;
			}
			g.FillRectangle(selected ? (Focused ? FocusedSelectedBrush : SelectedBrush) : WindowBrush, r);

			// Red is used when the node carries its own errors, or when a collapsed packet row has
			// stream items with errors, so hidden errors still show.
			Brush brush = normalBrush;
			ItemNode itemNode = node as ItemNode;
			if(itemNode!=null)
			{
				IError[] errors = itemNode.GetErrors();
				if(errors != null)
				{
					brush = errorBrush;
				}
				else if(itemNode.ChildContainsErrors && IsExpanded(new INode[]{node}) == false)
				{
					brush = errorBrush;
				}
			}
			else
			{
				StreamItemNode streamItemNode = node as StreamItemNode;
				if(streamItemNode!=null)
				{
					IError[] errors = streamItemNode.GetErrors();
					if(errors != null)
					{
						brush = errorBrush;
					}
				}
			}
				
			g.DrawString(text, font, brush, rect, format);
		}

		/// <summary>
		/// Focuses the deepest visible last node: the last stream item if the last row is expanded
		/// and has children, else the last row itself.
		/// </summary>
		private void FocusLastItem()
		{
			if(Model.Count<=0)
				return;
			
			INode lastNode = Model.GetChild(Model.Count-1);
			
			// If there are stream items, then focus on the last one
			if(lastNode.Count > 0 && IsExpanded(new INode[]{lastNode}))
				FocusedNode = new INode[]{lastNode, lastNode.GetChild(lastNode.Count-1)};
			else
				FocusedNode = new INode[]{lastNode};
			
			RemoveSelection();
			SetSelected(FocusedNode, true);
			EnsureVisible(FocusedNode);
		}

		/// <summary>
		/// In focus-last mode the property editor is refreshed once, on the idle pass where the
		/// mode switches on. Afterwards refreshing and selection propagation happen only while the
		/// mode is off and a focus change is pending.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if(Visible == false)
				return;
			
			// Example: the user presses End and FocusLast turns true while lastFocusLast is false
			// and updateProperties is set, so the editor updates once. Later idle passes see
			// lastFocusLast true and skip this block.
			if(Focused && FocusLast && lastFocusLast == false && updateProperties)
			{
				UpdatePropertyEditor();
				updateProperties = false;
			}
			lastFocusLast = FocusLast;
			
			// Selection is propagated only outside focus-last mode, so continuously arriving
			// packages don't flood other windows.
			if(!Focused || FocusLast || updateProperties == false)
				return;
			
			RaisePropagateSelection();
			UpdatePropertyEditor();
			updateProperties = false;
		}

		private void UpdatePropertyEditor()
		{
			// At most one property bag is shown: the one of the deepest node in the focus path,
			// together with that node's errors.
			IPropertyEditor pe = CommonWindows.Instance.PropertyEditor;
			
			ArrayList properties = new ArrayList();
			lock(Model)
			{
				INode[] focusedNode = FocusedNode;
				if(focusedNode == null)
				{
					pe.SelectProperties(null);
					return;
				}
				
				if(focusedNode[focusedNode.Length-1] is ItemNode)
				{
					ItemNode itemNode = (ItemNode)focusedNode[focusedNode.Length-1];
					ControlsBase.CanPropertyBag pb = (ControlsBase.CanPropertyBag)itemNode.Package.Properties;
				    properties.Add(new ErrorPropertyBag(pb, itemNode.GetErrors()));
						
				}
				else if(focusedNode[focusedNode.Length-1] is StreamItemNode)
				{
					StreamItemNode itemNode = (StreamItemNode)focusedNode[focusedNode.Length-1];
					ControlsBase.CanPropertyBag pb = (ControlsBase.CanPropertyBag)itemNode.Package.Properties;
					properties.Add(new ErrorPropertyBag(pb, itemNode.GetErrors()));
				}
			}

            if (properties.Count == 0)
                pe.SelectProperties(null);
            else
                pe.SelectProperties((ControlsBase.CanPropertyBag[])(properties.ToArray(typeof(ControlsBase.CanPropertyBag))));
		}
		
		private void RaisePropagateSelection()
		{
			if(PropagateSelection != null)
			{
				lock(Model)
				{
					// Only the last element of the focus path is propagated, which is the stream
					// item when one is focused.
					INode[] focussedNode = FocusedNode;
					if(focussedNode==null)
						return;
					
					CanComm.ICanPackage[] p = null;
					if(focussedNode[focussedNode.Length-1] is ItemNode)
					{
						ItemNode itemNode = (ItemNode)focussedNode[focussedNode.Length-1];
						p = new CanComm.ICanPackage[]{(ICanPackage)itemNode.Package.CommPackage};
					} else 	if(focussedNode[focussedNode.Length-1] is StreamItemNode)
					{
						StreamItemNode itemNode = (StreamItemNode)focussedNode[focussedNode.Length-1];
						p = new CanComm.ICanPackage[]{(ICanPackage)itemNode.Package.CommPackage};
					}
					
					if(p != null)
						PropagateSelection(this, new LogWindowDelegates.PropagateArgs(p));
				}
			}
		}

        /// <summary>
        /// At the top or bottom of the list a navigation key raises EndReached with the boundary
        /// package ID and is consumed by returning true. Otherwise it goes to the base tree.
        /// </summary>
        protected override bool KeyPressed(Keys key)
		{
			switch(key)
			{
				case Keys.PageUp:
				case Keys.Home:
				case Keys.Up:
					lock(Model)
					{
						INode[] fn = FocusedNode;
						// A break here leaves the switch, which releases the lock, and falls
						// through to base.KeyPressed.
						if(fn == null || fn.Length != 1)
							break;
						
						if(Model.Count>0 && fn[0].Equals(Model.GetChild(0)))
						{
							// The first row is cast to ItemNode, since the filtered row, when
							// shown, is always last.
							RaiseEndReached(true, ((ItemNode)Model.GetChild(0)).Package.CommPackage.ID);
							return true;
						}
					}
					break;
				
				case Keys.PageDown:
				case Keys.End:
				case Keys.Down:

					lock(Model)
					{
						INode[] fn = FocusedNode;
						if(fn == null || fn.Length == 0)
							break;
						
						int count = Model.Count;
						// The focus path must start at the last row. Otherwise normal navigation
						// continues.
						if(count < 1 || !Model.GetChild(count-1).Equals(fn[0]))
						break;
						
						INode node = Model.GetChild(count-1);
						
						uint id;
						ItemNode itemNode = node as ItemNode;
						if(itemNode!=null)
						{
							ICanPackage p = (ICanPackage)itemNode.Package.CommPackage;
							if(fn.Length == 1)
							{
								// An expanded last row still has stream items below it, so the key
								// moves down into them instead of raising EndReached.
								if(itemNode.Count > 0 && IsExpanded(new INode[]{itemNode}))
									break;
							}
							else if(fn.Length == 2)
							{
								if(fn[0].Count > 0 && IsExpanded(new INode[]{fn[0]}))
								{
									int streamItemCount = fn[0].Count;
									
									// With two path elements, the end is reached only at the
									// stream's last item, and that item's package ID is reported.
									if(!fn[0].GetChild(streamItemCount-1).Equals(fn[1]))
										break;
									
									p = (ICanPackage)((StreamItemNode)fn[1]).Package.CommPackage;
								}
								else
								{
									break;
								}
							}
							else
							{
								break;
							}
							
							id = p.ID;
						}
						else
						{
							// The filtered row reports the ID of the last filtered package, or
							// uint.MaxValue outside filtered mode.
							id = ((LogModel.FilteredNode)node).ID;
						}

						RaiseEndReached(false, id);
						return true;
					}
			}
			
			return base.KeyPressed(key);
		}
		
		public event EndReachedDelegate EndReached;
		
		private void RaiseEndReached(bool top, uint packageNumber)
		{
			if(EndReached!=null)
				EndReached(this, new EndReachedArgs(top, packageNumber));
		}
		
		protected override void OnGotFocus (EventArgs e)
		{
			updateProperties = true;
            // This window's filter manager is handed to the shared filter control, so filter edits
            // there act on this window.
            if (CommonWindows.Instance.FilterControl != null)
                CommonWindows.Instance.FilterControl.FilterManager = (IFilterManager)this.filterManager;

			base.OnGotFocus (e);
		}

		#region ILogWindow Members

        public void ProtocolError(IError[] errors)
		{
			lock(this)
			{
				// Errors stay unassigned until the next UpdateItems, since their packages may
				// still be waiting in updateList.
				errorList.AddRange(errors);
			}
		}

		public event LogWindowDelegates.PropagateSelection PropagateSelection;
		#endregion

		#region ICommPackageDisplay Members

		/// <summary>
		/// Only the first package is located. A stream member is selected only if its stream's row
		/// is expanded. Nodes are built fresh and match tree nodes through the Equals overrides of
		/// ItemNode and StreamItemNode.
		/// </summary>
		public void Select(CommBase.ICommPackage[] packages)
		{
			RemoveSelection();
			
			if(!Visible)
				return;
			
			try
			{
				if(packages.Length == 0)
					return;
		
				lock(Model)
				{	
					CanComm.ICanPackage p = (CanComm.ICanPackage)packages[0];
					if(p.DeviceNet == null)
						return;
							
					INode[] selectedNodes;
					if(p.DeviceNet.Stream == null)
					{
						// ReverseFind searches newest first, so a package no longer in the buffer
						// leaves the selection empty.
						PackageErrorContainer error = ((LogModel)Model).ReverseFind((IDeviceNetPackage)p.DeviceNet);
						if(error == null)
							return;
						selectedNodes = new INode[]{new ItemNode(error)};
					}
					else
					{
						IStream stream = p.DeviceNet.Stream;
						
						PackageErrorContainer error = ((LogModel)Model).ReverseFind((IDeviceNetPackage)stream);
						if(error == null)
							return;
		
						INode parentNode = new ItemNode(error);
						if(parentNode == null)
							return;
						
						if(!IsExpanded(new INode[]{parentNode}))
							return;
						
						int index;
						if((index = Array.IndexOf(stream.GetPackages(), p.DeviceNet)) == -1)
							return;
						
						selectedNodes = new INode[]{parentNode, new StreamItemNode((IDeviceNetPackage)p.DeviceNet, (int)index, error.GetStreamItemErrors(index))};
						
					}
					
					SetSelected(selectedNodes,true);
					EnsureVisible(selectedNodes);
				}
			}
			finally
			{
				// Runs on every early return as well, so the cleared selection is always
				// repainted.
				Invalidate();
			}
		}
		#endregion

		#region IDisplayCommPackages Members

		public void UpdateItems()
		{
			// Lock order is this, then Model, as in Clear and Load; OnPaint takes only Model.
			lock(this)
			{
				lock(Model)
				{
					if(updateList.Count != 0)
					{
						while(updateList.Count > 0)
						{
							CommBase.ICommPackage tmpPackage = updateList.Dequeue();
							ICanPackage package = tmpPackage as ICanPackage;
						
							// Stream members are not added as rows; they appear as children of
							// their stream's row.
							if(package.DeviceNet==null || package.DeviceNet.Stream != null)
							{
							}
							else
							{
								((LogModel)Model).Add((IDeviceNetPackage)package.DeviceNet);
							}
						}

						// Errors are attached after the packages are added, so errors for packages
						// from this batch find their containers.
						AssignProtocolErrors();

						// The filtered row is refreshed only when packages were actually dequeued,
						// and never in log file mode. Example: Add(a), Filtered(b), Filtered(c)
						// gives a count of 2 with c's info, and this update makes the last row
						// report 2.
						if (!this.displayingLogData)
							this.updFilteredPackages = this.actFilteredPackages;
					}
				}
			}
			Invalidate();
		}
		
		private void AssignProtocolErrors()
		{
			// Walks from the newest error back. Errors whose package is not found in the buffer
			// are dropped when the list is cleared below.
			for(int n = errorList.Count-1; n>=0; n--)
			{
				IError error = (IError)errorList[n];
				if(error.Package != null && error.Package is IDeviceNetPackage)
				{
					if(error.Package.Stream!=null)
					{
						PackageErrorContainer packageError = ((LogModel)Model).ReverseFind((IDeviceNetPackage)error.Package.Stream);
                        
						if(packageError != null)
						{
							IStream stream = error.Package.Stream;
							// A stream member's error is stored on the stream's row at the
							// member's last position in the stream's package array.
							int index = Array.LastIndexOf(stream.GetPackages(), error.Package);
							if(index != -1)
								packageError.AddStreamItemError(index, error);
						}
					}
					else
					{
						PackageErrorContainer packageError = ((LogModel)Model).ReverseFind((IDeviceNetPackage)error.Package);
						if(packageError != null)
							packageError.AddError(error);
					}
				}
				// An error naming a stream is also attached to the stream's row, in addition to
				// any package-level assignment above.
				if(error.Stream != null)
				{
					PackageErrorContainer packageError = ((LogModel)Model).ReverseFind((IDeviceNetPackage)error.Stream);
					if(packageError != null)
						packageError.AddError(error);
				}
			}
			errorList.Clear();
		}

		/// <summary>
		/// Clear the content
		/// </summary>
		public void Clear()
		{
			lock(this)
			{
				lock(Model)
				{          
					updateList.Clear();
					((LogModel)Model).Clear();
					FocusedNode = null;
					RemoveSelection();
					Invalidate();
				}
			}
		}

		public bool Freeze
		{
			get; set;
		}

		public void Add(CommBase.ICommPackage package)
		{
			// ICanOutgoingErr packages never become rows and don't reset the filtered count.
			if(package is ICanOutgoingErr)
				return;

			lock(this)
			{
                // An accepted package ends the current run of filtered packages, so the next
                // Filtered call starts counting from 1 again.
                this.filteredPackages = 0;
                this.actFilteredPackages = null; 
				updateList.Enqueue(package);
			}
		}

        private bool IsFiltered
        {
		    get
		    {
                // The extra filtered row exists only in live mode and after UpdateItems has
                // published filter information.
                return !this.displayingLogData && this.updFilteredPackages != null;
            }
        }

        public void Filtered(CommBase.ICommPackage package)
        {
            // The counter is pre-incremented, so the first filtered package after an Add is
            // reported as 1.
            this.actFilteredPackages = 
                new CanComm.Filter.FilteredPackagesInfo(++this.filteredPackages, (CanComm.ICanPackage)package);
        }

		#endregion

		public bool FocusLast
		{
			get
			{
				return focusLast;
			}
			set
			{
				if(focusLast==value)
					return;
				
				// Invalidate makes the next OnPaint apply FocusLastItem when the mode is turned
				// on.
				focusLast = value;
				
				RaiseFocusLastChanged();
				Invalidate();
			}
		}

		#region ILogFileViewer Members

		void ILogFileViewer.Reset()
		{
			
		}

		/// <summary>
		/// Monitor locks are reentrant, so the nested Clear and UpdateItems calls can take this and
		/// Model again on the same thread.
		/// </summary>
		void ILogFileViewer.Load(ICommPackage[] packages, bool up)
		{
			lock(this)
			{
				lock(Model)
				{
					errorList.Clear();
					updateList.Clear();
					Clear();

					foreach(ICanPackage p in packages)
					{
						// As in UpdateItems, stream members are skipped and shown under their
						// stream.
						if(p.DeviceNet==null || p.DeviceNet.Stream != null)
							continue;
						
						((LogModel)Model).Add((IDeviceNetPackage)p.DeviceNet);
					}
					
					// Both queues were cleared above, so this call only invalidates the control.
					UpdateItems();
					
					// up focuses the last row, as when paging upward past the log start; otherwise
					// the first row is focused.
					if(up)
					{
						FocusLastItem();
					}
					else
					{
						FocusedNode = new INode[]{Model.GetChild(0)};
						SetSelected(FocusedNode, true);
						EnsureVisible(FocusedNode);
					}
					
					Invalidate();
                    // Set last, so IsFiltered is still evaluated with live-mode rules while the
                    // content above is loaded.
                    displayingLogData = true;
				}
			}
		}

		void ILogFileViewer.EndLogMode()
		{
            // Leaving log mode resets the live filter counter, so the filtered row is rebuilt from
            // later live traffic.
            this.filteredPackages = 0;
            this.actFilteredPackages = null; 
            displayingLogData = false;
		}
		
		#endregion

		public IFilterManager Filter
		{
			get
			{
				return filterManager;
			}
		}

		/// <summary>
		/// Tree root whose children are the buffered packages, plus the trailing filtered row when
		/// IsFiltered holds.
		/// </summary>
		class LogModel : INode
		{
			private LogWindow logWindow;
			private FilteredNode filteredNode;
			
			private RingBuffer itemBuffer = new RingBuffer(MAX_ITEM_COUNT);
			
			public LogModel(LogWindow logWindow)
			{
				this.logWindow = logWindow;

                FilteredNode.InitInstance(logWindow);
                filteredNode = FilteredNode.Instance;
			}

			public void Add(IDeviceNetPackage package)
			{
				// Each package is wrapped with its own error store, which AssignProtocolErrors
				// fills later.
				itemBuffer.Add(new PackageErrorContainer((ICanPackage)package.CommPackage));
			}
			
			public void Clear()
			{
				itemBuffer.Clear();
			}

			public PackageErrorContainer ReverseFind(IDeviceNetPackage package)
			{
				ICanPackage canPackage = (ICanPackage)package.CommPackage;
				
				// Matches by CAN package reference, newest entry first.
				for(int n = itemBuffer.Count-1; n>=0; n--)
					if(((PackageErrorContainer)itemBuffer[n]).CanPackage == canPackage)
						return (PackageErrorContainer)itemBuffer[n];
				return null;
			}
			
			public int GetIndexOfChild(INode node)
			{
                // The filtered row is always the last child.
                if (node is FilteredNode)
                    return this.Count-1;

				int count = itemBuffer.Count;
				for(int n = 0; n<count; n++)
					if(((PackageErrorContainer)itemBuffer[n]).CanPackage == (((ItemNode)node).Package.CommPackage as ICanPackage))
						return n;
				
				return -1;
			}

			public int Count
			{
				get
				{
                    // Example: 10 buffered packages in live mode with pending filter info give 11
                    // children, the last being FilteredNode.
                    return itemBuffer.Count + (this.logWindow.IsFiltered ? 1 : 0);
				}
			}
			
			public INode GetChild(int childIndex)
			{
                if (this.logWindow.IsFiltered && childIndex == this.Count-1)
                    return filteredNode;
                else
                    return new ItemNode((PackageErrorContainer)itemBuffer[childIndex]);
			}

			public void GetText(string[] text)
			{
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}

            public class FilteredNode : INode
            {
                LogWindow logWindow;

                #region Instance

                static FilteredNode theNode;

                public static void InitInstance(LogWindow logWin)
                {
                    theNode = new FilteredNode(logWin);
                }

                public static FilteredNode Instance
                {
                    get
                    {
                        return theNode;
                    }
                }

                #endregion

                private FilteredNode(LogWindow logWindow)
                {
                    this.logWindow = logWindow;
                }

                /// <summary>
                /// Any two FilteredNode objects count as equal, so a focus path on the filtered row
                /// stays valid after the row is rebuilt.
                /// </summary>
                public override bool Equals(object obj)
                {
                    return obj is FilteredNode;
                }

                public override int GetHashCode()
                {
                    return logWindow.GetHashCode();
                }

                public uint ID
                {
                    get
                    {
                        if (logWindow.IsFiltered == false)
                            return uint.MaxValue;
                        return logWindow.updFilteredPackages.ID;
                    }

                }

                public void GetText(string[] text)
                {
                    // Only the description column is filled, with the count of packages that were
                    // filtered.
                    text[(int)Column.Description] = string.Format(RM.GetString("filteredPackageCount"), logWindow.updFilteredPackages.Count);
                }

                public Brush GetBrush()
                {
                    return Brushes.Black;
                }

                public int Count
                {
                    get
                    {
                        return 0;
                    }
                }

                public INode GetChild(int index)
                {
                    return null;
                }

                public int GetIndexOfChild(INode node)
                {
                    return -1;
                }
            }
        }
		
		/// <summary>
		/// A top-level row. Its package is always read through the container's CAN package, and a
		/// stream package gets its members as children.
		/// </summary>
		class ItemNode : INode
		{
			PackageErrorContainer container;
			IDeviceNetPackage package {get{return (IDeviceNetPackage)container.CanPackage.DeviceNet;}}
			
			public IDeviceNetPackage Package {
				get { return package; }
			}
			
			public ItemNode(PackageErrorContainer container)
			{
				this.container = container;
			}
			
			/// <summary>
			/// A value of -1 means absent and yields an empty cell; IDs and node numbers are shown
			/// in hex. Example: ID 26 with empty IDText gives "1A", and with IDText "Ack" gives
			/// "1A, Ack".
			/// </summary>
			public static string Format(int column, IDeviceNetPackage package)
			{
				switch(column)
				{
					case (int)Column.Group:
						return package.Group == -1 ? string.Empty : package.Group.ToString();
					case (int)Column.MsgID:
						if(package.ID == -1)
							return RM.GetString("invalid");
						if(package.IDText.Length == 0)
							return string.Format("{0:X}", package.ID);
						return string.Format("{0:X}, {1}", package.ID, package.IDText);
					case (int)Column.SrcNode:
						return package.Node == -1 ? string.Empty : package.Node.ToString("X");
					case (int)Column.DstNode:
						return package.DstNode == -1 ? string.Empty : package.DstNode.ToString("X");
					case (int)Column.Description:
						return package.Description;
					
				}
				return string.Empty;
			}

			public IError[] GetErrors()
			{
				return container.GetErrors();
			}

			public bool ChildContainsErrors
			{
				get { return container.HasStreamItemErrors; }
			}

			public int GetIndexOfChild (INode node)
			{
				// Uses the stream position stored in the child rather than searching.
				return ((StreamItemNode)node).Index;
			}

			public int Count
			{
				// The stream's package count, or 0 for packages that are not streams.
				get { return package is IStream ? ((IStream)package).GetPackages().Length == 0 ? 0 : ((IStream)package).GetPackages().Length : 0; }
			}

			public INode GetChild(int childIndex)
			{
				IStream stream = (IStream)package;
				// Each child gets the errors stored for its stream index in the parent's
				// container.
				return new StreamItemNode((IDeviceNetPackage)stream.GetPackages()[childIndex], childIndex, container.GetStreamItemErrors(childIndex));
			}

			public void GetText(string[] text)
			{
				for(int n = 0; n<text.Length; n++)
					text[n] = Format(n, package);
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}

			public override bool Equals(object obj)
			{
				ItemNode itemNode = obj as ItemNode;
				if(itemNode == null)
					return false;

				// Rows are equal when they wrap the same DeviceNet package reference, so freshly
				// built wrappers match existing tree nodes.
				return package==itemNode.package;
			}

			public override int GetHashCode()
			{
				return package.GetHashCode();
			}

		}
		
		/// <summary>
		/// A stream member shown under its stream's row. Its errors are fixed when the node is
		/// built.
		/// </summary>
		class StreamItemNode : INode
		{
			int index;
			IDeviceNetPackage package;
			IError[] errors;
			
			public int Index {
				get { return index; }
			}
			
			public IDeviceNetPackage Package {
				get { return package; }
			}

			public StreamItemNode(IDeviceNetPackage package, int index, IError[] errors)
			{
				this.package = package;
				this.index = index;
				this.errors = errors;
			}

			public override bool Equals(object obj)
			{
				StreamItemNode node = obj as StreamItemNode;
				if(node == null)
					return false;
				// Equality is by stream index alone, so the node only identifies an item together
				// with its parent in a focus path.
				return index == node.index;
			}

			public override int GetHashCode()
			{
				return index;
			}

			public IError[] GetErrors()
			{
				return errors;
			}

			public int GetIndexOfChild(INode node)
			{
				return -1;
			}
			
			public int Count
			{
				get { return 0; }
			}

			public INode GetChild(int childIndex)
			{
				return null;
			}

			public void GetText(string[] text)
			{
				for(int n = 0; n<text.Length; n++)
					text[n] = ItemNode.Format(n, package);
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}
		}
	}
}
