using System;

namespace CommBase
{
	/// <summary>
	/// Provides an implementation of a <see cref="ICommPackage"/>.
	/// </summary>
	[Serializable]
	public class CommPackage : ICommPackage
	{
		#region Private Fields
		private uint id;
		private byte[] data;
		private DateTime time;
		private bool timeValid;
		#endregion

		#region Construction
		/// <summary>
		/// The array is stored as given, not copied, so later changes by the caller show through
		/// Data.
		/// </summary>
		public CommPackage(byte[]data, DateTime time)
		{
			this.id = 0;
			this.data = data;
			this.time = time;
			timeValid = true;
		}
		/// <summary>
		/// No timestamp was supplied, so the reception time is used and TimeValid reports false.
		/// </summary>
		public CommPackage(byte[]data)
		{
			this.id = 0;
			this.data = data;
			this.time = DateTime.Now;
			timeValid = false;

		}

		/// <summary>
		/// Deep-copies the data so the two packages do not share an array. The ID is reset to 0, so
		/// the copy must be given its own ID.
		/// </summary>
		public CommPackage(CommPackage rhs)
		{
			this.id = 0; // the new must have its own id.
			data = new byte[rhs.data.Length];
			Array.Copy(rhs.data, 0, data, 0, rhs.data.Length);
			time = rhs.time;
			timeValid = rhs.timeValid;
		}
		#endregion

		#region ICommPackage Members

		public uint ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
		/// <summary>
		/// Gets the data as byte-array.
		/// </summary>
		public byte[] Data
		{
			get 
			{ 
				return data; 
			}
			set
			{
				data = value;
			}
		}
		/// <summary>
		/// Gets the time-stamp.
		/// </summary>
		public DateTime Time
		{
			get 
			{ 
				return time; 
			}
			set
			{
				time = value;
			}
		}
		/// <summary>
		/// Gets if <see cref="Time"/> is already the original timestamp.
		/// </summary>
		public bool TimeValid
		{
			get 
			{
				return timeValid;
			}
		}

        public int BrushIndex { get; set; }

		#endregion

		#region ICloneable Members
		public object Clone()
		{
			// Unlike the copy constructor, Clone keeps the ID, so the clone stands for the same
			// logged package.
			return new CommPackage(this) { id = this.id };
		}
		#endregion
	}
}
