// Stands in for the bus access layer and CAN part of the IXXAT VCI 3 driver (namespaces
// Ixxat.Vci3.Bal, Ixxat.Vci3.Bal.Can), a device: one virtual CAN controller on a bus of its own.
// Frames written to a channel wait in the transmit FIFO while the line is stopped; once it runs
// they go onto the virtual bus, are stamped and handed back to the reader of every active channel
// (frames with SelfReceptionRequest keep that flag, so they read as the echo of the sender).
// Operating modes are kept as set but not acted on; the bus has no errors, so it never goes bus
// off and no error frames arrive. Only the members the IXXAT CAN plug-in (030) calls are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ixxat.Vci3.Bal.Can;

namespace Ixxat.Vci3.Bal
{
	public interface IBalObject : IDisposable
	{
		/// <summary>Opens a socket of the given interface type (ICanChannel, ICanControl,
		/// ICanSocket) on bus port portNo.</summary>
		object OpenSocket(byte portNo, Type socketType);
	}

	internal class BalObject : IBalObject
	{
		private readonly VirtualCanDevice device;

		public BalObject(VirtualCanDevice device)
		{
			this.device= device;
		}

		public object OpenSocket(byte portNo, Type socketType)
		{
			if (portNo != 0)
				throw new VciException("No bus at port " + portNo, null);
			if (socketType == typeof(ICanChannel))
				return new CanChannel(device);
			if (socketType == typeof(ICanControl))
				return new CanControl(device);
			if (socketType == typeof(ICanSocket))
				return new CanSocket();
			throw new VciException("Socket type not supported: " + socketType, null);
		}

		public void Dispose()
		{
		}
	}
}

namespace Ixxat.Vci3.Bal.Can
{
	[Flags]
	public enum CanFeatures
	{
		StdOrExt= 1,
		StdAndExt= 2
	}

	[Flags]
	public enum CanOperatingModes
	{
		Standard= 1,
		Extended= 2,
		ErrFrame= 4,
		ListOnly= 8
	}

	public enum CanMsgFrameType
	{
		Data= 0,
		Info= 1,
		Error= 2
	}

	/// <summary>A bit rate of the line; Bittime is the time of one bit in microseconds.</summary>
	public struct CanBitrate
	{
		private readonly string name;
		private readonly int bittime;

		private CanBitrate(string name, int bittime)
		{
			this.name= name;
			this.bittime= bittime;
		}

		public string Name { get { return name; } }
		public int Bittime { get { return bittime; } }

		/// <summary>The rates of CiA DS-102, slowest first.</summary>
		public static CanBitrate[] CiaBitRates
		{
			get
			{
				return new CanBitrate[] {
					new CanBitrate("10 kbit/s", 100), new CanBitrate("20 kbit/s", 50),
					new CanBitrate("50 kbit/s", 20), new CanBitrate("125 kbit/s", 8),
					new CanBitrate("250 kbit/s", 4), new CanBitrate("500 kbit/s", 2),
					new CanBitrate("800 kbit/s", 1), new CanBitrate("1000 kbit/s", 1) };
			}
		}
	}

	/// <summary>A CAN frame of up to 8 data bytes; a value, so copies don't share data.</summary>
	public struct CanMessage
	{
		private ulong data;

		public uint Identifier { get; set; }
		public byte DataLength { get; set; }
		public CanMsgFrameType FrameType { get; set; }
		/// <summary>Ticks of the controller's clock (ICanSocket.ClockFrequency per second).</summary>
		public uint TimeStamp { get; set; }
		public bool RemoteTransmissionRequest { get; set; }
		public bool SelfReceptionRequest { get; set; }
		public bool ExtendedFrameFormat { get; set; }

		public byte this[int index]
		{
			get
			{
				if (index < 0 || index > 7) throw new IndexOutOfRangeException();
				return (byte)(data >> (8 * index));
			}
			set
			{
				if (index < 0 || index > 7) throw new IndexOutOfRangeException();
				data= (data & ~(0xFFUL << (8 * index))) | ((ulong)value << (8 * index));
			}
		}
	}

	public struct CanLineStatus
	{
		internal CanLineStatus(byte busload, bool transmitPending, bool initMode)
		{
			Busload= busload;
			IsTransmitPending= transmitPending;
			IsInInitMode= initMode;
		}

