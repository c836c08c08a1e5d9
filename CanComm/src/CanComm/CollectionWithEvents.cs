using System.Collections;

namespace CanComm
{
	/// <summary>
	/// Collection base that tells listeners about inserted and removed items and about clearing.
	/// </summary>
	public abstract class CollectionWithEvents : CollectionBase
	{
		public delegate void CollectionChange(int index, object value);
		public delegate void CollectionClear();

		public event CollectionChange Inserted;
		public event CollectionChange Removed;
		public event CollectionClear Cleared;

		protected override void OnInsertComplete(int index, object value)
		{
			Inserted?.Invoke(index, value);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			Removed?.Invoke(index, value);
		}

		protected override void OnClearComplete()
		{
			Cleared?.Invoke();
		}
	}
}
