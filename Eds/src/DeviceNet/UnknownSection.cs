/*
 * Holds a section the reader does not model, with its keys in the order they were added.
 */
using System;

namespace Eds.DeviceNet
{
	public class UnknownSection : AstHandle, IHaveUnknownKeys
	{
		public string Name;
		private UnknownKey[] unknownKeys = new UnknownKey[0];

		public UnknownSection(string name) { Name = name; }

		public void AddUnknownKey(UnknownKey key)
		{
			// The keys are copied into an array one slot longer, so the new key lands last.
			UnknownKey[] ukd = new UnknownKey[unknownKeys.Length + 1];
			unknownKeys.CopyTo(ukd, 0);
			ukd[ukd.Length - 1] = key;
			unknownKeys = ukd;
		}
		
		public UnknownKey[] GetUnknownKeys()
		{
			return unknownKeys;
		}

		internal void Save(EdsFormatter formatter)
		{
			formatter.Section(Name, Comment);
			foreach (UnknownKey uk in unknownKeys)
				uk.Save(formatter);
		}
	}
}
