/*
 * Describes bit fields as runs of consecutive set bits, indexed from the most significant bit of a
 * ulong, so index 0 is bit 63. BitStrings splits a mask into such runs with Bitmask.FirstBit, and
 * Mask joins the runs back into one ulong.
 */
using System;
using System.Collections;

namespace CommBase.Protocol
{
    public class BitString
    {
        public int Start, Count;

        public BitString(int start, int count)
        {
            this.Start = start;
            this.Count = count;
        }
    }

    public class BitStrings : CollectionBase
    {
        public BitStrings(ulong mask)
        {
            int start = 0; // start index where to search for bits set.

            while (true)
            {
                int first = Bitmask.FirstBit(mask, start, true);
                if (first == -1)
                    break;

                // For mask 0xF0000000000000FF the first run starts at 0 and the next clear bit is
                // 4, giving (0,4). The search then resumes at 5 and finds 56. No clear bit
                // follows, so next becomes 64, giving (56,8).
                int next = Bitmask.FirstBit(mask, first + 1, false);
                if (next == -1)
                    next = 8 * sizeof(ulong);

                Add(new BitString(first, next - first));

                // Index next is a clear bit and can be skipped. Once next is 64, start becomes 65
                // and FirstBit returns -1.
                start = next + 1;
            }
        }


        public BitStrings(BitString bits)
        {
            this.Add(bits);
        }

        public ulong Mask
        {
            get
            {
                ulong result = 0;

                for (int i = 0; i < base.Count; i++)
                {
                    // A run reaching past index 63 throws instead of shifting beyond the ulong
                    // width.
                    if(this[i].Start + this[i].Count > 8 * sizeof(ulong))
                        throw new System.IndexOutOfRangeException();

                    for (int j = this[i].Start; j < this[i].Start + this[i].Count; j++)
                        result |= 1UL << (sizeof(ulong) * 8) - j - 1;
                }

                return result;
            }
        }


        public int Add(BitString value)
        {
            return base.List.Add(value);
        }

        public BitString this[int index]
        {
            get { return List[index] as BitString; }
        }
    }
}
