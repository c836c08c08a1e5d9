using System;
using CommBase.Protocol;

namespace CanComm.Filter
{
	/// <summary>
	/// Stands for a run of filtered packages in a log window: Count packages so far, the last of
	/// them is Last. The package members read through to the last package.
	/// </summary>
	public class FilteredPackagesInfo : ICanPackage
	{
		private readonly ICanPackage last;

		public FilteredPackagesInfo(int count, ICanPackage last)
		{
			Count = count;
			this.last = last;
		}

		public int Count { get; }

		public int COBID => last.COBID;
		public bool RTR => last.RTR;
		public byte DLC => last.DLC;
		public IPackage CanOpen => last.CanOpen;
		public IPackage DeviceNet => last.DeviceNet;
		public byte[] Data => last.Data;
		public bool TimeValid => last.TimeValid;

		public uint ID
		{
			get => last.ID;
			set => last.ID = value;
		}

		public DateTime Time
		{
			get => last.Time;
			set => last.Time = value;
		}

		public int BrushIndex
		{
			get => last.BrushIndex;
			set => last.BrushIndex = value;
		}

		public void SetCanOpen(IPackage package)
		{
			last.SetCanOpen(package);
		}

		public void SetDeviceNet(IPackage package)
		{
			last.SetDeviceNet(package);
		}

		public object Clone()
		{
			return new FilteredPackagesInfo(Count, last);
		}
	}
}