		/// <summary>Load of the bus in percent.</summary>
		public byte Busload { get; }
		public bool IsTransmitPending { get; }
		/// <summary>True while the controller is stopped (before StartLine, after StopLine).</summary>
		public bool IsInInitMode { get; }
		public bool HasErrorOverrun { get { return false; } }
		public bool IsBusOff { get { return false; } }
	}

	public interface ICanSocket : IDisposable
	{
		uint ClockFrequency { get; }
		uint TimeStampCounterDivisor { get; }
	}

	public interface ICanControl : IDisposable
	{
		CanFeatures Features { get; }
		CanLineStatus LineStatus { get; }
		void ResetLine();
		void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate);
		void StartLine();
		void StopLine();
		/// <summary>Index into bitrateTable of the rate the bus runs at, or -1.</summary>
		int DetectBaud(ushort timeout, CanBitrate[] bitrateTable);
	}

	public interface ICanChannel : IDisposable
	{
		void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive);
		void Activate();
		ICanMessageWriter GetMessageWriter();
		ICanMessageReader GetMessageReader();
	}

	public interface ICanMessageWriter : IDisposable
	{
		/// <summary>False when the transmit FIFO is full.</summary>
		bool SendMessage(CanMessage message);
	}

	public interface ICanMessageReader : IDisposable
	{
		ushort Capacity { get; }
		ushort FillCount { get; }
		/// <summary>Moves up to messages.Length frames out of the receive FIFO; returns how many.</summary>
		int ReadMessages(CanMessage[] messages);
	}

	/// <summary>The one virtual device: its controller, transmit FIFO and the virtual bus.</summary>
	internal class VirtualCanDevice : IVciDevice
	{
		/// <summary>Ticks per second of the time stamps.</summary>
		internal const uint Clock= 1000000;

		internal readonly object Sync= new object();
		private readonly List<CanChannel> activeChannels= new List<CanChannel>();
		private readonly Queue<CanMessage> transmitFifo= new Queue<CanMessage>();
		private readonly Stopwatch clock= Stopwatch.StartNew();
		private int openChannels;
		private bool exclusive;
		private bool lineInitialized;
		private bool started;
		private CanBitrate bitrate;
		private CanOperatingModes operatingMode;
		private long loadBits;
		private long loadStart;
		private byte busload;

		public object UniqueHardwareId { get { return "VIRTUAL-CAN-0"; } }
		public string Description { get { return "Virtual CAN device"; } }
		public string Manufacturer { get { return "IXXAT VCI stand-in"; } }

		public IBalObject OpenBusAccessLayer()
		{
			return new BalObject(this);
		}

		private long Now
		{
			get { return clock.ElapsedTicks * Clock / Stopwatch.Frequency; }
		}

		internal void OpenChannel(bool exclusiveUse)
		{
			lock (Sync)
			{
				if (exclusive || (exclusiveUse && openChannels > 0))
					throw new VciException("The channel is in exclusive use", null);
				exclusive= exclusiveUse;
				openChannels++;
			}
		}

		internal void CloseChannel(CanChannel channel)
		{
			lock (Sync)
			{
				activeChannels.Remove(channel);
				openChannels--;
				exclusive= false;
			}
		}

		internal void ActivateChannel(CanChannel channel)
		{
			lock (Sync)
			{
				if (!activeChannels.Contains(channel)) activeChannels.Add(channel);
			}
		}

		internal bool Transmit(CanMessage message, int fifoSize)
		{
			lock (Sync)
			{
				if (transmitFifo.Count >= fifoSize) return false;
				transmitFifo.Enqueue(message);
				Pump();
				return true;
			}
		}

		/// <summary>Puts the waiting frames onto the bus while the line runs.</summary>
		private void Pump()
		{
			while (started && transmitFifo.Count > 0)
			{
				CanMessage message= transmitFifo.Dequeue();
				message.TimeStamp= (uint)Now;
				// frame bits without stuffing: 47 (11-bit id) or 67 (29-bit id) plus the data
				loadBits+= (message.ExtendedFrameFormat ? 67 : 47) + (message.RemoteTransmissionRequest ? 0 : 8 * message.DataLength);
				foreach (CanChannel channel in activeChannels)
					channel.Receive(message);
			}
		}

		internal CanLineStatus LineStatus
		{
			get
			{
				lock (Sync)
				{
					// the load of the last full second
					long now= Now;
					if (now - loadStart >= Clock)
					{
						long percent= bitrate.Bittime * loadBits * 100 / (now - loadStart);
						busload= (byte)Math.Min(100, percent);
						loadBits= 0;
						loadStart= now;
					}
					return new CanLineStatus(busload, transmitFifo.Count > 0, !started);
				}
			}
		}

		internal void ResetLine()
		{
			lock (Sync)
			{
				started= false;
				transmitFifo.Clear();
			}
		}

		internal void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate)
		{
			lock (Sync)
			{
				started= false;
				this.operatingMode= operatingMode;
				this.bitrate= bitrate;
				lineInitialized= true;
			}
		}

		internal void StartLine()
		{
			lock (Sync)
			{
				if (!lineInitialized) throw new VciException("The line is not initialized", null);
				started= true;
				Pump();
			}
		}

		internal void StopLine()
		{
			lock (Sync)
			{
				started= false;
			}
		}

		internal int DetectBaud(CanBitrate[] bitrateTable)
		{
			lock (Sync)
			{
				// the virtual bus runs at the rate its only controller was set to
				if (lineInitialized)
					for (int i= 0; i < bitrateTable.Length; i++)
						if (bitrateTable[i].Name == bitrate.Name) return i;
				return -1;
			}
		}
	}

	internal class CanSocket : ICanSocket
	{
		public uint ClockFrequency { get { return VirtualCanDevice.Clock; } }
		public uint TimeStampCounterDivisor { get { return 1; } }

		public void Dispose()
		{
		}
	}

	internal class CanControl : ICanControl
	{
		private readonly VirtualCanDevice device;

		public CanControl(VirtualCanDevice device)
		{
			this.device= device;
		}

		public CanFeatures Features { get { return CanFeatures.StdOrExt | CanFeatures.StdAndExt; } }
		public CanLineStatus LineStatus { get { return device.LineStatus; } }
		public void ResetLine() { device.ResetLine(); }
		public void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate) { device.InitLine(operatingMode, bitrate); }
		public void StartLine() { device.StartLine(); }
		public void StopLine() { device.StopLine(); }
		public int DetectBaud(ushort timeout, CanBitrate[] bitrateTable) { return device.DetectBaud(bitrateTable); }

		public void Dispose()
		{
		}
	}

	internal class CanChannel : ICanChannel, ICanMessageWriter, ICanMessageReader
	{
		private readonly VirtualCanDevice device;
		private readonly Queue<CanMessage> receiveFifo= new Queue<CanMessage>();
		private ushort receiveFifoSize;
		private ushort transmitFifoSize;
		private bool initialized;
		private bool disposed;

		public CanChannel(VirtualCanDevice device)
		{
			this.device= device;
		}

		public void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive)
		{
			device.OpenChannel(exclusive);
			this.receiveFifoSize= receiveFifoSize;
			this.transmitFifoSize= transmitFifoSize;
			initialized= true;
		}

		public void Activate()
		{
			CheckInitialized();
			device.ActivateChannel(this);
		}

		public ICanMessageWriter GetMessageWriter()
		{
			CheckInitialized();
			return this;
		}

		public ICanMessageReader GetMessageReader()
		{
			CheckInitialized();
			return this;
		}

		private void CheckInitialized()
		{
			if (!initialized || disposed) throw new VciException("The channel is not initialized", null);
		}

		/// <summary>Called by the device, under its lock; a full FIFO drops the frame.</summary>
		internal void Receive(CanMessage message)
		{
			if (receiveFifo.Count < receiveFifoSize) receiveFifo.Enqueue(message);
		}

		public bool SendMessage(CanMessage message)
		{
			CheckInitialized();
			return device.Transmit(message, transmitFifoSize);
		}

		public ushort Capacity { get { return receiveFifoSize; } }

		public ushort FillCount
		{
			get { lock (device.Sync) return (ushort)receiveFifo.Count; }
		}

		public int ReadMessages(CanMessage[] messages)
		{
			lock (device.Sync)
			{
				int count= 0;
				while (count < messages.Length && receiveFifo.Count > 0)
					messages[count++]= receiveFifo.Dequeue();
				return count;
			}
		}

		/// <summary>Writer, reader and channel are one object here: whichever is disposed first
		/// closes the channel.</summary>
		public void Dispose()
		{
			if (disposed) return;
			disposed= true;
			if (initialized) device.CloseChannel(this);
		}
	}
}
