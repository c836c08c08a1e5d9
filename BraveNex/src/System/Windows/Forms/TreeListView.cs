using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Diagnostics;
using log4net;
using log4net.Config;
using System.Threading;

namespace System.Windows.Forms
{
	/// <summary>
	/// TreeListView zusammen mit TreeListViewItem erstellt eine ListView
	/// mit baumartigen Eigenschaften
	/// </summary>
	public partial class TreeListView : TreeListViewBase
	{
		#region Local Structures
    
		[StructLayout(LayoutKind.Sequential)]
		public struct PAINTSTRUCT 
		{ 
			public IntPtr hdc; 
			public int fErase; 
			public Rectangle rcPaint; 
			public int fRestore; 
			public int fIncUpdate; 
			public int Reserved1; 
			public int Reserved2; 
			public int Reserved3; 
			public int Reserved4; 
			public int Reserved5; 
			public int Reserved6; 
			public int Reserved7; 
			public int Reserved8; 
		} 

		[StructLayout( LayoutKind.Sequential )]
		protected struct SCROLLINFO 
		{ 
			public uint  cbSize; 
			public uint  fMask; 
			public int    nMin; 
			public int    nMax; 
			public uint   nPage; 
			public int    nPos; 
			public int    nTrackPos; 
		}; 

		[Flags()]
		private enum ScrollInfoMask : uint 
		{ 
			SIF_RANGE       = 0x0001, 
			SIF_PAGE        = 0x0002, 
			SIF_POS         = 0x0004, 
			SIF_DISABLENOSCROLL = 0x0008, 
			SIF_TRACKPOS    = 0x0010, 
			SIF_ALL         = (SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS), 
		} 


		#endregion
		#region dll imports
    
		/// <summary>
		/// Use PInvoke to retrieve the latest ScrollInfo for our treeview. 
		/// </summary> 
		[DllImport("user32.dll")] 
		protected static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi); 

		/// <summary>
		/// They are called everytime the ListView needs to be painted. 
		/// </summary>
		[ DllImport( "User32.dll", CharSet = CharSet.Auto ) ] 
		public static extern IntPtr BeginPaint( IntPtr hWnd, ref TreeListView.PAINTSTRUCT ps ); 

		[ DllImport( "User32.dll", CharSet = CharSet.Auto ) ] 
		public static extern bool EndPaint( IntPtr hWnd, ref TreeListView.PAINTSTRUCT ps ); 

		#endregion

		#region Memberdata
		private const int PlusMinusIndention = 20;

		private StringFormat stringFormat;
		private Pen dashedPen;
		private SolidBrush notFocusedSelectBrush;
		private SolidBrush focusedSelectBrush;
        
		private int inUpdate;
		private bool bUpdatePending;
		private System.Drawing.Bitmap backBuffer;
		private static Rectangle InvalidRect = new Rectangle( 0, 0, 0, 0 );
		private Rectangle TopItemRect = InvalidRect;
		private bool firstWasSelected;

		public int LeftIndention = 5;
		public int LevelIndention = 30;
		public bool ShowPlusMinus = true;
		public bool ShowRootLines = true;
		private Thread creatingThread = Thread.CurrentThread;
		/// <summary>
		/// Each read creates a new lock and calls BeginUpdate. The lock must be disposed, for
		/// example in a using block, or the count never returns to zero.
		/// </summary>
		public UpdateLockClass UpdateLock
		{
			get
			{
				return new UpdateLockClass( this );
			}
		}


		#endregion
		#region UpdateLock class
		public class UpdateLockClass : IDisposable
		{
			StackTrace st = new StackTrace(true);
			TreeListView tree;
			bool disposed;
			public UpdateLockClass( TreeListView tree )
			{
				this.tree = tree;
				tree.BeginUpdate();
			}
			~UpdateLockClass()
			{
			}
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			/// <summary>
			/// EndUpdate runs only through an explicit Dispose. The finalizer does nothing, so a
			/// lock that is never disposed keeps the control locked.
			/// </summary>
			protected virtual void  Dispose(bool disposing)
			{
				if( disposing )
				{
					disposed = true;
					tree.EndUpdate();
				}
			}
		}
		#endregion

