/*
 * Represents a DeviceNet path as an ordered list of segments, built from typed segment objects or
 * parsed from raw bytes, and turned back into bytes or readable text. The byte-array constructor
 * walks the input once. Each 8-bit logical class, instance, attribute or service header and the
 * byte after it become a typed segment, and any other byte becomes a one-byte UnknownSegment. The
 * implicit byte[] conversion joins every segment's Data in insertion order. Equality and hashing
 * both use that flattened byte sequence, so paths built differently compare equal when their bytes
 * match.
 */
using System;
using System.Collections;

namespace Eds.DeviceNet
{	
	public class EPath
	{
		/// <summary>
		/// Holds ISegment objects in insertion order, which is also the order of bytes produced by
		/// the byte[] conversion.
		/// </summary>
		private ArrayList segments = new ArrayList();
		public EPath()
		{
		}

		/// <summary>
		/// Each header byte carries the segment type in its top three bits, the logical type in
		/// bits 2 to 4 and the format in the low two bits; for example 0x24 gives type
		/// (0x24&gt;&gt;5)&amp;7 = 1 (Logical), format 0x24&amp;3 = 0 (Byte) and logical type
		/// (0x24&gt;&gt;2)&amp;7 = 1 (InstanceID), so 0x24 0x03 becomes Instance8(3).
		/// </summary>
		public EPath(byte[] data)
		{
			for (int i = 0; i < data.Length; ++ i)
			{
				SegmentType type = (SegmentType)((data[i] >> 5) & 0x07);
				switch (type)
				{
                    case SegmentType.Logical:
                        if ((data[i] & 0x03) == (int)LogicalFormat.Byte) // 8-bit address
                        {
                            switch ((LogicalType)((data[i] >> 2) & 0x07))
                            {
                                case LogicalType.ClassID:
                                    segments.Add(new Class8(data[i+1]));
                                    // Skips the value byte just consumed, so the loop's ++i lands
                                    // on the next header.
                                    i += 1;
                                    break;
                                case LogicalType.InstanceID:
                                    segments.Add(new Instance8(data[i+1]));
                                    i += 1;
                                    break;
                                case LogicalType.AttributeID:
                                    segments.Add(new Attribute8(data[i+1]));
                                    i += 1;
                                    break;
                                case LogicalType.ServiceID:
                                    segments.Add(new Service8(data[i + 1]));
                                    i += 1;
                                    break;

                                // Logical types without an 8-bit class here, such as MemberID or
                                // ConnectionPoint, keep only the header byte, and the byte after
                                // it is then parsed as a header of its own.
                                default:
                                    segments.Add(new UnknownSegment(new byte[] { data[i] }));
                                    break;
                            }
                        }
                        else
                        {
                            segments.Add(new UnknownSegment(new byte[] { data[i] }));
                        }
                        // Leaves the switch and starts the next loop iteration; each Logical
                        // branch above has already stored its segment.
                        continue;

					default:
						segments.Add(new UnknownSegment(new byte[] { data[i] }));
						break;
				}
			}
		}

		public EPath(Class8 class8, Instance8 instance, Attribute8 attribute)
		{
			this.Add(class8);
			this.Add(instance);
			this.Add(attribute);
		}

