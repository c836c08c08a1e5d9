/*
 * Supplies a property-grid view of a Symbol and an event-args type that carries a set of symbols
 * with their command tree. SymbolPropertyBag registers nine specs in three categories: misc,
 * calculation and mapping. It resolves reads and writes by comparing the requested property name
 * with the same localized resource strings. Reads copy straight from the Symbol's members, while
 * writes go through its DoSet...Command methods rather than assigning members directly.
 * SetColumnValue lets an in-place edit of the first column reuse that write path for the name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Command;
using System.Windows.Forms;
using System.Collections;
using CanComm;
using ControlsBase;
using Tools;

namespace SysaTix.CANOpenTree
{
	/// <summary>
	/// Pairs a sequence of symbols with a command tree for event handlers.
	/// </summary>
	class SymbolListEventArgs : EventArgs
	{
		public CommandTree CommandTree { get; set; }
		public IEnumerable<Symbol> SymbolList { get; set; }
		public SymbolListEventArgs( IEnumerable<Symbol> symbolList, CommandTree commandTree )
		{
			this.SymbolList = symbolList;
			this.CommandTree = commandTree;
		}
	}

	#region SymbolPropertyBag

	public class SymbolPropertyBag : CanPropertyBag
	{
		/// <summary>
		/// Symbol whose values this bag reads and edits; it is set only in the constructor.
		/// </summary>
		public Symbol Symbol { get; private set; }
		public SymbolPropertyBag( Symbol symbol )
		{
			this.Symbol = symbol;
			// Each spec gives display name, value type, category, description and default; factor
			// defaults to 1, offset and bit start to 0, bit length to 16, and the rest have none.
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.name" ), typeof( string ), RM.GetString( "properties.misc" ), RM.GetString( "properties.desc.symbolName" ), null ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "ecpb.properties.unit.name" ), typeof( string ), RM.GetString( "properties.misc" ), RM.GetString( "properties.desc.unit" ), null ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.viewMode" ), typeof( Symbol.ViewMode ), RM.GetString( "properties.misc" ), RM.GetString( "properties.desc.viewMode" ), null ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.factor" ), typeof( double ), RM.GetString( "properties.calculation" ), RM.GetString( "properties.desc.factor" ), 1 ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.offset" ), typeof( double ), RM.GetString( "properties.calculation" ), RM.GetString( "properties.desc.offset" ), 0 ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.bitStart" ), typeof( int ), RM.GetString( "properties.mapping" ), RM.GetString( "properties.desc.bitStart" ), 0 ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.bitLength" ), typeof( int ), RM.GetString( "properties.mapping" ), RM.GetString( "properties.desc.bitLength" ), 16 ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.endian" ), typeof( EndianHelpers.Endian ), RM.GetString( "properties.mapping" ), RM.GetString( "properties.desc.endian" ), null ) );
			this.Properties.Add( new PropertySpec( RM.GetString( "properties.dataType" ), typeof( EndianHelpers.DataType ), RM.GetString( "properties.mapping" ), RM.GetString( "properties.desc.dataType" ), null ) );
		}

		/// <summary>
		/// Each property is matched by its localized display text. The checks are independent ifs
		/// with no early return, so an unmatched name leaves e.Value untouched before the base
		/// call.
		/// </summary>
		protected override void OnGetValue( PropertySpecEventArgs e )
		{
			if ( e.Property.Name == RM.GetString( "properties.name" ) )
				e.Value = this.Symbol.Name;

			if ( e.Property.Name == RM.GetString( "ecpb.properties.unit.name" ) )
				e.Value = this.Symbol.Unit;

			if ( e.Property.Name == RM.GetString( "properties.factor" ) )
				e.Value = this.Symbol.Factor;

			if ( e.Property.Name == RM.GetString( "properties.offset" ) )
				e.Value = this.Symbol.Offset;

			if ( e.Property.Name == RM.GetString( "properties.bitStart" ) )
				e.Value = this.Symbol.BitStart;

			if ( e.Property.Name == RM.GetString( "properties.bitLength" ) )
				e.Value = this.Symbol.BitLength;

			if ( e.Property.Name == RM.GetString( "properties.viewMode" ) )
				e.Value = this.Symbol.Mode;

			if ( e.Property.Name == RM.GetString( "properties.endian" ) )
				e.Value = this.Symbol.Endian;

			if ( e.Property.Name == RM.GetString( "properties.dataType" ) )
				e.Value = this.Symbol.DataType;

			base.OnGetValue( e );
		}

		/// <summary>
		/// The else-if chain issues at most one command. e.Value is cast to the matching setter's
		/// type, so a value of another type throws InvalidCastException. Unmatched names only reach
		/// the base call.
		/// </summary>
		protected override void OnSetValue( PropertySpecEventArgs e )
		{
			if ( e.Property.Name == RM.GetString( "properties.name" ) )
				( (Symbol)this.Symbol ).DoSetNameCommand( (string)e.Value );
			else if ( e.Property.Name == RM.GetString( "ecpb.properties.unit.name" ) )
				( (Symbol)this.Symbol ).DoSetUnitCommand( (string)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.factor" ) )
				( (Symbol)this.Symbol ).DoSetFactorCommand( (double)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.offset" ) )
				( (Symbol)this.Symbol ).DoSetOffsetCommand( (double)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.bitStart" ) )
				( (Symbol)this.Symbol ).DoSetBitStartCommand( (int)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.bitLength" ) )
				( (Symbol)this.Symbol ).DoSetBitLengthCommand( (int)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.viewMode" ) )
				( (Symbol)this.Symbol ).DoSetModeCommand( (Symbol.ViewMode)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.endian" ) )
				( (Symbol)this.Symbol ).DoSetEndianCommand( (EndianHelpers.Endian)e.Value );
			else if ( e.Property.Name == RM.GetString( "properties.dataType" ) )
				( (Symbol)this.Symbol ).DoSetDataTypeCommand( (EndianHelpers.DataType)e.Value );

			base.OnSetValue( e );
		}

		/// <summary>
		/// Only column 0 is handled: the text is wrapped in a spec that carries the localized name,
		/// so OnSetValue takes its name branch; other columns are ignored.
		/// </summary>
		public override void SetColumnValue( int column, string text )
		{
			if ( column == 0 )
				OnSetValue( new PropertySpecEventArgs( new PropertySpec( RM.GetString( "properties.name" ), typeof( string ) ), text ) );
		}
	}

	#endregion
}
