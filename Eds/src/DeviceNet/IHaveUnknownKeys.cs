namespace Eds.DeviceNet
{
	/// <summary>
	/// This interface require the node to be able to receive a list of unknown key=values and to return a list.
	/// </summary>
	public interface IHaveUnknownKeys
	{
		/// <summary>
		/// Keeps key=value pairs the reader did not recognise so they can be returned later.
		/// </summary>
		void AddUnknownKey(UnknownKey key);
		UnknownKey[] GetUnknownKeys();
	}
}
