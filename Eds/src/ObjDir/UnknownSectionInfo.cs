using System;

using Command;

namespace Eds.ObjDir
{
	/// <summary>
	/// Summary description for UnknownSectionInfo.
	/// </summary>
	public class UnknownSectionInfo: ObjDirInfo, IUnknownKeyValues, ICloneable
	{
		public string Name = string.Empty;
		public string Comment = string.Empty;
		private KeyValue[] unknownKeyValues = null;

		public UnknownSectionInfo()
		{}

		public void SetUnknownKeyValues(KeyValue[] unknownKeyValues)
		{
			// The array is stored as given, not copied, so later changes by the caller show
			// through.
			this.unknownKeyValues = unknownKeyValues;
		}

		public KeyValue[] UnknownKeyValues
		{
			get { return unknownKeyValues; }
		}

		public object Clone()
		{
			UnknownSectionInfo clone = new UnknownSectionInfo();
			clone.Name = Name;
			clone.Comment = Comment;
			// Stays null when no key values were ever set; the array is copied
			// but the KeyValue elements in it are shared with the original.
			if (unknownKeyValues != null)
				clone.unknownKeyValues = (KeyValue[])unknownKeyValues.Clone();

			return clone;
		}
	}

	public class UnknownSectionInfoCollection : ObjDirInfoCollection
	{
		public UnknownSectionInfo this[int index]
		{
			get { return (UnknownSectionInfo)base[index]; }
		}
	}
}
