// Stands in for the ANTLR 2 C# runtime (antlr.runtime): the bit set of token types or
// characters the generated code tests with member().
namespace antlr.collections.impl
{
	public class BitSet
	{
		protected internal long[] dataBits;

		public BitSet(long[] bits_)
		{
			dataBits = bits_;
		}

		/// <summary>True when bit el is set; numbers beyond the set are not members.</summary>
		public virtual bool member(int el)
		{
			if (el < 0)
				return false;
			int n = el >> 6;
			if (n >= dataBits.Length)
				return false;
			return (dataBits[n] & (1L << (el & 63))) != 0;
		}
	}
}
