/*
 * Shows CAN packages as a virtual tree list in three views: a scrolling list of single packages
 * held in a ring buffer, a per-COB-ID count view and a per-COB-ID jitter view, switched from the
 * context menu. Add and Filtered only stage incoming data in updateList and in the update count
 * and jitter tallies. UpdateItems later moves the staged data into the ring buffer and merges the
 * tallies, so the display changes only when it runs. The tree asks the current model for Count,
 * GetChild and GetText. Nodes hold just an index or a counter, and a formatter chosen by package
 * type builds each column's text on demand. Loading a log chunk through ILogFileViewer.Load
 * replaces the buffer and hides the filtered-packages row until EndLogMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Can;
using CanComm;
using CanComm.Filter;
using CommBase;
using CommBase.Filter;
using ControlsBase;
using SelveRel.Tools.EventHandling;
using BravoVel;
using BravoVel.Header;

namespace SysaTix.LogWindow
{
  /// <summary>
  /// Tree control whose Model is swapped between LogModel, CountModel and JitterModel according to
  /// mode. Two locks are used: lock(this) guards the staging fields that Add writes, and
  /// lock(Model) guards the buffer and tallies against the drawing and navigation code. Every
  /// method that takes both takes them in the same order: this first, then Model.
  /// </summary>
  public class BradanorLogWindow: Tree, ILogWindow, IDisplayCommPackages, IUseFilter, ILogFileViewer
  {
	// maximal number of items, used for virtual preloading
	private const int MAX_ITEM_COUNT=5000;
	
	#region LogModel
	
	/// <summary>
	/// Root model for scroll mode. Its children are the buffered packages in buffer order, followed
	/// by one FilteredNode when IsFiltered is true. It has no text of its own, and it answers the
	/// tree entirely from the window's itemBuffer and filter state.
	/// </summary>
	private class LogModel: INode
	{
		private BradanorLogWindow logWindow;
		/// <summary>
		/// One node is preallocated for every slot of a buffer created with the same capacity, so
		/// GetChild hands out existing objects instead of allocating while the list is drawn.
		/// </summary>
		private Node[] nodes=new Node[MAX_ITEM_COUNT];
		
		public LogModel(BradanorLogWindow logWindow)
		{
			this.logWindow=logWindow;
			
			for (int i=0; i<nodes.Length; i++) nodes[i]=new Node(logWindow, i);
			
			// theNode is static, so the summary row instance always refers to the window whose
			// LogModel was constructed most recently.
			FilteredNode.InitInstance(logWindow);
		}
		
		#region INode Members

		public void GetText(string[] text)
		{
		}

		public Brush GetBrush()
		{
			return Brushes.Black;
		}

		public int Count
		{
			get 
			{
				// Adds one row for the filtered summary. Example: 12 buffered packages with
				// filtering active give 13 rows, and row 12 is the summary.
				return logWindow.itemBuffer.Count+(IsFiltered ? 1 : 0);
			}
		}
		
		private bool IsFiltered
		{
			get 
			{
				return logWindow.IsFiltered;
			}
		}

		public INode GetChild(int index)
		{
			// The summary row is only ever the last index. Every other index maps directly to the
			// preallocated node of the same number.
			if (logWindow.IsFiltered && index==(Count-1))
			{
				return FilteredNode.Instance;
			}
			else
			{
				return nodes[index];
			}
		}

		/// <summary>
		/// The summary row's index is derived from Count rather than stored. Any other node is cast
		/// to Node, so an INode of another type raises InvalidCastException.
		/// </summary>
		public int GetIndexOfChild(INode node)
		{
			if (node is FilteredNode)
				return Count-1;
			
			return ((Node)node).Index;
		}

		#endregion

		/// <summary>
		/// Row that reports how many packages the filter has dropped since the last package that
		/// was shown. It has no children.
		/// </summary>
		public class FilteredNode: INode
		{
			private BradanorLogWindow logWindow;
			
                private static FilteredNode theNode;
                public static void InitInstance(BradanorLogWindow logWin)
                {
                    theNode=new FilteredNode(logWin);
                }
                public static FilteredNode Instance
                {
                    get{ return theNode; }
                }
			private FilteredNode(BradanorLogWindow logWindow)
			{
				this.logWindow=logWindow;
			}
			
			/// <summary>
			/// Every FilteredNode equals every other one, which matches the single instance handed
			/// out by Instance. The hash code comes from the owning window.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is FilteredNode;
			}
			
			public  override int GetHashCode() 
			{
				return logWindow.GetHashCode();
			}
			

			#region INode Members

			public void GetText(string[] text)
			{
				// Only the DATA column is written, and the other columns keep whatever the caller
				// passed in. When updFilteredPackages is null, the ?. operator passes null and
				// string.Format renders it as empty text.
				text[(int)COLUMN.DATA]=string.Format(RM.GetString("filteredPackageCount"), logWindow.updFilteredPackages?.Count);
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}

			public int Count
			{
				get {return 0;}
			}

			public INode GetChild(int index)
			{
				return null;
			}

			public int GetIndexOfChild(INode node)
			{
				return -1;
			}

			#endregion
		}
		
		/// <summary>
		/// Lightweight handle that stores only a buffer index and reads its package from the buffer
		/// each time it is drawn. Equality and hashing use the index alone, so two nodes for the
		/// same row compare equal even when the package at that index has changed.
		/// </summary>
		public class Node: INode
		{
			private BradanorLogWindow logWindow;
			private int index;

			public int Index {	get {return index;}	}

			public Node(BradanorLogWindow logWindow, int index)
			{
				this.logWindow=logWindow;
				this.index=index;
			}
			
			public int GetNumber()
			{
				// The shown sequence number is the package ID minus itemIDOffset. Example: after
				// Clear the offset is -1; if the next UpdateItems stages IDs 1042 and 1043, the
				// offset becomes 1042 and the rows show 0 and 1.
				return (int)(Package.ID-logWindow.itemIDOffset);
			}
			#region INode Members
			
			public override bool Equals(object obj)
			{
				if (!(obj is Node)) return false;
				return index==((Node)obj).index;
			}
			
			public  override int GetHashCode() 
			{
				return index.GetHashCode();
			}
			

			public void GetText(string[] text)
			{
				// if relative time is checked in context menu
				// get the last package with valid time value
				bool rel=false;
				DateTime time = DateTime.Now;
				// Relative time is used only in scroll mode. The reference is the nearest earlier
				// buffered package with a valid time. Row 0, or a row with no such predecessor,
				// keeps absolute time because rel stays false.
				if (logWindow.RelativeTime && logWindow.mode == Mode.Scroll) 
				{
				  ICanPackage prevPack=logWindow.GetPrevTime(Index);
				  if (prevPack!=null)
				  { 
					rel=true;
					time = prevPack.Time;
				  }
				}
				
				// The overload with a reference time gives relative formatters only to received
				// and plain sent packages. Every other type falls back to the absolute overload.
				IFormatter formatter = null;
				if (rel)
					formatter=logWindow.formatterFactory.Create(this, Package, time, (int) logWindow.BaseModeSelected);
				else
					formatter = logWindow.formatterFactory.Create(this, Package, (int) logWindow.BaseModeSelected);

				// Each column is filled by casting the array position to COLUMN, so the text
				// array's order must follow the header order set up in the constructor.
				for (int i=0; i<text.Length; ++i) 
				{
					text[i]=formatter.GetString((COLUMN) i);
				}
			}

			public Brush GetBrush()
			{
				// BrushIndex is looked up as a colour name in the application's local brush table.
				// Values missing from the table draw in black.
				int brushIdx=Package.BrushIndex;
				if (ApplicationSettings.Colors.LocalBrushes.ContainsKey((ApplicationSettings.ColorName)brushIdx))
				{
					return ApplicationSettings.Colors.LocalBrushes[(ApplicationSettings.ColorName)brushIdx];
				}
				else
					return Brushes.Black;
			}

			private ICanPackage Package
			{
				get 
				{
					// Package is looked up again on every access, so a row always shows whatever
					// currently sits at its index in the ring buffer.
					return logWindow.GetPackage(index);
				}
			}

			public int Count
			{
				get {return 0;}
			}

			public INode GetChild(int index)
			{
				return null;
			}

			public int GetIndexOfChild(INode node)
			{
				return -1;
			}
			
			#endregion
		}
	}

	#endregion

	#region CountModel

	// count mode, switched by context menu OnCountMode(object sender, EventArgs e)
	private class CountModel: INode
	{
		#region Node
		/// <summary>
		/// One row per COB-ID counter. GetChild builds a fresh node on every call. A flat row index
		/// is split into four consecutive sections in this order: Received, Sent, Error, Filtered.
		/// </summary>
		public class Node: INode
		{
			public enum Type 
			{
				Sent, 
				Receive,
				Error,
				Filtered
			}
			
			// instance variables
			private BradanorLogWindow logWindow;
			// data t node variables
			private CountMode.PackageCounter counter;
			private IFormatter formatter;
			private Type nodeType;
			
			// accesor member
			public int COBID 
			{
				get 
				{
					return counter.COBID;
				}
			}

			public Type NodeType
			{
				get 
				{
					return nodeType;
				}
			}

			public Node(BradanorLogWindow logWindow, int index) 
			{
				this.logWindow=logWindow;
				// Example: with 3 received, 2 sent, 1 error and 1 filtered counter, index 4
				// becomes Sent[1], index 5 becomes Error[0] and index 6 becomes Filtered[0]. An
				// index past the total leaves counter and formatter null, so GetText writes
				// nothing.
				CountMode items=logWindow.countMode;
				
				// acumulate package count to choose right index
				if(index < items.Received.Length)
				{
					nodeType=Type.Receive;
					counter=items.Received[index];
					// The formatter is created once here and captures the base mode at that
					// moment. A base change reaches the row when GetChild next builds a node.
					formatter=logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.BaseModeSelected);
				} 
				else if (index < (items.Received.Length + items.Sent.Length))
				{
					nodeType=Type.Sent;
					counter=items.Sent[index-items.Received.Length];
					formatter=logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.BaseModeSelected);
				}
				else if (index < items.Received.Length + items.Sent.Length + items.Error.Length) 
				{
					nodeType=Type.Error;
					counter=items.Error[index-items.Received.Length-items.Sent.Length];
					formatter=logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.BaseModeSelected);
				}
				else if (index < items.Received.Length + items.Sent.Length + items.Error.Length + items.Filtered.Length)
				{
					nodeType=Type.Filtered;
					counter=items.Filtered[index-items.Received.Length-items.Sent.Length-items.Error.Length];
					formatter=logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.BaseModeSelected);
				}
			}
			
			// compares objects based on counter object
			public override bool Equals(object obj)
			{
				Node node = obj as Node;
				if(node == null)
					return false;
				
				// Compares counter references. Merges update the main tally's counters in place,
				// so nodes for the same COB-ID keep comparing equal across refreshes until Clear
				// drops the counter.
				return counter == node.counter;
			}
			
			// return hashcode based on counter object
			public override int GetHashCode() 
			{
				// Without a counter, the node falls back to the identity hash.
				if(counter != null)
					return counter.GetHashCode();
				
				return base.GetHashCode(); 
			}
			
			// returned children, here no childs there exists
			public int GetIndexOfChild(INode node)
			{
				return -1;
			}

			public int Count
			{
				get {return 0;}
			}
			
			public INode GetChild(int childIndex)
			{
				return null;
			}

			// generate output prames
			public void GetText(string[] text)
			{
				for (int i=0; i<text.Length; ++i) 
				{
					if (formatter != null)
						text[i]=formatter.GetString((COLUMN) i);
				}
			}
			
			// generate color scheme
			public Brush GetBrush()
			{
				return Brushes.Black;
			}
		}
		#endregion

		// member
		private BradanorLogWindow logWindow;

		// constructor, init CountModel with it's follower
		public CountModel(BradanorLogWindow logWindow)
		{
			this.logWindow=logWindow;
		}

		#region INode METHOD
		
		// load returned nodes depending on their position an index 
		public int GetIndexOfChild(INode node)
		{
			// Rebuilds the flat index as the section start plus the position of the matching
			// COB-ID in that section's sorted array. Example: a Sent node for 0x181 with 3
			// received counters and Sent = [0x180, 0x181] gives 3 + 1 = 4. It returns -1 when the
			// COB-ID is no longer in its section.
			Node cnode=node as Node;
			
			if (cnode==null) 
				return -1;

			// create and init lokal instance of count mode
			CountMode mode=logWindow.countMode;
			CountMode.PackageCounter[] nc; int index;
			
			switch (cnode.NodeType) 
			{
				case Node.Type.Receive: 
				{
					nc=mode.Received;
					index=0;
				}
				break;
					
				case Node.Type.Sent: 
				{
					nc=mode.Sent;
					index=mode.Received.Length;
				}
				break;
					
				case Node.Type.Error: 
				{
					nc=mode.Error; 
					index=mode.Received.Length+mode.Sent.Length;
				}
				break;

				case Node.Type.Filtered: 
				{
					nc=mode.Filtered; 
					index=mode.Received.Length+mode.Sent.Length+mode.Error.Length;
				}
				break;

				default:
				{
					return -1;
				}
			}

			for (int i=0; i<nc.Length; ++i) 
			{
				if(nc[i].COBID == cnode.COBID)
					return index;
				index++;
			}
			
			return -1;
		}
		// return number of items in list
		public int Count
		{
			// The row count is the sum of the four per-section tables of the main count tally.
			get {return logWindow.countMode.Count; }
		}
		// return new node with index as object
		public INode GetChild(int childIndex)
		{
			// No caching is done: every call maps the index through the current sorted arrays of
			// countMode.
			return new Node(logWindow, childIndex);
		}

		// no need to allow text diplay, is done in childs
		public void GetText(string[] text)
		{
		}

		// set color to black
		public Brush GetBrush() 
		{
			return Brushes.Black; 
		}
		#endregion
	}
	
	#endregion
	
	/// <summary>
	/// The enum values are the numeric radix itself. Casting to int passes 2, 16 or 10 straight
	/// into StringToBinary.ToString.
	/// </summary>
	private enum BaseMode
	{
		Binary=2,
		Hexadecimal=16,
		Decimal=10
	}
	
	#region JitterModel
	
	// jitter mode, switched by context menu OnJitterMode(object sender, EventArgs e)
	private class JitterModel: INode
	{
		#region Node
		/// <summary>
		/// Same four-section layout and index mapping as CountModel.Node, but over JitterMode
		/// counters and the jitter formatters, whose NAME column shows timing.
		/// </summary>
		public class Node: INode
		{
			public enum Type 
			{
				Sent, 
				Receive,
				Error,
				Filtered
			}

			// instance variables
			private BradanorLogWindow logWindow;
			// data t node variables
			private JitterMode.PackageCounter counter;
			private IFormatter formatter;
			private Type nodeType;
			
			// accesor member
			public int COBID 
			{
				get 
				{
					return counter.COBID;
				}
			}

			public Type NodeType
			{
				get 
				{
					return nodeType;
				}
			}

			public Node(BradanorLogWindow logWindow, int index) 
			{
				this.logWindow=logWindow;
				// Reads the window's main jitter tally, which UpdateItems fills by merging the
				// staged updateJitterMode.
				JitterMode items=logWindow.jitterMode;
				
				// acumulate package count to choose right index
				if(index < items.Received.Length)
				{
					nodeType=Type.Receive;
					counter=items.Received[index];
					formatter=logWindow.formatterFactory.CreateJitterMode(this, counter, (int) logWindow.BaseModeSelected);
				} 
				else if (index < (items.Received.Length + items.Sent.Length))
				{
					nodeType=Type.Sent;
					counter=items.Sent[index-items.Received.Length];
					formatter=logWindow.formatterFactory.CreateJitterMode(this, counter, (int) logWindow.BaseModeSelected);
				}
				else if (index < items.Received.Length + items.Sent.Length + items.Error.Length) 
				{
					nodeType=Type.Error;
					counter=items.Error[index-items.Received.Length-items.Sent.Length];
					formatter=logWindow.formatterFactory.CreateJitterMode(this, counter, (int) logWindow.BaseModeSelected);
				}
				else if (index < items.Received.Length + items.Sent.Length + items.Error.Length + items.Filtered.Length)
				{
					nodeType=Type.Filtered;
					counter=items.Filtered[index-items.Received.Length-items.Sent.Length-items.Error.Length];
					formatter=logWindow.formatterFactory.CreateJitterMode(this, counter, (int) logWindow.BaseModeSelected);
				}
			}
			
			// compares objects based on counter object
			public override bool Equals(object obj)
			{
				Node node = obj as Node;
				if(node == null)
					return false;
				
				return counter == node.counter;
			}
			
			// return hashcode based on counter object
			public override int GetHashCode() 
			{
				if(counter != null)
					return counter.GetHashCode();
				
				return base.GetHashCode(); 
			}
			
			// returned children, here no childs there exists
			public int GetIndexOfChild(INode node)
			{
				return -1;
			}

			public int Count
			{
				get {return 0;}
			}
			
			public INode GetChild(int childIndex)
			{
				return null;
			}

			// generate output prames
			public void GetText(string[] text)
			{
				for (int i=0; i<text.Length; ++i) 
				{
					if (formatter != null)
						text[i]=formatter.GetString((COLUMN) i);
				}
			}
			
			// generate color scheme
			public Brush GetBrush()
			{
				return Brushes.Black;
			}
		}
		#endregion

		// member
		private BradanorLogWindow logWindow;

		// constructor, init JitterModel with it's follower
		public JitterModel(BradanorLogWindow logWindow)
		{
			this.logWindow=logWindow;
		}

		#region INode METHOD
		
		// load returned nodes depending on their position an index 
		public int GetIndexOfChild(INode node)
		{
			// Same section-start-plus-position search as CountModel.GetIndexOfChild, run over the
			// jitter tally's sorted arrays.
			Node cnode=node as Node;
			
			if (cnode==null) 
				return -1;	

			// create and init lokal instance of jitter mode
			JitterMode mode=logWindow.jitterMode;
			JitterMode.PackageCounter[] nc; int index;

			switch (cnode.NodeType) 
			{
				case Node.Type.Receive: 
				{
					nc=mode.Received;
					index=0;
				}
				break;
					
				case Node.Type.Sent: 
				{
					nc=mode.Sent;
					index=mode.Received.Length;
				}
				break;
					
				case Node.Type.Error: 
				{
					nc=mode.Error; 
					index=mode.Received.Length+mode.Sent.Length;
				}
				break;

				case Node.Type.Filtered: 
				{
					nc=mode.Filtered; 
					index=mode.Received.Length+mode.Sent.Length+mode.Error.Length;
				}
				break;

				default:
				{
					return -1;
				}
			}

			for (int i=0; i<nc.Length; ++i) 
			{
				if(nc[i].COBID == cnode.COBID)
					return index;
				index++;
			}
			
			return -1;
		}
		// return number of items in list
		public int Count
		{
			// The row count is the sum of the jitter tally's four tables.
			get {return logWindow.jitterMode.Count; }
		}
		// return new node with index as object
		public INode GetChild(int childIndex)
		{
			return new Node(logWindow, childIndex);
		}

		// no need to allow text diplay, is done in childs
		public void GetText(string[] text)
		{
		}

		// set color to black
		public Brush GetBrush() 
		{
			return Brushes.Black; 
		}
		#endregion
	}
	#endregion


	#region FORMAT
	
	
	/// <summary>
	/// Each value is a column position and must match the order of the headers added in the
	/// constructor. The six headers cover NR through ASCII; COUNT equals that number.
	/// </summary>
	private enum COLUMN {NR=0, TIME=1, ID=2, NAME=3, DATA=4, ASCII=5, COUNT=6};
	/// <summary>
	/// Turns one package or counter into the text for a single column. Formatters hold a snapshot
	/// of the number and base mode taken when they were built.
	/// </summary>
	private interface IFormatter
	{
		string GetString(COLUMN column);
	}
	
	/// <summary>
	/// Picks a formatter class from the runtime type of the package, or of the counter's last
	/// package.
	/// </summary>
	private interface IFormatterFactory
	{
            IFormatter Create(LogModel.Node item, ICanPackage package, DateTime refTime, int baseMode);
            IFormatter Create(LogModel.Node item, ICanPackage package, int baseMode);
            IFormatter CreateCountMode(INode item, CountMode.PackageCounter packageCounter, int baseMode);
	}
	
	private class FormatterFactory: IFormatterFactory
	{
		/// <summary>
		/// Only CanIncoming and non-error CanOutgoing packages get a formatter that honours the
		/// reference time. Everything else is passed to the absolute overload below, so its time
		/// shows as absolute even when relative time is on.
		/// </summary>
		public IFormatter Create(LogModel.Node item, ICanPackage package, DateTime refTime, int baseMode)
		{
			if (package is CanIncoming)
			{	
				return new RecFormatter(item.GetNumber(), (CanIncoming) package, refTime, baseMode);
			}
			else
			{
				if ((package is CanOutgoing) && !(package is CANOutgoingErr))
				{
					return new SentFormatter(item.GetNumber(), (CanOutgoing) package, refTime, baseMode);
				}
			}

			return Create(item, package, baseMode);
		}

		/// <summary>
		/// CANOutgoingErr is tested before CanOutgoing because an error package can also be a
		/// CanOutgoing, and the later test would otherwise take it. Unknown types get NulFormatter
		/// and show as a blank row.
		/// </summary>
		public IFormatter Create(LogModel.Node item, ICanPackage package, int baseMode)
		{
			if (package is CanIncoming)
			{	
				return new RecFormatter(item.GetNumber(), (CanIncoming) package, baseMode);
			}
			else
			{
				if (package is CANOutgoingErr) 
					return new SendErrFormatter(item.GetNumber(), (CANOutgoingErr) package, baseMode);
				else
				{
					if (package is CanOutgoing)
					{
						return new SentFormatter(item.GetNumber(), (CanOutgoing) package, baseMode);
					}
					else
						if (package is TextCommentPacket)
					{
						return new TextCommentFormatter(item.GetNumber(), (TextCommentPacket) package, baseMode);
					}
				}
			}

			return new NulFormatter();
		}

		/// <summary>
		/// The choice depends on the last package seen for that COB-ID, and ICanOutgoingErr is
		/// checked before CanOutgoing. item.Count is 0 for these leaf nodes; the count formatters
		/// show the counter's total by overriding GetNumber.
		/// </summary>
		public IFormatter CreateCountMode(INode item, CountMode.PackageCounter packageCounter, int baseMode)
		{
			if (packageCounter.LastPackage is CanIncoming)
				return new CountRecFormatter(item.Count, packageCounter, baseMode);
			else if (packageCounter.LastPackage is ICanOutgoingErr)
				return new CountSendErrFormatter(item.Count, packageCounter, baseMode);
			else if (packageCounter.LastPackage is CanOutgoing)
				return new CountSentFormatter(item.Count, packageCounter, baseMode);
			else if ((item is CountModel.Node) && ((CountModel.Node)item).NodeType == CountModel.Node.Type.Filtered)
				return new CountFilteredInfoFormatter(item.Count, packageCounter, baseMode);
			
			return new NulFormatter();
		}

		/// <summary>
		/// Mirrors CreateCountMode over jitter counters, so the same type order decides between
		/// received, error, sent and filtered rows.
		/// </summary>
		public IFormatter CreateJitterMode(INode item, JitterMode.PackageCounter packageCounter, int baseMode)
		{
			if (packageCounter.LastPackage is CanIncoming)
				return new JitterRecFormatter(item.Count, packageCounter, baseMode);
			else if (packageCounter.LastPackage is ICanOutgoingErr)
				return new JitterSendErrFormatter(item.Count, packageCounter, baseMode);
			else if (packageCounter.LastPackage is CanOutgoing)
				return new JitterSentFormatter(item.Count, packageCounter, baseMode);
			else if (item is JitterModel.Node && ((JitterModel.Node)item).NodeType == JitterModel.Node.Type.Filtered)
				return new JitterFilteredInfoFormatter(item.Count, packageCounter, baseMode);
			
			return new NulFormatter();
		}

		private class FormatHelper
		{
			/// <summary>
			/// A package without a valid time shows an empty time cell. In relative mode the
			/// difference is turned into a DateTime from its ticks and formatted with the log time
			/// format. A negative difference makes that constructor throw, the exception is caught,
			/// and the absolute time is shown instead.
			/// </summary>
			public static string GetRelativeTimeString(ICanPackage package, bool relative, DateTime refTime)
			{
				if (!package.TimeValid)
                    return string.Empty;
                if (relative)
				{
					try
					{
						return new DateTime((package.Time-refTime).Ticks).ToString(RM.GetString("log.timeFormat"));
					}
					catch
					{
					}
				}

                return GetTimeString(package);
			}
			
			private static string GetTimeString(ICanPackage package)
			{
				return package.Time.ToString(RM.GetString("log.timeFormat"));
			}
		}
		
		/// <summary>
		/// Fallback for unknown package types: every column is empty.
		/// </summary>
		public class NulFormatter: IFormatter
		{
			public string GetString(COLUMN column)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Received package row. NR is prefixed with "-&gt; ". ID is always hexadecimal whatever
		/// the base mode. NAME is empty unless a subclass overrides GetName. Without the
		/// reference-time constructor, base mode defaults to hexadecimal.
		/// </summary>
		private class RecFormatter: IFormatter
		{
			private bool Relative=false;
			private int _baseMode=(int) BaseMode.Hexadecimal;
			
			private int number;
			private CanIncoming package;
			private DateTime refTime;

            /// <summary>
            /// The chained constructor sets number, package and base mode first. This body then
            /// switches on relative time and stores the reference.
            /// </summary>
            public RecFormatter(int number, CanIncoming package, DateTime refTime, int baseMode) : this(number, package, baseMode)
			{
				Relative=true;
				this.refTime=refTime;
				_baseMode=baseMode;
			}
			
			public RecFormatter(int number, CanIncoming package, int baseMode)
			{
				this.number=number;
				this.package=package;
				_baseMode=baseMode;
			}
			
			public string GetString(COLUMN column)
			{
                switch (column)
                {
                    case COLUMN.NR:
                        return "-> " + GetNumber();
                    case COLUMN.TIME:
                        return FormatHelper.GetRelativeTimeString(package, Relative, refTime);
                    case COLUMN.ID:
                        return package.COBID.ToString("X");
                    case COLUMN.NAME:
                        return GetName();
                    case COLUMN.DATA:
                        // Only the data bytes follow the selected base (2, 10 or 16). ASCII is
                        // rendered from the same bytes.
                        return StringToBinary.ToString(package.Data, _baseMode);
                    case COLUMN.ASCII:
                        return StringToBinary.ToASCII(package.Data);
                    default:
                        return string.Empty;
                }
			}
			
			protected virtual int GetNumber()
			{
				return number;
			}
			
			protected virtual string GetName()
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Count-view row: shows the newest received package of a COB-ID, with the counter's total
		/// in the NR column in place of a sequence number.
		/// </summary>
		private class CountRecFormatter: RecFormatter
		{
			private CountMode.PackageCounter packageCounter;
			public CountRecFormatter(int count, CountMode.PackageCounter packageCounter, int baseMode): 
				base(count, (CanIncoming)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}
		
		private class JitterRecFormatter: RecFormatter
		{
			private JitterMode.PackageCounter packageCounter;
			public JitterRecFormatter(int count, JitterMode.PackageCounter packageCounter, int baseMode): 
				base(count, (CanIncoming)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
			
			protected override string GetName()
			{
				// Example: gaps of 10, 12 and 11 ms give a NAME of 00:00:00.0110000 (+/-
				// 00:00:00.0020000), the average gap followed by the spread between the largest
				// and the smallest gap.
				return string.Format("{0} (+/- {1})", new TimeSpan(packageCounter.AverageDiffTicks), new TimeSpan(packageCounter.JitterTicks));
			}
		}
			
	
		/// <summary>
		/// Sent package row. NR is prefixed with "&lt;- ", and NAME comes from the package itself.
		/// Remote frames are shown differently in DATA and ASCII.
		/// </summary>
		private class SentFormatter: IFormatter
		{
			private bool Relative=false;
			private int _baseMode=(int) BaseMode.Hexadecimal;

			private int number;
            private CanOutgoing package;

            private DateTime refTime;

            public SentFormatter(int number, CanOutgoing package, DateTime refTime, int baseMode) : this(number, package, baseMode)
            {
				Relative=true;
				this.refTime=refTime;
			}
			
			public SentFormatter(int number, CanOutgoing package, int baseMode)
			{
				this.number=number;
				this.package=package;
				_baseMode=baseMode;
			}
			
			public string GetString(COLUMN column)
			{
                switch (column)
                {
                    case COLUMN.NR:
                        return "<- " + GetNumber();
                    case COLUMN.TIME:
                        return FormatHelper.GetRelativeTimeString(package, Relative, refTime);
                    case COLUMN.ID:
                        return package.COBID.ToString("X");
                    case COLUMN.NAME:
                        return GetName();
                    case COLUMN.DATA:
                        // A remote request carries no data payload, so the requested length is
                        // shown instead, for example "DLC = 8", and the ASCII cell stays empty.
                        if (package.RTR) return "DLC = " + package.DLC;
                        return StringToBinary.ToString(package.Data, _baseMode);
                    case COLUMN.ASCII:
                        if (package.RTR) return string.Empty;
                        return StringToBinary.ToASCII(package.Data);
                    default:
                        return string.Empty;
                }
			}
			
			protected virtual int GetNumber()
			{
				return number;
			}
			
			protected virtual string GetName()
			{
				return package.Name;
			}
		}

		private class CountSentFormatter: SentFormatter
		{
			private CountMode.PackageCounter packageCounter;
			public CountSentFormatter(int number, CountMode.PackageCounter packageCounter,int baseMode): 
				base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}
		
		private class JitterSentFormatter: SentFormatter
		{
			private JitterMode.PackageCounter packageCounter;
			public JitterSentFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode): 
				base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
			
			protected override string GetName()
			{
				return string.Format("{0} (+/- {1})", new TimeSpan(packageCounter.AverageDiffTicks), new TimeSpan(packageCounter.JitterTicks));
			}
		}

		/// <summary>
		/// Failed send row. NR shows "X" and TIME stays empty. The other columns follow the sent
		/// layout, including the remote frame handling.
		/// </summary>
		private class SendErrFormatter: IFormatter
		{
			private int _baseMode=(int) BaseMode.Hexadecimal;
			
			private int number;
			private ICanOutgoingErr package;
			
			public SendErrFormatter(int number, ICanOutgoingErr package, int baseMode)
			{
				this.number=number;
				this.package=package;
				_baseMode=baseMode;
			}
			
			public string GetString(COLUMN column)
			{
                switch (column)
                {
                    case COLUMN.NR:
                        return "X";
                    case COLUMN.TIME:
                        return string.Empty;
                    case COLUMN.ID:
                        return package.COBID.ToString("X");
                    case COLUMN.NAME:
                        return package.Name;
                    case COLUMN.DATA:
                        if (package.RTR) return "DLC = " + package.DLC;
                        return StringToBinary.ToString(package.Data, _baseMode);
                    case COLUMN.ASCII:
                        if (package.RTR) return string.Empty;
                        return StringToBinary.ToASCII(package.Data);
                    default:
                        return string.Empty;
                }
			}
			
			protected virtual int GetNumber()
			{
				return -1;
			}
		}

		private class CountSendErrFormatter: SendErrFormatter
		{
			private CountMode.PackageCounter packageCounter;
			public CountSendErrFormatter(int number, CountMode.PackageCounter packageCounter, int baseMode): 
				base(number, (ICanOutgoingErr)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}
		
		private class JitterSendErrFormatter: SendErrFormatter
		{
			private JitterMode.PackageCounter packageCounter;
			public JitterSendErrFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode): 
				base(number, (ICanOutgoingErr)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}

		/// <summary>
		/// Fills only the DATA column with the filtered-package count. A null package, which
		/// includes a last package that is null, shows 0.
		/// </summary>
		private class FilteredInfoFormatter: IFormatter
		{
			FilteredPackagesInfo package;
			
			public FilteredInfoFormatter(FilteredPackagesInfo package, int baseMode)
			{
				this.package=package;
			}
			
			public string GetString(COLUMN column)
			{
                switch (column)
                {
                    case COLUMN.DATA:
                        return string.Format("Anzahl der ausgefilterten Pakete: {0}", package == null ? 0 : package.Count);
                    default:
                        return string.Empty;
                }
			}
			
			protected virtual int GetNumber()
			{
				return -1;
			}
		}

		private class CountFilteredInfoFormatter: FilteredInfoFormatter
		{
			private CountMode.PackageCounter packageCounter;
			public CountFilteredInfoFormatter(int number, CountMode.PackageCounter packageCounter, int baseMode): 
				base((FilteredPackagesInfo)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}
		
		private class JitterFilteredInfoFormatter: FilteredInfoFormatter
		{
			private JitterMode.PackageCounter packageCounter;
			public JitterFilteredInfoFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode): 
				base((FilteredPackagesInfo)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}

		/// <summary>
		/// Comment or bus status row. NR shows "^" for a bus status change and "_" for any other
		/// comment, and ID is always empty. NAME is a fixed label chosen by the same type test.
		/// </summary>
		private class TextCommentFormatter: IFormatter
		{
			private readonly bool Relative=false;
			private readonly int _baseMode=(int) BaseMode.Hexadecimal;
			
			private readonly int number;
			private TextCommentPacket package;
			private readonly DateTime refTime;

            public TextCommentFormatter(int number, TextCommentPacket package, DateTime refTime, int baseMode) : this(number, package, baseMode)
			{
				Relative=true;
				this.refTime=refTime;
			}
			
			public TextCommentFormatter(int number, TextCommentPacket package, int baseMode)
			{
				this.number=number;
				this.package=package;
				_baseMode=baseMode;
			}
			
			public string GetString(COLUMN column)
			{
                switch (column)
                {
                    case COLUMN.NR:
                        return package is BusStatusChangePacket ? "^" : "_";
                    case COLUMN.TIME:
                        return FormatHelper.GetRelativeTimeString(package, Relative, refTime);
                    case COLUMN.ID:
                        return "";
                    case COLUMN.NAME:
                        return GetName();
                    case COLUMN.DATA:
                        return StringToBinary.ToString(package.Data, _baseMode);
                    case COLUMN.ASCII:
                        return StringToBinary.ToASCII(package.Data);
                    default:
                        return string.Empty;
                }
			}
			
			protected virtual int GetNumber()
			{
				return number;
			}
			
			protected virtual string GetName()
			{
				return package is BusStatusChangePacket ? "BusStatus change" : "comment";
			}
		}

		private class CountBusStatusChangeFormatter: SentFormatter
		{
			private CountMode.PackageCounter packageCounter;
			public CountBusStatusChangeFormatter(int number, CountMode.PackageCounter packageCounter,int baseMode): 
				base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
		}
		
		private class JitterBusStatusChangeFormatter: SentFormatter
		{
			private JitterMode.PackageCounter packageCounter;
			public JitterBusStatusChangeFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode): 
				base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
			{
				this.packageCounter=packageCounter;
			}
			
			protected override int GetNumber()
			{
				return packageCounter.Count;
			}
			
			protected override string GetName()
			{
				return string.Format("{0} (+/- {1})", new TimeSpan(packageCounter.AverageDiffTicks), new TimeSpan(packageCounter.JitterTicks));
			}
		}
	} // FormatterFactory
	#endregion


	#region AUTOLOAD

	/// <summary>
	/// Tallies packages per COB-ID in four Hashtables, one per section, keyed by COB-ID. Sorted
	/// arrays are built lazily and cached until a change sets them back to null. The window keeps
	/// two instances: updateCountMode collects staged packages, and countMode holds the totals that
	/// UpdateItems merges them into.
	/// </summary>
	private class CountMode: ICloneable
	{
		#region PackageCounter
		/// <summary>
		/// Per-COB-ID total plus the most recent package. It sorts by COB-ID so Array.Sort orders
		/// each section ascending.
		/// </summary>
		public class PackageCounter: IComparable, ICloneable 
		{
			private int cobID;
			public int COBID 
			{
				get 
				{
					return cobID;
				}
			}
			
			private int count=0;
			public int Count 
			{
				get 
				{
					return count;
				}
			}
			
			private ICanPackage lastPackage=null;
			public ICanPackage LastPackage 
			{
				get 
				{
					return lastPackage;
				}
			}
			
			public PackageCounter(int cobID) 
			{
				this.cobID=cobID;
			}
			
			public void Add(ICanPackage package) 
			{
				count++;
				lastPackage=package;
			}

			/// <summary>
			/// Merge step: the counts are added, and the merged counter's last package replaces
			/// this one's because it was staged later.
			/// </summary>
			public void Add(PackageCounter counter) 
			{
				count+=counter.Count;
				lastPackage=counter.LastPackage;
			}

			/// <summary>
			/// Orders by COB-ID alone. Passing anything other than a PackageCounter raises
			/// InvalidCastException.
			/// </summary>
			public int CompareTo(object obj) 
			{
				if (cobID < ((PackageCounter) obj).cobID) return -1;
				else if (cobID > ((PackageCounter) obj).cobID) return 1;
				else return 0;
			}

			public object Clone() 
			{
				PackageCounter pc=new PackageCounter(cobID);
				pc.count=count;
				pc.lastPackage=lastPackage;
				
				return pc;
			}
		}
		#endregion

		private Hashtable sentPackages=new Hashtable();
		private Hashtable receivedPackages=new Hashtable();
		private Hashtable errorPackages=new Hashtable();
		private Hashtable filteredPackages=new Hashtable();

		private PackageCounter[] sent;
		public PackageCounter[] Sent 
		{
			get 
			{
				// Hashtable enumeration order is undefined, so the array is filled from the table
				// and then sorted. The result is cached until an Add or Clear sets sent back to
				// null.
				if (sent!=null) return sent;
				
				sent=new PackageCounter[sentPackages.Count];
				
				IDictionaryEnumerator enumerator=sentPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					sent[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(sent);
				return sent;
			}
		}
		private PackageCounter[] received;
		public PackageCounter[] Received
		{
			get 
			{
				if (received!=null) return received;
				
				received=new PackageCounter[receivedPackages.Count];
				
				IDictionaryEnumerator enumerator=receivedPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					received[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(received);
				return received;
			}
		}
		
		private PackageCounter[] error;
		public PackageCounter[] Error
		{
			get 
			{
				if (error!=null) return error;
				
				error=new PackageCounter[errorPackages.Count];
				
				IDictionaryEnumerator enumerator=errorPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					error[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(error);
				return error;
			}
		}

		private PackageCounter[] filtered;
		public PackageCounter[] Filtered
		{
			get 
			{
				if (filtered != null) return filtered;
				
				filtered=new PackageCounter[filteredPackages.Count];
				
				IDictionaryEnumerator enumerator=filteredPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					filtered[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(filtered);
				return filtered;
			}
		}
		public int Count 
		{
			get 
			{
				return
					sentPackages.Count + receivedPackages.Count + errorPackages.Count + filteredPackages.Count;
			}
		}
		
		/// <summary>
		/// Replaces the counter under key 0 of the filtered table with a fresh empty counter and
		/// drops the cached filtered array.
		/// </summary>
		private void ResetFilteredPackageCount()
		{
			filtered=null;
			filteredPackages[0]=new PackageCounter(0);
		}
		
		/// <summary>
		/// Routes by type: CanIncoming goes to received, CanOutgoing that is not an error goes to
		/// sent, ICanOutgoingErr goes to error and FilteredPackagesInfo goes to filtered. Anything
		/// else returns without counting, including TextCommentPacket and null, which the window's
		/// Add can pass when the package is not an ICanPackage.
		/// </summary>
		public void Add(ICanPackage package) 
		{
			Hashtable table=null;
			if (package is CanIncoming) 
			{	
				received=null;
				table=receivedPackages;
				ResetFilteredPackageCount();
			} 
			else 
			{
				if ((package is CanOutgoing) && !(package is ICanOutgoingErr)) 
				{
					sent=null;
					table=sentPackages;
					ResetFilteredPackageCount();
				}
				else if (package is ICanOutgoingErr)
				{
					error=null;
					table=errorPackages;
					ResetFilteredPackageCount();
				}
				else if (package is FilteredPackagesInfo)
				{
					table=filteredPackages;
					ResetFilteredPackageCount();
				}
				else 
				{
					if (package is TextCommentPacket) 
					{
						return;
					}
					return;
				}
			}
			
			
			// The first package of a COB-ID creates its counter. Example: three packages with
			// COB-ID 0x181 leave a single counter with Count 3.
			PackageCounter counter=(PackageCounter) table[package.COBID];
			if (counter==null) 
			{
				counter=new PackageCounter(package.COBID);
				table[package.COBID]=counter;
			}
			counter.Add(package);
		}

		/// <summary>
		/// Merges another tally section by section. Only sections that received entries lose their
		/// cached sorted array.
		/// </summary>
		public void Add(CountMode updateCount) 
		{
			if (updateCount.receivedPackages.Count>0) 
			{
				received=null;
				foreach(PackageCounter pc in updateCount.receivedPackages.Values) Add(receivedPackages, pc);
			}
			
			if (updateCount.sentPackages.Count>0) 
			{
				sent=null;
				foreach(PackageCounter pc in updateCount.sentPackages.Values) Add(sentPackages, pc);
			}

			if (updateCount.errorPackages.Count>0) 
			{
				error=null;
				foreach(PackageCounter pc in updateCount.errorPackages.Values) Add(errorPackages, pc);
			}

			if (updateCount.filteredPackages.Count>0) 
			{
				filtered=null;
				foreach(PackageCounter pc in updateCount.filteredPackages.Values) Add(filteredPackages, pc);
			}
		}
		
		/// <summary>
		/// A COB-ID seen for the first time is inserted as a clone, so the main tally owns its own
		/// counter object apart from the update tally's. A known COB-ID is merged into the existing
		/// counter in place.
		/// </summary>
		private void Add(Hashtable counterTable, PackageCounter counter) 
		{
			PackageCounter target=(PackageCounter)counterTable[counter.COBID];
			if (target==null) counterTable[counter.COBID]=(PackageCounter) counter.Clone();
			else target.Add(counter);
		}


		public void Clear() 
		{
			sentPackages.Clear();
			receivedPackages.Clear();
			errorPackages.Clear();
			filteredPackages.Clear();
			
			received=null;
			sent=null;
			error=null;
		}
		
		/// <summary>
		/// Hashtable.Clone is shallow, so the copy has its own tables but shares the PackageCounter
		/// objects with this tally.
		/// </summary>
		public object Clone() 
		{
			CountMode countMode=new CountMode();
			
			countMode.error=(error==null) ? null : (PackageCounter[]) error.Clone();
			countMode.errorPackages=(Hashtable) errorPackages.Clone();
			countMode.received=(received==null) ? null : (PackageCounter[]) received.Clone();
			countMode.receivedPackages=(Hashtable) receivedPackages.Clone();
			countMode.sent=(sent==null) ? null : (PackageCounter[]) sent.Clone();
			countMode.sentPackages=(Hashtable) sentPackages.Clone();
			
			return countMode;
		}
	}
	
	/// <summary>
	/// Same sectioned tally as CountMode, but each counter also keeps its recent packages so that
	/// timing between consecutive packages of one COB-ID can be measured.
	/// </summary>
	private class JitterMode: ICloneable
	{
		#region PackageCounter
		public class PackageCounter: IComparable, ICloneable 
		{
			/// <summary>
			/// Upper bound on the packages kept per COB-ID. The timing figures cover at most the
			/// last 100 packages, which is 99 gaps.
			/// </summary>
			private const int packageCountForJitterCalculation = 100;
			
			private int cobID;
			public int COBID 
			{
				get 
				{
					return cobID;
				}
			}
			
			private int count=0;
			public int Count 
			{
				get 
				{
					return count;
				}
			}
			
			private List<ICanPackage> lastPackages=new List<ICanPackage>();
			public ICanPackage LastPackage 
			{
				get 
				{
					return lastPackages.Count>0 ? lastPackages.Last() : null;
				}
			}
			
			/// <summary>
			/// Mean gap between consecutive kept packages. Example: times 0, 10, 22 and 33 ms give
			/// gaps of 10, 12 and 11 ms, so the result is 11 ms in ticks. With fewer than two
			/// packages there is no gap and the result is 0.
			/// </summary>
			public long AverageDiffTicks
			{
				get
				{
					if (lastPackages.Count < 2)
					{
						return 0;
					}
					
					List<long> timeDiffs = new List<long>(packageCountForJitterCalculation);
					var packages = lastPackages.ToList();
					var lastTime = packages.First().Time.Ticks;
					foreach(var package in packages.Skip(1))
					{
						timeDiffs.Add(package.Time.Ticks - lastTime);
						lastTime = package.Time.Ticks;
					}
					
					return (long)timeDiffs.Average();
				}
			}
			
			/// <summary>
			/// Spread of the gaps, the largest minus the smallest. For the example gaps 10, 12 and
			/// 11 ms this gives 2 ms. It is 0 with fewer than two packages.
			/// </summary>
			public long JitterTicks
			{
				get
				{
					if (lastPackages.Count < 2)
					{
						return 0;
					}
					
					List<long> timeDiffs = new List<long>(packageCountForJitterCalculation);
					var packages = lastPackages.ToList();
					var lastTime = packages.First().Time.Ticks;
					foreach(var package in packages.Skip(1))
					{
						timeDiffs.Add(package.Time.Ticks - lastTime);
						lastTime = package.Time.Ticks;
					}
					
					return timeDiffs.Max() - timeDiffs.Min();
				}
			}

			public PackageCounter(int cobID) 
			{
				this.cobID=cobID;
			}
			
			public void Add(ICanPackage package) 
			{
				count++;
				lastPackages.Add(package);
				CleanLastPackageList();
			}
			
			public void Add(PackageCounter counter) 
			{
				count+=counter.Count;
				// A merge adds the merged counter's whole history, so every package since the last
				// merge takes part in the gaps.
				lastPackages.AddRange(counter.lastPackages);
				CleanLastPackageList();
			}
			
			/// <summary>
			/// Drops the oldest packages from the front until at most
			/// packageCountForJitterCalculation remain, so the window slides forward as packages
			/// arrive.
			/// </summary>
			private void CleanLastPackageList()
			{
				while(lastPackages.Count 
				      > packageCountForJitterCalculation)
				{
					lastPackages.RemoveAt(0);
				}
			}
			
			/// <summary>
			/// Same COB-ID ordering as the count tally's counter, used by Array.Sort on each
			/// section.
			/// </summary>
			public int CompareTo(object obj) 
			{
				if (cobID < ((PackageCounter) obj).cobID) return -1;
				else if (cobID > ((PackageCounter) obj).cobID) return 1;
				else return 0;
			}

			public object Clone() 
			{
				PackageCounter pc=new PackageCounter(cobID);
				pc.count=count;
				pc.lastPackages=lastPackages;
				
				return pc;
			}
		}
		#endregion

		private Hashtable sentPackages=new Hashtable();
		private Hashtable receivedPackages=new Hashtable();
		private Hashtable errorPackages=new Hashtable();
		private Hashtable filteredPackages=new Hashtable();

		private PackageCounter[] sent;
		public PackageCounter[] Sent 
		{
			get 
			{
				if (sent!=null) return sent;
				
				sent=new PackageCounter[sentPackages.Count];
				
				IDictionaryEnumerator enumerator=sentPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					sent[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(sent);
				return sent;
			}
		}
		private PackageCounter[] received;
		public PackageCounter[] Received
		{
			get 
			{
				if (received!=null) return received;
				
				received=new PackageCounter[receivedPackages.Count];
				
				IDictionaryEnumerator enumerator=receivedPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					received[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(received);
				return received;
			}
		}
		
		private PackageCounter[] error;
		public PackageCounter[] Error
		{
			get 
			{
				if (error!=null) return error;
				
				error=new PackageCounter[errorPackages.Count];
				
				IDictionaryEnumerator enumerator=errorPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					error[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(error);
				return error;
			}
		}

		private PackageCounter[] filtered;
		public PackageCounter[] Filtered
		{
			get 
			{
				if (filtered != null) return filtered;
				
				filtered=new PackageCounter[filteredPackages.Count];
				
				IDictionaryEnumerator enumerator=filteredPackages.GetEnumerator();
				int index=0;
				while (enumerator.MoveNext()) 
				{
					filtered[index]=(PackageCounter) enumerator.Value;
					index++;
				}
				
				Array.Sort(filtered);
				return filtered;
			}
		}
		public int Count 
		{
			get 
			{
				return
					sentPackages.Count + receivedPackages.Count + errorPackages.Count + filteredPackages.Count;
			}
		}
		
		/// <summary>
		/// Same as in CountMode: a fresh empty counter under key 0 of the filtered table, and the
		/// cached filtered array is dropped.
		/// </summary>
		private void ResetFilteredPackageCount()
		{
			filtered=null;
			filteredPackages[0]=new PackageCounter(0);
		}
		
		/// <summary>
		/// Same type routing as CountMode.Add. Here each counted package is also appended to the
		/// counter's timing window.
		/// </summary>
		public void Add(ICanPackage package) 
		{
			Hashtable table=null;
			if (package is CanIncoming) 
			{	
				received=null;
				table=receivedPackages;
				ResetFilteredPackageCount();
			} 
			else 
			{
				if ((package is CanOutgoing) && !(package is ICanOutgoingErr)) 
				{
					sent=null;
					table=sentPackages;
					ResetFilteredPackageCount();
				}
				else if (package is ICanOutgoingErr)
				{
					error=null;
					table=errorPackages;
					ResetFilteredPackageCount();
				}
				else if (package is FilteredPackagesInfo)
				{
					table=filteredPackages;
					ResetFilteredPackageCount();
				}
				else 
				{
					if (package is TextCommentPacket) 
					{
						return;
					}
					return;
				}
			}
			
			
			PackageCounter counter=(PackageCounter) table[package.COBID];
			if (counter==null) 
			{
				counter=new PackageCounter(package.COBID);
				table[package.COBID]=counter;
			}
			counter.Add(package);
		}

		/// <summary>
		/// Merges a staged jitter tally. Counters for known COB-IDs append the staged packages to
		/// their timing window, which is then trimmed back to the limit.
		/// </summary>
		public void Add(JitterMode updateCount) 
		{
			if (updateCount.receivedPackages.Count>0) 
			{
				received=null;
				foreach(PackageCounter pc in updateCount.receivedPackages.Values) Add(receivedPackages, pc);
			}
			
			if (updateCount.sentPackages.Count>0) 
			{
				sent=null;
				foreach(PackageCounter pc in updateCount.sentPackages.Values) Add(sentPackages, pc);
			}

			if (updateCount.errorPackages.Count>0) 
			{
				error=null;
				foreach(PackageCounter pc in updateCount.errorPackages.Values) Add(errorPackages, pc);
			}

			if (updateCount.filteredPackages.Count>0) 
			{
				filtered=null;
				foreach(PackageCounter pc in updateCount.filteredPackages.Values) Add(filteredPackages, pc);
			}
		}
		
		private void Add(Hashtable counterTable, PackageCounter counter) 
		{
			PackageCounter target=(PackageCounter)counterTable[counter.COBID];
			if (target==null) counterTable[counter.COBID]=(PackageCounter) counter.Clone();
			else target.Add(counter);
		}


		public void Clear() 
		{
			sentPackages.Clear();
			receivedPackages.Clear();
			errorPackages.Clear();
			filteredPackages.Clear();
			
			received=null;
			sent=null;
			error=null;
		}
		
		public object Clone() 
		{
			JitterMode countMode=new JitterMode();
			
			countMode.error=(error==null) ? null : (PackageCounter[]) error.Clone();
			countMode.errorPackages=(Hashtable) errorPackages.Clone();
			countMode.received=(received==null) ? null : (PackageCounter[]) received.Clone();
			countMode.receivedPackages=(Hashtable) receivedPackages.Clone();
			countMode.sent=(sent==null) ? null : (PackageCounter[]) sent.Clone();
			countMode.sentPackages=(Hashtable) sentPackages.Clone();
			
			return countMode;
		}
	}
	
	#endregion
	
	#region LocalArgs

	/// <summary>
	/// A monospaced font keeps the digits of the data and ID columns aligned from row to row.
	/// </summary>
	private readonly Font standardFont=new Font("Courier New", 9, FontStyle.Regular, GraphicsUnit.Point);

        private BaseMode baseModeSelected=BaseMode.Hexadecimal;
        private BaseMode BaseModeSelected
        {
            get { return baseModeSelected; }
            set { baseModeSelected = value; }
        }

        /// <summary>
        /// Packages staged by Add under lock(this). They stay out of the buffer until UpdateItems
        /// drains them.
        /// </summary>
        ArrayList updateList=new ArrayList();

	#endregion
	
	private DockContainer content;
	public DockContainer Content
	{
		get {return content;}
		set {content=value;}
	}
	
	private ILogSnapshotProvider saveLog;
	public ILogSnapshotProvider SaveLog
	{
		set {saveLog=value;}
	}

	private ILogBrowser logBrowser;
	public ILogBrowser LogBrowser
	{
		set {logBrowser=value;}
	}

	/// <summary>
	/// Holds the packages the scroll view shows. It is created with the same capacity as the
	/// preallocated LogModel nodes.
	/// </summary>
	private RingBuffer itemBuffer=new RingBuffer(MAX_ITEM_COUNT);
	
	/// <summary>
	/// Staging tallies. Add fills them between refreshes, UpdateItems merges them into countMode
	/// and jitterMode, and then they are cleared.
	/// </summary>
	private CountMode updateCountMode=new CountMode();
	private JitterMode updateJitterMode=new JitterMode();
	/// <summary>
	/// Subtracted from package IDs to number the rows. A value of -1, set by OnClear, means the
	/// next first package's ID is taken as the new offset.
	/// </summary>
	private int itemIDOffset=0;
	FilterManager filterManager=new FilterManager(RM.GetString("window.can-bus"), RawCanFilterFactory.Instance);
	/// <summary>
	/// Set when the focused row changes or the window gains focus. Application_Idle consumes it to
	/// send the focused package to PropagateSelection subscribers.
	/// </summary>
	bool updateProperties=false;

	/// <summary>
	/// The headers are added in COLUMN order, which GetText relies on when it casts a column
	/// position to COLUMN.
	/// </summary>
	public BradanorLogWindow()
	{
            LeftIndention = 0;
            ShowPlusMinus = false;
            ShowRootLines = false;

            Model = new LogModel(this);

            Font = standardFont;

            Columns.Add(new HeaderSection(RM.GetString("log.no"), 60));
            Columns.Header.Font = standardFont;
            Columns.Add(new HeaderSection(RM.GetString("log.time"), 160));
            Columns.Add(new HeaderSection(RM.GetString("log.ID"), 70));
            Columns.Add(new HeaderSection(RM.GetString("properties.name"), 180));
            Columns.Add(new HeaderSection(RM.GetString("log.data"), 220));
            Columns.Add(new HeaderSection("ASCII", 80));
            FocusedNodeChanged += BradanorLogWindow_FocusedNodeChanged;
		
            // The idle handler forwards the focused package to listeners outside of paint and
            // input handling.
            Application.Idle += Application_Idle;

            helpProvider1.HelpNamespace = ApplicationSettings.App.Help;
            helpProvider1.SetHelpKeyword(this, "canbuswindow.html");
            helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);
	}
	
	private int itemCount=0;

	CountMode countMode=new CountMode();
	JitterMode jitterMode=new JitterMode();
	
	public bool RelativeTime=false;

	private FormatterFactory formatterFactory=new FormatterFactory();

	/// <summary>
	/// While FocusLast is set, every paint moves focus to the last row. inPaint tells the focus
	/// handler to ignore that programmatic change, so it cannot flip FocusLast.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e)
	{
            Columns.Header.Height = 20;
            inPaint = true;

            e.Graphics.TextRenderingHint=TextRenderingHint.SingleBitPerPixelGridFit;
            if (FocusLast) 
                FocusLastItem();

            base.OnPaint(e);
            inPaint=false;
	}

	private bool inPaint;

	/// <summary>
	/// When the user focuses the last row, follow mode turns on. Any other single row or a multiple
	/// selection turns it off. In scroll mode GetChild returns the preallocated node, so the
	/// reference comparison matches the same row.
	/// </summary>
	private void BradanorLogWindow_FocusedNodeChanged(object sender, EventArgs e)
	{
            if (!inPaint && Model.Count > 0)
            {
                updateProperties = true;
                INode[] nodes = FocusedNode;
                if ((nodes != null) && (nodes.Length == 1))
                {
                    if (nodes[0] == Model.GetChild(Model.Count - 1)) FocusLast = true;
                    else FocusLast = false;
                }
                else FocusLast = false;
            }
	}

	/// <summary>
	/// Focuses, selects and scrolls to the last row, the filtered summary when it is shown. It does
	/// nothing on an empty model.
	/// </summary>
	private void FocusLastItem()
	{
            if (Model.Count > 0)
            {
                INode node = Model.GetChild(Model.Count - 1);
                FocusedNode = new INode[] { node };
                RemoveSelection();
                SetSelected(FocusedNode, true);
                EnsureVisible(FocusedNode);
            }
	}
	
	/// <summary>
	/// Indexes inside the buffer give buffered packages. The index just past them gives the
	/// filtered summary when IsFiltered is true. Negative and other out-of-range indexes return
	/// null.
	/// </summary>
	private ICanPackage GetPackage(int i)
	{
            if (i < 0) return null;
            else if (i < itemBuffer.Count) return (ICanPackage)itemBuffer[i];
            else if (IsFiltered && i == Model.Count - 1) return updFilteredPackages;
            else return null;
	}
	
	/// <summary>
	/// When the single focused row is the first row and the key moves up, EndReached is raised with
	/// top set and the first package's ID, and the key is consumed. The last row with a downward
	/// key raises it with top cleared and the last row's ID. Other cases go to the base handling.
	/// </summary>
	protected override bool KeyPressed(Keys key)
	{
            switch (key)
            {
                case Keys.PageUp:
                case Keys.Home:
                case Keys.Up:
                    lock (Model)
                    {
                        INode[] focusedNodes = FocusedNode;
                        if ((focusedNodes != null) && (focusedNodes.Length == 1))
                        {
                            if (Model.Count > 0)
                                if (focusedNodes[0] == Model.GetChild(0))
                                {
                                    RaiseEndReached(true, GetPackage(0).ID);
                                    return true;
                                }
                        }
                    }
                    break;
                case Keys.PageDown:
                case Keys.End:
                case Keys.Down:
                    lock (Model)
                    {
                        INode[] focusedNodes = FocusedNode;
                        if ((focusedNodes != null) && (focusedNodes.Length == 1))
                        {
                            int Cnt = Model.Count;
                            if (Cnt > 0)
                                if (focusedNodes[0] == Model.GetChild(Cnt - 1))
                                {
                                    RaiseEndReached(false, GetPackage(Cnt - 1).ID);
                                    return true;
                                }
                        }
                    }
                    break;
            }

            return base.KeyPressed(key);
	}
	
	/// <summary>
	/// Clears the selection first and stops there if the control is hidden. Packages not found in
	/// the buffer are skipped. Each found package is selected and scrolled into view, so the last
	/// match ends up visible.
	/// </summary>
	public void Select(ICommPackage[] packages)
	{
		RemoveSelection();
		if (!Visible) return;
		foreach(ICommPackage package in packages)
		{
			int index=itemBuffer.IndexOf(package);
			if (index==-1) 
			{
				continue;
			}
			INode[] nodes=new INode[] {new LogModel.Node(this, index)};
			SetSelected(nodes, true);
			EnsureVisible(nodes);
		}
		Invalidate();
	}

	public event EventHandler<EventArgs> FocusLastChanged;

	/// <summary>
	/// Publishes the staged data: packages go into the ring buffer, the staged tallies are merged
	/// into the totals and cleared, and the current filter summary is taken over. The summary is
	/// also added to the freshly cleared staged tallies, so its count row is merged on the next
	/// UpdateItems.
	/// </summary>
	public void UpdateItems()
	{
		int count;
		lock (this)
		{
			lock (Model)
			{
				count=this.updateList.Count;
				for(int i=0; i<count; ++i) itemBuffer.Add(updateList[i]);
				// Only after OnClear (offset -1) does the first staged package's ID become the
				// offset, so numbering restarts at 0.
				if (itemIDOffset==-1 && updateList.Count>0) itemIDOffset=(int) ((ICommPackage) updateList[0]).ID;
				updateList.Clear();
				countMode.Add(updateCountMode);
				updateCountMode.Clear();
				jitterMode.Add(updateJitterMode);
				updateJitterMode.Clear();
				// While a log file is being shown, the filter summary is neither taken over nor
				// counted, which keeps the summary row hidden.
				if (!displayingLogData)
				{
					updFilteredPackages=actFilteredPackages;
					if (actFilteredPackages != null)
					{
					  updateCountMode.Add(actFilteredPackages);
					  updateJitterMode.Add(actFilteredPackages);
					}
				}
			}
		}
		itemCount+=count;
		Invalidate();
	}
	
	public void Clear()  
	{
		OnClear(this, new EventArgs());
	}

	public bool Freeze {get; set;}

	/// <summary>
	/// Each shown package ends the current run of filtered packages: the run counter goes back to 0
	/// and the pending summary is dropped. A summary therefore only counts packages dropped since
	/// the last shown one.
	/// </summary>
	public void Add(ICommPackage package)
	{
		lock (this) 
		{
			filteredPackages=0;
			actFilteredPackages=null;

			updateList.Add(package);
			ICanPackage cp=package as ICanPackage;
			updateCountMode.Add(cp);
			updateJitterMode.Add(cp);
		}
	}

	private bool IsFiltered
	{
		get 
		{
			// The summary row exists only in live mode and only after UpdateItems has taken over a
			// non-null summary.
			return !displayingLogData && updFilteredPackages!=null;
		}
	}

	private int filteredPackages=0;
	private FilteredPackagesInfo actFilteredPackages=null;
	private FilteredPackagesInfo updFilteredPackages=null;
	/// <summary>
	/// Each filtered package replaces the summary with a new one carrying the incremented run
	/// count. Example: three filtered packages after a shown one leave a summary with count 3 and
	/// the third package.
	/// </summary>
	public void Filtered(ICommPackage package)
	{
		actFilteredPackages=new FilteredPackagesInfo(++filteredPackages, (ICanPackage) package);
	}

	bool focusLast=false;
	private void RaiseFocusLastChanged()
	{
            EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
	}
	/// <summary>
	/// Setting the same value does nothing. A real change raises FocusLastChanged asynchronously
	/// and redraws the control.
	/// </summary>
	public bool FocusLast
	{
		get {return focusLast;}
		set
		{
			if (focusLast==value) return;
			focusLast=value;
			RaiseFocusLastChanged();
			Invalidate();
		}
	}

	public IFilterManager Filter
	{
		get {return filterManager;}
	}

	/// <summary>
	/// With offset 0, GetNumber shows the raw package IDs. Load only recomputes the offset when it
	/// is -1.
	/// </summary>
	void ILogFileViewer.Reset()
	{
		itemIDOffset=0;
	}

	public event EndReachedDelegate EndReached;
	public event LogWindowDelegates.PropagateSelection PropagateSelection;
	private void RaiseEndReached(bool top, uint packageNumber)
	{
		if (EndReached!=null) 
			EndReached(this, new EndReachedArgs(top, packageNumber));
	}

	/// <summary>
	/// Replaces the display with a chunk of a log file. Staged live data is dropped, the buffer is
	/// refilled and the chunk is added to the existing count and jitter totals without clearing
	/// them. With up set the last row gets focus; otherwise the first row does.
	/// </summary>
	void ILogFileViewer.Load(ICommPackage[] packages, bool up)
	{
		lock (this) 
		{
			lock (Model)
			{
			    updateList.Clear();
			    updateCountMode.Clear();
			    updateJitterMode.Clear();
			    itemBuffer.Clear();
			    int count=packages.Length;
				itemBuffer.AddRange(packages);
			    itemCount=0;
			    if (itemIDOffset==-1) itemIDOffset=(int) packages[0].ID;
			    FocusLast=false;
			    RemoveSelection();
			    foreach (ICommPackage package in packages)
				{
					ICanPackage cp=package as ICanPackage;
					countMode.Add(cp);
					jitterMode.Add(cp);
				}
				INode[] nodes;
			    if (up) nodes=new INode[]  {Model.GetChild(Model.Count-1)};
				else  nodes=new INode[] {Model.GetChild(0)};
				FocusedNode=nodes;
				SetSelected(FocusedNode, true);
				EnsureVisible(FocusedNode);
			    Invalidate();
				// Set last, so from then on IsFiltered is false and the summary row is hidden
				// until EndLogMode.
				displayingLogData=true;
			}
		}
	}

	/// <summary>
	/// Returns to live mode. The filtered-run state is reset, so no stale summary reappears after
	/// the log view.
	/// </summary>
	void ILogFileViewer.EndLogMode()
	{
		filteredPackages=0;
		actFilteredPackages=null;
		displayingLogData=false;
	}
	
	private bool displayingLogData;
	
	/// <summary>
	/// Scans backwards, starting just before startAt, for a buffered package with a valid time.
	/// Example: for startAt 5, if buffer[4] has no valid time and buffer[3] has one, buffer[3] is
	/// returned. It returns null when none is found.
	/// </summary>
	private ICanPackage GetPrevTime(int startAt)
	{
            for (int i = startAt - 1; i >= 0; i--)
            {
                if ((itemBuffer[i] is ICanPackage) && ((ICanPackage) itemBuffer[i]).TimeValid)
                {
                    return (ICanPackage) itemBuffer[i];
                }
            }

            return null;
	}

	#region MENU
	
	/// <summary>
	/// Builds a new context menu on each right click, with check marks taken from the current mode
	/// and base. Relative time is disabled in the count and jitter views. Saving is enabled only
	/// when the snapshot provider can supply a snapshot.
	/// </summary>
	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp (e);
		if (e.Button==MouseButtons.Right) 
		{
			ToolStripMenuItem itemRelTime=new ToolStripMenuItem(RM.GetString("menu.relativeTime"));
			itemRelTime.Tag="Relative Time";
			itemRelTime.Checked=RelativeTime;
			itemRelTime.Enabled=(mode!=Mode.Count) && (mode!=Mode.Jitter);
			itemRelTime.Click+=OnRelativeTime;
			
			ToolStripMenuItem itemCount=new ToolStripMenuItem(RM.GetString("menu.countMode"));
			itemCount.Tag="Count Mode";
			itemCount.Checked=(mode==Mode.Count);
			itemCount.Click+=OnCountMode;
			
			ToolStripMenuItem itemJitter=new ToolStripMenuItem(RM.GetString("menu.jitterMode"));
			itemJitter.Tag="Jitter Mode";
			itemJitter.Checked=(mode==Mode.Jitter);
			itemJitter.Click+=OnJitterMode;
			
			ToolStripMenuItem itemClear=new ToolStripMenuItem(RM.GetString("menu.clearWindow"));
			itemClear.Tag="Clear Window";
			itemClear.Click+=OnClear;

			var menu=new ContextMenuStrip();
			menu.Items.AddRange(new ToolStripItem[] { itemRelTime, itemCount, itemJitter});

            INode[] nodes=FocusedNode;
			// Only the last focused node is used, and only when it is a scroll-mode package row.
			// Count and jitter rows, and the summary row, get no filter or curve entries.
			if(nodes != null && nodes[nodes.GetUpperBound(0)] is LogModel.Node)
			{
				int index=((LogModel.Node) nodes[nodes.GetUpperBound(0)]).Index;
				ICanPackage canPackage=(ICanPackage) itemBuffer[index];
				int cobid=canPackage.COBID;
				if (canPackage  is CanIncoming)
				{
					ToolStripMenuItem itemAddFilter=new ToolStripMenuItem(RM.GetString("menu.filterCOBID")+cobid.ToString("X"));
					// The COB-ID travels as an int in Tag, and filterCOBID_Click checks that type
					// before it adds the filter.
					itemAddFilter.Tag=cobid;
					itemAddFilter.Click+=filterCOBID_Click;
					menu.Items.AddRange(new ToolStripItem[] { 
                        new ToolStripSeparator(), itemAddFilter
                    });
				}
				// The curve entry is offered for any package type; the package itself travels in
				// Tag to CurveCOBID_Click.
				ToolStripMenuItem itemAddCurve=new ToolStripMenuItem(string.Format(RM.GetString("menu.curveCOBID"), cobid.ToString("X"))) {Tag=canPackage};
				itemAddCurve.Click+=CurveCOBID_Click;
				menu.Items.AddRange(new ToolStripItem[] { 
                    new ToolStripSeparator(), itemAddCurve
                });
			}

			ToolStripMenuItem itemOpenLog=new ToolStripMenuItem(RM.GetString("log.openCanLog"));
			itemOpenLog.Image=MainFrame.Images.Images[1];
			itemOpenLog.Click+=OnOpen;

			ToolStripMenuItem itemOpenLogWithFilters=new ToolStripMenuItem(RM.GetString("log.openCanLogWithFilter"));
			itemOpenLogWithFilters.Image=MainFrame.Images.Images[1];
			itemOpenLogWithFilters.Click+=OnOpenWithFilter;
			
			ToolStripMenuItem itemSaveLog=new ToolStripMenuItem(RM.GetString("log.saveCanLog"));
			itemSaveLog.Image=MainFrame.Images.Images[0];
			itemSaveLog.Enabled=(saveLog!=null) && saveLog.CanProvideSnapshot;
			itemSaveLog.Click+=OnSave;
			
			menu.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), itemOpenLog, itemOpenLogWithFilters, itemSaveLog });

			menu.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), itemClear});

			ToolStripMenuItem itemAsHex=new ToolStripMenuItem(RM.GetString("menu.showHex"));
			itemAsHex.Tag=RM.GetString("menu.showHex");
			itemAsHex.Checked=(BaseModeSelected == BaseMode.Hexadecimal);
			itemAsHex.Enabled=true;
			itemAsHex.Click+=OnShowHex;
			ToolStripMenuItem itemAsDec=new ToolStripMenuItem(RM.GetString("menu.showDec"));
			itemAsDec.Tag=RM.GetString("menu.showDec");
			itemAsDec.Checked=(BaseModeSelected == BaseMode.Decimal);
			itemAsDec.Enabled=true;
			itemAsDec.Click+=OnShowDec;
			ToolStripMenuItem itemAsBin=new ToolStripMenuItem(RM.GetString("menu.showBin"));
			itemAsBin.Tag=RM.GetString("menu.showBin");
			itemAsBin.Checked=(BaseModeSelected == BaseMode.Binary);
			itemAsBin.Enabled=true;
			itemAsBin.Click+=OnShowBin;
			menu.Items.AddRange(new ToolStripItem[] { 
                new ToolStripSeparator(), itemAsHex, itemAsDec, itemAsBin
            });

			menu.Show(PointToScreen(new Point(e.X, e.Y)));
		}
	}

	/// <summary>
	/// Columns[4] is the DATA header, whose caption names the active base. Invalidate redraws the
	/// rows with the new base.
	/// </summary>
	private void OnShowDec(object sender, EventArgs e)
	{
		BaseModeSelected=BaseMode.Decimal;
		Columns[4].Text=RM.GetString("log.data.dec");
		Invalidate();
	}

	private void OnShowBin(object sender, EventArgs e)
	{
		BaseModeSelected=BaseMode.Binary;
			Columns[4].Text=RM.GetString("log.data.bin");
		Invalidate();
	}

	private void OnShowHex(object sender, EventArgs e)
	{
		BaseModeSelected=BaseMode.Hexadecimal;
		Columns[4].Text=RM.GetString("log.data");
		Invalidate();
	}

	/// <summary>
	/// Takes effect on the next paint, because each Node.GetText reads RelativeTime again.
	/// </summary>
	private void OnRelativeTime(object sender, EventArgs e)
	{
		RelativeTime=!RelativeTime;
		Invalidate();
    }
	
	/// <summary>
	/// Toggles between the count view and the scroll view by installing a new model. A new LogModel
	/// also re-creates the static FilteredNode instance.
	/// </summary>
	private void OnCountMode(object sender, EventArgs e)
	{
		lock (Model)
		{
			if (mode!=Mode.Count) 
			{
				mode=Mode.Count;
				Model=new CountModel(this);
			} 
			else 
			{
				mode=Mode.Scroll;
				Model=new LogModel(this);
			}
		}
	}

	/// <summary>
	/// Same toggle as OnCountMode, but between the jitter view and the scroll view.
	/// </summary>
	private void OnJitterMode(object sender, EventArgs e)
	{
		lock (Model)
		{
			if (mode!=Mode.Jitter) 
			{
				mode=Mode.Jitter;
				Model=new JitterModel(this);
			} 
			else 
			{
				mode=Mode.Scroll;
				Model=new LogModel(this);
			}
		}
	}

	/// <summary>
	/// Empties the buffer, both totals and all staging under both locks. The offset is set to -1 so
	/// row numbering restarts at 0 with the next published package.
	/// </summary>
	public void OnClear(object sender, EventArgs e)
	{
		lock (this) 
		{
			lock (Model)
			{
				itemBuffer.Clear();
				countMode.Clear();
				jitterMode.Clear();
				updateList.Clear();
				updateCountMode.Clear();
				updateJitterMode.Clear();
				FocusedNode=null;
				RemoveSelection();
				itemCount=0;
				itemIDOffset=-1;
				Invalidate();
			}
		}
	}
	
	private void filterCOBID_Click(object sender, EventArgs e)
	{
		if (!(sender is ToolStripMenuItem) || !(((ToolStripMenuItem) sender).Tag is int)) return;
		int cobID=(int) ((ToolStripMenuItem) sender).Tag;
		AddFilter(cobID);
	}
	
	private void CurveCOBID_Click(object sender, EventArgs e)
	{
		if (!(sender is ToolStripMenuItem) || !(((ToolStripMenuItem) sender).Tag is ICanPackage)) return;
		OnAddPackageToCurve(((ToolStripMenuItem) sender).Tag as ICanPackage);
	}

	/// <summary>
	/// Clears the log browser first when it is a LogManager. Cancelling the dialog returns without
	/// further action, and an exception while opening the file is shown in a message box.
	/// </summary>
	public void OnOpen(object sender, EventArgs e)
	{
		if (logBrowser==null) return;
		
		(logBrowser as LogManager)?.Clear();
		
		string fileName;
		using (OpenFileDialog dlg=new OpenFileDialog()) 
		{
			dlg.Filter=RM.GetString("loadFilter.CanLog");
			if (dlg.ShowDialog()!=DialogResult.OK) return;
			fileName=dlg.FileName;
		}
		
		CanLog log;
		try 
		{
			log=new CanLog(fileName, true, System.IO.FileMode.Create);
		} 
		catch (Exception ex) 
		{
			MessageBox.Show(ex.Message);
			return;
		}
		
		logBrowser.BrowseLogFile(log, null);
		CommonWindows.Instance.MessageWindow.Print(fileName, -1, -1, RM.GetString("msg.fileOpened"));
		// Bringing the dock content to front is best effort. A null or non-Control Content throws,
		// and that exception is swallowed.
		try
		{
            ((Control)Content).BringToFront();
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Same open sequence as OnOpen, but the file is first passed through this window's filter
	/// manager into a second log, and that log is browsed instead.
	/// </summary>
	public void OnOpenWithFilter(object sender, EventArgs e)
	{
		if (logBrowser==null) return;

		(logBrowser as LogManager)?.Clear();

		string fileName;

		using (var dlg = new OpenFileDialog()) 
		{
			dlg.Filter=RM.GetString("loadFilter.CanLog");
			if (dlg.ShowDialog()!=DialogResult.OK) return;
			fileName=dlg.FileName;
		}

		CanLog log;
		try 
		{
			log=new CanLog(fileName, true, System.IO.FileMode.Create);
		} 
		catch (Exception ex) 
		{
			MessageBox.Show(ex.Message);
			return;
		}

		// Packages the filter does not hide are written to a sidecar file, which is then browsed.
		// Packages that are neither incoming nor outgoing are reported but left out.
		CanLog filteredLog=new CanLog(fileName+".filtered");
		try
		{
			foreach(ICanPackage package in log.Get(0, (int) log.Count))
			{
				bool output=false;
				// Only FilterAction.Hide excludes a package. Every other action keeps it in the
				// filtered log.
				FilterAction action=filterManager.Filter(package, ref output, out object info);
				if (action != FilterAction.Hide)
				{
					if (package is ICanIncoming rec)
						filteredLog.Received(rec, true);
					else if (package is ICanOutgoing sent)
						filteredLog.Sent(sent, true);
					else
						CommonWindows.Instance.MessageWindow.Print(fileName, -1, -1, "unknown packet type");
				}
			}
			
			// After the pass, the filter manager's counters are reset, and the manager is handed
			// to the browser together with the filtered log.
			filterManager.ResetCounters();
			logBrowser.BrowseLogFile(filteredLog, filterManager);
			CommonWindows.Instance.MessageWindow.Print(fileName, -1, -1, RM.GetString("msg.fileOpenedWithFilter"));
		}
		catch (Exception exc)
		{
			CommonWindows.Instance.MessageWindow.Print(fileName,
                -1,
                -1,
                string.Format(RM.GetString("mb.errorReadingFile"), fileName, exc.Message));
			log4net.LogManager.GetLogger("CAN Log-File").Error(exc.Message + exc.StackTrace);
		}
		try
		{
            ((Control)Content).BringToFront();
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Requires a snapshot provider that can supply a snapshot. The snapshot is disposed by the
	/// using block on every exit, including a cancelled dialog.
	/// </summary>
	public void OnSave(object sender, EventArgs e)
	{
		if (saveLog==null || !saveLog.CanProvideSnapshot) return;
		using (IReadonlyCanLog log=saveLog.GetLogSnapshot()) 
		{
			if (log==null) return;
			using (SaveFileDialog dlg=new SaveFileDialog()) 
			{
				dlg.Filter=RM.GetString("saveFilter.CanLog");
				if (dlg.ShowDialog()!=DialogResult.OK) return;

				try 
				{
					// check extension
					if (dlg.FileName.EndsWith("trc"))
					{
						// A name ending in "trc" is written by PCanLogWriter; any other name goes
						// to CanLog.DumpToFile. A write failure is shown in a message box.
						var trcGen = new PCanLogWriter(dlg.FileName, log.Get(0, (int) log.Count));
						trcGen.GenerateLog();
					}
					else
					{
						CanLog.DumpToFile(log.Get(0, (int) log.Count), dlg.FileName);
					}
				}
				catch (Exception ex) 
				{
					MessageBox.Show(ex.Message);
				}
			}
		}
	}
	
	/// <summary>
	/// Looks up the COB-ID filter type by its display name and sets the parameter property with
	/// that name through reflection, as a hexadecimal string (0x181 becomes "181"). It returns null
	/// when the filter type or the property is missing; otherwise the filter is registered and
	/// returned.
	/// </summary>
	public IFilter AddFilter(int cobid)
	{
		var filterFactory = filterManager.FilterFactory;
		if (Array.IndexOf(filterFactory.GetNames(), RM.GetString("filter.COBID")) == -1) 
		{
			MessageBox.Show(RM.GetString("mb.filterNotFound"));
			return null;
		}
		var filter = filterFactory.Create(RM.GetString("filter.COBID"));
		var pi = filter.ParameterObject.GetType().GetProperty(RM.GetString("properties.group.COBID"));
		
		if (pi == null) return null;

		pi.SetValue(filter.ParameterObject, cobid.ToString("X"), null);
		filterManager.AddFilter(new FilterEntry(filterFactory, filter));
		return filter;
	}
	#endregion

	/// <summary>
	/// Points the shared filter control at this window's filter manager, so the control edits this
	/// window's filters while the window has focus.
	/// </summary>
	protected override void OnGotFocus(EventArgs e)
	{
		updateProperties=true;
		if (CommonWindows.Instance.FilterControl != null)
			CommonWindows.Instance.FilterControl.FilterManager=filterManager;
		base.OnGotFocus(e);
	}

	/// <summary>
	/// Runs on every idle pass, but acts only when the window is focused, not following the last
	/// row, and a focus change is pending. The last focused package row is sent to
	/// PropagateSelection, and the bounds check skips indexes the buffer no longer holds.
	/// </summary>
	private void Application_Idle(object sender, EventArgs e)
	{
            if (Focused && (FocusLast == false) && updateProperties)
            {
                updateProperties = false;
                lock (Model)
                {
                    INode[] nodes = FocusedNode;
                    if ((nodes != null) && (nodes[nodes.Length - 1] is LogModel.Node) && (PropagateSelection != null))
                    {
                        LogModel.Node s = (LogModel.Node)nodes[nodes.Length - 1];
                        if (s.Index < itemBuffer.Count)
                        {
                            ICanPackage[] packages = new ICanPackage[] { (ICanPackage)itemBuffer[s.Index] };
                            PropagateSelection(this, new LogWindowDelegates.PropagateArgs(packages));
                        }
                    }
                }
            }
	}

	#region AddPackageToCurve
	public event EventHandler<CanPackageEventArgs> AddPackageToCurve;

	/// <summary>
	/// The event is signalled asynchronously, so handlers run outside the menu click.
	/// </summary>
	protected virtual void OnAddPackageToCurve(ICanPackage package)
	{
            EventHelpers<CanPackageEventArgs>.SignalEventAsync(AddPackageToCurve, this, new CanPackageEventArgs(package));
	}
	#endregion
	
	private HelpProvider helpProvider1=new HelpProvider();

	/// <summary>
	/// Decides which model the menu toggles install, and whether rows use relative time.
	/// </summary>
	private Mode mode=Mode.Scroll;
	
	public enum Mode {Scroll, Count, Jitter}
  }
}
