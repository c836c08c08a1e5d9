using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using QuanoTia;
using QuanoTia.V02;
using SelveRel.Tools.EventHandling;
using Tools;
using ValbeVanCommunication;

namespace EvraRel
{
	/// <summary>
	/// Runs SDO file transfers on the gateway: the gateway is the SDO client of a CANopen node and
	/// moves a file between its storage and an object of that node, on up to four SDO channels at
	/// once.
	///
	/// A transfer is set up and started with SdoRequestControl telegrams (V02) on the data
	/// channel, one per command, all carrying the action's channel: SetDriveLabel ("MMC"),
	/// SetDirectory (directory text), SetFilename (file text) - texts in ASCII, zero padded to 32
	/// bytes -, SetDeviceData (byte 0 controller, byte 1 node, bytes 2-3 index LE, byte 4
	/// subindex, byte 5 1 = block transfer), then StartDownload (file to node) or StartUpload
	/// (file from node; byte 0 1 = overwrite an existing file). While a channel runs, GetStatus
	/// is sent for it every PollInterval ms; the gateway answers with SdoRequestStatus telegrams
	/// (DownloadRunning/UploadRunning with CompleteData = total bytes and SubmittedData = bytes
	/// done, RequestFinished, or one of the Abort codes with the SDO abort code).
	///
	/// The gateway's settings are ReadWriteValue objects, written through the service's control
	/// channel (or the data channel when there is none), each answered by the gateway with a
	/// ReadWriteValue of the same index and subindex: action WriteWritten (or Read with the value)
	/// on success, any other action when refused. Index 0x10 is the SDO client (sub 1 master node
	/// address, 2 timeout in ms, 3 retries, 4 inhibit time in ms), index 0x11 the storage (sub 1
	/// MMC card, sub 2 USB flash disk: read gives 1 when present, a write of bit 0 = 1 hands the
	/// storage to the PC as USB mass storage, bit 1 = 1 read-only).
	/// </summary>
	public class CommunicationWrapper : IDisposable
	{
		private const ushort IndexSdoClient = 0x10;
		private const byte SubIndexMasterNode = 1;
		private const byte SubIndexTimeout = 2;
		private const byte SubIndexRetries = 3;
		private const byte SubIndexInhibitTime = 4;

		private const ushort IndexStorage = 0x11;
		private const byte SubIndexMmc = 1;
		private const byte SubIndexUsb = 2;

		private const string DriveLabel = "MMC";

		/// <summary>
		/// Milliseconds to wait for the gateway's answer to a ReadWriteValue.
		/// </summary>
		private const int ReplyTimeout = 3000;

		/// <summary>
		/// Milliseconds between status requests of the running channels.
		/// </summary>
		private const int PollInterval = 500;

		private readonly Communicator communicator;
		private readonly ControlChannelCommunicator controlCommunicator;
		private readonly bool ownsCommunicator;

		private readonly Dictionary<SdoChannelEnum, FileAction> runningActions = new Dictionary<SdoChannelEnum, FileAction>();
		private readonly Dictionary<SdoChannelEnum, uint> lastSubmittedData = new Dictionary<SdoChannelEnum, uint>();
		private readonly object runningActionsLocker = new object();
		private readonly Timer pollTimer;

		private readonly object requestLocker = new object();
		private readonly AutoResetEvent replyReceived = new AutoResetEvent(false);
		private ushort expectedIndex;
		private byte expectedSubIndex;
		private volatile bool waitingForReply;
		private bool replySucceeded;
		private int replyValue;

		public event EventHandler<FileActionEventArgs> DownloadRunning;
		public event EventHandler<FileActionEventArgs> UploadRunning;
		public event EventHandler<FileActionEventArgs> Finished;
		public event EventHandler<FileActionAbortedEventArgs> Aborted;

		/// <summary>
		/// Uses the interface's data channel and the service's control channel; neither is
		/// disposed here.
		/// </summary>
		public CommunicationWrapper(Communicator communicator, ControlChannelCommunicator controlCommunicator)
		{
			this.communicator = communicator;
			this.controlCommunicator = controlCommunicator;

			this.communicator.PacketReceived += Communicator_PacketReceived;
			if (this.controlCommunicator != null)
			{
				this.controlCommunicator.PacketReceived += ControlCommunicator_PacketReceived;
			}

			pollTimer = new Timer(PollTimerProc, null, PollInterval, PollInterval);
		}

		/// <summary>
		/// Opens an own data channel to the gateway's UDP port on server (a local port from 50200
		/// to 50299, like the interface's).
		/// </summary>
		public CommunicationWrapper(string server, int port)
			: this(CreateCommunicator(server, port), null)
		{
			ownsCommunicator = true;
		}

