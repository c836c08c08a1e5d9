using System;

namespace Eds.ObjDir
{
	/// <summary>
	/// One key=value line of an EDS/DCF section. For the keys a reader knows, the entry also holds
	/// the default and whether the key is required; ValueString stays null until the key is seen.
	/// </summary>
	public class KeyValue
	{
		public enum Need { Required, Optional, NotSupported }

		public string KeyName;
		/// <summary>
		/// Null while the key was not found in the file.
		/// </summary>
		public string ValueString;
		public string DefaultValue;
		public Need Needed = Need.Required;
		/// <summary>
		/// Line of the key in the file, -1 while it was not read.
		/// </summary>
		public int Line = -1;

		public KeyValue(string keyName, string defaultValue)
		{
			KeyName = keyName;
			DefaultValue = defaultValue;
		}

		public KeyValue(string keyName, string defaultValue, Need needed)
			: this(keyName, defaultValue)
		{
			Needed = needed;
		}

		public KeyValue(string keyName, string defaultValue, string valueString, int line)
			: this(keyName, defaultValue)
		{
			ValueString = valueString;
			Line = line;
		}

		/// <summary>
		/// Index of the entry named key (case ignored, as EDS keys are), -1 if there is none.
		/// </summary>
		public static int KeyIndex(KeyValue[] keyValues, string key)
		{
			return ValueIndex(keyValues, key, 0, true);
		}

		/// <summary>
		/// Index of the first entry named key at or after start, -1 if there is none.
		/// </summary>
		public static int ValueIndex(KeyValue[] keyValues, string key, int start, bool ignoreCase)
		{
			for (int i = start; i < keyValues.Length; ++i)
				if (string.Compare(keyValues[i].KeyName, key, ignoreCase) == 0)
					return i;
			return -1;
		}

		/// <summary>
		/// A new array without the entry at index.
		/// </summary>
		public static KeyValue[] RemoveAt(KeyValue[] keyValues, int index)
		{
			KeyValue[] ret = new KeyValue[keyValues.Length - 1];
			Array.Copy(keyValues, 0, ret, 0, index);
			Array.Copy(keyValues, index + 1, ret, index, keyValues.Length - index - 1);
			return ret;
		}

		public override string ToString()
		{
			return KeyName + "=" + ValueString;
		}
	}
}
