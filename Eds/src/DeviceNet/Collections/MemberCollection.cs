/*
 * Typed list of AssemNode.Member items that also totals the members' byte sizes and moves one
 * member a single position up or down.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Eds.DeviceNet;

namespace Eds.DeviceNet.Collections
{
    public class MemberCollection : CollectionWithEvents
    {
        public int Add(AssemNode.Member value) 
        {            
            return List.Add(value);
        }

		public void Remove (AssemNode.Member value)
		{
			List.Remove(value);
		}

		public void Insert(int index, AssemNode.Member value)
        {
            List.Insert(index, value);
        }

        public bool Contains(AssemNode.Member value)
        {
            return List.Contains(value);
        }

        public AssemNode.Member this[int index] 
		{
            get 
			{
                return List[index] as AssemNode.Member;
            }
        }

		/// <summary>
		/// Adds size.Value for members whose size is Valid and counts invalid sizes as zero. The
		/// ushort total wraps past 65535 in the default unchecked context.
		/// </summary>
		public ushort Size
		{
			get 
			{
				ushort size=0;

				foreach (AssemNode.Member member in List)
					if (member.size.Valid)
						size+=member.size.Value;

				return size;
			}
		}

		/// <summary>
		/// When updn is true the member moves toward index 0, otherwise toward the end. Only the
		/// first item that Equals member is considered, and the method returns false when that item
		/// is absent or already at the end it would move past.
		/// </summary>
		public bool Move(AssemNode.Member member, bool updn)
		{
			for (int i=0; i<List.Count; i++)
			{
				AssemNode.Member mem=(AssemNode.Member)List[i];
				if (!mem.Equals(member)) continue;

				if (updn)
				{
					if (i>0)
					{
						// Moving b up in [a,b,c] removes index 1, giving [a,c], then inserts at 0,
						// giving [b,a,c].
						List.RemoveAt(i);
						List.Insert(i-1, mem);
						return true;
					}
				}
				else
				{
					if (i<List.Count-1)
					{
						List.RemoveAt(i);
						List.Insert(i+1, mem);
						return true;
					}
				}

				return false;
			}

			return false;
		}
	}
}
