using System;
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// Mono's list view paints its rows in a child window of its own, so what OnPaint draws is
	/// covered there. On Mono the rows are drawn owner-draw instead, with the same layout:
	/// indentation per level, plus/minus box, icon, then the column texts.
	/// </summary>
	public partial class TreeListView
	{
		private static readonly bool onMono = Type.GetType( "Mono.Runtime" ) != null;

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			if( onMono )
			{
				OwnerDraw = true;
				// Mono hits a row only on its unindented text; the whole row hits, as the rows are drawn here.
				FullRowSelect = true;
			}
		}

		protected override void OnDrawColumnHeader( DrawListViewColumnHeaderEventArgs e )
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader( e );
		}

		protected override void OnDrawItem( DrawListViewItemEventArgs e )
		{
			// In details view the cells are drawn one by one in OnDrawSubItem.
			e.DrawDefault = View != View.Details;
			base.OnDrawItem( e );
		}

		protected override void OnDrawSubItem( DrawListViewSubItemEventArgs e )
		{
			TreeListViewItem item = e.Item as TreeListViewItem;
			if( item == null )
			{
				e.DrawDefault = true;
				return;
			}
			Graphics g = e.Graphics;
			Rectangle bounds = e.Bounds;
			using( SolidBrush back = new SolidBrush( Enabled ? BackColor : SystemColors.Control ) )
				g.FillRectangle( back, bounds );

			int left = bounds.Left;
			if( e.ColumnIndex == 0 )
			{
				int x = bounds.Left + LeftIndention + item.Level * LevelIndention;
				if( ShowPlusMinus )
				{
					if( item.DrawPlus )
					{
						Point center = new Point( x + 10, bounds.Top + bounds.Height / 2 - 1 );
						Rectangle box = new Rectangle( center.X - 4, center.Y - 4, 8, 8 );
						g.FillRectangle( Brushes.White, box );
						g.DrawRectangle( Pens.Black, box );
						g.DrawLine( Pens.Black, center.X - 2, center.Y, center.X + 2, center.Y );
						if( !item.IsExpanded )
							g.DrawLine( Pens.Black, center.X, center.Y - 2, center.X, center.Y + 2 );
					}
					x += PlusMinusIndention;
				}
				Image icon = item.Icon;
				if( icon != null )
				{
					item.DrawItemIcon( g, icon, x, bounds.Top );
					x += icon.Width + 1;
				}
				left = x;
			}
			Rectangle rect = new Rectangle( left, bounds.Top, Math.Max( 0, bounds.Right - left - 1 ), bounds.Height - 1 );

			bool itemSelected, itemFocused;
			IsSelected( item, out itemSelected, out itemFocused );
			if( itemSelected && ( Focused || !HideSelection ) )
				g.FillRectangle( Focused ? focusedSelectBrush : notFocusedSelectBrush, rect );
			if( itemFocused && Focused && e.ColumnIndex == 0 )
				g.DrawRectangle( Pens.DarkBlue, rect.X, rect.Y, rect.Width - 1, rect.Height );

			Font font;
			string text = GetItemText( item, e.ColumnIndex, out font );
			using( SolidBrush textBrush = new SolidBrush( item.ForeColor ) )
				g.DrawString( text, font, textBrush, rect, stringFormat );
		}
	}
}