		/// <summary>
		/// Konstruktor. Initialisiert die Zeichenobjekte
		/// </summary>
		public TreeListView()
		{
			SetStyle(ControlStyles.UserPaint|ControlStyles.Opaque|ControlStyles.AllPaintingInWmPaint, true);
			this.UpdateStyles();    

			stringFormat = new StringFormat( 
				StringFormatFlags.NoWrap );
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.Trimming = StringTrimming.EllipsisCharacter;

			notFocusedSelectBrush = new SolidBrush( Color.LightBlue );
			focusedSelectBrush = new SolidBrush( Color.LightSteelBlue );
			dashedPen = new Pen( Color.Green );
			dashedPen.DashStyle = DashStyle.Dot;
		}

		/// <summary>
		/// Erhöht den Lockzähler. Bei der ersten Aufforderung wird das Neuzeichnen
		/// gesperrt
		/// </summary>
		public void BeginUpdate()
		{
			// Only the step from 0 to 1 locks the base control. Nested calls just raise the count,
			// so every BeginUpdate needs exactly one EndUpdate.
			if( inUpdate++ == 0 )
			{
				this.Invalidate();
				base.BeginUpdate();
			}
		}

		/// <summary>
		/// Erniedrigt den Lockzähler. Bei der letztenm Aufforderung wird das
		/// Neuzeichnen wieder zugelassen, und wenn Änderungen aufgelaufen sind wird
		/// die Methode Invalidate() aufgerufen.
		/// </summary>
		public void EndUpdate()
		{
			// There is no guard against going below zero. An extra EndUpdate leaves inUpdate
			// negative, and after that painting is never suppressed.
			inUpdate--;
			if( inUpdate == 0 && bUpdatePending )
				this.Invalidate();
			if( inUpdate == 0 )
				base.EndUpdate();
		}

		/// <summary>
		/// Liest die Scrollposition der zugrundeliegenden ListView aus
		/// </summary>
		/// <returns>Wieviele Pixel sind nach links / oben ausgescrollt ?</returns>
		protected int GetScrollPos()
		{
			int x = 0;

			try
			{
				SCROLLINFO si = new SCROLLINFO(); 
				si.cbSize = (uint)Marshal.SizeOf( typeof( SCROLLINFO ) ); 
				si.fMask = (uint)ScrollInfoMask.SIF_POS; 
            
				// Bar 0 is the horizontal bar, so this returns the horizontal scroll offset in
				// pixels. When the call fails or throws, 0 is returned.
				if( GetScrollInfo( Handle, 0, ref si ) )
					x = si.nPos;
			}
			catch 
			{
			} 
			return x;                
		}

		/// <summary>
		/// Die ListView soll gezeichnet werden
		/// </summary>
		/// <param name="e">ClipRegion</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// While an update lock is held, painting is only noted. EndUpdate then invalidates
			// once the count falls back to zero.
			if( inUpdate > 0 )
			{
				bUpdatePending = true;
				return;
			}

			bUpdatePending = false;
			
			if( ClientSize.Width <= 0 || ClientSize.Height <= 0 )
			{
				return;
			}

			Rectangle clipRect = e.ClipRectangle;

			// The buffer is recreated only when the client size changes. It uses premultiplied
			// ARGB, which GDI+ draws fastest.
			if( backBuffer == null || backBuffer.Size != ClientSize )
			{
				if( backBuffer != null ) 
				{
					backBuffer.Dispose();
				}
				backBuffer = new Bitmap( ClientSize.Width, ClientSize.Height, 
					System.Drawing.Imaging.PixelFormat.Format32bppPArgb );
			}
		
			Graphics g = Graphics.FromImage( backBuffer );
			SolidBrush selectbrush = 
				Focused ? focusedSelectBrush : notFocusedSelectBrush;

