namespace ControlsBase
{
	/// <summary>
	/// Bit view over a byte array: bit n is bit n % 8 of byte n / 8. Writes change the array.
	/// </summary>
	public class BitPool
	{
		private byte[] data;

		public BitPool(byte[] data)
		{
			this.data = data;
		}

		public bool this[int bit]
		{
			get { return (data[bit / 8] & (1 << (bit % 8))) != 0; }
			set
			{
				if (value)
					data[bit / 8] |= (byte)(1 << (bit % 8));
				else
					data[bit / 8] &= (byte)~(1 << (bit % 8));
			}
		}
	}
}