		private static Communicator CreateCommunicator(string server, int port)
		{
			var random = new Random((int)DateTime.Now.Ticks);
			var communicator = new Communicator(50200 + random.Next(100));
			communicator.Init();
			communicator.Connect(server, port);
			return communicator;
		}

		public bool IsMmcPresent()
		{
			int value;
			return Read(IndexStorage, SubIndexMmc, out value) && value != 0;
		}

		public bool IsUsbPresent()
		{
			int value;
			return Read(IndexStorage, SubIndexUsb, out value) && value != 0;
		}

		public bool SetMasterNodeAddress(byte node)
		{
			return Write(IndexSdoClient, SubIndexMasterNode, node);
		}

		/// <param name="timeout">SDO timeout in ms</param>
		public bool SetTimeout(int timeout)
		{
			return Write(IndexSdoClient, SubIndexTimeout, timeout);
		}

		public bool SetRetries(byte retries)
		{
			return Write(IndexSdoClient, SubIndexRetries, retries);
		}

		/// <param name="inhibitTime">time between two SDO frames in ms</param>
		public bool SetInhibitTime(byte inhibitTime)
		{
			return Write(IndexSdoClient, SubIndexInhibitTime, inhibitTime);
		}

		/// <summary>
		/// Hands the MMC card to the PC as USB mass storage (enable) or takes it back.
		/// </summary>
		public bool ToggleMmc(bool enable, bool readOnly)
		{
			return Write(IndexStorage, SubIndexMmc, (enable ? 1 : 0) | (readOnly ? 2 : 0));
		}

		/// <summary>
		/// Hands the USB flash disk to the PC as USB mass storage (enable) or takes it back.
		/// </summary>
		public bool ToggleUsb(bool enable, bool readOnly)
		{
			return Write(IndexStorage, SubIndexUsb, (enable ? 1 : 0) | (readOnly ? 2 : 0));
		}

		/// <summary>
		/// Sets up and starts each action on its channel; progress, end and abort follow as events.
		/// </summary>
		public void StartSdoTransfer(List<FileAction> actions)
		{
			foreach (var action in actions)
			{
				lock (runningActionsLocker)
				{
					action.Progress = 0;
					runningActions[action.Channel] = action;
					lastSubmittedData.Remove(action.Channel);
				}

				SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.SetDriveLabel, TextData(DriveLabel));
				SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.SetDirectory, TextData(action.Directory));
				SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.SetFilename, TextData(action.File));

