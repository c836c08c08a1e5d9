/*
 * A Windows Forms tree-list view that serves as an editable document of DeviceNet I/O connection
 * definitions, with one top-level row per connection settings object, loaded from and saved to XML
 * under a "dio" root. Each top-level row can start or stop a live connection made by
 * ConnectionFactory on the shared CAN interface, and bit-strobe rows get one child row per enabled
 * node from 0 to 63. Connection events arrive off the UI thread, are coalesced in a per-row
 * lastReceivedData buffer and are marshalled to the UI thread before cells change. Settings
 * changes bubble up from rows to set Modified, and selection changes request a property-editor
 * refresh that runs on the next idle tick while the control has focus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using ControlsBase;

namespace DeviceNetIOConnection
{
	public class IOConnectionControl : TreeListView, ControlsBase.IDocument
	{
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Column titles come from localized resources; the headers are added only after
		/// InitializeComponent so the image list is already assigned as SmallImageList.
		/// </summary>
		public IOConnectionControl( CanComm.ActiveCanInterface canInterface)
		{
			columns = new ColumnDesc[] {
				new ColumnDesc( Column.Name, RM.GetString("column.name"), 150)
				, new ColumnDesc( Column.Received, RM.GetString("column.received"), 150)
				, new ColumnDesc( Column.Transmit, RM.GetString("column.transmit"), 150)
			};

			this.canInterface = canInterface;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			SmallImageList = imageList1;

			ShowRootLines = false;
			ShowPlusMinus = false;

			Sorting = SortOrder.None;
			HeaderStyle = ColumnHeaderStyle.Nonclickable;
			foreach( ColumnDesc desc in columns)
			{
				ColumnHeader header = new ColumnHeader();
				header.Text = desc.Title;
				header.Width = desc.Width;
				Columns.Add( header);
			}

			// Property-editor refreshes are deferred to idle time, so several selection changes in
			// a row cause a single refresh.
			Application.Idle += new EventHandler( Application_Idle);
			CreateEntryDblClicked += new EventHandler( OnNew);
		}

		private enum Column
		{
			Name,
			Received,
			Transmit,
			Count
		}
		private struct ColumnDesc
		{
			public Column Column;
			public string Title;
			public int Width;
			public ColumnDesc( Column column,string title,int width)
			{
				Column = column;
				Title = title;
				Width = width;
			}
		}
		private ColumnDesc[] columns;

		private CanComm.ActiveCanInterface canInterface;

		/// <summary>
		/// Top-level row for one connection: the row text shows the connection type, sub-item 1 the
		/// latest received data or a status message, sub-item 2 the poll transmit data. Image 0
		/// marks a stopped row, image 1 a running one.
		/// </summary>
		private class Item : TreeListViewItem
		{
			/// <summary>
			/// Indexes into SubItems, where index 0 is the row text itself, so the two sub-items
			/// added in the constructor land at 1 and 2.
			/// </summary>
			public enum Sub
			{
				Received = 1,
				Transmit = 2
			}
			
			private delegate void ConnectionAbortedDelegate( IConnection connection,string message);
			private delegate void SetOutputDataDelegate( string data);
			private delegate void SetReceivedDelegate( IConnection connection,byte[] data);

			private IOConnectionSettings settings;
			public IConnection Connection;

			public event IOConnectionSettings.ModifiedEventHandler ModifiedEvent;

			private void RaiseModifiedEvent( IOConnectionSettings.ModifiedEventArgs args)
			{
				if( ModifiedEvent != null)
					ModifiedEvent( this, args);
			}

			

			public IOConnectionSettings Settings
			{
				get
				{
					return settings;
				}
			}

			public ListViewItem.ListViewSubItem GetSub( Sub sub)
			{
				return SubItems[ (int) sub];
			}

			public Item()
				: this( new IOConnectionSettings())
			{
			}
			public Item( IOConnectionSettings settings)
			{
				this.settings = settings;

				ImageIndex = 0;
				// Both sub-items must exist before GetSub is called, or SubItems[1] and [2] would
				// be out of range.
				SubItems.Add( new ListViewItem.ListViewSubItem( this, string.Empty));
				SubItems.Add( new ListViewItem.ListViewSubItem( this, string.Empty));

				Text = string.Format( "{0}", settings.Type);

				this.settings.ModifiedEvent += new IOConnectionSettings.ModifiedEventHandler( settings_ModifiedEvent);
				// Only poll connections display transmit data.
				if( settings.Type == IOConnectionSettings.ConnectionType.Poll)
					GetSub( Sub.Transmit).Text = StringToBinary.ToString( settings.GetTransmitData());

				// Builds child rows for bit-strobe settings; ListView is still null here, so no
				// BeginUpdate is issued.
				UpdateBitStrobeSubitems();
			}

			/// <summary>
			/// Cancelling every collapse keeps the bit-strobe child rows permanently visible.
			/// </summary>
			public override void OnBeforeCollapse( TreeListViewCancelEventArgs e)
			{
				e.Cancel = true;
			}

			/// <summary>
			/// Takes the same lock as connection_ReceivedData so handler setup and the received
			/// buffer are not touched concurrently by an early event.
			/// </summary>
			public void Connect( IConnection connection)
			{
				lock( this)
				{
					Connection = connection;
					ImageIndex = 1;

					Connection.OutputDataChanged += new DataEventHandler(connection_OutputDataChanged);
					Connection.ReceivedData += new DataEventHandler(connection_ReceivedData);
					Connection.Aborted += new AbortEventHandler(connection_Aborted);

					if( settings.Type == IOConnectionSettings.ConnectionType.BitStrobe)
					{
						GetSub( Sub.Received).Text = string.Empty;

						// The factory returns a BitStrobeConnection for the BitStrobe type, which
						// this cast relies on.
						BitStrobeConnection bitStrobeConnection = (BitStrobeConnection) Connection;

						// Node addresses run 0 to 63; a node without a node connection or without
						// a matching child row is skipped.
						for( int node = 0; node < 64; node++)
						{
							BitStrobeConnection.NodeConnection nodeConnection = bitStrobeConnection.GetNodeConnection( node);
							if( nodeConnection == null)
								continue;
							BitStrobeItem item = FindBitStrobeItem( node);
							if( item == null)
								continue;
							item.SubItems[1].Text = RM.GetString("waiting");
							item.Connect( nodeConnection);
						}
					}
					else
						GetSub( Sub.Received).Text = RM.GetString("waiting");

					// Started last, after every handler is attached, so the first events already
					// reach this row.
					connection.Start();
				}
			}
			/// <summary>
			/// A second call returns at once because Connection is then null. Removing with new
			/// delegate instances works because delegate equality compares target and method.
			/// </summary>
			public void Disconnect()
			{
				lock( this)
				{
					if( Connection == null)
						return;
					Connection.OutputDataChanged -= new DataEventHandler(connection_OutputDataChanged);
					Connection.ReceivedData -= new DataEventHandler(connection_ReceivedData);
					Connection.Aborted -= new AbortEventHandler(connection_Aborted);

					Connection.Dispose();
					Connection = null;

					ImageIndex = 0;

					if( settings.Type == IOConnectionSettings.ConnectionType.BitStrobe)
					{
						// Child rows only detach from their node connections; they stay in the
						// tree for the next Connect.
						foreach( BitStrobeItem item in Items)
							item.Disconnect();
					}
				}
			}

			/// <summary>
			/// Rebuilds the child rows from scratch so toggling a node never duplicates a row: one
			/// row per node whose bit-strobe flag is set, each forwarding its settings changes
			/// upward. The row is then expanded so the children show.
			/// </summary>
			private void CreateBitStrobeSubitems()
			{
				RemoveBitStrobeSubitems();
				for( int node = 0; node < 64; node++)
					if( settings.GetBitStrobe( node))
					{
						BitStrobeItem item = new BitStrobeItem( node,settings.GetBitStrobeNodeSettings( node));
						item.Settings.ModifiedEvent += new IOConnectionSettings.BitStrobeNodeSettings.ModifiedEventHandler( Settings_ModifiedEvent);
						Items.Add( item);
					}
				if( !IsExpanded)
					Expand();
			}
			/// <summary>
			/// Handlers are detached before clearing so the removed rows' settings no longer raise
			/// events into this row.
			/// </summary>
			private void RemoveBitStrobeSubitems()
			{
				foreach( BitStrobeItem item in Items)
					item.Settings.ModifiedEvent -= new IOConnectionSettings.BitStrobeNodeSettings.ModifiedEventHandler( Settings_ModifiedEvent);
				Items.Clear();
			}
			/// <summary>
			/// Wraps the rebuild in BeginUpdate/EndUpdate when the row belongs to a list view, so
			/// it redraws once; the finally block ensures EndUpdate runs even if the rebuild
			/// throws.
			/// </summary>
			private void UpdateBitStrobeSubitems()
			{
				if( ListView != null)
					ListView.BeginUpdate();
				try
				{
					if( settings.Type == IOConnectionSettings.ConnectionType.BitStrobe)
						CreateBitStrobeSubitems();
					else
						RemoveBitStrobeSubitems();
				}
				finally
				{
					if( ListView != null)
						ListView.EndUpdate();
				}
			}
			private BitStrobeItem FindBitStrobeItem( int node)
			{
				foreach( BitStrobeItem item in Items)
					if( item.Node == node)
						return item;
				return null;
			}

			/// <summary>
			/// A Type change rebuilds the children, relabels the row and recomputes the transmit
			/// column; a TransmitData change pushes the new bytes to a running connection. Every
			/// change is forwarded so the control marks itself modified.
			/// </summary>
			private void settings_ModifiedEvent(object sender, IOConnectionSettings.ModifiedEventArgs args)
			{
				if( args.Modified == IOConnectionSettings.Modified.Type || args.Modified == IOConnectionSettings.Modified.BitStrobe)
					UpdateBitStrobeSubitems();

				if( args.Modified == IOConnectionSettings.Modified.Type)
				{
					Text = string.Format( "{0}", settings.Type);
					UpdateOutputData();
				}
				if( args.Modified == IOConnectionSettings.Modified.TransmitData)
				{
					if( Connection != null)
						Connection.SetOutputData( settings.GetTransmitData());
					UpdateOutputData();
				}

				RaiseModifiedEvent( args);
			}
			/// <summary>
			/// Returns early while the row is not in a list view. The transmit column is filled for
			/// a polled connection or poll settings and blanked otherwise; BeginInvoke moves the
			/// update to the UI thread when called from a connection thread.
			/// </summary>
			private void UpdateOutputData()
			{
				if( ListView == null)
					return;

				string data = string.Empty;
				if( ( Connection != null && Connection is PolledConnection) || settings.Type == IOConnectionSettings.ConnectionType.Poll)
					data = StringToBinary.ToString( settings.GetTransmitData());

				if( ListView.InvokeRequired)
					ListView.BeginInvoke( new SetOutputDataDelegate( SetOutputData),new object[] { data});
				else
					SetOutputData( data);
			}
			/// <summary>
			/// The data in args is ignored; the column is recomputed from the settings.
			/// </summary>
			private void connection_OutputDataChanged(object sender, DataEventArgs args)
			{
				IConnection connection = (IConnection) sender;
				IOConnectionControl ioControl = (IOConnectionControl) ListView;
				if( ioControl == null)
					return;

				UpdateOutputData();
			}
			/// <summary>
			/// Coalesces bursts: while an update is pending (lastReceivedData non-null) only the
			/// buffer is replaced and no further BeginInvoke is queued. For example, frames A, B
			/// and C arriving before the UI thread runs queue one update, which displays C.
			/// </summary>
			private void connection_ReceivedData(object sender, DataEventArgs args)
			{
				IConnection connection = (IConnection) sender;
				lock( this)
				{
					if( lastReceivedData != null)
					{
						lastReceivedData = args.GetData();
						return;
					}
					lastReceivedData = args.GetData();
				}

				IOConnectionControl ioControl = (IOConnectionControl) ListView;
				if( ioControl == null)
					return;
				if( ioControl.InvokeRequired)
					ioControl.BeginInvoke( new SetReceivedDelegate( SetReceived),new object[] {connection,args.GetData()});
				else
					SetReceived( connection, args.GetData());
			}
			private void connection_Aborted(object sender, AbortEventArgs args)
			{
				IConnection connection = (IConnection) sender;
				IOConnectionControl ioControl = (IOConnectionControl) ListView;
				if( ioControl == null)
					return;
				if( ioControl.InvokeRequired)
					ioControl.BeginInvoke( new ConnectionAbortedDelegate( ConnectionAborted),new object[] { connection, args.Message});
				else
					ConnectionAborted( connection, args.Message);
			}

			/// <summary>
			/// Newest received bytes waiting for display; null means no UI update is queued.
			/// Guarded by lock(this).
			/// </summary>
			private byte[] lastReceivedData;

			/// <summary>
			/// Ignores its argument and takes the buffer under the lock, clearing it so the next
			/// frame queues a fresh update; the buffer is cleared even when the row is hidden.
			/// </summary>
			private void SetReceived( IConnection connection, byte[] unused_data)
			{
				byte[] data;
				lock( this)
				{
					data = lastReceivedData;
					lastReceivedData = null;
				}

				Item item = this;
				if( !item.Visible)
					return;

				item.GetSub( Sub.Received).Text = StringToBinary.ToString( data);
			}
			/// <summary>
			/// Runs on the UI thread: the abort message replaces the received data, then Disconnect
			/// disposes the connection and returns the row to the stopped image.
			/// </summary>
			private void ConnectionAborted( IConnection connection,string message)
			{
				Item item = this;
				if( !item.Visible)
					return;

				item.GetSub( Sub.Received).Text = message;
				item.Disconnect();
			}

			private void SetOutputData( string data)
			{
				if( !Visible)
					return;

				GetSub( Sub.Transmit).Text = data;
			}

			/// <summary>
			/// A node's settings change reaches the control as a BitStrobe modification through
			/// RaiseModifiedEvent directly, so the child rows are not rebuilt.
			/// </summary>
			private void Settings_ModifiedEvent(object sender, IOConnectionSettings.BitStrobeNodeSettings.ModifiedEventArgs args)
			{
				RaiseModifiedEvent( new IOConnectionSettings.ModifiedEventArgs( IOConnectionSettings.Modified.BitStrobe));
			}
		}
		private void Application_Idle(object sender, EventArgs e)
		{
			UpdateProperties();
		}
		/// <summary>
		/// Runs at most once per request: the flag is cleared before the focus check, so a request
		/// made while unfocused is dropped rather than retried. Both top-level and child rows
		/// contribute property objects, and the editor is left as it is when none are found.
		/// </summary>
		private void UpdateProperties()
		{
			if( !updateProperties)
				return;
			updateProperties = false;

			if( !Focused)	// Don't update properties unless the control has the focus
				return;

			if( SelectedItems.Count < 1)
				return;
			List<CanPropertyBag> properties = new List<CanPropertyBag>();
			foreach( TreeListViewItem treeItem in SelectedItems)
			{
				Item item = treeItem as Item;
				if( item != null)
				{
					properties.Add( item.Settings.Property);
					continue;
				}
				BitStrobeItem bitStrobeItem = treeItem as BitStrobeItem;
				if( bitStrobeItem != null)
				{
					properties.Add( bitStrobeItem.Settings.Property);
				}
			}
			if( properties.Count <= 0)
				return;
			CommonWindows.Instance.PropertyEditor.SelectProperties( properties.ToArray());
		}

		/// <summary>
		/// Adds a default row and selects it, refreshes the property editor at once instead of
		/// waiting for idle, then moves focus to the editor.
		/// </summary>
		public void OnNew(object sender, EventArgs e)
		{
			Item item = new Item();
			item.ModifiedEvent += new IOConnectionSettings.ModifiedEventHandler( newItem_ModifiedEvent);
			Items.Add( item);
			SingleSelect( item.Index);

			updateProperties = true;
			UpdateProperties();
			CommonWindows.Instance.PropertyEditor.Focus();

			Modified = true;
		}
		/// <summary>
		/// Only top-level rows are deleted; selected child rows are skipped. Each row is detached
		/// from the document's modified handler and stopped before removal.
		/// </summary>
		public void OnDelete(object sender,EventArgs e)
		{
			foreach( TreeListViewItem treeItem in SelectedItems)
			{
				Item item = treeItem as Item;
				if( item != null)
				{
					item.ModifiedEvent -= new IOConnectionSettings.ModifiedEventHandler( newItem_ModifiedEvent);
					item.Disconnect();
					item.Remove();
					Modified = true;
				}
			}
		}


		#region IDocument Members
		public event EventHandler ModifiedChanged;

		private void RaiseModifiedChanged()
		{
			if( ModifiedChanged != null)
				ModifiedChanged( this, new EventArgs());
		}

		private string fileName = string.Empty;
		public string FileName { get { return fileName; } }

		public string SaveFilter { get { return RM.GetString("saveFilter"); } }

		private bool modified;
		/// <summary>
		/// ModifiedChanged fires only when the value actually changes.
		/// </summary>
		public bool Modified
		{
			get
			{
				return modified;
			}
			set
			{
				if( modified == value)
					return;
				modified = value;
				RaiseModifiedChanged();
			}
		}

		/// <summary>
		/// Existing rows are not cleared, so loading appends. Setting XmlResolver to null stops the
		/// reader from resolving external resources. On any exception a message box is shown and
		/// false returned, while rows added before the error stay in the list.
		/// </summary>
		public bool Load( string fileName)
		{
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader( fileName);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();

				// A wrong root returns false without changing FileName or Modified.
				if( reader.Name != "dio")
					return false;

				while( reader.Read())
				{
					switch( reader.NodeType)
					{
					// Each element reached after the root is passed to IOConnectionSettings, which
					// reads its settings from the reader.
					case XmlNodeType.Element:
						Item item = new Item( new IOConnectionSettings( reader));
						item.ModifiedEvent += new IOConnectionSettings.ModifiedEventHandler( newItem_ModifiedEvent);
						Items.Add( item);
						break;
					}
				}
			}
			catch( Exception exc)
			{
				MessageBox.Show( string.Format( RM.GetString("mb.errorReadingFile"), fileName, exc.Message));
				return false;
			}
			finally
			{
				if( reader != null)
					reader.Close();
			}

			// File name and clean state are recorded only after a successful read.
			this.fileName = fileName;
			Modified = false;

			return true;
		}

		/// <summary>
		/// Writes a standalone UTF-8 document whose dio root has version 1.0, with one entry per
		/// top-level row. On failure it shows a message and returns false, leaving FileName and
		/// Modified unchanged.
		/// </summary>
		public bool Save( string fileName)
		{
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter( fileName,System.Text.Encoding.UTF8);
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument( true);

				writer.WriteStartElement( "dio");
				writer.WriteAttributeString( "version", "1.0");

				// Bit-strobe child rows live in their parent's Items, so this collection holds
				// only Item rows.
				foreach( Item item in Items)
				{
					item.Settings.Serialize( writer);
				}

				writer.WriteEndElement();

				writer.WriteEndDocument();
			}
			catch( Exception exc)
			{
				MessageBox.Show( string.Format( RM.GetString("mb.errorWritingFile"), exc.Message));
				return false;
			}
			finally
			{
				if( writer != null)
					writer.Close();
			}

			this.fileName = fileName;
			Modified = false;

			return true;
		}

		public void ShowError(int line, int column, string message)
		{
		}

		/// <summary>
		/// Save is enabled only while there are unsaved changes; the three item commands are always
		/// enabled and any other element is disabled.
		/// </summary>
		public UI.Status UpdateUI( string UIElement)
		{
			switch( UIElement)
			{
				case "&Save":
					return Modified ? UI.Status.Normal : UI.Status.Disabled;
				case "New Item":
				case "Delete Item":
				case "P&roperties":
					return UI.Status.Normal;
			}
			return UI.Status.Disabled;
		}
		#endregion

		#region IWindowPane Members
		public void EditCut()
		{
		}

		public void EditCopy()
		{
		}

		public void EditPaste()
		{
		}
		#endregion

		/// <summary>
		/// Set by selection changes, OnNew and UpdatePropertyEditor; consumed by UpdateProperties
		/// on idle.
		/// </summary>
		private bool updateProperties;
		/// <summary>
		/// Any change reported by a row marks the document modified.
		/// </summary>
		private void newItem_ModifiedEvent(object sender, IOConnectionSettings.ModifiedEventArgs args)
		{
			Modified = true;
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(IOConnectionControl));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;

		}

		#region IWindowPane Members


		public override bool Focused
		{
			get
			{
				return base.Focused;
			}
		}

		#endregion

		#region IWindowPane Members

		public void UpdatePropertyEditor()
		{
			updateProperties = true;
		}

		public DocumentType Type
		{
			get { return DocumentType.IOConnection;}
		}
		/// <summary>
		/// True when the last mouse-down was the right button; the context menu needs a right press
		/// followed by a right release.
		/// </summary>
		private bool rDown;
		#endregion

		/// <summary>
		/// Disconnects every top-level row before releasing the designer components.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				foreach( Item item in Items)
					item.Disconnect();

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Only flags the refresh; the property editor updates on the next idle tick.
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			updateProperties = true;
			base.OnSelectedIndexChanged (e);
		}	

		/// <summary>
		/// Return toggles each selected top-level row: a stopped row gets a new connection from the
		/// factory and is started, a running one is stopped. Delete removes the selected rows. Both
		/// keys report as handled, and other keys go to the base.
		/// </summary>
		protected override bool KeyPressed(Keys key)
		{
			switch( key)
			{
				case Keys.Return:
					foreach( TreeListViewItem treeItem in SelectedItems)
					{
						Item item = treeItem as Item;
						if( item == null)
							continue;
						if( item.Connection == null)
						{
							IConnection connection = ConnectionFactory.Create( canInterface, item.Settings);
							item.Connect( connection);
						}
						else
						{
							item.Disconnect();
						}
					}
					return true;
				case Keys.Delete:
					OnDelete( this, new EventArgs());
					return true;
			}
			return base.KeyPressed (key);
		}

		private Item FindItem( IConnection connection)
		{
			foreach( Item item in Items)
				if( item.Connection == connection)
					return item;
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			rDown = e.Button == MouseButtons.Right;
		}
		/// <summary>
		/// The menu needs the focused row to be selected. It offers Start if any selected top-level
		/// row is stopped and Stop if any is running, so a selection of one running and one stopped
		/// row shows both.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			bool r = rDown;
			rDown = false;
			if( e.Button == MouseButtons.Right && r)
			{
				if( FocusedItem == null || !FocusedItem.Selected)
					return;
				bool startAvailable = false;
				bool stopAvailable = false;
				foreach( TreeListViewItem treeItem in SelectedItems)
				{
					Item item = treeItem as Item;
					if( item == null)
						continue;
					if( item.Connection == null)
						startAvailable = true;
					else
						stopAvailable = true;
				}

				if( !startAvailable && !stopAvailable)
					return;
				ContextMenuStrip menu = new ContextMenuStrip();
				if( startAvailable)
				{
					ToolStripMenuItem item = new ToolStripMenuItem( RM.GetString("menu.start"));
					item.Tag = "Start";
					item.Click += new EventHandler(startItem_Click);
					menu.Items.Add( item);
				}
				if( stopAvailable)
				{
					ToolStripMenuItem item = new ToolStripMenuItem( RM.GetString("menu.stop"));
					item.Tag = "Stop";
					item.Click += new EventHandler(stopItem_Click);
					menu.Items.Add( item);
				}
				menu.Show( PointToScreen( new Point( e.X, e.Y)));
			}
		}

		/// <summary>
		/// Starts only the stopped rows in the selection; running rows are left alone.
		/// </summary>
		private void startItem_Click(object sender, EventArgs e)
		{
			foreach( TreeListViewItem treeItem in SelectedItems)
			{
				Item item = treeItem as Item;
				if( item == null)
					continue;
				if( item.Connection == null)
				{
					IConnection connection = ConnectionFactory.Create( canInterface, item.Settings);
					item.Connect( connection);
				}
			}
		}
		/// <summary>
		/// Stops only the running rows in the selection.
		/// </summary>
		private void stopItem_Click(object sender, EventArgs e)
		{
			foreach( TreeListViewItem treeItem in SelectedItems)
			{
				Item item = treeItem as Item;
				if( item == null)
					continue;
				if( item.Connection != null)
					item.Disconnect();
			}
		}

		/// <summary>
		/// Child row for one bit-strobe node: the text shows the node number and sub-item 1 the
		/// node's latest received data or a status message.
		/// </summary>
		private class BitStrobeItem : TreeListViewItem
		{
			private delegate void SetMessageDelegate( string message);
			private delegate void SetReceivedDelegate( byte[] data);

			private int node;
			private IOConnectionSettings.BitStrobeNodeSettings settings;

			public int Node
			{
				get
				{
					return node;
				}
			}
			public IOConnectionSettings.BitStrobeNodeSettings Settings
			{
				get
				{
					return settings;
				}
			}

			public BitStrobeItem( int node, IOConnectionSettings.BitStrobeNodeSettings settings) : base( "Node " + node.ToString())
			{
				this.node = node;
				this.settings = settings;
				SubItems.Add( new ListViewItem.ListViewSubItem( this, string.Empty));
			}

			private BitStrobeConnection.NodeConnection nodeConnection;

			/// <summary>
			/// Only subscribes to the node's events; the parent connection is started by
			/// Item.Connect.
			/// </summary>
			public void Connect( BitStrobeConnection.NodeConnection nodeConnection)
			{
				this.nodeConnection = nodeConnection;
				nodeConnection.ReceivedData += new DataEventHandler(nodeConnection_ReceivedData);
				nodeConnection.MessageEvent += new BitStrobeConnection.NodeConnection.MessageEventHandler(nodeConnection_MessageEvent);
			}
			/// <summary>
			/// Does nothing when no node connection is set.
			/// </summary>
			public void Disconnect()
			{
				if( nodeConnection == null)
					return;
				nodeConnection.ReceivedData -= new DataEventHandler(nodeConnection_ReceivedData);
				nodeConnection.MessageEvent -= new BitStrobeConnection.NodeConnection.MessageEventHandler(nodeConnection_MessageEvent);
				nodeConnection = null;
			}

			/// <summary>
			/// Same coalescing as the parent row, but Invoke is synchronous, so the event thread
			/// waits until the UI thread has updated the cell.
			/// </summary>
			private void nodeConnection_ReceivedData(object sender, DataEventArgs args)
			{
				lock( this)
				{
					if( lastReceivedData != null)
					{
						lastReceivedData = args.GetData();
						return;
					}
					lastReceivedData = args.GetData();
				}

				IOConnectionControl ioControl = (IOConnectionControl) ListView;
				if( ioControl == null)
					return;
				if( ioControl.InvokeRequired)
					ioControl.Invoke( new SetReceivedDelegate( SetOutpuData),new object[] { args.GetData()});
				else
					SetOutpuData( args.GetData());
			}
			private void nodeConnection_MessageEvent(object sender, BitStrobeConnection.NodeConnection.MessageEventArgs args)
			{
				IOConnectionControl ioControl = (IOConnectionControl) ListView;
				if( ioControl == null)
					return;
				if( ioControl.InvokeRequired)
					ioControl.Invoke( new SetMessageDelegate( SetMessage),new object[] { args.Message});
				else
					SetMessage( args.Message);
			}

			/// <summary>
			/// Newest node bytes waiting for display; null means no update is pending. Guarded by
			/// lock(this).
			/// </summary>
			private byte[] lastReceivedData;

			/// <summary>
			/// Shows the buffered bytes, not the argument, in sub-item 1 and clears the buffer so
			/// the next frame triggers a new update.
			/// </summary>
			private void SetOutpuData( byte[] unused_data)
			{
				byte[] data;
				lock( this)
				{
					data = lastReceivedData;
					lastReceivedData = null;
				}

				if( !Visible)
					return;

				SubItems[1].Text = StringToBinary.ToString( data);
			}
			/// <summary>
			/// Status messages share the received column and are overwritten by the next data.
			/// </summary>
			private void SetMessage( string message)
			{
				if( !Visible)
					return;

				SubItems[1].Text = message;
			}
		}
	}
}