			try
			{

				g.SetClip( clipRect );			
			
				if( Enabled )
				{
					g.Clear( BackColor );	
				}
				else
				{
					g.Clear( SystemColors.Control );	
				}

				Pen focusPen = Pens.DarkBlue;
				int plusMinus = ShowPlusMinus ? PlusMinusIndention : 0;
			
				if( GridLines )
				{
					DrawGrid( g );	
				}

				//
				// Errechnen der Spaltenbreiten die links/rechts oder oben/unten
				// einer Spalte liegen
				// 
				int[] columnLeft = new int[Columns.Count + 1];
				columnLeft[0] = -GetScrollPos();
				for( int i=1; i < Columns.Count; i++ )
				{
					columnLeft[i] = columnLeft[i-1] + Columns[i-1].Width;
				}
				if( Columns.Count > 0 )
				{
					columnLeft[Columns.Count] = 
						columnLeft[Columns.Count-1] + 
						Columns[Columns.Count-1].Width;
				}
				
				//
				// Item Collection und in der Liste die erste angezeigte Zeile
				// auswählen
				//
				ListView.ListViewItemCollection itemCollection = VisibleItems;
				// VisibleItems holds only the rows that are currently shown, so the top row's
				// index is looked up there. If TopItem is not in that list, nothing is painted.
				int nStartIdx = itemCollection.IndexOf( TopItem );;				
			
				if( itemCollection.Count <= 0 || nStartIdx < 0 )
				{
					return;
				}
			
				//
				// Maximale Leveltiefe ist meistens weniger als der Platz den
				// wir in der Baumstruktur haben. Also reicht ein kleineres Array
				// um gezeichnete Ebenen zu verwalten.
				//
				int[] levelDrawn = new int[PlusMinusIndention];
				for( int i = 0; i < levelDrawn.Length; i++ )
				{
					levelDrawn[i] = -1;
				}

				//
				// ab der ersten angezeigten Zeile jedes Item der ListView
				// durchlaufen
				//
				TreeListViewItem item = null;
				Rectangle itemBounds;
				int row;
				// The loop stops at the first row whose top lies below the client area or below
				// the clip rectangle. Rows before that point that miss the clip are skipped, not
				// drawn.
				for( row = nStartIdx; 
					row < itemCollection.Count && 
					( itemBounds = (item = itemCollection[row] 
					as TreeListViewItem).Bounds).Top < ClientRectangle.Bottom && 
					itemBounds.Top < clipRect.Bottom; row++ )
				{
					//
					// schauen ob der Zeileninhalt irgendwie im Clipbereich liegt
					//
					if( clipRect.IntersectsWith( itemBounds ) == false )
					{
						continue;
					}

					// 
					// Zielposition der ersten Spalte ermitteln und dann
					// das Icon zeichen
					//
					int x= columnLeft[0] + LeftIndention + item.Level * LevelIndention;
					int unboundgLeft = x + plusMinus;

					Image icon = item.Icon;
					if( icon != null )
					{
						item.DrawItemIcon( g, icon, unboundgLeft, itemBounds.Top );
						unboundgLeft += icon.Width + 1;
					}

					// 
					// InhaltsClipRechteck der ersten Spalte ermitteln
					//
					Rectangle rect = 
						new Rectangle( unboundgLeft, itemBounds.Top, 
						itemBounds.Width - unboundgLeft, itemBounds.Height );

					if( ShowPlusMinus )
					{
						int lineTop = rect.Top;
						int lineBottom = rect.Bottom;
						// This is the first item painted on this level. If no higher level has
						// drawn anything either, the line starts at the top edge of the control,
						// because its parent has scrolled out of view.
						if( levelDrawn[item.Level] == -1 )
						{
							bool somethingDrawn = false;
							//
							// Was auf ebenen darüber schon gezeichnet ?
							// 
							for( int j = item.Level - 1; j >= 0; j-- )
							{
								if( levelDrawn[j] != -1 )
								{
									somethingDrawn = true; 
								}
							}
							if( somethingDrawn == false )
							{
								lineTop = 0;
							}
						}
						else if( row > 0 
							&& (itemCollection[row-1] as TreeListViewItem).Level 
							> item.Level 
							&& levelDrawn[item.Level] < row-1 )
						{
							lineTop = itemCollection[levelDrawn[item.Level]].Bounds.Top 
								+ rect.Height / 2;
						}

						// This is the last row, or the next row is on another level. The line
						// stops at the horizontal stub at mid-height, and the row is recorded so
						// later rows and the tail pass know where this level's line ended.
						if( row >= itemCollection.Count - 1
							|| ( itemCollection[row+1] as TreeListViewItem).Level 
							!= item.Level )
						{
							lineBottom = rect.Top + rect.Height / 2;
							levelDrawn[item.Level] = row;
						}

						if( ShowRootLines || item.Level > 0 )
						{
							// x + 10 is the middle of the 20-pixel plus/minus column. The
							// horizontal stub runs from there to x + PlusMinusIndention.
							g.DrawLine( dashedPen, 
								x + 10, lineTop,
								x + 10, lineBottom );						

							g.DrawLine( dashedPen, x + 10, rect.Top + rect.Height / 2, 
								x + PlusMinusIndention, rect.Top + rect.Height / 2 );
						}
					}

					// 
					// Item Icon, Item Selected, Item Focused prüfen und dann
					// auch anders zeichnen
					//
					bool itemSelected, itemFocused;
					IsSelected( item, out itemSelected, out itemFocused );

					if( itemSelected )
					{
						// Selection is painted only while the control has focus, or when
						// HideSelection is false.
						if( Focused || !HideSelection )
							g.FillRectangle( selectbrush, rect );
					}

					if( itemFocused )
					{
						if( Focused )
						{
							g.DrawRectangle( focusPen, rect.X, rect.Y,
								rect.Width - 1, rect.Height - 1 );
						}
					}

					// 
					// Die Zeile wird zeilenweise gezeichnet
					// Das Item liefert uns den Text, welchen Font und welchen
					// Brush wir dafür brauchen.
					//
					using( SolidBrush g1setBrush = 
							   new SolidBrush( item.ForeColor ) )
					{
						Font g1setFont;
						string itemText = 
							GetItemText( item, 0, out g1setFont );

						g.DrawString( itemText, g1setFont, g1setBrush, 
							GetTextRect( item, 0, columnLeft, itemBounds, icon ), 
							stringFormat );

						for( int j = 1; j < Columns.Count; j++ )
						{
							itemText = GetItemText( item, j, out g1setFont );

							// Empty sub-item texts are skipped. Column 0 is always drawn, even
							// when its text is empty.
							if( itemText != String.Empty )
								g.DrawString( itemText, g1setFont, g1setBrush, 
									GetTextRect( item, j, columnLeft, itemBounds, icon ), 
									stringFormat );
						}
					}
				}

				if( row <= 0 )
				{
					// entweder kein Item oder die erste Zeile schon angezeigt
					return;
				}

				// die letzte Zeile ist angezeigt, das wird der Vorgänger!
				TreeListViewItem lastItem = 
					itemCollection[row-1] as TreeListViewItem;

				//
				// falls noch eine Zeile unter den angezeigten existiert
				// (sie wird nichtgezeichnet) und mindestens eine Zeile 
				// gezeichnet wurde, ermitteln wir die letzte
				// Zeile und alle Ebenen darüber, wo noch Wurzellinien gezeichnet
				// werden und zeichnen sie nach ggf. unten aus der Clip-Region
				// hinaus.
				//
				if( row-1 < itemCollection.Count - 1 && item != null )
				{
					int level;
					for( level = lastItem.Level - 1; 
						 level >= (ShowRootLines ? 0 : 1); level-- )
					{
						// Walk up one ancestor per level. lastItem then sits on the level the loop
						// is drawing.
						lastItem = lastItem.Parent;

						TreeListViewItemCollection container;
						if( lastItem.Parent != null )
						{
							container = lastItem.Container;
						}
						else
						{
							container = this.Items;	
						}

						int top;
						if( levelDrawn[level] == -1 )
						{
							if( container.Count - 1 == 
								container.GetIndexOf( lastItem ) )
							{
								continue;
							}
							top = 0;
						} 
						else 
						{
							TreeListViewItem itemDrawn = 
								itemCollection[ levelDrawn[level] ] as TreeListViewItem;
							if( container.Count - 1 == 
								container.GetIndexOf( itemDrawn ) )
							{
								continue;
							}
						
							// The line resumes from the middle of the item that last drew on this
							// level, so the segments join without a gap.
							top = itemDrawn.Bounds.Top 
								+ itemDrawn.Bounds.Height/2;
						}

						int left= 
							columnLeft[0] + LeftIndention 
							+ level * LevelIndention;

						g.DrawLine( dashedPen, 
							left + 10, top, 
							left + 10, ClientRectangle.Bottom );
					}
				}

				// The plus/minus boxes are drawn in a separate second pass so that they lie on top
				// of the dotted lines. This pass ignores the clip rectangle and covers every row
				// down to the bottom edge.
				if( ShowPlusMinus )
				{
					//
					// zeichnen der die Wurzelknoten ausklappenden +/- Symbole
					//
					for( int i = nStartIdx; 
						i < itemCollection.Count && 
						( itemBounds = (item = itemCollection[i] 
						as TreeListViewItem).Bounds).Top 
						< ClientRectangle.Bottom ; i++ )
					{
						if( item.DrawPlus )
						{
							int left= columnLeft[0] + LeftIndention 
								+ item.Level * LevelIndention;
						
							// The box is 8x8 pixels, centred on the line column at x + 10, one
							// pixel above the middle of the row. The vertical stroke that turns
							// the minus into a plus is drawn only while the item is collapsed.
							Point testPt = 
								new Point( left + 10, 
								itemBounds.Top + itemBounds.Height/2 - 1 );
							Rectangle r = 
								new Rectangle( testPt.X - 4, testPt.Y - 4, 8, 8 );

							g.FillRectangle( Brushes.White, r);						
							g.DrawRectangle( Pens.Black, r);

							g.DrawLine( Pens.Black, testPt.X - 2, 
								testPt.Y, testPt.X + 2, testPt.Y );

							if( !item.IsExpanded )
								g.DrawLine( Pens.Black, testPt.X, testPt.Y - 2, 
									testPt.X, testPt.Y + 2 );
						}
					}
				}
			}
			catch( Exception ex )
			{
				ILog log = LogManager.GetLogger( GetType() );
				log.Error( "Fehler beim Zeichnen des Trees", ex );
				// The error is logged and rethrown. The finally block still copies the partly
				// drawn buffer to the screen.
				throw;
			}
			finally
			{
				// The whole buffer is copied in every case, including the early returns. Areas
				// outside the clip keep the content left there by earlier paints.
				g.Dispose();
				e.Graphics.DrawImageUnscaled( backBuffer, 0, 0 );
				base.OnPaint(e);
			}
		}

		/// <summary>
		/// Überladbare Methode die für das Zeichen-Item ermittelt, ob es selektiert
		/// und / oder fokussiert ist
		/// </summary>
		/// <param name="item">Zu prüfendes Item</param>
		/// <param name="itemSelected">ist das Item selektiert ?</param>
		/// <param name="itemFocused">ist das Item fokussiert ?</param>
		protected virtual void IsSelected( TreeListViewItem item, out bool itemSelected, out bool itemFocused )
		{
			itemSelected = item.Selected;
			itemFocused = item.Focused;
		}

		/// <summary>
		/// Überladbare Methode um für das Zeichen-Item Text und Font gemäß
		/// der Spalte zu ermitteln. Die Methode ist für jede zu zeichnende Spalte
		/// aufzurufen.
		/// </summary>
		/// <param name="item">Zu zeichendes Item</param>
		/// <param name="column">SpaltenIndex</param>
		/// <param name="font">Schrift für die Spalte</param>
		/// <returns></returns>
		protected virtual string GetItemText( TreeListViewItem item, 
			int column, out Font font )
		{
			font = item.Font;

			if( column == 0 )
			{
				return item.Text;
			}

			if( column >= item.SubItems.Count )
			{
				return String.Empty;
			}

			ListViewItem.ListViewSubItem viewSubitem = item.SubItems[column];

			if( !item.UseItemStyleForSubItems )
			{
				font = viewSubitem.Font;
			}

			return viewSubitem.Text;
		}
		
		/// <summary>
		/// zeichnet das Raster soweit es sichtbar ist in hellem grau
		/// </summary>
		private void DrawGrid( Graphics g )
		{
			Pen gridPen = Pens.LightGray;

			Rectangle r;

			if( TopItem != null )
			{
			    r = TopItem.Bounds;
			}
			else if( TopItemRect == InvalidRect )
			{
				// With no rows, a temporary item is added and removed once to learn the row
				// height. The result is cached in TopItemRect.
				TreeListViewItem tempItem = new TreeListViewItem( "" );
				this.Items.Add( tempItem );
				TopItemRect = tempItem.Bounds;
				this.Items.Remove( tempItem );

				r = TopItemRect;
			}
			else
			{
				r = TopItemRect;
			}

			for( int top = r.Top-1; 
				 top < ClientRectangle.Bottom; 
				 top += r.Height > 0 ? r.Height : 1 )
			{
				g.DrawLine( gridPen, 
							ClientRectangle.Left, top, 
							ClientRectangle.Right, top ); 
			}


			int left = - GetScrollPos() - 1;
			for( int i = 0; i < Columns.Count; i++ )
			{
				left += Columns[i].Width;
				g.DrawLine( gridPen, 
							left, ClientRectangle.Top, 
							left, ClientRectangle.Bottom ); 
			}
		}

		/// <summary>
		/// liefert den Bereich über den der Zeileninhalt gezeichnet werden soll
		/// </summary>
		/// <param name="subindex">0 ist die erste Spalte</param>
		/// <returns></returns>
		public Rectangle GetTextRect( TreeListViewItem item, int subindex )
		{
			int[] columnLeft = new int[Columns.Count + 1];
			columnLeft[0] = 0;

			columnLeft[0] = - GetScrollPos();
			for( int i = 1; i < Columns.Count; i++ )
			{
				columnLeft[i] = columnLeft[i-1] + Columns[i-1].Width;
			}
			// This assumes at least one column. With no columns, the index -1 throws.
			columnLeft[Columns.Count] = columnLeft[Columns.Count-1] + 
				Columns[Columns.Count-1].Width;

			return GetTextRect( item, subindex, columnLeft );            
		}

		/// <summary>
		/// liefert den Bereich über den der Zeileninhalt gezeichnet werden soll
		/// </summary>
		/// <param name="subindex">0 ist die erste Spalte</param>
		/// <returns></returns>
		private Rectangle GetTextRect( TreeListViewItem item, int subindex,
			int[] columnLeft )
		{
			return GetTextRect( item, subindex, columnLeft, item.Bounds, item.Icon );            
		}

		/// <summary>
		/// liefert den Bereich über den der Zeileninhalt gezeichnet werden soll
		/// </summary>
		/// <param name="subindex">0 ist die erste Spalte</param>
		/// <returns></returns>
		private Rectangle GetTextRect( TreeListViewItem item, int subindex,
			int[] columnLeft, Rectangle itemBounds, Image itemIcon )
		{
			if( subindex == 0 )
			{
				int left = columnLeft[0] + LeftIndention + item.Level * LevelIndention;
				left += ShowPlusMinus ? PlusMinusIndention : 0; 
				left += itemIcon != null ? itemIcon.Width + 1 : 0;

				return new Rectangle( 
					left, itemBounds.Top,
					columnLeft[1] - left - 1, 
					itemBounds.Height - 1 );
			}
			else
			{
				return new Rectangle( columnLeft[subindex], itemBounds.Top,
					columnLeft[subindex+1] - columnLeft[subindex] - 1, 
					itemBounds.Height - 1 );
			}
		}

		/// <summary>
		/// Item hat sich im Selektionszustand geändert
		/// </summary>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			ListView.ListViewItemCollection itemCollection = this.VisibleItems;

			// Only the first visible row is repainted here, when its selection changed.
			if( itemCollection.Count > 0 && 
				firstWasSelected != itemCollection[0].Selected )
			{
				this.Invalidate( itemCollection[0].Bounds );

				firstWasSelected = itemCollection[0].Selected;
			}

			base.OnSelectedIndexChanged( e );
		}

		/// <summary>
		/// unterdrückt die Windows Nachricht zum Löschen des Hintergrunds
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// The message number compared against is PlusMinusIndention, which is 20. Messages
			// with that number sent to this window are dropped.
			if( m.HWnd == this.Handle && m.Msg == PlusMinusIndention )
			{
				return;
			}

			base.WndProc (ref m);
		}

		/// <summary>
		/// liefert den Bereich den das Item zum Einklappen der Unterknotens
		/// überdeckt
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		protected Rectangle GetPlusMinusRect( TreeListViewItem item )
		{
			// This is the 20-pixel column left of the icon. Clicks anywhere inside it across the
			// full row height count as a hit on the plus/minus.
			return new Rectangle( 
				- GetScrollPos() + LeftIndention + 
				item.Level * LevelIndention, 
				item.Bounds.Top, 
				PlusMinusIndention,
				item.Bounds.Height );
		}

		/// <summary>
		/// Maustaste wurde in der TreeListView gedrückt.
		/// falls es auf einem 'Plus' lag wird der Knoten {aus/ein}geklappt
		/// </summary>
		/// <param name="pt">Liegt der Mausklick in einem + ?</param>
		/// <returns></returns>
		protected override bool OnLButtonDown( Point pt )
		{
			if( !ShowPlusMinus )
			{
				return false;
			}

			//
			// Prüfen ob in der ListView eine Zeile getroffen wurde
			//
			int itemIndex = ItemHit( pt );
			if( itemIndex == -1 )
			{
				return false;
			}
			TreeListViewItem item = 
				VisibleItems[itemIndex] as TreeListViewItem;
			
			//
			// esstment prüfen ob Item Children hat und
			// das + im Rechteck lag
			//
			if( item.DrawPlus == false )
			{
				return false;
			}

			if( !GetPlusMinusRect( item ).Contains( pt ) )
			{
				return false;
			}

			// echt gedrückt, Informationen an Item weiterleiten
			BeginUpdate();

			Focus();

			if( item.IsExpanded )
			{
				item.Collapse();
			}
			else
			{
				item.Expand();
			}

			EndUpdate();

			return true;
		}


		/// <summary>
		/// Dialog wird zerstört : vor der Freigabe der Zeichenobjekte muss der
		/// dispose der Basisklasse gerufen werden.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				dashedPen.Dispose();
				focusedSelectBrush.Dispose();
				notFocusedSelectBrush.Dispose();
			}

			base.Dispose( disposing );
		}

		public class VisualQue
		{
			/// <summary>
			/// Erase means no marker. -1 means a marker above the first row. Any other value means
			/// a marker under that row.
			/// </summary>
			public static int Erase = -2;
			private int nLastQue = Erase;
			TreeListView tree;

			public VisualQue( TreeListView p_tree )
			{	
				tree = p_tree;
			}

			public void Draw( int nItem )
			{
				// The previous marker is removed by invalidating a strip around its old position
				// before the new one is drawn.
				if( nLastQue != Erase && nLastQue != nItem )
				{
					int nTop = nLastQue == -1 ? 
						tree.GetItemRect( 0 ).Bottom - tree.GetItemRect( 0 ).Height :
						tree.GetItemRect( nLastQue ).Bottom;
					Rectangle rect = new Rectangle( 0, nTop - 1, tree.Bounds.Width, nTop + 1 );
					tree.Invalidate( rect );
				}

				if( nItem != Erase )
				{
					int top = nItem == -1 ? tree.GetItemRect( 0 ).Bottom -
							tree.GetItemRect( 0 ).Height : tree.GetItemRect( nItem ).Bottom;
					using( Pen p = new Pen( SystemColors.ActiveCaption, 3.0f ))
					{
						// The marker is drawn directly onto the window, not into the buffer, so
						// the next paint of that area removes it.
						using( Graphics g = Graphics.FromHwnd(tree.Handle) )
							g.DrawLine( p, 
								0, top, tree.Bounds.Width, top  );
					}
				}
				nLastQue = nItem;
			}
		}
	}
}
