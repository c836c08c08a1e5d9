/*
 * Shows CAN traffic decoded as CANopen in a three-column tree, in one of three views: a scrolling
 * log of single packages, a count per identifier, or interval timing (jitter) per identifier.
 * Producers call Add, Filtered and ProtocolError, which only queue data under a lock on the
 * window. UpdateItems later moves queued packages into the item buffer, attaches queued errors and
 * merges the per-cycle counters into the displayed ones, while painting and tree queries read
 * through the current INode model under a lock on that model. Formatter classes turn a package or
 * a counter into column strings. While FocusLast is set, each paint moves focus to the newest row;
 * the idle handler pushes selection changes to the property editor and to subscribers; paging past
 * either end raises EndReached so a log file viewer can load the next page through the
 * ILogFileViewer members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;

using ApplicationSettings;

using CommBase;
using CommBase.Filter;
using CommBase.Protocol;
using Can;
using CanComm;
using CanComm.Filter;
using CanOpenProtocol.Filter;

using BravoVel;
using BravoVel.Header;

using ControlsBase;
using System.Text;

namespace ProtcolWindow.CANopen
{
	[System.CLSCompliant(false)]
	public class LogWindow : Tree, ILogWindow, IDisplayCommPackages, IUseFilter, ILogFileViewer
	{
		/// <summary>
		/// Capacity of the item buffer, and length of the node array in LogModel.
		/// </summary>
		private const int MAX_ITEM_COUNT = 5000;

		/// <summary>
		/// Which view the window shows; it decides the Model class that the context-menu handlers
		/// install.
		/// </summary>
		public enum Mode
		{
			Scroll,
			Count,
		    Jitter
		};

		/// <summary>
		/// Current view; only OnCountMode and OnJitterMode change it, each toggling between its own
		/// view and Scroll.
		/// </summary>
		private Mode mode = Mode.Scroll;
		/// <summary>
		/// Per-identifier counters shown in count view; UpdateItems fills them by merging
		/// updateCountMode.
		/// </summary>
		private CountMode countMode = new CountMode();
		/// <summary>
		/// Per-identifier timing counters shown in jitter view; UpdateItems fills them the same way
		/// from updateJitterMode.
		/// </summary>
		private JitterMode jitterMode = new JitterMode();

		private HelpProvider helpProvider1 = new System.Windows.Forms.HelpProvider();
        readonly System.Drawing.Font standardFont=new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);

		/// <summary>
		/// Holds the PackageErrorContainer entries of the scroll view, oldest first; written only
		/// in UpdateItems and cleared in OnClear, both under the window and model locks.
		/// </summary>
		RingBuffer itemBuffer = new RingBuffer(MAX_ITEM_COUNT);
		/// <summary>
		/// Subtracted from a package ID to get the row number that LogModel.Node shows.
		/// </summary>
		private int itemIDOffset = 0;
		/// <summary>
		/// Set on every focus change; Application_Idle consumes it to refresh the property editor
		/// and propagate the selection once, rather than on every event.
		/// </summary>
		private bool updateProperties = false;
		/// <summary>
		/// FocusLast as seen by the previous idle pass, so the idle handler can detect the moment
		/// the window starts following the newest row again.
		/// </summary>
		private bool lastFocusLast = true;
        /// <summary>
        /// Radix handed to formatters as an int; each BaseMode value is the radix itself (2, 10 or
        /// 16).
        /// </summary>
        private BaseMode baseModeSelected = BaseMode.Hexadecimal;

		private BaseMode BaseModeSelected
		{
			get { return baseModeSelected; }
			set { baseModeSelected = value; }
		}

		/// <summary>
		/// True while OnPaint runs, so focus changes made by FocusLastItem during painting do not
		/// recompute FocusLast in LogWindow_FocusedNodeChanged.
		/// </summary>
		private bool inPaint;

		/// <summary>
		/// Builds the node, object and description columns, starts in scroll view with a LogModel,
		/// and hooks the focus and idle events that drive auto-follow and property updates.
		/// </summary>
		public LogWindow()
		{
			LevelIndention = 0;
			ShowRootLines = false;

			Model = new LogModel(this);

			Columns.Add(new HeaderSection(RM.GetString("node"), 60));
			Columns[0].Header.Font=standardFont;

            Font=standardFont;

            Columns.Add(new HeaderSection(RM.GetString("object"), 100));
			Columns.Add(new HeaderSection(RM.GetString("description"), 220));

			FocusedNodeChanged += new EventHandler(LogWindow_FocusedNodeChanged);
			Application.Idle += new EventHandler(Application_Idle);

			// teilt dem HelpProvider mit wo der HelpFile ist. Wird auf die dll zeigen.
			helpProvider1.HelpNamespace = App.Help;
			// zeigt auf die html Seite die geladen wird wenn F1 im Control abgefragt wird
			helpProvider1.SetHelpKeyword(this, "canopenwindow.html");

			// gibt die Art an wie auf die Hilfedatei zugegriffen wird,
			// inhalt, index
			helpProvider1.SetHelpNavigator(this, HelpNavigator.Topic);

			// normalBrush is captured from TextBrush at construction; DrawItem uses errorBrush for
			// rows that carry protocol errors.
			normalBrush = TextBrush;
			errorBrush = Brushes.Red;
		}

		/// <summary>
		/// On a right click, builds a new context menu each time, with check marks showing the
		/// current mode, and shows it at the mouse position.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right)
			{
				ToolStripMenuItem countModeItem = new ToolStripMenuItem(RM.GetString("menu.countMode"));
				countModeItem.Tag = "Count Mode";
				countModeItem.Checked = mode == Mode.Count;
				countModeItem.Click += new EventHandler(OnCountMode);

				ToolStripMenuItem jitterModeItem = new ToolStripMenuItem(RM.GetString("menu.jitterMode"));
				jitterModeItem.Tag = "Jitter Mode";
				jitterModeItem.Checked = mode == Mode.Jitter;
				jitterModeItem.Click += new EventHandler(OnJitterMode);

				ToolStripMenuItem clearItem = new ToolStripMenuItem(RM.GetString("menu.clearWindow"));
				clearItem.Tag = "Clear Window";
				clearItem.Click += new EventHandler(OnClear);

				ContextMenuStrip menu = new ContextMenuStrip();
				menu.Items.AddRange(new ToolStripItem[] { countModeItem, jitterModeItem, clearItem });
				menu.Show(PointToScreen(new Point(e.X, e.Y)));
			}
		}

		/// <summary>
		/// Toggles count view: from scroll or jitter view it installs a CountModel, and from count
		/// view it returns to a LogModel. The lock is taken on the model being replaced, so the
		/// swap waits for any paint or update that holds it.
		/// </summary>
		private void OnCountMode(object sender, EventArgs e)
		{
			lock (Model)
			{
				if (mode != Mode.Count)
				{
					mode = Mode.Count;
					Model = new CountModel(this);
				}
				else
				{
					mode = Mode.Scroll;
					Model = new LogModel(this);
				}
			}
		}

		/// <summary>
		/// Same toggle for jitter view, using JitterModel; choosing jitter while in count view
		/// switches straight to jitter without going through scroll view.
		/// </summary>
		private void OnJitterMode(object sender, EventArgs e)
		{
			lock (Model)
			{
				if (mode != Mode.Jitter)
				{
					mode = Mode.Jitter;
					Model = new JitterModel(this);
				}
				else
				{
					mode = Mode.Scroll;
					Model = new LogModel(this);
				}
			}
		}

		/// <summary>
		/// Marks the properties as stale and recomputes FocusLast from the new focus path. During
		/// paint it returns early, because FocusLastItem sets the focus itself there.
		/// </summary>
		private void LogWindow_FocusedNodeChanged(object sender, EventArgs e)
		{
			updateProperties = true;
			if (inPaint) return;
			
			if (Model.Count <= 0)
				return;

            INode[] focusedNode = FocusedNode;
			// With nothing focused, the window is not following the newest row.
			if (focusedNode == null || focusedNode.Length == 0)
			{
				FocusLast = false;
				return;
			}
            // wenn der FocusedNode nicht der erste Eintrag ist, wird focusFirst auf false gesetzt
            if (focusedNode.Length != 1 || focusedNode[0].Equals(Model.GetChild(0)) == false )
                focusFirst = false;

            // Following the newest row means focus is on the last top-level row while it is
            // collapsed, or on the last child of that row while it is expanded; any other focus
            // turns following off. Example: with 10 rows and row 9 expanded into 4 children, the
            // path {row 9, child 3} sets FocusLast and {row 9, child 2} clears it.
            if ((focusedNode.Length == 1 && IsExpanded(focusedNode) == false && focusedNode[0].Equals(Model.GetChild(Model.Count - 1))) ||
				(focusedNode.Length == 2 && IsExpanded(new[] { focusedNode[0] }) == true && focusedNode[0].Equals(Model.GetChild(Model.Count - 1)) && focusedNode[1].Equals(focusedNode[0].GetChild(focusedNode[0].Count - 1)) == true
			  )
              )
                FocusLast = true;
			else
				FocusLast = false;
		}

		/// <summary>
		/// Column indexes, used as positions in the text array passed to GetText; COUNT is the
		/// number of columns, 3.
		/// </summary>
		enum Column : int
		{
			Node,
			Object,
			Description,
			COUNT
		};

		/// <summary>
		/// Produces the text of one column for one row.
		/// </summary>
		interface IFormatter
		{
		    string GetString(Column column);
		}

		/// <summary>
		/// Chooses a formatter for a package in scroll view or for a counter in count view.
		/// </summary>
		interface IFormatterFactory
		{
		    IFormatter Create(LogModel.Node item, ICanPackage package, DateTime refTime, int baseMode);
            IFormatter Create(LogModel.Node item, ICanPackage package, int baseMode);
			IFormatter CreateCountMode(INode item, CountMode.PackageCounter packageCounter, int baseMode);
		}

		/// <summary>
		/// Number bases offered for display; each member's value is its radix.
		/// </summary>
		private enum BaseMode : int
		{
			Binary = 2,
			Hexadecimal = 16,
			Decimal = 10
		}

		/// <summary>
		/// Picks the formatter class from the runtime type of the package, or of a counter's last
		/// package; anything unmatched gets a NulFormatter, which leaves every column empty.
		/// </summary>
		class FormatterFactory : IFormatterFactory
		{
			/// <summary>
			/// Overload with a reference time: received and sent packages get the matching
			/// formatter with that time, and any other package goes to the overload without a time.
			/// </summary>
			public IFormatter Create(LogModel.Node item, ICanPackage package, DateTime refTime, int baseMode)
			{
                CanIncoming rec = package as CanIncoming;
				if (rec != null)
				{
					return new RecFormatter(item.GetNumber(), rec, refTime, baseMode);
				}
				else
				{
                    CanOutgoing sent = package as CanOutgoing;
					if (sent != null)
					{
						return new SentFormatter(item.GetNumber(), sent, refTime, baseMode);
					}

				    return Create(item, package, baseMode);
				}
			}

            /// <summary>
            /// CANOutgoingErr is tested before CanOutgoing, so a package that matches both gets the
            /// send-error formatter.
            /// </summary>
            public IFormatter Create(LogModel.Node item, ICanPackage package, int baseMode)
            {
                CanIncoming rec = package as CanIncoming;
                if (rec != null)
                {
                    return new RecFormatter(item.GetNumber(), rec, baseMode);
                }
                else
                {
                    CANOutgoingErr sentErr = package as CANOutgoingErr;
                    if (sentErr != null)
                    {
                        return new SendErrFormatter(item.GetNumber(), sentErr,baseMode);
                    }
                    else
                    {
                        CanOutgoing sent = package as CanOutgoing;
                        if (sent != null)
                        {
                            return new SentFormatter(item.GetNumber(), sent, baseMode);
                        }

                        return new NulFormatter();
                    }
                }
            }

			/// <summary>
			/// Count-view formatter for one counter. The error interface is tested before
			/// CanOutgoing. A counter whose last package is none of the three CAN types gets the
			/// filtered-info formatter only when its node is a filtered count node. The number
			/// passed in is the node's own Count; the count formatters show packageCounter.Count
			/// instead.
			/// </summary>
			public IFormatter CreateCountMode(INode item, CountMode.PackageCounter packageCounter, int baseMode)
			{
				if (packageCounter.LastPackage is CanIncoming)
				{
				    return new CountRecFormatter(item.Count, packageCounter, baseMode);
				}
				else
				{
					if (packageCounter.LastPackage is ICanOutgoingErr)
					{
                        return new CountSendErrFormatter(item.Count, packageCounter, baseMode);
					}
					else 
					{
						if(packageCounter.LastPackage is CanOutgoing)
						{
						    return new CountSentFormatter(item.Count, packageCounter, baseMode);
						}
					    if (((item is CountModel.Node) && ((CountModel.Node)item).NodeType == CountModel.Node.Type.Filtered))
					    	return new CountFilteredInfoFormatter(item.Count, packageCounter, baseMode);
						return new NulFormatter();
					}
				}
			}

			/// <summary>
			/// Jitter-view counterpart of CreateCountMode with the same order of type tests; its
			/// formatters also show the average interval and the jitter.
			/// </summary>
			public IFormatter CreateJitterMode(INode item, JitterMode.PackageCounter packageCounter, int baseMode)
			{
				if (packageCounter.LastPackage is CanIncoming)
				{
					return new JitterRecFormatter(item.Count, packageCounter, baseMode);
				}
				else
				{
					if (packageCounter.LastPackage is ICanOutgoingErr)
					{
                        return new JitterSendErrFormatter(item.Count, packageCounter, baseMode);
					}
					else
					{
						if (packageCounter.LastPackage is CanOutgoing)
						{
							return new JitterSentFormatter(item.Count, packageCounter, baseMode);
						}
						if (((item is JitterModel.Node) && ((JitterModel.Node)item).NodeType == JitterModel.Node.Type.Filtered))
							return new JitterFilteredInfoFormatter(item.Count, packageCounter, baseMode);
						return new NulFormatter();
					}
				}
			}

			/// <summary>
			/// Leaves every column empty; returned for packages and counters that no other
			/// formatter accepts.
			/// </summary>
			public class NulFormatter : IFormatter
			{
				public string GetString(Column column)
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// Column text for a received package; subclasses override GetNumber, GetObject and
			/// GetName to show counter data instead of per-package data.
			/// </summary>
			class RecFormatter : IFormatter
			{
				private int number;
				private CanIncoming package;
				private DateTime refTime;

				public RecFormatter(int number, CanIncoming package, DateTime refTime, int baseMode) : this(number, package, baseMode)
                {
				    this.refTime = refTime;
					this._baseMode = baseMode;
				}

                int _baseMode = (int)BaseMode.Hexadecimal;
				public RecFormatter(int number, CanIncoming package, int baseMode)
				{
					this.number = number;
					this.package = package;
					this._baseMode = baseMode;
				}

				/// <summary>
				/// The Node column shows GetNumber. Object and Description come from the CANopen
				/// stream when the decoded package is one; otherwise they come from GetObject and
				/// the package description. GetName is appended after a space; here it is empty, so
				/// the text ends in a space.
				/// </summary>
				public string GetString(Column column)
				{
					IPackage canOpen = this.package.CanOpen;
					IStream stream = canOpen as IStream;

					switch (column)
					{
					case Column.Node:
							return GetNumber().ToString();

					case Column.Object:
							return stream != null ? stream.Object : GetObject();

					case Column.Description:
							return (stream != null ? stream.Description : canOpen.Description) + " " + GetName();
					
					default:
							return string.Empty;
					}
				}

				/// <summary>
				/// Row number given to the constructor; in scroll view this is the number from
				/// LogModel.Node.GetNumber.
				/// </summary>
				protected virtual int GetNumber()
				{
					return number;
				}

				protected virtual string GetObject()
				{
					IPackage canOpen = this.package?.CanOpen;
                    return canOpen?.Object;
				}

				protected virtual string GetName()
				{
					return string.Empty;
				}
			}

			/// <summary>
			/// Count-view row for the received packages of one identifier: the Node column shows
			/// how many were counted, and the Object column adds the node of the last one.
			/// </summary>
			class CountRecFormatter : RecFormatter
			{
				private CountMode.PackageCounter packageCounter;

				public CountRecFormatter(int count, CountMode.PackageCounter packageCounter, int baseMode)
					: base(count, (CanIncoming)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
                
				/// <summary>
				/// Object text followed by the node in parentheses; for example, object text X from
				/// node 5 gives "X (5)".
				/// </summary>
				protected override string GetObject()
				{
                    IPackage canOpen = packageCounter?.LastPackage?.CanOpen;
				    return canOpen?.Object+" ("+packageCounter?.LastPackage?.CanOpen?.Node+")";
				}
			}

			/// <summary>
			/// Jitter-view row for received packages: like the count row, with the timing summary
			/// from GetName added to the description.
			/// </summary>
			class JitterRecFormatter : RecFormatter
			{
				private JitterMode.PackageCounter packageCounter;

				public JitterRecFormatter(int count, JitterMode.PackageCounter packageCounter, int baseMode)
					: base(count, (CanIncoming)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
                
				protected override string GetObject()
				{
					IPackage canOpen = packageCounter?.LastPackage?.CanOpen;
					return canOpen?.Object + " (" + packageCounter?.LastPackage?.CanOpen?.Node + ")";
				}

				/// <summary>
				/// Average interval and jitter of the kept packages as TimeSpans. For example,
				/// AverageDiffTicks 100000 and JitterTicks 50000 give "00:00:00.0100000 (+/-
				/// 00:00:00.0050000)", since one tick is 100 ns.
				/// </summary>
				protected override string GetName()
				{
					return string.Format("{0} (+/- {1})",
						new TimeSpan(packageCounter.AverageDiffTicks),
						new TimeSpan(packageCounter.JitterTicks));
				}
			}

			/// <summary>
			/// Column text for a sent package; same layout as RecFormatter, except that GetName
			/// appends the package's Name to the description.
			/// </summary>
			class SentFormatter : IFormatter
			{
				private int number;
				private CanOutgoing package;
				private DateTime refTime;

				public SentFormatter(int number, CanOutgoing package, DateTime refTime, int baseMode) : this(number, package, baseMode)
				{
					this.refTime = refTime;
				}

                int _baseMode = (int)BaseMode.Hexadecimal;
				public SentFormatter(int number, CanOutgoing package, int baseMode)
				{
					this.number = number;
					this.package = package;
					this._baseMode = baseMode;
				}

				public string GetString(Column column)
				{
					IPackage canOpen = this.package.CanOpen;
					IStream stream = canOpen as IStream;

					switch (column)
					{
					case Column.Node:
							return GetNumber().ToString();

					case Column.Object:
							return stream != null ? stream.Object : GetObject();

					case Column.Description:
							return (stream != null ? stream.Description : canOpen.Description) + " " + GetName();

					default:
							return string.Empty;
					}
				}

				protected virtual int GetNumber()
				{
					return number;
				}

				protected virtual string GetObject()
				{
					IPackage canOpen = this.package?.CanOpen;
					return canOpen?.Object;
				}

				protected virtual string GetName()
				{
					return package.Name;
				}
			}

			/// <summary>
			/// Count-view row for the sent packages of one identifier: the count in the Node
			/// column, the last package's node in the Object column, and the last package's name
			/// kept in the description.
			/// </summary>
			class CountSentFormatter : SentFormatter
			{
				private CountMode.PackageCounter packageCounter;                

				public CountSentFormatter(int number, CountMode.PackageCounter packageCounter, int baseMode)
					: base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
                
				protected override string GetObject()
				{
					IPackage canOpen = packageCounter?.LastPackage?.CanOpen;
					return canOpen?.Object + " (" + packageCounter?.LastPackage?.CanOpen?.Node + ")";
				}
            }

			/// <summary>
			/// Jitter-view row for sent packages; GetName replaces the package name with the timing
			/// summary.
			/// </summary>
			class JitterSentFormatter : SentFormatter
			{
				private JitterMode.PackageCounter packageCounter;

				public JitterSentFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode)
					: base(number, (CanOutgoing)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
                
				protected override string GetObject()
				{
					IPackage canOpen = packageCounter?.LastPackage?.CanOpen;
					return canOpen?.Object + " (" + packageCounter?.LastPackage?.CanOpen?.Node + ")";
				}

				protected override string GetName()
				{
					return string.Format("{0} (+/- {1})",
						new TimeSpan(packageCounter.AverageDiffTicks),
						new TimeSpan(packageCounter.JitterTicks));
				}
			}

			/// <summary>
			/// Column text for a send error. Unlike the other formatters, its Node column shows the
			/// CANopen node number, empty when it is -1, rather than GetNumber.
			/// </summary>
			class SendErrFormatter : IFormatter
			{
				private int number;
				private ICanOutgoingErr package;

                int _baseMode = (int)BaseMode.Hexadecimal;
                public SendErrFormatter(int number, ICanOutgoingErr package, int baseMode)
                {
                    this.number = number;
                    this.package = package;
                    this._baseMode = baseMode;
                }

                public string GetString(Column column)
				{
					// The decoded CANopen content of the error package is reached through
					// ICanPackage.
					IPackage canOpen = ((ICanPackage)this.package).CanOpen;
					IStream stream = canOpen as IStream;

					switch (column)
					{
					case Column.Node:
							return (stream != null ? stream.Node == -1 ? string.Empty : stream.Node.ToString(CultureInfo.CurrentUICulture) :
								canOpen.Node == -1 ? string.Empty : canOpen.Node.ToString(CultureInfo.CurrentUICulture));

					case Column.Object:
							return stream != null ? stream.Object : canOpen.Object;

					case Column.Description:
							return (stream != null ? stream.Description : canOpen.Description);
					
					default:
							return string.Empty;
					}
				}

				protected virtual int GetNumber()
				{
					return -1;
				}
			}

			/// <summary>
			/// Count-view row for the send errors of one identifier.
			/// </summary>
			class CountSendErrFormatter : SendErrFormatter
			{
				private CountMode.PackageCounter packageCounter;

				public CountSendErrFormatter(int number, CountMode.PackageCounter packageCounter, int baseMode)
                    : base(number, (ICanOutgoingErr)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
            }
			/// <summary>
			/// Jitter-view row for the send errors of one identifier.
			/// </summary>
			class JitterSendErrFormatter : SendErrFormatter
			{
				private JitterMode.PackageCounter packageCounter;

                public JitterSendErrFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode)
                    : base(number, (ICanOutgoingErr)packageCounter.LastPackage, baseMode)
                {
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
			}

			/// <summary>
			/// Fills only the Description column, with the number of packages the filter removed (0
			/// when no info object is given); all other columns stay empty.
			/// </summary>
			class FilteredInfoFormatter : IFormatter
			{
				private FilteredPackagesInfo package;
				public FilteredInfoFormatter(FilteredPackagesInfo package, int baseMode)
				{
					this.package = package;
				}
				public string GetString(Column column)
				{
					switch (column)
					{
						case Column.Description:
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
			/// <summary>
			/// Count-view filtered row; the counter's last package is cast to FilteredPackagesInfo.
			/// </summary>
			class CountFilteredInfoFormatter : FilteredInfoFormatter
			{
				private CountMode.PackageCounter packageCounter;

				public CountFilteredInfoFormatter(int number, CountMode.PackageCounter packageCounter, int baseMode)
					: base((FilteredPackagesInfo)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
			}
			/// <summary>
			/// Jitter-view filtered row, built the same way.
			/// </summary>
			class JitterFilteredInfoFormatter : FilteredInfoFormatter
			{
				private JitterMode.PackageCounter packageCounter;

				public JitterFilteredInfoFormatter(int number, JitterMode.PackageCounter packageCounter, int baseMode)
					: base((FilteredPackagesInfo)packageCounter.LastPackage, baseMode)
				{
					this.packageCounter = packageCounter;
				}

				protected override int GetNumber()
				{
					return packageCounter.Count;
				}
			}
		}

		#region Counter

		/// <summary>
		/// Groups packages per identifier into four tables (received, sent, error, filtered) and
		/// exposes each table as an array sorted by SortCriteria. The per-cycle instance is keyed
		/// by COBID; the displayed instance, filled by Add(CountMode), is keyed by SortCriteria.
		/// Each array is cached and set back to null whenever its table changes.
		/// </summary>
		class CountMode : ICloneable
		{
			/// <summary>
			/// Count and most recent package of one identifier, plus the text it sorts by.
			/// </summary>
			public class PackageCounter : IComparable, ICloneable
			{
				public string ObjectNameAndDescription { get; }
				public string SortCriteria { get; }

				private int count = 0;
				private ICanPackage lastPackage = null;

				public int Count
				{
					get { return count; }
				}

				public ICanPackage LastPackage
				{
					get { return lastPackage; }
				}

				public PackageCounter(string objectNameAndDescription, string sortCriteria)
				{
					ObjectNameAndDescription = objectNameAndDescription;
					SortCriteria = sortCriteria;
				}

				/// <summary>
				/// Counts one package and keeps it as the last one.
				/// </summary>
				public void Add(ICanPackage package)
				{
					count++;
					lastPackage = package;
				}

				/// <summary>
				/// Merges another counter: the counts add up, and the other counter's last package
				/// becomes this one's.
				/// </summary>
				public void Add(PackageCounter counter)
				{
					count += counter.Count;
					lastPackage = counter.LastPackage;
				}

				/// <summary>
				/// Orders counters by SortCriteria with string.Compare, so keys sort as text: "10"
				/// comes before "9". Against an object that is not a counter, this counter sorts
				/// after it.
				/// </summary>
				public int CompareTo(object obj)
				{
					if ((object)this == obj) return 0;
					PackageCounter other = obj as PackageCounter;
					if (other == null) return 1;
					return string.Compare(SortCriteria, other.SortCriteria);
				}

				/// <summary>
				/// Copy with the same count and last package; used when a merged table has no
				/// counter for that key yet.
				/// </summary>
				public object Clone()
				{
					PackageCounter clone = new PackageCounter(ObjectNameAndDescription, SortCriteria);
					clone.count = count;
					clone.lastPackage = lastPackage;
					return clone;
				}
			}

			/// <summary>
			/// Cached sorted views of the tables below; null means the array is rebuilt on the next
			/// read.
			/// </summary>
			private PackageCounter[] sent;
			private PackageCounter[] received;
			private PackageCounter[] error;
			private PackageCounter[] filtered;

			private Hashtable sentPackages = new Hashtable();
			private Hashtable receivedPackages = new Hashtable();
			private Hashtable errorPackages = new Hashtable();
			private Hashtable filteredPackages = new Hashtable();

			/// <summary>
			/// Number of rows in count view: one per entry across the four tables.
			/// </summary>
			public int Count
			{
				get { return sentPackages.Count + receivedPackages.Count + errorPackages.Count + filteredPackages.Count; }
			}

			public PackageCounter[] Sent
			{
				get
				{
					if (sent == null) sent = ToSortedArray(sentPackages);
					return sent;
				}
			}

			public PackageCounter[] Received
			{
				get
				{
					if (received == null) received = ToSortedArray(receivedPackages);
					return received;
				}
			}

			public PackageCounter[] Error
			{
				get
				{
					if (error == null) error = ToSortedArray(errorPackages);
					return error;
				}
			}

			public PackageCounter[] Filtered
			{
				get
				{
					if (filtered == null) filtered = ToSortedArray(filteredPackages);
					return filtered;
				}
			}

			/// <summary>
			/// Copies the table's counters into an array and sorts it with CompareTo.
			/// </summary>
			private static PackageCounter[] ToSortedArray(Hashtable table)
			{
				PackageCounter[] array = new PackageCounter[table.Count];
				table.Values.CopyTo(array, 0);
				Array.Sort(array);
				return array;
			}

			/// <summary>
			/// Replaces the entry at key 0 of the filtered table with an empty counter whose
			/// SortCriteria is the empty string, and drops the cached filtered array.
			/// </summary>
			private void ResetFilteredPackageCount()
			{
				filtered = null;
				filteredPackages[0] = new PackageCounter(string.Empty, string.Empty);
			}

			/// <summary>
			/// Counts a package under its COBID, in the table for its type; packages of any other
			/// type are ignored. Before counting, every package, filtered info included, resets the
			/// key-0 filtered counter.
			/// </summary>
			public void Add(ICanPackage package)
			{
				Hashtable table;
				if (package is CanIncoming)
				{
					received = null;
					table = receivedPackages;
				}
				else if (package is CanOutgoing)
				{
					sent = null;
					table = sentPackages;
				}
				else if (package is ICanOutgoingErr)
				{
					error = null;
					table = errorPackages;
				}
				else if (package is FilteredPackagesInfo)
				{
					table = filteredPackages;
				}
				else
				{
					return;
				}
				ResetFilteredPackageCount();

				// A new counter takes the CANopen object plus description as its name and the
				// COBID text as its sort key.
				PackageCounter counter = (PackageCounter)table[package.COBID];
				if (counter == null)
				{
					counter = new PackageCounter(package.CanOpen.Object + package.CanOpen.Description, package.COBID.ToString());
					table[package.COBID] = counter;
				}
				counter.Add(package);
			}

			/// <summary>
			/// Merges a per-cycle instance into this one, table by table; only the cached arrays
			/// whose table receives counters are invalidated.
			/// </summary>
			public void Add(CountMode updateCount)
			{
				if (updateCount.receivedPackages.Count > 0)
				{
					received = null;
					foreach (PackageCounter counter in updateCount.receivedPackages.Values)
						Add(receivedPackages, counter);
				}
				if (updateCount.sentPackages.Count > 0)
				{
					sent = null;
					foreach (PackageCounter counter in updateCount.sentPackages.Values)
						Add(sentPackages, counter);
				}
				if (updateCount.errorPackages.Count > 0)
				{
					error = null;
					foreach (PackageCounter counter in updateCount.errorPackages.Values)
						Add(errorPackages, counter);
				}
				if (updateCount.filteredPackages.Count > 0)
				{
					filtered = null;
					foreach (PackageCounter counter in updateCount.filteredPackages.Values)
						Add(filteredPackages, counter);
				}
			}

			/// <summary>
			/// Keyed by SortCriteria: a new key gets a clone, and an existing counter is updated in
			/// place. Counter objects therefore keep their identity across merges, which count-view
			/// node equality relies on.
			/// </summary>
			private void Add(Hashtable counterTable, PackageCounter counter)
			{
				PackageCounter existing = (PackageCounter)counterTable[counter.SortCriteria];
				if (existing == null)
					counterTable[counter.SortCriteria] = (PackageCounter)counter.Clone();
				else
					existing.Add(counter);
			}

			/// <summary>
			/// Empties all four tables and drops the received, sent and error arrays.
			/// </summary>
			public void Clear()
			{
				sentPackages.Clear();
				receivedPackages.Clear();
				errorPackages.Clear();
				filteredPackages.Clear();
				received = null;
				sent = null;
				error = null;
			}

			/// <summary>
			/// Copies the received, sent and error tables and arrays into a new instance. Hashtable
			/// and array clones are shallow, so both instances refer to the same counter objects.
			/// </summary>
			public object Clone()
			{
				CountMode clone = new CountMode();
				clone.error = error == null ? null : (PackageCounter[])error.Clone();
				clone.errorPackages = (Hashtable)errorPackages.Clone();
				clone.received = received == null ? null : (PackageCounter[])received.Clone();
				clone.receivedPackages = (Hashtable)receivedPackages.Clone();
				clone.sent = sent == null ? null : (PackageCounter[])sent.Clone();
				clone.sentPackages = (Hashtable)sentPackages.Clone();
				return clone;
			}
		}

		/// <summary>
		/// Same four-table grouping as CountMode, but each counter keeps the times of its recent
		/// packages so it can report the average interval and the jitter.
		/// </summary>
		class JitterMode : ICloneable
		{
			/// <summary>
			/// Per-identifier counter holding the total count and a queue of at most the last 100
			/// packages.
			/// </summary>
			public class PackageCounter : IComparable, ICloneable
			{
				/// <summary>
				/// Size of the sample window; older packages are dropped from the front of the
				/// queue.
				/// </summary>
				private const int packageCountForJitterCalculation = 100;

				public string ObjectNameAndDescription { get; }
				public string SortCriteria { get; }

				private int count = 0;
				private Queue<ICanPackage> lastPackages = new Queue<ICanPackage>();

				public int Count
				{
					get { return count; }
				}

				/// <summary>
				/// Newest kept package, or null when none is kept yet.
				/// </summary>
				public ICanPackage LastPackage
				{
					get
					{
						if (lastPackages == null || !lastPackages.Any()) return null;
						return lastPackages.Last();
					}
				}

				/// <summary>
				/// Mean of the intervals between consecutive kept packages, truncated to whole
				/// ticks; 0 with fewer than two packages. Example: times of 0, 10, 25 and 35 ms
				/// give intervals of 100000, 150000 and 100000 ticks, and an average of 116666.
				/// </summary>
				public long AverageDiffTicks
				{
					get
					{
						if (lastPackages.Count < 2) return 0;
						return (long)GetTimeDiffs().Average();
					}
				}

				/// <summary>
				/// Spread between the longest and the shortest interval: for the example above,
				/// 150000 - 100000 = 50000 ticks. It is 0 with fewer than two packages.
				/// </summary>
				public long JitterTicks
				{
					get
					{
						if (lastPackages.Count < 2) return 0;
						Queue<long> diffs = GetTimeDiffs();
						return diffs.Max() - diffs.Min();
					}
				}

				/// <summary>
				/// Intervals between neighbouring packages in queue order, taken from each
				/// package's Time; n kept packages give n - 1 intervals. Both callers return early
				/// with fewer than two packages, so First always has an element here.
				/// </summary>
				private Queue<long> GetTimeDiffs()
				{
					Queue<long> diffs = new Queue<long>(packageCountForJitterCalculation);
					List<ICanPackage> packages = lastPackages.ToList();
					long lastTicks = ((ICommPackage)packages.First()).Time.Ticks;
					foreach (ICanPackage package in packages.Skip(1))
					{
						long ticks = ((ICommPackage)package).Time.Ticks;
						diffs.Enqueue(ticks - lastTicks);
						lastTicks = ticks;
					}
					return diffs;
				}

				public PackageCounter(string objectNameAndDescription, string sortCriteria)
				{
					ObjectNameAndDescription = objectNameAndDescription;
					SortCriteria = sortCriteria;
				}

				/// <summary>
				/// Counts the package and appends it to the sample window, which is then trimmed to
				/// 100 entries.
				/// </summary>
				public void Add(ICanPackage package)
				{
					count++;
					lastPackages.Enqueue(package);
					CleanLastPackageList();
				}

				public void Add(PackageCounter counter)
				{
					count += counter.Count;
					// All packages kept by the merged counter are added, in order, so each
					// package of an UpdateItems cycle is one sample.
					foreach (ICanPackage package in counter.lastPackages)
						lastPackages.Enqueue(package);
					CleanLastPackageList();
				}

				/// <summary>
				/// Drops the oldest packages until at most packageCountForJitterCalculation remain.
				/// </summary>
				private void CleanLastPackageList()
				{
					while (lastPackages.Count > packageCountForJitterCalculation)
						lastPackages.Dequeue();
				}

				/// <summary>
				/// Same ordering as the count-view counter: by SortCriteria, compared as text.
				/// </summary>
				public int CompareTo(object obj)
				{
					if ((object)this == obj) return 0;
					PackageCounter other = obj as PackageCounter;
					if (other == null) return 1;
					return string.Compare(SortCriteria, other.SortCriteria);
				}

				public object Clone()
				{
					PackageCounter clone = new PackageCounter(ObjectNameAndDescription, SortCriteria);
					clone.count = count;
					clone.lastPackages = lastPackages;
					return clone;
				}
			}

			private PackageCounter[] sent;
			private PackageCounter[] received;
			private PackageCounter[] error;
			private PackageCounter[] filtered;

			private Hashtable sentPackages = new Hashtable();
			private Hashtable receivedPackages = new Hashtable();
			private Hashtable errorPackages = new Hashtable();
			private Hashtable filteredPackages = new Hashtable();

			/// <summary>
			/// Number of rows in jitter view: one per entry across the four tables.
			/// </summary>
			public int Count
			{
				get { return sentPackages.Count + receivedPackages.Count + errorPackages.Count + filteredPackages.Count; }
			}

			public PackageCounter[] Sent
			{
				get
				{
					if (sent == null) sent = ToSortedArray(sentPackages);
					return sent;
				}
			}

			public PackageCounter[] Received
			{
				get
				{
					if (received == null) received = ToSortedArray(receivedPackages);
					return received;
				}
			}

			public PackageCounter[] Error
			{
				get
				{
					if (error == null) error = ToSortedArray(errorPackages);
					return error;
				}
			}

			public PackageCounter[] Filtered
			{
				get
				{
					if (filtered == null) filtered = ToSortedArray(filteredPackages);
					return filtered;
				}
			}

			private static PackageCounter[] ToSortedArray(Hashtable table)
			{
				PackageCounter[] array = new PackageCounter[table.Count];
				table.Values.CopyTo(array, 0);
				Array.Sort(array);
				return array;
			}

			/// <summary>
			/// Resets the key-0 filtered counter, as in CountMode.
			/// </summary>
			private void ResetFilteredPackageCount()
			{
				filtered = null;
				filteredPackages[0] = new PackageCounter(string.Empty, string.Empty);
			}

			/// <summary>
			/// Counts a package by COBID in the table for its type and ignores other types; mirrors
			/// CountMode.Add.
			/// </summary>
			public void Add(ICanPackage package)
			{
				Hashtable table;
				if (package is CanIncoming)
				{
					received = null;
					table = receivedPackages;
				}
				else if (package is CanOutgoing)
				{
					sent = null;
					table = sentPackages;
				}
				else if (package is ICanOutgoingErr)
				{
					error = null;
					table = errorPackages;
				}
				else if (package is FilteredPackagesInfo)
				{
					table = filteredPackages;
				}
				else
				{
					return;
				}
				ResetFilteredPackageCount();

				PackageCounter counter = (PackageCounter)table[package.COBID];
				if (counter == null)
				{
					counter = new PackageCounter(package.CanOpen.Object + package.CanOpen.Description, package.COBID.ToString());
					table[package.COBID] = counter;
				}
				counter.Add(package);
			}

			/// <summary>
			/// Merges a per-cycle instance table by table; merged counters append the packages that
			/// the per-cycle counters kept.
			/// </summary>
			public void Add(JitterMode updateCount)
			{
				if (updateCount.receivedPackages.Count > 0)
				{
					received = null;
					foreach (PackageCounter counter in updateCount.receivedPackages.Values)
						Add(receivedPackages, counter);
				}
				if (updateCount.sentPackages.Count > 0)
				{
					sent = null;
					foreach (PackageCounter counter in updateCount.sentPackages.Values)
						Add(sentPackages, counter);
				}
				if (updateCount.errorPackages.Count > 0)
				{
					error = null;
					foreach (PackageCounter counter in updateCount.errorPackages.Values)
						Add(errorPackages, counter);
				}
				if (updateCount.filteredPackages.Count > 0)
				{
					filtered = null;
					foreach (PackageCounter counter in updateCount.filteredPackages.Values)
						Add(filteredPackages, counter);
				}
			}

			/// <summary>
			/// A new key gets a clone; an existing counter is updated in place, which keeps its
			/// identity for JitterModel.Node equality.
			/// </summary>
			private void Add(Hashtable counterTable, PackageCounter counter)
			{
				PackageCounter existing = (PackageCounter)counterTable[counter.SortCriteria];
				if (existing == null)
					counterTable[counter.SortCriteria] = (PackageCounter)counter.Clone();
				else
					existing.Add(counter);
			}

			/// <summary>
			/// Empties the tables and drops the received, sent and error arrays.
			/// </summary>
			public void Clear()
			{
				sentPackages.Clear();
				receivedPackages.Clear();
				errorPackages.Clear();
				filteredPackages.Clear();
				received = null;
				sent = null;
				error = null;
			}

			/// <summary>
			/// Makes shallow copies of the received, sent and error tables and arrays.
			/// </summary>
			public object Clone()
			{
				JitterMode clone = new JitterMode();
				clone.error = error == null ? null : (PackageCounter[])error.Clone();
				clone.errorPackages = (Hashtable)errorPackages.Clone();
				clone.received = received == null ? null : (PackageCounter[])received.Clone();
				clone.receivedPackages = (Hashtable)receivedPackages.Clone();
				clone.sent = sent == null ? null : (PackageCounter[])sent.Clone();
				clone.sentPackages = (Hashtable)sentPackages.Clone();
				return clone;
			}
		}

		#endregion Counter

        #region Model

		/// <summary>
		/// Scroll-view model: one row per item-buffer entry, oldest first, plus a trailing row that
		/// reports filtered packages while IsFiltered holds.
		/// </summary>
		class LogModel : INode
		{
			/// <summary>
			/// Row that reports how many packages the filter removed; it has no children.
			/// </summary>
			public class FilteredNode : INode
			{
				private LogWindow logWindow;
				/// <summary>
				/// Shared instance, replaced each time a LogModel is constructed.
				/// </summary>
				private static FilteredNode theNode;
				public static void InitInstance(LogWindow logWin)
				{
					theNode = new FilteredNode(logWin);
				}

				public static FilteredNode Instance
				{
					get { return theNode; }
				}
				
				private FilteredNode(LogWindow logWindow)
				{
					this.logWindow = logWindow;
				}

				/// <summary>
				/// Every FilteredNode equals every other, so a focus path that holds an earlier
				/// instance still matches the current one.
				/// </summary>
				public override bool Equals(object obj)
				{
					return (obj is FilteredNode);
				}

				public override int GetHashCode()
				{
					return logWindow.GetHashCode();
				}

				/// <summary>
				/// Package ID of the last filtered package, used for EndReached; uint.MaxValue
				/// while nothing is filtered.
				/// </summary>
				public uint ID
				{
					get
					{
						if (logWindow.IsFiltered == false) return uint.MaxValue;
						return logWindow.updFilteredPackages.ID;
					}
				}

				/// <summary>
				/// Fills only the description, from a localized format string and the filtered
				/// count.
				/// </summary>
				public void GetText(string[] text)
				{
					text[(int)Column.Description] = string.Format(RM.GetString("filteredPackageCount"), logWindow.updFilteredPackages.Count);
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

				public Brush GetBrush()
				{
					return Brushes.Black;
				}
			}

			/// <summary>
			/// Row bound to a buffer position; it reads its package through LogWindow.GetPackage,
			/// and equality is by that position.
			/// </summary>
			public class Node: INode
			{
				private LogWindow logWindow;
				private int index;

				public int Index
				{
					get	{ return index; }
				}

				public Node(LogWindow logWindow, int index)
				{
					this.logWindow = logWindow;
					this.index = index;
				}

				/// <summary>
				/// Row number: the package ID minus itemIDOffset, computed as a long before being
				/// narrowed to int.
				/// </summary>
				public int GetNumber()
				{
					return (int)((long)Package.ID - logWindow.itemIDOffset);
				}

				public override bool Equals(object obj)
				{
					if (!(obj is Node))
                        return false;
					return index == ((Node)obj).index;
				}

				public override int GetHashCode()
				{
					return index.GetHashCode();
				}

				/// <summary>
				/// Asks the factory for a formatter on every call, so a change of BaseModeSelected
				/// shows on the next paint.
				/// </summary>
				public void GetText(string[] text)
				{
					IFormatter formatter = logWindow.formatterFactory.Create(this, Package, (int)logWindow.BaseModeSelected);
					for (int i = 0; i < text.Length; i++)
					{
						text[i] = formatter.GetString((Column)i);
					}
				}

				/// <summary>
				/// Looks up the colour for the package's brush index in the application colour
				/// table; black when the table has no entry for it.
				/// </summary>
				public Brush GetBrush()
				{
					int idx=Package.BrushIndex;
					if(ApplicationSettings.Colors.LocalBrushes.ContainsKey((ApplicationSettings.ColorName)idx))
					{
					    return ApplicationSettings.Colors.LocalBrushes[(ApplicationSettings.ColorName)idx];
					}
					return Brushes.Black;
				}

				private ICanPackage Package
				{
					get { return logWindow.GetPackage(index); }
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

			private LogWindow logWindow;
			private ItemNode[] nodes = new ItemNode[MAX_ITEM_COUNT];
			private FilteredNode filteredNode;

			public LogModel(LogWindow logWindow)
			{
				this.logWindow = logWindow;
				// Each new model replaces the shared filtered row with one bound to this window.
				FilteredNode.InitInstance(logWindow);
				filteredNode = FilteredNode.Instance;
			}

			public void GetText(string[] text)
			{
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}

			/// <summary>
			/// Buffer size plus one for the filtered row; for example, 10 buffered items with
			/// filtering active give 11 rows.
			/// </summary>
			public int Count
			{
				get
				{
					return logWindow.itemBuffer.Count + (logWindow.IsFiltered ? 1 : 0);
				}
			}

			/// <summary>
			/// While filtering is active, the last index is the filtered row; every other index
			/// wraps a new ItemNode around that buffer entry. In the example above, index 10
			/// returns the filtered row.
			/// </summary>
			public INode GetChild(int childIndex)
			{
				if (logWindow.IsFiltered && childIndex == Count - 1)
				{
					return filteredNode;
				}
				else
				{
					return new ItemNode(logWindow, (PackageErrorContainer)logWindow.itemBuffer[childIndex]);
				}
			}

			/// <summary>
			/// Finds a row's buffer position by comparing package references, searching from the
			/// newest entry; returns -1 when no entry holds the package.
			/// </summary>
			public int GetIndexOfChild(INode node)
			{
				if (node is FilteredNode) return Count - 1;
				
				ICanPackage package = ((ItemNode)node).GetCanPackage();
				RingBuffer buffer = logWindow.itemBuffer;
				int endIndex = buffer.Count;
				for (int i = endIndex - 1; i >= 0; i--)
				{
					if (((PackageErrorContainer)buffer[i]).CanPackage == package) return i;
				}

				return -1;
			}
		}

		/// <summary>
		/// Count-view model: the rows are the counters of countMode in the order received, sent,
		/// error, filtered, each group sorted by SortCriteria.
		/// </summary>
		class CountModel : INode
		{
			/// <summary>
			/// Row for one counter; its kind and its counter are fixed at construction from the row
			/// index.
			/// </summary>
			public class Node: INode
			{
				public enum Type { Sent, Receive, Error, Filtered };

				private LogWindow logWindow;
				private CountMode.PackageCounter counter;
				private IFormatter formatter;

                public string ObjectNameAndDescription => counter.ObjectNameAndDescription;
                public string SortCriteria => counter.SortCriteria;

                private Type nodeType;
				public Type NodeType
				{
					get { return nodeType; }
				}

				/// <summary>
				/// Maps the flat index onto the four groups. Example: 3 received, 2 sent, 0 error
				/// and 1 filtered counter give indexes 0-2 received, 3-4 sent (index 4 is Sent[1])
				/// and 5 filtered (Filtered[0]). An index past all groups leaves the counter and
				/// the formatter null.
				/// </summary>
				public Node(LogWindow logWindow, int index)
				{
					this.logWindow = logWindow;
					var funInfo = logWindow.countMode;
					if (index < funInfo.Received.Length)
					{
						nodeType = Type.Receive;
						counter = funInfo.Received[index];
						formatter = logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.baseModeSelected);
					}
					else if
						(index < funInfo.Received.Length + funInfo.Sent.Length)
					{
						nodeType = Type.Sent;
						

						counter = funInfo.Sent[index - funInfo.Received.Length];
						formatter = logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.baseModeSelected);
					}
					else if (index < funInfo.Received.Length +
					         funInfo.Sent.Length + funInfo.Error.Length)
					{
						nodeType = Type.Error;
						counter = funInfo.Error[index - funInfo.Received.Length - funInfo.Sent.Length];
						formatter = logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.baseModeSelected);
					}
					else if (index <
					         funInfo.Received.Length + funInfo.Sent.Length +
					         funInfo.Error.Length + funInfo.Filtered.Length)
					{
						nodeType = Type.Filtered;
						counter = funInfo.Filtered[index - funInfo.Received.Length - funInfo.Sent.Length - funInfo.Error.Length];
						formatter = logWindow.formatterFactory.CreateCountMode(this, counter, (int) logWindow.baseModeSelected);
					}
				}

				/// <summary>
				/// Equal when both nodes refer to the same counter object; GetChild creates a new
				/// node on each call, so identity comes from the counter.
				/// </summary>
				public override bool Equals(object obj)
				{
					Node node = obj as Node;
					if (node == null) return false;
					return (object)counter == node.counter;
				}

				public override int GetHashCode()
				{
					if (counter != null) return counter.GetHashCode();
					else return base.GetHashCode();
				}

				public int GetIndexOfChild(INode node)
				{
					return -1;
				}

				public int Count
				{
					get
					{
						return 0;
					}
				}

				public INode GetChild(int childIndex)
				{
					return null;
				}

				/// <summary>
				/// Leaves the text unchanged when no formatter was created.
				/// </summary>
				public void GetText(string[] text)
				{
					for (int i = 0; i < text.Length; i++)
					{
						if (formatter != null)
							text[i] = formatter.GetString((Column)i);
					}
				}

				public Brush GetBrush()
				{
					return Brushes.Black;
				}
			}

			private LogWindow logWindow;

			public CountModel(LogWindow logWindow)
			{
				this.logWindow = logWindow;
			}

			/// <summary>
			/// Inverse of the Node constructor: the start of the node's group plus its position in
			/// that group, matched by SortCriteria. In the example above, the filtered node gives
			/// 5.
			/// </summary>
			public int GetIndexOfChild(INode node)
			{
				var nodeC = node as Node;
				if (nodeC == null) return -1;

				var funInfo = logWindow.countMode;
				CountMode.PackageCounter[] array;
				int startIndex;

				switch (nodeC.NodeType)
				{
					case Node.Type.Receive:
						array = funInfo.Received;
						startIndex = 0;
						break;
					
					case Node.Type.Sent:
						array = funInfo.Sent;
						startIndex = funInfo.Received.Length;

						break;

					case Node.Type.Error:
						array = funInfo.Error;
						startIndex = funInfo.Received.Length + funInfo.Sent.Length;

						break;

					case Node.Type.Filtered:
						array = funInfo.Filtered;
						startIndex = funInfo.Received.Length + funInfo.Sent.Length + funInfo.Error.Length;

						break;

					default:
						return -1;
				}
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i].SortCriteria == nodeC.SortCriteria) return startIndex;
					startIndex++;
				}
				return -1;

			}

			/// <summary>
			/// The row count comes straight from countMode, so it changes only after UpdateItems
			/// merges a cycle.
			/// </summary>
			public int Count
			{
				get
				{
					return logWindow.countMode.Count;
				}
			}

			public INode GetChild(int childIndex)
			{
				return new Node(logWindow, childIndex);
			}

			public void GetText(string[] text)
			{
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}


		}


		/// <summary>
		/// Jitter-view model; same row layout and index mapping as CountModel, over jitterMode.
		/// </summary>
		class JitterModel : INode
		{
			public class Node : INode
			{
				public enum Type { Sent, Receive, Error, Filtered };

				private LogWindow logWindow;
				private JitterMode.PackageCounter counter;
				private IFormatter formatter;

				public string ObjectNameAndDescription => counter.ObjectNameAndDescription;
                public string SortCriteria => counter.SortCriteria;
                
                private Type nodeType;
				public Type NodeType
				{
					get { return nodeType; }
				}

				/// <summary>
				/// Same group mapping as CountModel.Node, but with jitter formatters.
				/// </summary>
				public Node(LogWindow logWindow, int index)
				{
					this.logWindow = logWindow;
					JitterMode jitterInfo = logWindow.jitterMode;
					if (index < jitterInfo.Received.Length)
					{
						nodeType = Type.Receive;
						counter = jitterInfo.Received[index];
						formatter = logWindow.formatterFactory.CreateJitterMode(this, counter, (int)logWindow.baseModeSelected);
					}
					else if
						(index < jitterInfo.Received.Length + jitterInfo.Sent.Length)
					{
						nodeType = Type.Sent;

						counter = jitterInfo.Sent[index - jitterInfo.Received.Length];
						formatter = logWindow.formatterFactory.CreateJitterMode(this, counter, (int)logWindow.baseModeSelected);
					}
					else if (index < jitterInfo.Received.Length + jitterInfo.Sent.Length + jitterInfo.Error.Length)
					{
						nodeType = Type.Error;
						counter = jitterInfo.Error[index - jitterInfo.Received.Length - jitterInfo.Sent.Length];
						formatter = logWindow.formatterFactory.CreateJitterMode(this, counter, (int)logWindow.baseModeSelected);
					}
					else if (index < jitterInfo.Received.Length + jitterInfo.Sent.Length + jitterInfo.Error.Length + jitterInfo.Filtered.Length)
					{
						nodeType = Type.Filtered;
						counter = jitterInfo.Filtered[index - jitterInfo.Received.Length - jitterInfo.Sent.Length - jitterInfo.Error.Length];
						formatter = logWindow.formatterFactory.CreateJitterMode(this, counter, (int)logWindow.baseModeSelected);
					}
				}

				/// <summary>
				/// Equal when both nodes refer to the same counter object.
				/// </summary>
				public override bool Equals(object obj)
				{
					Node node = obj as Node;
					if (node == null) return false;
					return counter == node.counter;
				}

				public override int GetHashCode()
				{
					if (counter != null) return counter.GetHashCode();
					else return base.GetHashCode();
				}

				public int GetIndexOfChild(INode node)
				{
					return -1;
				}

				public int Count
				{
					get
					{
						return 0;
					}
				}

				public INode GetChild(int childIndex)
				{
					return null;
				}

				public void GetText(string[] text)
				{
					for (int i = 0; i < text.Length; i++)
					{
						if (formatter != null)
							text[i] = formatter.GetString((Column)i);
					}
				}

				public Brush GetBrush()
				{
					return Brushes.Black;
				}
			}

			private LogWindow logWindow;

			public JitterModel(LogWindow logWindow)
			{
				this.logWindow = logWindow;
			}

			/// <summary>
			/// The start of the node's group plus its position in it, matched by SortCriteria.
			/// </summary>
			public int GetIndexOfChild(INode node)
			{
				var nodeC = node as Node;
				if (nodeC == null) return -1;

				var jitter = logWindow.jitterMode;
				JitterMode.PackageCounter[] array;
				int startIndex;

				switch (nodeC.NodeType)
				{
					case Node.Type.Receive:
						array = jitter.Received;
						startIndex = 0;
						break;
					
					case Node.Type.Sent:
						array = jitter.Sent;
						startIndex = jitter.Received.Length;

						break;

					case Node.Type.Error:
						array = jitter.Error;
						startIndex = jitter.Received.Length + jitter.Sent.Length;

						break;

					case Node.Type.Filtered:
						array = jitter.Filtered;
						startIndex = jitter.Received.Length + jitter.Sent.Length + jitter.Error.Length;

						break;

					default:
						return -1;
				}
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i].SortCriteria == nodeC.SortCriteria) return startIndex;
					startIndex++;
				}
				return -1;

			}

			/// <summary>
			/// The row count comes from jitterMode, which UpdateItems updates.
			/// </summary>
			public int Count
			{
				get
				{
					return logWindow.jitterMode.Count;
				}
			}

			public INode GetChild(int childIndex)
			{
				return new Node(logWindow, childIndex);
			}

			public void GetText(string[] text)
			{
			}

			public Brush GetBrush()
			{
				return Brushes.Black;
			}


		}

		/// <summary>
		/// Scroll-view row for one buffered package; when the package decodes to a CANopen stream,
		/// its parts become child rows.
		/// </summary>
		class ItemNode : INode
		{
			private LogWindow logWindow;
			private PackageErrorContainer container;
            
			internal ICanPackage GetCanPackage()
			{
				return container.CanPackage;
			}

			public ItemNode(LogWindow logWindow, PackageErrorContainer container)
			{
				this.logWindow = logWindow;
				this.container = container;
			}

			/// <summary>
			/// The Node column is the CANopen node number, empty when it is -1.
			/// </summary>
			public void GetText(string[] text)
			{
				var canOpen = container.CanPackage.CanOpen;
				var stream = canOpen as IStream;

				text[(int)Column.Node] = (stream != null ? stream.Node == -1 ? string.Empty : stream.Node.ToString(CultureInfo.CurrentUICulture) : canOpen.Node == -1 ? string.Empty : canOpen.Node.ToString(CultureInfo.CurrentUICulture));
				text[(int)Column.Object] = (stream != null ? stream.Object : canOpen.Object);
				text[(int)Column.Description] = (stream != null ? stream.Description : canOpen.Description);
			}

			public Brush GetBrush()
			{
			    return Brushes.Black;
			}

			/// <summary>
			/// Number of stream parts; 0 for a plain package.
			/// </summary>
			public int Count
			{
				get
				{
					var stream = container.CanPackage.CanOpen as IStream;
					if (stream == null) return 0;
					return stream.PackageCount;
				}
			}

			/// <summary>
			/// Wraps the part at childIndex together with the errors recorded for that part.
			/// </summary>
			public INode GetChild(int childIndex)
			{
				var stream = (IStream)container.CanPackage.CanOpen;
				return new StreamItemNode(stream.GetPackages()[childIndex], childIndex, container.GetStreamItemErrors(childIndex));
			}

			public int GetIndexOfChild(INode node)
			{
				return ((StreamItemNode)node).Index;
			}

		    /// <summary>
		    /// Equal when the packages are equal, so nodes recreated by GetChild match earlier
		    /// focus and expansion paths.
		    /// </summary>
		    public override bool Equals(object obj)
		    {
		        var node = obj as ItemNode;
		        if (node == null) return false;
                return container.CanPackage.Equals(node.container.CanPackage);
		    }

		    public override int GetHashCode()
		    {
		        return (container.CanPackage).GetHashCode();
		    }

		    /// <summary>
		    /// Errors attached to the package itself; DrawItem treats a non-null result as an error
		    /// row.
		    /// </summary>
		    internal CommBase.Protocol.IError[] GetErrors()
			{
				return container.GetErrors();
			}

			/// <summary>
			/// True when any stream part has errors; used to colour a collapsed row.
			/// </summary>
			internal bool ChildContainsErrors
			{
				get { return container.HasStreamItemErrors; }
			}
		}

		/// <summary>
		/// Child row for one part of a CANopen stream; it keeps the part's index in the stream and
		/// its errors.
		/// </summary>
		class StreamItemNode : INode
		{
			/// <summary>
			/// The raw CAN package behind the part, used for selection and properties.
			/// </summary>
			public ICanPackage GetCanPackage()
			{
				return (ICanPackage)package.CommPackage;
			}

            private int index;
			public int Index
			{
				get { return index; }
			}

			private IPackage package;
			private IError[] errors;

			public StreamItemNode(IPackage package, int index, IError[] errors)
			{
				this.package = package;
				this.index = index;
				this.errors = errors;
			}

			public void GetText(string[] text)
			{
				var canOpen = package;
				var stream = canOpen as IStream;

				text[(int)Column.Node] = (stream != null ? stream.Node == -1 ? string.Empty : stream.Node.ToString(CultureInfo.CurrentUICulture) : canOpen.Node == -1 ? string.Empty : canOpen.Node.ToString(CultureInfo.CurrentUICulture));
				text[(int)Column.Object] = (stream != null ? stream.Object : canOpen.Object);
				text[(int)Column.Description] = (stream != null ? stream.Description : canOpen.Description);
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

		    /// <summary>
		    /// Equal when the parts are equal.
		    /// </summary>
		    public override bool Equals(object obj)
		    {
		        var node = obj as StreamItemNode;
		        if (node == null) return false;
                return package.Equals(node.package);
		    }

		    public override int GetHashCode()
		    {
		        return package.GetHashCode();
		    }

		    public IError[] GetErrors()
			{
				return errors;
			}
		}
        #endregion Model

		/// <summary>
		/// Shows the properties of the deepest node in the focus path, wrapped with its errors;
		/// null clears the editor. Count-view and jitter-view rows add nothing, so they clear it as
		/// well.
		/// </summary>
		private void UpdatePropertyEditor()
		{
			IPropertyEditor pb = CommonWindows.Instance.PropertyEditor;
			var propertyBag = new ArrayList();

			lock (this.Model)
			{
				var selectedItems = FocusedNode;
				if (selectedItems == null)
				{
					pb.SelectProperties(null);
					return;
				}

				if (selectedItems[selectedItems.Length - 1] is ItemNode)
				{
					var node = (ItemNode)selectedItems[selectedItems.Length - 1];
					var canPackageBag = (CanPropertyBag)((ItemNode)selectedItems[selectedItems.Length - 1]).GetCanPackage().CanOpen.Properties;
					propertyBag.Add(new ErrorPropertyBag(canPackageBag, (node).GetErrors()));

				}
				else if (selectedItems[selectedItems.Length - 1] is StreamItemNode)
				{
					var node = (StreamItemNode)selectedItems[selectedItems.Length - 1];
					var canPackageBag = (CanPropertyBag)((StreamItemNode)selectedItems[selectedItems.Length - 1]).GetCanPackage().CanOpen.Properties;
					propertyBag.Add(new ErrorPropertyBag(canPackageBag, node.GetErrors()));

				}
			}
			if (propertyBag.Count == 0) pb.SelectProperties(null);
			else pb.SelectProperties((CanPropertyBag[])propertyBag.ToArray(typeof(CanPropertyBag)));
		}

		/// <summary>
		/// Runs each time the message queue goes idle and does nothing while the window is hidden.
		/// Property updates and selection propagation happen here rather than in the focus event,
		/// so many focus changes between idle passes cost one update.
		/// </summary>
		private void Application_Idle(object sender, EventArgs e)
		{
			if (Visible == false) return;

			// When following restarts (FocusLast turned true since the previous pass), the
			// properties are refreshed once; while following continues, they are not refreshed as
			// new rows arrive.
			if (Focused && FocusLast && !lastFocusLast && updateProperties)
			{
				UpdatePropertyEditor();
				updateProperties = false;
			}
			lastFocusLast = FocusLast;

			// A user selection that is neither the followed last row nor the kept first row is
			// passed on to subscribers and to the property editor.
			if (Focused && FocusLast == false && focusFirst == false && updateProperties)
			{
				RaisePropagateSelection();
				UpdatePropertyEditor();
				updateProperties = false;
			}
		}

		/// <summary>
		/// Sends the package of the deepest focused node to PropagateSelection subscribers; nothing
		/// is sent when there are no subscribers or the node is not a package row.
		/// </summary>
		private void RaisePropagateSelection()
		{
			if (PropagateSelection == null) return;
			lock (this.Model)
			{
				var selectedItems = FocusedNode;
			    CommBase.ICommPackage[] packages = null;
				if (selectedItems == null) return;

				if (selectedItems[selectedItems.Length - 1] is ItemNode)
				{
					var node = (ItemNode)selectedItems[selectedItems.Length - 1];
					packages = new CommBase.ICommPackage[] { node.GetCanPackage() };
				}
				else if (selectedItems[selectedItems.Length - 1] is StreamItemNode)
				{
					var node = (StreamItemNode)selectedItems[selectedItems.Length - 1];
					packages = new CommBase.ICommPackage[] { node.GetCanPackage() };
				}

				if (packages != null) PropagateSelection(this, new LogWindowDelegates.PropagateArgs(packages));
			}
		}

		#region ILogWFilterControlIndow Members

		/// <summary>
		/// Marks the properties as stale and points the shared filter control at this window's
		/// filter manager.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			updateProperties = true;

			if (CommonWindows.Instance.FilterControl != null)
				CommonWindows.Instance.FilterControl.FilterManager = filterManager;
			
			base.OnGotFocus(e);
		}

		/// <summary>
		/// Protocol errors waiting for UpdateItems to attach them to buffered packages; guarded by
		/// the window lock.
		/// </summary>
		private ArrayList errorList = new ArrayList();

		/// <summary>
		/// Only queues the errors; they show after the next UpdateItems.
		/// </summary>
		public void ProtocolError(IError[] errors)
		{
			lock (this)
			{
				errorList.AddRange(errors);
			}
		}

		#endregion

		#region IDisplayCommPackages Members

		/// <summary>
		/// Selects the row of the first given package: a top-level row or, for a stream part, the
		/// part under its expanded parent. Any previous selection is removed first, and the finally
		/// block repaints on every path, the early returns included.
		/// </summary>
		public void Select(CommBase.ICommPackage[] packages)
		{
			RemoveSelection();

			if (!Visible) return;
			try
			{
				if (packages.Length == 0) return;
				lock (this.Model)
				{
					ICanPackage canPackage = (ICanPackage)packages[0];
					if (canPackage.CanOpen == null) return;

					INode[] nodes = null;
					// Plain package: searches the buffer from the oldest entry, by reference.
					if (canPackage.CanOpen.Stream == null)
					{
						RingBuffer buffer = itemBuffer;
						int endIndex = buffer.Count;
						for (int i = 0; i < endIndex; i++)
							if (((PackageErrorContainer)buffer[i]).CanPackage == canPackage)
							{
								nodes = new INode[] { new ItemNode(this, (PackageErrorContainer)buffer[i]) };
								break;
							}
					}
					else
					{
						// Stream part: finds the buffered package of the stream, then the part's
						// index in it; nothing is selected when the parent is collapsed or absent,
						// or the part is not found.
						IStream stream = canPackage.CanOpen.Stream;
						ICanPackage package = (ICanPackage)stream.CommPackage;
						INode parentNode = null;
						PackageErrorContainer container = null;

						RingBuffer buffer = itemBuffer;
						int endIndex = buffer.Count;
						for (int i = 0; i < endIndex; i++)
							if (((PackageErrorContainer)buffer[i]).CanPackage == package)
							{
								container = (PackageErrorContainer)buffer[i];
								parentNode = new ItemNode(this, container);
								break;
							}
						if (parentNode == null) return;
						if (!IsExpanded(new INode[] { (parentNode) })) return;
						int index = Array.IndexOf(stream.GetPackages(), canPackage.CanOpen);
						if (index == -1) return;
						nodes = new INode[] { parentNode, new StreamItemNode(canPackage.CanOpen, index, container.GetStreamItemErrors(index)) };
					}
					if (nodes == null) return;
					SetSelected(nodes, true);
					EnsureVisible(nodes);

				}
			}
			finally
			{
				Invalidate();
			}
		}

		#endregion

		/// <summary>
		/// Packages added since the last UpdateItems; guarded by the window lock.
		/// </summary>
		private ArrayList updateList = new ArrayList();
		/// <summary>
		/// Per-cycle counters that Add fills and UpdateItems merges into countMode.
		/// </summary>
		private CountMode updateCountMode = new CountMode();
		private JitterMode updateJitterMode = new JitterMode();
		public event EventHandler<System.EventArgs> FocusLastChanged;

		/// <summary>
		/// Moves one cycle of queued data into the displayed state. It locks the window and then
		/// the model, in the same order as OnClear and Load.
		/// </summary>
		public void UpdateItems()
		{
			lock (this)
			{
                lock (Model)
				{
					// True when a row is focused, the window is not following the last row, and
					// the focused top-level row is present in the model.
					bool wasFirstFocused = !FocusLast && FocusedNode != null && Model.GetIndexOfChild(FocusedNode[0]) != -1;

					int updateCount = updateList.Count;
					PackageErrorContainer[] array = new PackageErrorContainer[updateCount];
					for (int i = 0; i < updateCount; i++)
					{
						array[i] = new PackageErrorContainer((ICanPackage)updateList[i]);
					}
					// Each queued package is wrapped in a new error container before it enters the
					// buffer.
					itemBuffer.AddRange(array);

					updateList.Clear();

					AssignProtocolErrors();

					bool nowIsFirstFocused = !FocusLast && FocusedNode != null && Model.GetIndexOfChild(FocusedNode[0]) != -1;

					// The focused row was present before the append but is not found after it.
					// Focus then moves to the first row, and focusFirst keeps the idle handler
					// from treating this as a user selection.
					if (wasFirstFocused && !nowIsFirstFocused)
					{
						focusFirst = true;
						var parent = new INode[] { Model.GetChild(0) };

						SetSelected(parent, true);
						FocusedNode = parent;
						EnsureVisible(parent);
					}

					// Each merge comes before the clear, so nothing counted since the last cycle
					// is lost.
					countMode.Add(updateCountMode);
					updateCountMode.Clear();
					jitterMode.Add(updateJitterMode);
					updateJitterMode.Clear();

					// Outside log-file viewing, the latest filter snapshot becomes the filtered
					// row and is seeded into the fresh per-cycle counters, so it enters the count
					// and jitter views at the next cycle.
					if (displayingLogData == false)
					{
						updFilteredPackages = actFilteredPackages;
						if (updFilteredPackages != null)
						{
							updateCountMode.Add(updFilteredPackages);
							updateJitterMode.Add(updFilteredPackages);
						}
					}
				}

			}
			Invalidate();
		}

		/// <summary>
		/// Attaches each queued error to a buffered package, newest errors and newest items first.
		/// An error naming a stream part goes to that stream's item at the part's index; an error
		/// naming a plain package goes to the matching item; an error naming a stream goes to the
		/// item that holds that stream. The inner scan stops once every reference of the error is
		/// placed, and unmatched errors are discarded when the list is cleared.
		/// </summary>
		private void AssignProtocolErrors()
		{
			for (int i = errorList.Count - 1; i >= 0; i--)
			{
				IError error = (IError)errorList[i];
				bool assigned = error.Package != null;
				bool assignedToStream = error.Stream != null;

				RingBuffer buffer = itemBuffer;
				for (int u = buffer.Count - 1; u >= 0 && (assigned || assignedToStream); u--)
				{
					PackageErrorContainer item = (PackageErrorContainer)buffer[u];
					if (assigned)
					{
						if (error.Package.Stream != null)
						{
							if (item.CanPackage.CanOpen as IStream == error.Package.Stream)
							{
								IStream stream = error.Package.Stream;
								// LastIndexOf picks the last occurrence if the same part object
								// appears twice; an index of -1 attaches nothing but still marks
								// the error as placed.
								var index = Array.LastIndexOf(stream.GetPackages(), error.Package);
								if (index != -1)
									item.AddStreamItemError(index, error);
								assigned = false;
								continue;
							}
						}
						else
						{
							if (item.CanPackage.CanOpen == error.Package)
							{
								item.AddError(error);
								assigned = false;
								continue;
							}
						}
					}
					if (assignedToStream)
					{
						if (item.CanPackage.CanOpen as IStream == error.Stream)
						{
							item.AddError(error);
							assignedToStream = false;
							continue;
						}
					}

				}
			}
			errorList.Clear();
		}

		public void Clear()
		{
			OnClear(this, new EventArgs());
		}

		/// <summary>
		/// Also the context-menu handler. Empties the buffer, all counters and the pending
		/// packages, and clears focus and selection; pending errors and the filter state are kept.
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

					FocusedNode = null;
					RemoveSelection();
					Invalidate();
				}
			}
		}

		#region ILogWindow Members
		
		public bool Freeze { get; set; }

		/// <summary>
		/// Queues a package for the next UpdateItems. Send errors, text comments and packages
		/// without CANopen decoding are skipped. Any other package resets the filtered count;
		/// packages that are parts of a stream stop there, since they show as children of their
		/// stream's package.
		/// </summary>
		public void Add(ICommPackage package)
		{
			if ((package is Can.ICanOutgoingErr) || (package is TextCommentPacket)) return;
			CanComm.ICanPackage canPackage = package as ICanPackage;
			if (canPackage.CanOpen == null) return;

			filteredPackages = 0;
			actFilteredPackages = null;

			if (canPackage.CanOpen.Stream != null) return;

			lock (this)
			{
				updateList.Add(package);
				updateCountMode.Add(package as CanComm.ICanPackage);
				updateJitterMode.Add(package as CanComm.ICanPackage);
			}

		}

		/// <summary>
		/// The filtered row exists only during live display, and only after UpdateItems has taken a
		/// filter snapshot.
		/// </summary>
		bool IsFiltered => displayingLogData == false && updFilteredPackages != null;

		/// <summary>
		/// Packages filtered since the last displayed package; Add and EndLogMode reset it.
		/// </summary>
		private int filteredPackages=0;
		/// <summary>
		/// Latest filter snapshot, built by Filtered; it becomes null when a displayable package
		/// arrives.
		/// </summary>
		private CanComm.Filter.FilteredPackagesInfo actFilteredPackages=null;
		/// <summary>
		/// Snapshot taken by UpdateItems and shown in the filtered row.
		/// </summary>
		private CanComm.Filter.FilteredPackagesInfo updFilteredPackages = null;

		/// <summary>
		/// Increments the filtered count and builds a new snapshot holding that count and the
		/// package; for example, three filtered packages after the last shown one leave a snapshot
		/// with count 3.
		/// </summary>
		public void Filtered(ICommPackage package)
		{
			actFilteredPackages = new CanComm.Filter.FilteredPackagesInfo(++filteredPackages, (ICanPackage)package);

		}

		private FormatterFactory formatterFactory = new FormatterFactory();

		#endregion

		private void RaiseFocusLastChanged()
		{
			SelveRel.Tools.EventHandling.EventHelpers<EventArgs>.SignalEventAsync(FocusLastChanged, this);
		}

		bool focusLast = true;

		/// <summary>
		/// Whether the window follows the newest row. Turning it on cancels first-row focus; any
		/// change raises FocusLastChanged and repaints, and the next paint moves focus to the last
		/// row.
		/// </summary>
		public bool FocusLast
		{
			get { return focusLast; }
			set
			{
				if (focusLast == value) return;
				if (value) focusFirst = false;
				focusLast = value;
				RaiseFocusLastChanged();

				Invalidate();
			}
		}

		/// <summary>
		/// inPaint marks the focus changes made here as automatic. Under the model lock, a
		/// following window moves focus to the newest row before drawing, so painting does not
		/// interleave with UpdateItems on the model.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			inPaint = true;
			lock (Model)
			{
			    if (FocusLast)
                    FocusLastItem();
			    base.OnPaint(e);
			}
			inPaint = false;
		}

		/// <summary>
		/// Set while the first row is kept focused because the earlier focus dropped out of the
		/// model; it blocks selection propagation in Application_Idle.
		/// </summary>
		bool focusFirst = false;

		readonly Brush errorBrush;
		readonly Brush normalBrush;

		/// <summary>
		/// Fills the cell background and draws the text, in red for rows with errors. A focused
		/// cell's fill is inset by one pixel at the top and bottom, on the left of the first column
		/// and on the right of the last column.
		/// </summary>
		protected override void DrawItem(Graphics g, INode node, int column, bool focused, bool selected, bool expanded, Font font, Brush textBrush, StringFormat format, Rectangle rect, string text)
		{
			Rectangle fillRect = rect;
			if (focused)
			{
				fillRect.Y += 1;
				fillRect.Height -= 2;
				if (column == 0) fillRect.X += 1;
				if (column == 2) fillRect.Width -= 1;
			}
			g.FillRectangle(
				selected ? (Focused ? FocusedSelectedBrush : SelectedBrush) : WindowBrush,
				fillRect
				);

			Brush brush = normalBrush;
			ItemNode itemNode = node as ItemNode;
			if (itemNode != null)
			{
				// A row is red when its own package has errors, or when a stream part has errors
				// and the row is collapsed, so the part is hidden.
				if (itemNode.GetErrors() != null) brush = errorBrush;
				else if (itemNode.ChildContainsErrors && !IsExpanded(new[] { node }))
					brush = errorBrush;
			}
			else
			{
				StreamItemNode streamItemNode = node as StreamItemNode;
				if (streamItemNode != null)
				{
					IError[] errors = streamItemNode.GetErrors();
					if (errors != null)
					{
						brush = errorBrush;
					}
				}
			}

			g.DrawString(
				text,
				font,
				brush,
				rect,
				format);
		}

		/// <summary>
		/// Focuses the last row, or its last child when that row is expanded, makes it the only
		/// selection and scrolls it into view; does nothing on an empty model.
		/// </summary>
		private void FocusLastItem()
		{
			if(Model.Count<=0)
			return;

			var node = Model.GetChild(Model.Count - 1);

			if (node.Count > 0 && IsExpanded(new[] { node }))
				FocusedNode = new[] { node, node.GetChild(node.Count - 1) };
			else
				FocusedNode = new[] { node };

			RemoveSelection();
            
			SetSelected(FocusedNode, true);
			EnsureVisible(FocusedNode);
		}

		/// <summary>
		/// Package for a scroll-view row index: buffer entries first, then the filter snapshot for
		/// the trailing filtered row; null otherwise.
		/// </summary>
		private ICanPackage GetPackage(int i)
		{
			if (i < 0) return null;
			else if (i < itemBuffer.Count)
				return (ICanPackage)itemBuffer[i];
			else if (IsFiltered && i == Model.Count - 1)
				return updFilteredPackages;
			return null;
		}

		/// <summary>
		/// At the first or last row, moving past the end asks the owner for more data through
		/// EndReached and consumes the key; other keys go to the tree.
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
						var selected = FocusedNode;
						if (selected == null || selected.Length != 1) break;
						// Upward keys on a single focused first row report the first buffered
						// package's ID with top set.
						if (Model.Count>0 && itemBuffer.Count>0 && selected[0].Equals(Model.GetChild(0)))
						{
							// Only taken when the buffer holds items, so index 0 is a buffer item.
							RaiseEndReached(true, ((ICommPackage)((PackageErrorContainer)itemBuffer[0]).CanPackage).ID);
							return true;
						}
					}
					break;
				case Keys.PageDown:
				case Keys.End:
				case Keys.Down:
					lock (Model)
					{
						var selected = FocusedNode;
						if (selected == null || selected.Length == 0) break;
						var lastIndex = Model.Count;
						// Downward keys act only when the focus path starts at the last row.
						if (lastIndex < 1 || !Model.GetChild(lastIndex - 1).Equals(selected[0])) break;
						uint id;
						if (!IsFiltered)
						{
							// The last row must be a buffer row; otherwise the key is passed on.
							if (itemBuffer.Count < lastIndex) break;

							var package = ((PackageErrorContainer)itemBuffer[lastIndex - 1]).CanPackage;

							// With the last row expanded, focus must be on its last child, and the
							// ID comes from that part's CAN package; with it collapsed, focus must
							// be on the row itself.
							if (selected[0].Count > 0 && IsExpanded(new[] { selected[0] }))
							{
								if (selected.Length != 2) break;
								var item = package.CanOpen;
								if (item == null || !(item is IStream)) break;
								var stream = (IStream)item;
								var lastChildIndex = selected[0].Count;
								if (!selected[0].GetChild(lastChildIndex - 1).Equals(selected[1])) break;
								if (stream.GetPackages().Length < lastChildIndex) break;
								package = (ICanPackage)stream.GetPackages()[lastChildIndex - 1].CommPackage;
							}
							else
							{
								if (selected.Length != 1) break;
							}

							id = ((ICommPackage)package).ID;
						}
						else
						{
							// With filtering on in scroll mode the last row is the filtered node;
							// its ID is that of the last filtered package.
							var filteredNode = Model.GetChild(lastIndex - 1) as LogModel.FilteredNode;
							if (filteredNode == null) break;
							id = filteredNode.ID;
						}

						RaiseEndReached(false, id);
						return true;
					}
			}
			return base.KeyPressed(key);
		}

		#region IFilter Members

		/// <summary>
		/// Filter for this window, registered under the name "CANopen" with the CANopen filter
		/// factory; it is handed to the shared filter control when the window gets focus.
		/// </summary>
		readonly private CanComm.Filter.FilterManager filterManager = new CanComm.Filter.FilterManager("CANopen", CanOpenFilterFactory.Instance);

		public IFilterManager Filter
		{
			get { return filterManager; }
		}

		#endregion

		#region ILogWindow Members

		public event EndReachedDelegate EndReached;

		public event LogWindowDelegates.PropagateSelection PropagateSelection;

		/// <summary>
		/// Raised synchronously: top tells whether the start or the end was passed, and
		/// packageNumber is the ID of the package at that boundary.
		/// </summary>
		private void RaiseEndReached(bool top, uint packageNumber)
		{
			if (EndReached != null) EndReached(this, new EndReachedArgs(top, packageNumber));
		}

		#endregion

		#region ILogFileViewer Members

		void ILogFileViewer.Reset()
		{
		}

		/// <summary>
		/// Replaces the content with one page of a log file: it clears everything, adds the
		/// packages and applies them at once, then focuses the last row (or its last child when
		/// expanded) when paging up, or the first row otherwise. displayingLogData is set on every
		/// path, even for an empty page, which hides the filtered row.
		/// </summary>
		void ILogFileViewer.Load(CommBase.ICommPackage[] packages, bool up)
		{
			lock (this)
			{
                lock (Model)
				{
					errorList.Clear();
					updateList.Clear();
					Clear();

					foreach (ICanPackage package in packages)
						Add(package);
					UpdateItems();

					if (Model.Count == 0)
					{
						displayingLogData = true;
						return;
					}

					INode[] selectedItems;
					if (up)
					{
						// An empty page returned above, so the index is at least 0.
						INode parentNode = Model.GetChild(Model.Count - 1);
						selectedItems = new INode[] { parentNode };
						if (parentNode.Count > 0 && IsExpanded(selectedItems))
							selectedItems = new[] { parentNode, parentNode.GetChild(parentNode.Count - 1) };
					}
					else
					{
						selectedItems = new INode[] { Model.GetChild(0) };
					}

					FocusedNode = selectedItems;
					SetSelected(FocusedNode, true);
					EnsureVisible(FocusedNode);
					Invalidate();

					displayingLogData = true;
				}
			}
		}

		/// <summary>
		/// Leaves log-file viewing: clears the filter count and the snapshot, so live display
		/// starts without a filtered row.
		/// </summary>
		void ILogFileViewer.EndLogMode()
		{
			filteredPackages = 0;
			actFilteredPackages = null;
			displayingLogData = false;
		}

		/// <summary>
		/// True while a log-file page is shown; it stops filter snapshots and hides the filtered
		/// row.
		/// </summary>
		bool displayingLogData = false;

		#endregion
	}
}
