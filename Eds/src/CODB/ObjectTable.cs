/*
 * Hashtable keyed by UInt16 object ID; Add overwrites an existing key instead of throwing.
 */
using System;
using System.Collections;


namespace Eds.CODB
{
	public class ObjectTable : Hashtable 
	{
		public new ObjectEntry this [ UInt16 objectID ] { get { return (ObjectEntry)base[objectID]; } }

		public void Add(UInt16 objectID, ObjectEntry objectEntry) {
			base[objectID] = objectEntry;
		}
	}
}