				var deviceData = new byte[32];
				deviceData[0] = (byte)action.Controller;
				deviceData[1] = (byte)action.TargetNode;
				EndianHelpers.SetUInt16LittleEndian(deviceData, 2, (ushort)action.TargetIndex);
				deviceData[4] = (byte)action.TargetSubIndex;
				deviceData[5] = (byte)(action.IsBlockTransfer ? 1 : 0);
				SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.SetDeviceData, deviceData);

				var startData = new byte[32];
				if (action.Action == FileAction.FileActionEnum.Download)
				{
					SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.StartDownload, startData);
				}
				else
				{
					startData[0] = (byte)(action.Action == FileAction.FileActionEnum.UploadWithOverwrite ? 1 : 0);
					SendControl(action.Channel, SdoRequestControlPacket.ControlEnum.StartUpload, startData);
				}
			}
		}

		private static byte[] TextData(string text)
		{
			var data = new byte[32];
			var bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
			Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length - 1));
			return data;
		}

		private void SendControl(SdoChannelEnum channel, SdoRequestControlPacket.ControlEnum control, byte[] data)
		{
			var packet = new SdoRequestControlPacket
			{
				SdoChannel = channel,
				Control = control,
				SdoData = data
			};
			communicator.Send(packet);
		}

		private void PollTimerProc(object state)
		{
			List<SdoChannelEnum> channels;
			lock (runningActionsLocker)
			{
				channels = runningActions.Keys.ToList();
			}

			foreach (var channel in channels)
			{
				SendControl(channel, SdoRequestControlPacket.ControlEnum.GetStatus, null);
			}
		}

		private void Communicator_PacketReceived(object sender, ValbeVanPacketEventArgs e)
		{
			var status = e.Packet as SdoRequestStatusPacket;
			if (status != null)
			{
				HandleStatus(status);
				return;
			}

			var rwp = e.Packet as ReadWriteValuePacket;
			if (rwp != null)
			{
				HandleReply(rwp.Index, rwp.SubIndex, rwp.Action == ReadWriteValuePacket.ReadWriteActionEnum.Read || rwp.Action == ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten, rwp.Value);
			}
		}

		private void ControlCommunicator_PacketReceived(object sender, QuanoTia.ControlCommunication.ControlPacketEventArgs e)
		{
			var rwp = e.Packet as QuanoTia.ControlCommunication.ReadWriteValuePacket;
			if (rwp != null)
			{
				HandleReply(rwp.Index, rwp.SubIndex, rwp.Action == QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.Read || rwp.Action == QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten, rwp.Value);
			}
		}

		private void HandleStatus(SdoRequestStatusPacket status)
		{
			FileAction action;
			bool changed;
			lock (runningActionsLocker)
			{
				if (!runningActions.TryGetValue(status.SdoChannel, out action))
				{
					return;
				}

				uint last;
				changed = !lastSubmittedData.TryGetValue(status.SdoChannel, out last) || last != status.SubmittedData;
				lastSubmittedData[status.SdoChannel] = status.SubmittedData;

				if (status.Status == SdoRequestStatusPacket.StatusEnum.RequestFinished || status.Status >= SdoRequestStatusPacket.StatusEnum.AbortUser)
				{
					runningActions.Remove(status.SdoChannel);
					lastSubmittedData.Remove(status.SdoChannel);
				}
			}

			switch (status.Status)
			{
				case SdoRequestStatusPacket.StatusEnum.Idle:
					break;
				case SdoRequestStatusPacket.StatusEnum.DownloadRunning:
				case SdoRequestStatusPacket.StatusEnum.UploadRunning:
					if (!changed)
					{
						break;
					}
					// Percent of the file done; an unknown total (0) counts as 0 %.
					action.Progress = status.CompleteData == 0 ? 0 : (int)(status.SubmittedData * 100L / status.CompleteData);
					if (status.Status == SdoRequestStatusPacket.StatusEnum.DownloadRunning)
					{
						EventHelpers<FileActionEventArgs>.SignalEventAsync(DownloadRunning, this, new FileActionEventArgs(action));
					}
					else
					{
						EventHelpers<FileActionEventArgs>.SignalEventAsync(UploadRunning, this, new FileActionEventArgs(action));
					}
					break;
				case SdoRequestStatusPacket.StatusEnum.RequestFinished:
					action.Progress = 100;
					EventHelpers<FileActionEventArgs>.SignalEventAsync(Finished, this, new FileActionEventArgs(action));
					break;
				default:
					EventHelpers<FileActionAbortedEventArgs>.SignalEventAsync(Aborted, this, new FileActionAbortedEventArgs(action, status.Status, status.SdoError));
					break;
			}
		}

		private bool Write(ushort index, byte subIndex, int value)
		{
			int ignored;
			return Request(index, subIndex, true, value, out ignored);
		}

		private bool Read(ushort index, byte subIndex, out int value)
		{
			return Request(index, subIndex, false, 0, out value);
		}

		/// <summary>
		/// Sends one ReadWriteValue and waits up to ReplyTimeout for the gateway's answer to the
		/// same index and subindex. Requests run one at a time.
		/// </summary>
		private bool Request(ushort index, byte subIndex, bool write, int value, out int result)
		{
			lock (requestLocker)
			{
				expectedIndex = index;
				expectedSubIndex = subIndex;
				replySucceeded = false;
				replyValue = 0;
				replyReceived.Reset();
				waitingForReply = true;

				if (controlCommunicator != null)
				{
					controlCommunicator.Send(new QuanoTia.ControlCommunication.ReadWriteValuePacket
					{
						Index = index,
						SubIndex = subIndex,
						Action = write ? QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten : QuanoTia.ControlCommunication.ReadWriteValuePacket.ReadWriteActionEnum.Read,
						Value = value
					});
				}
				else
				{
					communicator.Send(new ReadWriteValuePacket
					{
						Index = index,
						SubIndex = subIndex,
						Action = write ? ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten : ReadWriteValuePacket.ReadWriteActionEnum.Read,
						Value = value
					});
				}

				var answered = replyReceived.WaitOne(ReplyTimeout);
				waitingForReply = false;
				result = replyValue;
				return answered && replySucceeded;
			}
		}

		private void HandleReply(ushort index, byte subIndex, bool succeeded, int value)
		{
			if (!waitingForReply || index != expectedIndex || subIndex != expectedSubIndex)
			{
				return;
			}

			replySucceeded = succeeded;
			replyValue = value;
			replyReceived.Set();
		}

		public void Dispose()
		{
			pollTimer.Dispose();

			communicator.PacketReceived -= Communicator_PacketReceived;
			if (controlCommunicator != null)
			{
				controlCommunicator.PacketReceived -= ControlCommunicator_PacketReceived;
			}

			if (ownsCommunicator)
			{
				communicator.Dispose();
			}
		}
	}
}
