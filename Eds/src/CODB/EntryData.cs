/*
 * Turns one row of split text columns into an immutable record that describes an object or a
 * subindex entry. It checks the identifying columns and throws EntryDataException when one is
 * invalid. Column positions follow the Sub enum. ObjectEntryData and SubindexEntry wrap this
 * record and check whether the subindex column was filled. All values are read once in the
 * constructor and never change afterwards.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Eds.ObjDir;


namespace Eds.CODB
{
	public class EntryData : ICloneable
	{
		public class EntryDataException : Exception { public EntryDataException(string message):base(message) {} }

		public enum Require { Mandatory, Optional, Conditional, Count };
		/// <summary>
		/// Sub values double as column positions in the parts array; the UNKNOWN members only keep
		/// the numbering aligned across columns the constructor skips.
		/// </summary>
		public enum Sub : int {
			ObjectID,
			Subindex,
			ParameterName,
			Required,
			UNKNOWN0,
			ObjectType,
			UNKNOWN1,
			DataType,
			UNKNOWN2,
			DefaultAccess,
			AllowedAccess,
			UNKNOWN3,
			UNKNOWN4,
			UNKNOWN5,
			UNKNOWN6,
			LowLimit,
			LowLimitRange,
			HighLimit,
			HighLimitRange,
			DefaultValue,
			DefaultValueRange,
			UNKNOWN7,
			Mappable,
			Condition
		};

		public readonly UInt16 ObjectID;
		/// <summary>
		/// 0xFF marks a row with no subindex, which is how object rows are told apart from subindex
		/// rows.
		/// </summary>
		public const byte InvalidSubindexID = 0xFF;
		public readonly byte SubindexID = InvalidSubindexID;
		public readonly string ParameterName;
		public readonly Require Required;
		public readonly ObjectInfoBase.Type ObjectType;
		public readonly UInt16 DataType;
		public readonly ObjectInfoBase.Access DefaultAccess = ObjectInfoBase.Access.RW;
		public readonly string AllowedAccess;
		public readonly string LowLimit;
		public readonly string LowLimitRange;
		public readonly string HighLimit;
		public readonly string HighLimitRange;
		public readonly string DefaultValue;
		public readonly string DefaultValueRange;
		public readonly string Mappable;
		public readonly string Condition;

		/// <summary>
		/// parts must hold at least 23 columns, because columns 15 to 22 are read without a length
		/// check; the condition column is read only when it is present.
		/// </summary>
		public EntryData (string[] parts)
		{
			// Object ID
			try {
				// Parsed as hexadecimal, so "1018" gives 0x1018 (4120); any parse failure becomes
				// EntryDataException.
				ObjectID		= Convert.ToUInt16 (parts[0], 16);
			} catch (Exception) {
				throw new EntryDataException (RM.GetString ("err.invalidObjectID"));
			}

			// Subindex
			try {
				// An empty column keeps SubindexID at InvalidSubindexID.
				if (parts[1] != string.Empty)
					SubindexID		= Convert.ToByte (parts[1], 16);
			} catch (Exception) {
				throw new EntryDataException (RM.GetString ("err.invalidSubindex"));
			}

			// Parameter name
			if (parts[2] == string.Empty)
				throw new EntryDataException (RM.GetString ("err.parameterNameIsEmpty"));
			else
				ParameterName	= parts[2];

			// Required
			switch (parts[3]) {
				case "mandatory":	Required = Require.Mandatory;	break;
				case "optional":	Required = Require.Optional;	break;
				case "conditional":
					Required = Require.Conditional;
					// Length-1 >= 23 means at least 24 columns; otherwise Condition stays null.
					if (parts.Length-1 >= (int)Sub.Condition)
						// optional
						Condition = parts[(int)Sub.Condition];
					break;
				default:
					throw new EntryDataException (RM.GetString ("err.mandatory/optionalExpected") );
			}

			// Object type
			switch (parts[5]) {
				case "NULL":		ObjectType = ObjectInfoBase.Type.NULL;		break;
				case "DOMAIN": 		ObjectType = ObjectInfoBase.Type.DOMAIN;	break;
				case "DEFTYPE":		ObjectType = ObjectInfoBase.Type.DEFTYPE;	break;
				case "DEFSTRUCT":	ObjectType = ObjectInfoBase.Type.DEFSTRUCT;	break;
				case "VAR":			ObjectType = ObjectInfoBase.Type.VAR;		break;
				case "ARRAY":		ObjectType = ObjectInfoBase.Type.ARRAY;		break;
				case "RECORD":		ObjectType = ObjectInfoBase.Type.RECORD;	break;
				default:
					throw new EntryDataException ( RM.GetString("err.invalidObjectType") );
			}

			// Data type
			try {
				// Matching ignores case; an empty or unrecognised name leaves DataType at 0
				// without raising an error.
				if (parts[7] != string.Empty)
					DataType = (UInt16)Enum.Parse(typeof (ObjectInfoBase.DataTypes), parts[7], true);
			} catch (Exception ) {
			}

			// Access types
			try {
				// An empty column keeps the RW default, while a non-empty unrecognised value is
				// rejected.
				if (parts[9] != string.Empty)
					DefaultAccess	= (ObjectInfoBase.Access)Enum.Parse(typeof (ObjectInfoBase.Access), parts[9], true);
			} catch (Exception ) {
				throw new EntryDataException ( RM.GetString("err.invalidAccessType") );
			}

			LowLimit			= parts[15];
			LowLimitRange		= parts[16];
			HighLimit			= parts[17];
			HighLimitRange		= parts[18];
			DefaultValue		= parts[19];
			DefaultValueRange	= parts[20];
			Mappable			= parts[22];
		}

		#region ICloneable Members

		// Private because we can't create one without assigning one of the readonly fields.
		EntryData () { }

		/// <summary>
		/// A shallow copy suffices because every field is readonly, so the copy and the original
		/// never affect each other.
		/// </summary>
		public object Clone ()
		{
			return MemberwiseClone ();
		}

		#endregion
	}
}
