/*
 * An ArrayList of ICANBase items with a casting indexer and an element-by-element Clone.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace SysaTix.CANOpenTree
{
	[Serializable]
	public class CANBaseCollection:ArrayList
	{
		public ICANBase this[int index]
		{
			get
			{
				return (ICANBase)base[index];
			}
		}

		public override object Clone()
		{
			CANBaseCollection newCol = new CANBaseCollection();
			// Adds each element's own Clone, not the element itself.
			foreach( ICANBase com in this )
				newCol.Add(com.Clone());
			return newCol;
		}
	}
}