		public void Add(ISegment segment)
		{
			segments.Add(segment);
		}
		public static bool operator != (EPath p1, EPath p2)
		{
			return !(p1 == p2);
		}
		public static bool operator == (EPath p1, EPath p2)
		{
			// Casting to object avoids recursing into this operator; two nulls are equal, and null
			// against non-null is not.
			if ((object)p1 == null)
				return (object)p2 == null;
			return p1.Equals(p2);
		}
		public override bool Equals(object obj)
		{
			EPath path = (EPath)obj;
			if ((object)path == null)
				return false;
			// Compares through the implicit byte[] conversion, so the result depends only on the
			// encoded bytes, not on the segment classes used.
			byte[] d1 = (byte[])path;
			byte[] d2 = (byte[])this;
			if (d1.Length != d2.Length)
				return false;
			for (int i = 0; i < d1.Length; ++ i)
				if (d1[i] != d2[i])
					return false;

			return true;
		}
		public override int GetHashCode()
		{
			byte[] d = (byte[])this;
			// Mixes the length and every byte, in line with Equals; for example bytes 0x20 0x05
			// give 2*31+32 = 94, then 94*31+5 = 2919.
			int h = d.Length;
			foreach (byte b in d)
				h = unchecked(h * 31 + b);
			return h;
		}
		public static implicit operator byte[](EPath path)
		{
			// Makes two passes: first sums segment sizes to size the array exactly, then copies
			// each segment's bytes in order.
			int nSegmentsTotalSize = 0;
			foreach (ISegment segment in path.segments)
				nSegmentsTotalSize += segment.Data.Length;

			byte[] data = new byte[nSegmentsTotalSize];
			int i = 0;
			foreach (ISegment segment in path.segments)
				foreach (byte b in segment.Data)
					data[i++] = b;

			return data;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (ISegment segment in segments)
			{
				// Adds a separator only before names after the first, so an empty path yields an
				// empty string.
				if (sb.Length > 0)
					sb.Append(", ");

				sb.Append(segment.Name);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Keeps bytes the parser could not classify, so converting back to byte[] reproduces them
		/// unchanged.
		/// </summary>
		public class UnknownSegment : EPath.ISegment
		{
			private byte[] data;
			public UnknownSegment(byte[] data)
			{
				this.data = data;
			}

			#region ISegment Members

			public string Name
			{
				get 
				{
					return string.Format(RM.GetString("unknown"), ControlsBase.StringToBinary.ToString(data));
				}
			}

			public byte[] Data
			{
				get 
				{
					return data;
				}
			}

			#endregion
		}

		public class Class8 : EPath.ISegment
		{
			private int nClass;
			public Class8(int nClass)
			{
				this.nClass = nClass;
			}

			#region ISegment Members

			public string Name
			{
				get { return string.Format(RM.GetString("class"), nClass); }
			}

			public byte[] Data
			{
				// Header 0x20 is the logical, 8-bit ClassID form the parser recognises; only the
				// low byte of the value is kept, so 300 encodes as 44.
				get { return new byte[] { 0x20, (byte)nClass }; }
			}

			#endregion
		}

		public class Instance8 : EPath.ISegment
		{
			private int instance;
			public Instance8(int instance)
			{
				this.instance = instance;
			}

			#region ISegment Members

			public string Name
			{
				get { return string.Format(RM.GetString("instance"), instance); }
			}

			public byte[] Data
			{
				get { return new byte[] { 0x24, (byte)instance }; }
			}

			#endregion
		}
		
		public class Attribute8 : EPath.ISegment
		{
			private int attribute;
			public Attribute8(int attribute)
			{
				this.attribute = attribute;
			}

			#region ISegment Members

			public string Name
			{
				get { return string.Format(RM.GetString("attribute"), attribute); }
			}

			public byte[] Data
			{
				// As with Class8, header 0x30 decodes back to AttributeID through (0x30>>2)&7 = 4,
				// and the value is truncated to one byte.
				get { return new byte[] { 0x30, (byte)attribute }; }
			}

			#endregion
		}

		public class Service8 : EPath.ISegment
		{
			private int service;
			public Service8(int service)
			{
				this.service = service;
			}

			#region ISegment Members

			public string Name
			{
				get { return string.Format(RM.GetString("service"), service); }
			}

			public byte[] Data
			{
				get { return new byte[] { 0x38, (byte)service }; }
			}

			#endregion
		}

		/// <summary>
		/// Values of the top three bits of a header byte; the parser decodes only Logical.
		/// </summary>
		private enum SegmentType
		{
			Reserved = 0,
			Logical  = 0x01,
			Reserved1  = 0x02,
			Symbolic = 0x03,
			Data = 0x04,
			AppJDataType = 0x05,
			AppJDataType1 = 0x06,
			Reserved2 = 0x07
		}
		private enum LogicalType
		{
			ClassID		 = 0,
			InstanceID   = 1,
			MemberID	 = 2,
			ConnectionPoint = 3,
			AttributeID  = 4,
			Reserved     = 5,
			ServiceID    = 6,
			Reserved1    = 7
		}
		/// <summary>
		/// Low two bits of a logical header; the parser decodes only Byte, and the other formats
		/// become UnknownSegment.
		/// </summary>
		private enum LogicalFormat
		{
			Byte   = 0,
			Word   = 1,
			DWord  = 2,
			Reserved = 3
		}
		public interface ISegment
		{
			string Name { get; }
			byte[] Data { get; }
		}
	}
}
