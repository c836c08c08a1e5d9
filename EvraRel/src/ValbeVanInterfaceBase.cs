using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Can;
using CanComm;
using CommBase;
using ControlsBase;
using Ionic.Zip;
using ValbeVanCommunication;
using QuanoTia;
using QuanoTia.ControlCommunication;
using Tools;
using CanIncoming = CanComm.CanIncoming;
using AcknowledgePacket = QuanoTia.ControlCommunication.AcknowledgePacket;
using ControlCanCouplerPacket = QuanoTia.ControlCommunication.ControlCanCouplerPacket;
using ReadWriteValuePacket = QuanoTia.ControlCommunication.ReadWriteValuePacket;
using MenuItem = CanComm.MenuItem;
using Timer = System.Threading.Timer;
using SelveRel.Tools.EventHandling;

namespace EvraRel
{
	public class ValbeVanInterfaceBase : ICanInterface, ICommInterface, IDisposable, ICloneable, ICanInterfaceSettings, IProvideMenu, ICanInterfaceProvideStatusChange
	{
		/// <summary>
		/// Upper bound in ms for how long the Gateways getter waits for a first gateway answer
		/// after sending its request.
		/// </summary>
		private const int ScanForGatewaysTimeout = 3000;
		/// <summary>
		/// Start address thresholds for ReadFile; an image's start address is compared against them
		/// from the highest down, so each type covers the range up to the next higher threshold.
		/// </summary>
		private const uint AddressSystemStart = 436207616;
		private const uint AddressApplicationStart = 436469760;
		private const uint AddressBootloaderStart = 452984832;
		/// <summary>
		/// Period in ms of both timers, and also the longest GetStatisticsTimerProc waits for each
		/// device lock.
		/// </summary>
		private const int StatisticsTimerInterval = 1000;
		/// <summary>
		/// Name of the one baud rate entry whose Bps is set at run time rather than fixed.
		/// </summary>
		private const string UserDefinedBaudrateName = "userDefined";

		/// <summary>
		/// Result of classifying a firmware image by its start address in ReadFile; Unknown marks
		/// an image not yet classified.
		/// </summary>
		private enum FirmwareTypeEnum
		{
			Unknown = 0,
			System = 1,
			Application = 2,
			Bootloader = 3
		}

		private HardwareSelection hardwareDlg;
		/// <summary>
		/// Set once a gateway is chosen or settings are loaded; Save writes nothing and OnSelect
		/// shows its dialog only while it is false.
		/// </summary>
		private volatile bool initialized;
		private bool can20aActive;
		private bool can20bActive;
		private Timer getStatisticsTimer;
		private Timer setIoStateTimer;
		protected List<GatewayInfo> gateways;
		private bool deviceModeActive;
		/// <summary>
		/// Packages sent while TxEcho is on, held until the gateway echoes them so PackageSent
		/// fires with the echo's timestamp; guarded by pendingSendQueueLocker.
		/// </summary>
		private List<ICanOutgoing> pendingSendQueue;
		private readonly object pendingSendQueueLocker = new object();
		/// <summary>
		/// Guards the gateways list while the Gateways getter polls it and while InvalidateGateways
		/// clears it.
		/// </summary>
		protected object gatewayLocker = new object();
		/// <summary>
		/// Error counters copied from the latest bus state packet of the selected controller;
		/// volatile because the control packet handler writes them while GetStatus reads them on
		/// other threads.
		/// </summary>
		private volatile uint errCntStuff;
		private volatile uint errCntForm;
		private volatile uint errCntAck;
		private volatile uint errCntBit1;
		private volatile uint errCntBit0;
		private volatile uint errCntCRC;

		private volatile uint busLoad;
		private volatile bool busOff;
		private volatile bool error;
		private volatile bool warning;
		private volatile bool running;

		/// <summary>
		/// GetStatus fills the first six entries by casting CommonStates members to indexes and the
		/// last six by the fixed indexes 6 to 11, so the order here must stay in step with both.
		/// </summary>
		private readonly CanStatus[] status =
		{
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.BusLoad]),
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.BypassStatus]),
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.Initialization]),
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.ReceiveBufferOverflow]),
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.Warning]),
			new CanStatus(CanStatus.CommonNames[(int) CommonStates.BusOff]),
			new CanStatus("Stuff error"),
			new CanStatus("Form error"),
			new CanStatus("Acknowledge error"),
			new CanStatus("Bit 1 error"),
			new CanStatus("Bit 0 error"),
			new CanStatus("CRC error")
		};

		/// <summary>
		/// Serial number of the selected gateway, 0 when none. Setting it picks the gateway with
		/// that serial on the current CommLine; with no match SelectedGateway becomes null, so
		/// CommLine must be set first, as DeferedLoad does.
		/// </summary>
		private uint UniqueHardwareID
		{
			get { return SelectedGateway?.SerialNo ?? 0; }
			set { SelectedGateway = Gateways.FirstOrDefault(g => g.SerialNo == value && g.CanController == CommLine); }
		}

		/// <summary>
		/// Each of these wrappers raises CanStatusChanged only when the stored value changes, so
		/// one bus state packet can raise several notifications or none.
		/// </summary>
		private uint ErrCntStuff
		{
			get { return errCntStuff; }
			set
			{
				if (errCntStuff != value)
				{
					errCntStuff = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint ErrCntForm
		{
			get { return errCntForm; }
			set
			{
				if (errCntForm != value)
				{
					errCntForm = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint ErrCntAck
		{
			get { return errCntAck; }
			set
			{
				if (errCntAck != value)
				{
					errCntAck = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint ErrCntBit1
		{
			get { return errCntBit1; }
			set
			{
				if (errCntBit1 != value)
				{
					errCntBit1 = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint ErrCntBit0
		{
			get { return errCntBit0; }
			set
			{
				if (errCntBit0 != value)
				{
					errCntBit0 = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint ErrCntCRC
		{
			get { return errCntCRC; }
			set
			{
				if (errCntCRC != value)
				{
					errCntCRC = value;
					OnCanStatusChanged();
				}
			}
		}

		private uint BusLoad
		{
			get { return busLoad; }
			set
			{
				if (busLoad != value)
				{
					busLoad = value;
					OnCanStatusChanged();
				}
			}
		}

		private bool BusOff
		{
			get { return busOff; }
			set
			{
				if (busOff != value)
				{
					busOff = value;
					OnCanStatusChanged();
				}
			}
		}

		private bool Error
		{
			get { return error; }
			set
			{
				if (error != value)
				{
					error = value;
					OnCanStatusChanged();
				}
			}
		}

		private bool Warning
		{
			get { return warning; }
			set
			{
				if (warning != value)
				{
					warning = value;
					OnCanStatusChanged();
				}
			}
		}

		private bool Running
		{
			get { return running; }
			set
			{
				if (running != value)
				{
					running = value;
					OnCanStatusChanged();
				}
			}
		}

		public string UsbFlashDiskRegistryKeyname { get; protected set; }

		private GatewayInfo selectedGateway;

		/// <summary>
		/// Setting the gateway also sets CommLine to its controller, or to 0 when cleared, so
		/// UniqueHardwareID lookups and outgoing control packets follow the selection.
		/// </summary>
		public GatewayInfo SelectedGateway
		{
			get { return selectedGateway; }
			set
			{
				selectedGateway = value;
				CommLine = SelectedGateway != null ? SelectedGateway.CanController : 0;
			}
		}

		protected List<MenuItem> MenuItems { get; set; }

		/// <summary>
		/// Built lazily: the first read after a null list sends a gateway request and polls every
		/// 250 ms under gatewayLocker until the list holds an entry or ScanForGatewaysTimeout
		/// passes, so it can block the caller for about three seconds. The returned wrapper is
		/// read-only but views the live list, and it is empty when no answer came in time.
		/// </summary>
		public ReadOnlyCollection<GatewayInfo> Gateways
		{
			get
			{
				if (gateways == null)
				{
					gateways = new List<GatewayInfo>();

					DateTime startWaitingTime = DateTime.Now;

					controlCommunicator.Send(new RequestGatewaysPacket());

					while ((DateTime.Now - startWaitingTime).TotalMilliseconds < ScanForGatewaysTimeout)
					{
						Thread.Sleep(TimeSpan.FromMilliseconds(250));

						lock (gatewayLocker)
						{
							if (gateways.Count > 0)
							{
								break;
							}
						}
					}
				}

				return new ReadOnlyCollection<GatewayInfo>(gateways);
			}
		}

        /// <summary>
        /// Clearing the list makes the next Gateways read send a fresh request and wait again.
        /// </summary>
        public void InvalidateGateways()
        {
            lock (gatewayLocker)
            {
                gateways = null;
            }
        }


        protected bool IoWasSet
		{
			get { return ioWasSet; }
			set { ioWasSet = value; }
		}

		protected DeviceEnum Device { get; set; }

		public Communicator Communicator => communicator;

		public ControlChannelCommunicator ControlCommunicator => controlCommunicator;

        public event EventHandler<EventArgs> FirmwareUpdateFailed;
        public event EventHandler<FirmwareUpdateRunningEventArgs> FirmwareUpdateRunning;
        public event EventHandler<DeviceConnectedStateChanged> DeviceConnected;
        public event EventHandler<DeviceConnectedStateChanged> DeviceDisconnected;

        public bool CAN20B
		{
			get { return true; }
		}

		public bool CAN20AoB
		{
			get { return true; }
		}

		public bool CAN20AuB
		{
			get { return false; }
		}

		public event Can.Delegates.CanOutgoing PackageSent;
		public event Can.Delegates.CanOutgoingError PackageSendError;
		public event Can.Delegates.CanIncoming PackageReceivedUnfiltered;
		public event Can.Delegates.CanStatusChanged CanStatusChanged;
		private ValbeVanCommunication.Communicator communicator;
		private ControlChannelCommunicator controlCommunicator;
		private volatile bool ioWasSet;
		private List<ValbeVanBaudRate> baudRates;
		private ValbeVanBaudRate baudrate;
		private bool passive;
		private bool txEcho;
		private IMessageWindow messageWindow;
		protected IMessageWindow MessageWindow
		{
			get { return messageWindow; }
		}

		/// <summary>
		/// startDateTime plus lastPackageReceived gives the time of the newest frame:
		/// lastPackageReceived starts at zero ticks and grows by the gateway's 16-bit millisecond
		/// stamps, lastPacketTimeStamp holds the last raw stamp, and SetCurrentTime sets
		/// startDateTime as the offset.
		/// </summary>
		private DateTime startDateTime;
		private DateTime lastPackageReceived;
		private ushort lastPacketTimeStamp;
		/// <summary>
		/// Signalled by the control packet handler when a baud rate detection answer arrives;
		/// DetectBaudrate waits on it.
		/// </summary>
		private AutoResetEvent baudrateDetectedResetEvent;
		private readonly object connectedDevicesAccessLocker = new object();
		private readonly object lastBusStateAccessLocker = new object();
		/// <summary>
		/// Latest bus state of one gateway serial and the UTC time it arrived, used to tell when
		/// the device has gone silent.
		/// </summary>
		private class DeviceInfo
		{
			public BusStatePacket BusStatePacket { get; set; }
			public DateTime PacketReceived { get; set; }

			public DeviceInfo(BusStatePacket busStatePacket, DateTime packetReceived)
			{
				BusStatePacket = busStatePacket;
				PacketReceived = packetReceived;
			}
		}

		/// <summary>
		/// Keyed by hardware serial and guarded by connectedDevicesAccessLocker; Online reads it,
		/// so a non-empty table is half of the online condition.
		/// </summary>
		private Dictionary<uint, DeviceInfo> connectedDevices = new Dictionary<uint, DeviceInfo>();

		protected virtual void OnPackageSent(ICanOutgoing package)
		{
			if (PackageSent != null)
			{
				PackageSent(package);
			}
		}

		protected virtual void OnPackageSendError(ICanOutgoingErr error)
		{
			if (PackageSendError != null)
			{
				PackageSendError(error);
			}
		}

		/// <summary>
		/// Handler exceptions are caught and printed to the message window so a failing subscriber
		/// does not break the receive callback.
		/// </summary>
		protected virtual void OnPackageReceivedUnfiltered(CanIncoming[] msgIn)
		{
			try
			{
				var handler = PackageReceivedUnfiltered;
				if (handler == null) return;
				handler(msgIn);
			}
			catch (Exception ex)
			{
				if (messageWindow != null)
				{
					messageWindow.Print("CAN-Interface receive", -1, -1,
						ex.Message + "\r\n" + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// GetStatus refreshes the shared status array before it is handed to subscribers; handler
		/// exceptions are printed instead of being thrown back into the property setters.
		/// </summary>
		protected virtual void OnCanStatusChanged()
		{
			try
			{
				if (CanStatusChanged != null)
				{
					CanStatusChanged(GetStatus());
				}
			}
			catch (Exception ex)
			{
				if (messageWindow != null)
				{
					messageWindow.Print("CAN-Interface StatusChanged", -1, -1,
						ex.Message + "\r\n" + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Returns false only when no data communicator exists, otherwise true once the packet is
		/// handed to it. Standard format takes precedence when both A and B are set, and
		/// CAN20Aactive falls back to A when neither is set.
		/// </summary>
		public bool Send(ICanOutgoing package)
		{
			if (communicator == null)
			{
				return false;
			}


			var result = false;
			CanDataPacket packet = null;


			if (CAN20Aactive)
			{
				packet = new Can20aDataPacket();
			}
			else if (CAN20Bactive)
			{
				packet = new Can20bDataPacket();
			}
			else
			{
				OnPackageSendError(new CANOutgoingErr(package,
						new CANTxFailedException("Tx failed. Select A or B.")));
			}

			// The full COBID is sent.
			packet.CobId = (uint)package.COBID;

			// The data length comes from the payload; for a remote request it is replaced by the
			// requested DLC.
			if (package.Data != null)
			{
				packet.CanDataLen = (byte)package.Data.Length;
				packet.CanData = package.Data;
			}
			if (package.RTR)
			{
				packet.RTR = true;
				packet.CanDataLen = package.DLC;
			}

			// Sending and queueing share the lock with the echo handler, so an echo cannot be
			// matched before its package is in the queue. With TxEcho off, PackageSent fires at
			// once without a gateway timestamp.
			lock (pendingSendQueueLocker)
			{
				communicator.Send(packet);

				result = true;

				if (txEcho)
				{
					pendingSendQueue.Add(package);
				}
				else
				{
					OnPackageSent(package);
				}
			}

			return result;
		}

		/// <summary>
		/// Rewrites the values in the one shared status array and returns it, so callers see later
		/// changes too. Bypass and receive buffer overflow are always False, Initialization is the
		/// inverse of Running, and Warning is True when either the error or the warning state is
		/// set.
		/// </summary>
		public CanStatus[] GetStatus()
		{
			try
			{
				status[(int) CommonStates.BusLoad].Value = string.Format("{0} %", BusLoad);
				status[(int) CommonStates.BypassStatus].Value = "False";
				status[(int) CommonStates.Initialization].Value = (!Running).ToString();
				status[(int) CommonStates.ReceiveBufferOverflow].Value = "False";
				status[(int) CommonStates.Warning].Value = (Error || Warning) ? "True" : "False";
				status[(int) CommonStates.BusOff].Value = BusOff.ToString();
				status[6].Value = ErrCntStuff.ToString();
				status[7].Value = ErrCntForm.ToString();
				status[8].Value = ErrCntAck.ToString();
				status[9].Value = ErrCntBit1.ToString();
				status[10].Value = ErrCntBit0.ToString();
				status[11].Value = ErrCntCRC.ToString();
			}
			catch
			{
				// ignored
			}

			return status;
		}

		/// <summary>
		/// Each check that holds overwrites the level, so any Important condition wins over the
		/// Minor error warning. For example, Running false and BusOff true give Important with the
		/// messages Init Mode and Bus off joined by a newline. A parse failure gives Important with
		/// Invalid status.
		/// </summary>
		public WarningLevel GetWarningLevel(out string warning)
		{
			warning = string.Empty;
			var level = WarningLevel.Normal;

			try
			{
				var states = GetStatus();
				if (states.GetLength(0) < 6)
				{
					return level;
				}

				if (bool.Parse(states[(int) CommonStates.Warning].Value))
				{
					level = WarningLevel.Minor;
					warning += "\nError warning";
				}

				if (bool.Parse(states[(int) CommonStates.Initialization].Value))
				{
					level = WarningLevel.Important;
					warning += "\nInit Mode";
				}

				if (bool.Parse(states[(int) CommonStates.ReceiveBufferOverflow].Value))
				{
					level = WarningLevel.Important;
					warning += "\nData overrun";
				}

				if (bool.Parse(states[(int) CommonStates.BusOff].Value))
				{
					level = WarningLevel.Important;
					warning += "\nBus off";
				}
			}
			catch
			{
				warning = "Invalid status";
				level = WarningLevel.Important;
			}

			// Removes the leading newline that each appended message starts with.
			warning = warning.TrimStart('\n');

			return level;
		}

		/// <summary>
		/// Does nothing until a baud rate is chosen. Going offline disposes the data communicator,
		/// the Init control packet is then sent for CommLine, and going online builds a new one; an
		/// exception hands over to Recover.
		/// </summary>
		public void Reset()
		{
			if (BaudRate == null)
			{
				return;
			}

			try
			{
				initialized = false;
				Online = false;
				lock (pendingSendQueueLocker)
				{
					pendingSendQueue.Clear();
				}

				var ccp = new ControlCanCouplerPacket();
				ccp.Control = ControlEnum.Init;
				ccp.Device = CommLine;

				controlCommunicator.Send(ccp);

				initialized = true;
				Online = true;
			}
			catch
			{
				Recover();
			}
		}

		/// <summary>
		/// Asks the gateway to scan for the bus baud rate, seeding the scan with the current rate,
		/// else the first supported rate, else 0. The answer comes back as a
		/// ControlCanCouplerPacket handled in OnControlCommunicatorPacketReceived.
		/// </summary>
		public void StartDetectBaudrate()
		{
			try
			{
				lock (pendingSendQueueLocker)
				{
					pendingSendQueue.Clear();
				}

				var ccp = new ControlCanCouplerPacket
				{
					Control = ControlEnum.ScanBaudrate,
					Device = CommLine,
					Value = (uint)(BaudRate != null
						? BaudRate.Bps
						: SupportedBaudRates.Any()
							? SupportedBaudRates.First().Bps
							: 0)
				};
				controlCommunicator.Send(ccp);
			}
			catch
			{
				Recover();
			}
		}

		/// <summary>
		/// Requests the active baud rate as read index CommLine, subindex 1; the reply is matched
		/// on that index in OnControlCommunicatorPacketReceived and written back through BaudRate.
		/// </summary>
		private void StartReadBaudrate()
		{
			var rwp = new ReadWriteValuePacket
			{
				Action = ReadWriteValuePacket.ReadWriteActionEnum.Read,
				Index = (ushort)CommLine,
				SubIndex = 1,
			};

			controlCommunicator.Send(rwp);
		}

		/// <summary>
		/// Returns a copy of the list, which includes entries appended from BaudrateInfoPacket
		/// answers.
		/// </summary>
		public IBaudRate[] SupportedBaudRates
		{
			get
			{
				IBaudRate[] rates = baudRates.ToArray();

				return rates;
			}
		}

		/// <summary>
		/// Values that are not ValbeVanBaudRate become null. A rate with the same Bps as the
		/// current one returns early, which ends the read-back from StartReadBaudrate: setting
		/// 500000 and reading 500000 back sends nothing more.
		/// </summary>
		public IBaudRate BaudRate
		{
			get { return baudrate; }
			set
			{
				var newBaudrate = value as ValbeVanBaudRate;
				if (newBaudrate != null && baudrate != null && newBaudrate.Bps == baudrate.Bps)
				{
					return;
				}

				// A null rate is stored but nothing is sent to the gateway.
				baudrate = newBaudrate;

				if (baudrate == null)
				{
					return;
				}

				var sbrp = new SetBaudratePacket(baudrate.Bitrate.Rate)
				{
					Device = CommLine,
				};

				controlCommunicator.Send(sbrp);

				StartReadBaudrate();
			}
		}

		public bool Passive
		{
			get { return passive; }
			set { passive = value; }
		}

		public bool TxEcho
		{
			get { return txEcho; }
			set { txEcho = value; }
		}

		/// <summary>
		/// Reading this with neither format set makes standard format the default, so Send and Save
		/// see A active from then on.
		/// </summary>
		public bool CAN20Aactive
		{
			get
			{
				// defaults
				if (!can20aActive && !can20bActive)
				{
					can20aActive = true;
				}

				return can20aActive;
			}
			set { can20aActive = value; }
		}

		public bool CAN20Bactive
		{
			get
			{
				return can20bActive;
			}
			set { can20bActive = value; }
		}

		public bool BaudrateDetectionCapable()
		{
			return true;
		}

		/// <summary>
		/// Blocks the caller for up to timeout ms. Returns the rate the handler stored through
		/// BaudRate when the detection answer signals the event, or null on timeout.
		/// </summary>
		public IBaudRate DetectBaudrate(int timeout)
		{
			StartDetectBaudrate();

			baudrateDetectedResetEvent.Reset();

			if (baudrateDetectedResetEvent.WaitOne(timeout))
			{
				return BaudRate;
			}

			return null;
		}

		protected string name;

		/// <summary>
		/// Appends the selected gateway's text and a DeviceMode marker taken from the latest bus
		/// state of the selected controller.
		/// </summary>
		public string Name
		{
			get
			{
                if (SelectedGateway == null) return name;
                return name + " " + SelectedGateway + (deviceModeActive ? " (DeviceMode)" : string.Empty);
			}
		}

		protected string manufacturer;

		public string Manufacturer
		{
			get { return manufacturer; }
		}

		public string Info
		{
			get { return Manufacturer; }
		}

		private string server;

		/// <summary>
		/// An explicitly set, non-empty server overrides the selected gateway's address; Port works
		/// the same way for values above zero.
		/// </summary>
		public string Server
		{
			get
			{
				if (string.IsNullOrEmpty(server))
				{
					if (SelectedGateway == null)
					{
						return string.Empty;
					}

					return SelectedGateway.Server;

				}

				return server;
			}
			set { server = value; }
		}

		private int port;

		public int Port
		{
			get
			{
				if (port <= 0)
				{
					if (SelectedGateway == null)
					{
						return 0;
					}

					return (int)SelectedGateway.Port;
				}

				return port;
			}
			set { port = value; }
		}

		private CanControllerInfoEnum commLine;

		/// <summary>
		/// With no stored line, the selected gateway's CommLine text is parsed into the enum,
		/// falling back to None.
		/// </summary>
		public CanControllerInfoEnum CommLine
		{
			get
			{
				if (commLine == CanControllerInfoEnum.None)
				{
					return (CanControllerInfoEnum)Enum.Parse(typeof(CanControllerInfoEnum), SelectedGateway != null ? SelectedGateway.CommLine : CanControllerInfoEnum.None.ToString());
				}

				return commLine;
			}
			set { commLine = value; }
		}

		private static int errorCnt;


		/// <summary>
		/// Online when a data communicator exists and at least one gateway has reported bus state.
		/// </summary>
		public bool Online
		{
			get
			{
				lock (connectedDevicesAccessLocker)
				{
					return communicator != null && connectedDevices.Any();
				}
			}

			// Every write first clears the pending queue and disposes any data communicator.
			// Writing true builds a new one only when a server is known and CommLine is set, then
			// pushes baud rate, active or rest mode and TxEcho to the gateway over the control
			// channel. Exceptions are printed, not thrown.
			set
			{
				try
				{
					// clear send-queue
					lock (pendingSendQueueLocker)
					{
						pendingSendQueue.Clear();
					}

					// clear communicator
					if (communicator != null)
					{
						communicator.PacketReceived -= communicator_PacketReceived;
						communicator.Dispose();
						communicator = null;
					}

					if (value && !string.IsNullOrEmpty(Server) && CommLine != CanControllerInfoEnum.None)
					{
						// The local port is drawn from 50200 to 50299, seeded from the clock
						// ticks.
						var random = new Random((int)DateTime.Now.Ticks);
						communicator = new Communicator(50200 + random.Next(100));
						communicator.PacketReceived += communicator_PacketReceived;
						communicator.Init();
						communicator.Connect(Server, Port);

						// These three packets apply the stored settings after each reconnect, so
						// passive and txEcho must be set before Online is written.
						SetBaudratePacket set = new SetBaudratePacket(baudrate.Bitrate.Rate);
						set.Device = CommLine;

						controlCommunicator.Send(set);

						var tmp = new ToggleModePacket();
						tmp.Device = CommLine;
						if (passive)
						{
							tmp.Mode = ToggleModePacket.Modes.RestMode;
						}
						else
						{
							tmp.Mode = ToggleModePacket.Modes.ActiveMode;
						}
						controlCommunicator.Send(tmp);

						var ttxem = new ToggleTxEchoModePacket();
						ttxem.Device = CommLine;
						if (txEcho)
						{
							ttxem.EnableTxEcho = true;
						}
						else
						{
							ttxem.EnableTxEcho = false;
						}
						controlCommunicator.Send(ttxem);
					}
				}
				catch (Exception ex)
				{
					MessageHelper(ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns empty text until initialized or on any exception. The lock on this instance
		/// keeps a save from interleaving with DeferedLoad.
		/// </summary>
		public string Save()
		{
			try
			{
				lock (this)
				{
					if (initialized)
					{
						var userdefined =
							SupportedBaudRates.Where(
								b => b is ValbeVanBaudRate)
							 .Select(b => b as ValbeVanBaudRate)
							.First(b => b.IsUserDefined);

						// Writes hardwareID, hardwarechannel, userdefinedBaudrate, baudrate by
						// name, passive, txecho, can20A and can20B; DeferedLoad reads the same
						// attribute names.
						using (var stringWriter = new StringWriter())
						{
							var xmlWriter = new XmlTextWriter(stringWriter);

							xmlWriter.WriteStartElement("Settings");
							xmlWriter.WriteAttributeString("hardwareID",
								UniqueHardwareID.ToString());
							xmlWriter.WriteAttributeString("hardwarechannel",
								CommLine.ToString());

							// write the userdefined value, even if it isn't selected!
							xmlWriter.WriteAttributeString("userdefinedBaudrate",
								userdefined != null
									? userdefined.Bps.ToString(CultureInfo.InvariantCulture)
									: "");

							xmlWriter.WriteAttributeString("baudrate", baudrate.Name);


							xmlWriter.WriteAttributeString("passive", XmlConvert.ToString(passive));
							xmlWriter.WriteAttributeString("txecho", XmlConvert.ToString(txEcho));

							xmlWriter.WriteAttributeString("can20A", XmlConvert.ToString(can20aActive));
							xmlWriter.WriteAttributeString("can20B", XmlConvert.ToString(can20bActive));

							xmlWriter.WriteEndElement();

							xmlWriter.Close();

							return stringWriter.ToString();
						}
					}

					return string.Empty;
				}
			}
			catch
			{
				return string.Empty;
			}
		}

		private delegate void DeferedLoadDelegate(string xmlString);

		/// <summary>
		/// Returns at once; DeferedLoad runs on a thread pool thread through the delegate's
		/// BeginInvoke, so the settings apply later.
		/// </summary>
		public void Load(string xmlString)
		{
			new DeferedLoadDelegate(DeferedLoad).BeginInvoke(xmlString, null, null);
		}

		/// <summary>
		/// Order matters: CommLine is set before the serial so the gateway lookup matches the
		/// channel, and the user-defined rate is restored before the baud rate name is resolved so
		/// a saved user-defined selection comes back with its stored Bps. Any exception clears
		/// BaudRate.
		/// </summary>
		private void DeferedLoad(string xmlString)
		{
			lock (this)
			{
				var context = new XmlParserContext(null, null, null, XmlSpace.None);
				using (var xmlReader = new XmlTextReader(xmlString, XmlNodeType.Element, context))
				{
					try
					{
						if (!xmlReader.IsStartElement("Settings"))
						{
							return;
						}

						// serial number
						var newId = xmlReader["hardwareID"];
						var strngHardware = xmlReader["hardwarechannel"];
						CommLine =
							(CanControllerInfoEnum)
								Enum.Parse(typeof(CanControllerInfoEnum), strngHardware);

						if (!string.IsNullOrEmpty(newId))
						{
							UniqueHardwareID = uint.Parse(newId);
						}

						var userdefined =
							SupportedBaudRates.Where(
								b => b is ValbeVanBaudRate)
							 .Select(b => b as ValbeVanBaudRate)
							.First(b => b.IsUserDefined);

						if (userdefined != null)
						{
							var userdefinedString = xmlReader["userdefinedBaudrate"];

							if (!string.IsNullOrEmpty(userdefinedString))
							{
								userdefined.Bps = int.Parse(userdefinedString);
							}
						}

						// Resolution order: an exact name match, then custom rate text parsed by
						// ParseCustomBaudrate and matched by Bps, then that rate written into the
						// user-defined entry. An empty attribute leaves the rate null.
						var strngBaudrate = xmlReader["baudrate"];

						ValbeVanBaudRate newBaudrate = null;

						if (!string.IsNullOrEmpty(strngBaudrate))
						{
							foreach (ValbeVanBaudRate rate in SupportedBaudRates)
							{
								if (rate.Name == strngBaudrate)
								{
									newBaudrate = rate;
									break;
								}
							}

							if (newBaudrate == null)
							{
								var rate = ValbeVanBaudRate.ParseCustomBaudrate(strngBaudrate);

								if (rate != null)
								{
									newBaudrate =
										SupportedBaudRates.Where(b => b is ValbeVanBaudRate)
											.Select(b => b as ValbeVanBaudRate)
											.FirstOrDefault(b =>
											{
												return b.Bps == rate;
											});

									if (newBaudrate == null)
									{
										newBaudrate =
											SupportedBaudRates.Where(b => b is ValbeVanBaudRate)
												.Select(b => b as ValbeVanBaudRate)
												// ReSharper disable once PossibleInvalidOperationException
												.First(b => b.IsUserDefined);

										// ReSharper disable once PossibleInvalidOperationException
										newBaudrate.Bps = rate.Value;
									}
								}
							}
						}

						// The dialog list is refreshed and the restored gateway preselected before
						// the baud rate packet goes out.
						hardwareDlg.UpdateList();
						hardwareDlg.SetDevice(SelectedGateway);
						BaudRate = newBaudrate;

						// These flags are read before Online is set true, because the Online
						// setter sends the mode and TxEcho packets from them.
						passive = XmlConvert.ToBoolean(xmlReader["passive"]);
						txEcho = XmlConvert.ToBoolean(xmlReader["txecho"]);
						can20aActive = XmlConvert.ToBoolean(xmlReader["can20A"]);
						can20bActive = XmlConvert.ToBoolean(xmlReader["can20B"]);

						Online = true;
						initialized = true;
					}
					catch (Exception)
					{
						BaudRate = null;
					}
				}
			}
		}

		/// <summary>
		/// Releases the detection event, both timers, the dialog and both communicators; the data
		/// communicator is unhooked from its handler before disposal, as in the Online setter.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				baudrateDetectedResetEvent.Dispose();
				getStatisticsTimer.Dispose();
				setIoStateTimer.Dispose();
				hardwareDlg.Dispose();

				if (communicator != null)
				{
					communicator.PacketReceived -= communicator_PacketReceived;
					communicator.Dispose();
					communicator = null;
				}

				if (controlCommunicator != null)
				{
					controlCommunicator.Dispose();
					controlCommunicator = null;
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public object Clone()
		{
			return null;
		}

		/// <summary>
		/// Returns true without a dialog once initialized. Otherwise it shows the hardware dialog;
		/// initialized then follows whether a gateway was chosen, and a cancelled dialog leaves it
		/// unchanged.
		/// </summary>
		public bool OnSelect()
		{
			if (initialized)
			{
				return true;
			}

			var selected = false;

			if (hardwareDlg.ShowDialog() == DialogResult.OK)
			{
				SelectedGateway = hardwareDlg.SelectedDevice;

				if (SelectedGateway != null)
				{
					selected = true;
					initialized = true;
				}
				else
				{
					initialized = false;
				}
			}

			return selected;
		}

		/// <summary>
		/// Unlike OnSelect, this always shows the dialog and changes only the selected gateway.
		/// </summary>
		public void ShowSettings()
		{
			if (hardwareDlg.ShowDialog() == DialogResult.OK)
			{
				SelectedGateway = hardwareDlg.SelectedDevice;
			}
		}

		/// <summary>
		/// Sets the offset so startDateTime plus lastPackageReceived equals time now: with 10 s
		/// accumulated and time 12:00:00, startDateTime becomes 11:59:50 and a frame 250 ms later
		/// is stamped 12:00:00.250. The clock packet sent to the gateway carries DateTime.Now, not
		/// time.
		/// </summary>
		public void SetCurrentTime(DateTime time)
		{
			startDateTime = new DateTime((time - lastPackageReceived).Ticks);

			if (communicator != null)
			{
				var rtc = new RealTimeClockPacket();
				rtc.Time = DateTime.Now;
				communicator.Send(rtc);
			}
		}

		/// <summary>
		/// Wraps the message window in an invoker, builds the baud rate table, connects the control
		/// channel to servicePort on the local host, and asks for gateways before the dialog
		/// exists.
		/// </summary>
		protected ValbeVanInterfaceBase(IMessageWindow messageWindow,
			int controlCommunicationPort, int servicePort)
		{
			if (messageWindow != null)
			{
				this.messageWindow = new MessageWindowInvoker(messageWindow);
			}

			baudrateDetectedResetEvent = new AutoResetEvent(false);

			// Ten fixed rates plus one user-defined entry with scan order 0 and an initial 1000
			// bps; BaudrateInfoPacket answers may append more.
			baudRates = new List<ValbeVanBaudRate>();
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(10000, "CiA 10 kbit/s", 9), 9));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(20000, "CiA 20 kbit/s", 8), 8));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(50000, "CiA 50 kbit/s", 7), 7));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(100000, "    100 kbit/s", 6), 6));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(125000, "CiA 125 kbit/s", 5), 5));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(250000, "CiA 250 kbit/s", 4), 4));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(500000, "CiA 500 kbit/s", 3), 3));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(800000, "CiA 800 kbit/s", 2), 2));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(1000000, "CiA 1000 kbit/s", 1), 1));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(2000000, "    2000 kbit/s", 10), 10));
			baudRates.Add(new ValbeVanBaudRate(new CanBitrate(1000, UserDefinedBaudrateName, 0, true), 0, true));

			controlCommunicator = new ControlChannelCommunicator();

			controlCommunicator.PacketReceived += OnControlCommunicatorPacketReceived;

			controlCommunicator.Init();

			controlCommunicator.Connect("127.0.0.1", servicePort);
			controlCommunicator.Send(new RequestGatewaysPacket());

			hardwareDlg = new HardwareSelection();
			hardwareDlg.GatewaysRequested += hardwareDlg_GatewaysRequested;
			hardwareDlg.InvokePacket += hardwareDlg_InvokePacket;
			pendingSendQueue = new List<ICanOutgoing>();

			// Both timers first fire after 5000 ms and then every StatisticsTimerInterval, on
			// thread pool threads.
			getStatisticsTimer = new Timer(GetStatisticsTimerProc, null, 5000, StatisticsTimerInterval);
			setIoStateTimer = new Timer(SetIoStateTimerProc, null, 5000, StatisticsTimerInterval);
		}

		/// <summary>
		/// Checks a firmware zip: each entry is extracted to memory, classified by the start
		/// address at offset 8, and its header at 0x300 read for declared size, version and name.
		/// Returns false for an entry under 1024 bytes, a size mismatch, an unclassifiable start
		/// address or any exception; a zip with no entries passes.
		/// </summary>
		private bool ReadFile(string file)
		{
			bool isValid = false;

			try
			{
				using (ZipFile zip = ZipFile.Read(file))
				{
					isValid = true;

					foreach (ZipEntry e in zip)
					{
						FirmwareTypeEnum firmwareType = FirmwareTypeEnum.Unknown;

						using (MemoryStream outputStream = new MemoryStream())
						{
							e.Extract(outputStream);

							uint calculatedFileSize = 0;

							// Shorter images cannot hold the header block read at 0x300.
							if (outputStream.Length < 1024)
							{
								isValid = false;
								return false;
							}

							outputStream.Seek(8, SeekOrigin.Begin);

							byte[] conversionData = new byte[4];
							outputStream.Read(conversionData, 0, 4);

							uint startAddress = EndianHelpers.GetUInt32LittleEndian(conversionData, 0);

							// Checked from the highest threshold down, so an address equal to
							// AddressApplicationStart is Application because it fails the
							// bootloader test first.
							if (startAddress >= AddressBootloaderStart)
							{
								firmwareType = FirmwareTypeEnum.Bootloader;
							}
							else if (startAddress >= AddressApplicationStart)
							{
								firmwareType = FirmwareTypeEnum.Application;
							}
							else if (startAddress >= AddressSystemStart)
							{
								firmwareType = FirmwareTypeEnum.System;
							}
							else
							{
								// The entry is skipped, but isValid stays false, so the whole file
								// is rejected.
								isValid = false;
								continue;
							}

							outputStream.Seek(0x300, SeekOrigin.Begin);

							byte[] firmwareInfo = new byte[256];

							outputStream.Read(firmwareInfo, 0, 256);

							// Header layout: little-endian size at byte 8, major, minor and build
							// at 12, 14 and 16, and up to 46 name bytes from 18, ended early by
							// 0xFF.
							calculatedFileSize = EndianHelpers.GetUInt32LittleEndian(firmwareInfo, 8);

							UInt16 vMajor = EndianHelpers.GetUInt16LittleEndian(firmwareInfo, 12);
							UInt16 vMinor = EndianHelpers.GetUInt16LittleEndian(firmwareInfo, 14);
							UInt16 Build = EndianHelpers.GetUInt16LittleEndian(firmwareInfo, 16);

							StringBuilder firmwareName = new StringBuilder(46);

							int cnt = 0;

							while (cnt < 46)
							{
								if (firmwareInfo[18 + cnt] == 0xFF)
								{
									break;
								}

								firmwareName.Append((char)(firmwareInfo[18 + cnt++]));
							} // while

							switch (firmwareType)
							{
								case FirmwareTypeEnum.System:
									break;
								case FirmwareTypeEnum.Application:
									break;
								case FirmwareTypeEnum.Bootloader:
									break;
								default:
									isValid = false;
									break;
							} // switch

							// The declared size must equal the extracted length, otherwise
							// checking stops with false.
							if (calculatedFileSize != outputStream.Length)
							{
								isValid = false;
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}

			return isValid;
		}

		/// <summary>
		/// Dispatches control channel packets by type; acknowledgements are ignored.
		/// </summary>
		protected virtual void OnControlCommunicatorPacketReceived(object sender, ControlPacketEventArgs e)
		{
			if (e.Packet is AcknowledgePacket)
			{
				return;
			}

			var baudRatePacket = e.Packet as BaudrateInfoPacket;

			if (baudRatePacket != null)
			{
				// Each info packet appends a rate; a repeated packet adds a second entry with the
				// same Bps, and lookups by Bps take the first.
				baudRates.Add(new ValbeVanBaudRate(
					new CanBitrate(baudRatePacket.Baudrate, baudRatePacket.Name, baudRatePacket.ScanOrder), baudRatePacket.ScanOrder));
				return;
			}

			var busStatePacket = e.Packet as BusStatePacket;

			if (busStatePacket != null)
			{
				// Locks are taken in the same order as in GetStatisticsTimerProc,
				// lastBusStateAccessLocker then connectedDevicesAccessLocker. A new serial is
				// added and reported connected; a known one gets its packet and arrival time
				// refreshed.
				lock (lastBusStateAccessLocker)
				{
					DeviceInfo deviceInfo = null;

					lock (connectedDevicesAccessLocker)
					{
						if (!connectedDevices.ContainsKey(busStatePacket.HwSerialNo))
						{
							deviceInfo = new DeviceInfo(busStatePacket, DateTime.UtcNow);
							connectedDevices.Add(busStatePacket.HwSerialNo, deviceInfo);

							OnDeviceConnected(busStatePacket.HwSerialNo);
						}
						else
						{
							deviceInfo = connectedDevices[busStatePacket.HwSerialNo];

							deviceInfo.BusStatePacket = busStatePacket;
							deviceInfo.PacketReceived = DateTime.UtcNow;
						}
					}
				}


				// Only bus state for the selected gateway's controller updates counters and flags,
				// matched on controller, not serial. The four flags each compare the one
				// controller state, so at most one is true.
				if (SelectedGateway != null && busStatePacket.Info == SelectedGateway.CanController)
				{
					ErrCntAck = busStatePacket.AckError;
					ErrCntBit0 = busStatePacket.Bit0Error;
					ErrCntBit1 = busStatePacket.Bit1Error;
					ErrCntCRC = busStatePacket.CrcError;
					ErrCntForm = busStatePacket.FormError;
					ErrCntStuff = busStatePacket.StuffError;
					BusLoad = busStatePacket.Busload;

					BusOff = (busStatePacket.ControllerState == ControllerStates.BusOff);
					Error = (busStatePacket.ControllerState == ControllerStates.Error);
					Warning = (busStatePacket.ControllerState == ControllerStates.Warning);
					Running = (busStatePacket.ControllerState == ControllerStates.Running);

					deviceModeActive = busStatePacket.DeviceModeActive;
				}
			}

			var updateStatePacket = e.Packet as UpdateStatePacket;

			if (updateStatePacket != null)
			{
				if (updateStatePacket.InProgress)
				{
					var xPercent = 0.0;

					// Progress splits the update into thirds: System 0 to 0.33, Application 0.33
					// to 0.66, Bootloader 0.66 to 0.99. For example, System packet 25 of 100 gives
					// 0.0825, reported as 0.08.
					switch (updateStatePacket.FileType)
					{
						case UpdateStatePacket.FileTypeEnum.System:
							xPercent = (((double)updateStatePacket.CurrentUpdatePacket) / ((double)updateStatePacket.NoOfUpdatePackets)) * 0.33;
							break;

						case UpdateStatePacket.FileTypeEnum.Application:
							xPercent = (((double)updateStatePacket.CurrentUpdatePacket) / ((double)updateStatePacket.NoOfUpdatePackets)) * 0.33 + 0.33;
							break;

						case UpdateStatePacket.FileTypeEnum.Bootloader:
							xPercent = (((double)updateStatePacket.CurrentUpdatePacket) / ((double)updateStatePacket.NoOfUpdatePackets)) * 0.33 + 0.66;
							break;
					}

					OnFirmwareUpdateRunning(new FirmwareUpdateRunningEventArgs(Math.Round(xPercent, 2)));
				} // if

				// Finishing the bootloader, the last third, reports 1.
				if (updateStatePacket.Finished && (updateStatePacket.FileType == UpdateStatePacket.FileTypeEnum.Bootloader))
				{
					OnFirmwareUpdateRunning(new FirmwareUpdateRunningEventArgs(1));
				} // if

				if (updateStatePacket.Failed)
				{
					OnFirmwareUpdateFailed();
				} // if

				return;
			}

			// Answer to StartDetectBaudrate: the detected Bps is taken from the table or written
			// into the user-defined entry, stored through BaudRate, and the waiting DetectBaudrate
			// is released.
			ControlCanCouplerPacket ccp = e.Packet as ControlCanCouplerPacket;

			if (ccp != null)
			{
				var newBaudrate = baudRates.FirstOrDefault(b => b.Bps == ccp.Value);

				if (newBaudrate == null)
				{
					newBaudrate = SupportedBaudRates.Where(b => b is ValbeVanBaudRate)
						 .Select(b => b as ValbeVanBaudRate)
						// ReSharper disable once PossibleInvalidOperationException
						.First(b => b.IsUserDefined);

					// ReSharper disable once PossibleInvalidOperationException
					newBaudrate.Bps = (int)ccp.Value;
				}

				BaudRate = newBaudrate;
				baudrateDetectedResetEvent.Set();
			}

			var rwp = e.Packet as ReadWriteValuePacket;

			if (rwp != null)
			{
				// Only read answers for this CommLine are applied; an unknown Bps goes into the
				// user-defined entry, and a rate equal to the current one returns early in the
				// BaudRate setter.
				if (rwp.Action == ReadWriteValuePacket.ReadWriteActionEnum.Read &&
					rwp.Index == (ushort)CommLine)
				{
					var newBaudrate = baudRates.FirstOrDefault(b => b.Bps == rwp.Value);

					if (newBaudrate == null)
					{
						newBaudrate = SupportedBaudRates.Where(b => b is ValbeVanBaudRate)
							 .Select(b => b as ValbeVanBaudRate)
							// ReSharper disable once PossibleInvalidOperationException
							.First(b => b.IsUserDefined);

						// ReSharper disable once PossibleInvalidOperationException
						newBaudrate.Bps = rwp.Value;
					}

					BaudRate = newBaudrate;
				}
			}
		}

		/// <summary>
		/// Re-entry guard: a tick that starts while the previous one still runs returns at once.
		/// </summary>
		private volatile bool isInGetStatisticsTimerProc;

		/// <summary>
		/// Each tick asks the gateway for bus state of the selected controller, then removes
		/// devices whose last bus state is older than DeviceIsGoneMissingTimeout ms, raising
		/// DeviceDisconnected before removal. Does nothing without a selected gateway.
		/// </summary>
		private void GetStatisticsTimerProc(object state)
		{
			if (SelectedGateway == null)
				return;

			if (isInGetStatisticsTimerProc)
				return;

			isInGetStatisticsTimerProc = true;
			try
			{

				var rbsp = new RequestBusStatePacket();
				rbsp.HwSerialNo = SelectedGateway.SerialNo;
				rbsp.Info = CommLine;

				controlCommunicator.Send(rbsp);

				// Waits at most one interval for each lock; if either is busy, pruning is skipped
				// for this tick.
				if (Monitor.TryEnter(lastBusStateAccessLocker, StatisticsTimerInterval))
				{
					try
					{
						if (Monitor.TryEnter(connectedDevicesAccessLocker, StatisticsTimerInterval))
						{
							try
							{
								// A NaN timeout disables pruning; the finally blocks still release
								// both locks.
								var timeout = controlCommunicator.DeviceIsGoneMissingTimeout;

								// no timeout!
								if (double.IsNaN(timeout))
									return;

								// Iterates a copy so entries can be removed inside the loop. With
								// a 3000 ms timeout, a device last heard 3500 ms ago is dropped.
								foreach (var d in connectedDevices.ToList())
								{
									// without an update within the timeout we signal as disconnected
									if ((DateTime.UtcNow - d.Value.PacketReceived).TotalMilliseconds > timeout)
									{
										OnDeviceDisconnected(d.Key);
										connectedDevices.Remove(d.Key);
									}
								}
							}
							finally
							{
								Monitor.Exit(connectedDevicesAccessLocker);
							}
						}
					}
					finally
					{
						Monitor.Exit(lastBusStateAccessLocker);
					}
				}
			}
			finally
			{
				isInGetStatisticsTimerProc = false;
			}
		}

		/// <param name="timeout">Timeout in milliseconds</param>
		public void SetDeviceIsGoneMissingTimeout(
			double timeout = 3000)
		{
			// Sets the silence limit GetStatisticsTimerProc uses to drop devices; NaN turns
			// dropping off.
			controlCommunicator.DeviceIsGoneMissingTimeout = timeout;
		}

		/// <summary>
		/// Called every second by setIoStateTimer; does nothing here.
		/// </summary>
		protected virtual void SetIoStateTimerProc(object state)
		{
		}

		private void MessageHelper(string message)
		{
			if (messageWindow != null)
			{
				messageWindow.Print("CAN-Interface", -1, -1, message);
			}
		}

		/// <summary>
		/// Data channel callback; packets other than CanDataPacket are ignored. An echo is matched
		/// to the earliest queued package with equal COBID and RTR flag plus, for remote requests,
		/// equal DLC, or else equal data length and bytes; unmatched echoes are reported and
		/// dropped. Other frames become incoming packages.
		/// </summary>
		private void communicator_PacketReceived(object sender, ValbeVanPacketEventArgs e)
		{
			var packet = e.Packet as CanDataPacket;

			if (packet == null)
			{
				return;
			}

            if (packet.IsTxEcho)
            {
                lock (pendingSendQueueLocker)
                {
                    ICanOutgoing matchingPackage = null;

                    foreach (var s in pendingSendQueue.Where(s => s.COBID == packet.CobId && s.RTR == packet.RTR))
                    {
                        if (s.RTR)
                        {
                            if (s.DLC != packet.CanDataLen)
                            {
                                continue;
                            }

                            matchingPackage = s;
                            break;
                        }

                        if ((s.Data != null ? s.Data.Length : 0) == packet.CanDataLen)
						{
							var isMatch = true;

							for (int i = 0; i < packet.CanDataLen; i++)
							{
								if (s.Data[i] != packet.CanData[i])
								{
									isMatch = false;
									break;
								}
							}

							if (!isMatch)
							{
								continue;
							}
							matchingPackage = s;
							break;
						}
					}

					if (matchingPackage == null)
					{
						MessageHelper("TxEcho received, no matching TX-packet found");
						return;
					}

					// The echo advances the running timestamp like a received frame, so
					// PackageSent carries the echo's time.
					UpdateInternalTimeStamp(packet);

					matchingPackage.Time = startDateTime.AddTicks(lastPackageReceived.Ticks);
					OnPackageSent(matchingPackage);

					// Removing the matched entry lets an identical later package match the next
					// echo.
					pendingSendQueue.Remove(matchingPackage);
				}
			}
			else
			{
				var finalPackage = CreateIncomingPackage(packet);
				OnPackageReceivedUnfiltered(new CanIncoming[] { (CanIncoming)finalPackage });
			}
		}

		/// <summary>
		/// Sends only the file path to the service, after checking it exists and passes ReadFile;
		/// progress and failure come back as UpdateStatePacket answers.
		/// </summary>
		public bool RequestFirmwareUpdate(string file)
		{
			if (!File.Exists(file))
			{
				MessageHelper("firmware " + file + " not found");

				return false;
			}

			if (!ReadFile(file))
			{
				MessageHelper("firmware " + file + " not valid");
				return false;
			}

			RequestFirmwareUpdatePacket rfup = new RequestFirmwareUpdatePacket();

			rfup.FileLocation = file;

			controlCommunicator.Send(rfup);

			return true;
		}

		/// <summary>
		/// Advances the running timestamp, then builds a remote request from the DLC or a data
		/// frame from at most 8 payload bytes; a CanDataLen of 12 copies 8.
		/// </summary>
		private ICanIncoming CreateIncomingPackage(CanDataPacket canPacket)
		{
			if (canPacket == null)
			{
				return null;
			}

			UpdateInternalTimeStamp(canPacket);

			ICanIncoming canMsg = null;

			if (canPacket.RTR)
			{
				canMsg = new CanIncoming((int)canPacket.CobId, canPacket.CanDataLen,
				startDateTime.AddTicks(lastPackageReceived.Ticks));
			}
			else
			{
				var length = canPacket.CanDataLen > 8 ? 8 : canPacket.CanDataLen;
				var data = new byte[length];
				Buffer.BlockCopy(canPacket.CanData, 0, data, 0, length);

				canMsg = new CanIncoming((int)canPacket.CobId, data,
					startDateTime.AddTicks(lastPackageReceived.Ticks));
			}


			return canMsg;
		}

		/// <summary>
		/// Adds the elapsed ms between 16-bit gateway stamps with wrap-around: last 65530 and new 4
		/// give (4 - 65530 + 65536) &amp; 65535 = 10 ms. Gaps of 65536 ms or more cannot be told
		/// apart from shorter ones.
		/// </summary>
		private void UpdateInternalTimeStamp(CanDataPacket canPacket)
		{
			lastPackageReceived =
				lastPackageReceived.AddMilliseconds(
					(canPacket.Timestamp - lastPacketTimeStamp + ushort.MaxValue + 1) & ushort.MaxValue);
			lastPacketTimeStamp = canPacket.Timestamp;
		}

		/// <summary>
		/// Needs a selected gateway, otherwise it only prints a message. Writing Online true
		/// disposes and rebuilds the data communicator and resends the settings; the setter catches
		/// its own exceptions.
		/// </summary>
		private void Recover()
		{
			if (SelectedGateway == null)
			{
				MessageHelper("no hardware selected");
				return;
			}

			try
			{
				errorCnt++;

				initialized = false;

				initialized = true;
				Online = true;

				errorCnt = 0;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Answers the dialog's gateway request; with Refresh the list is cleared first, so
		/// Gateways blocks for a new scan of up to ScanForGatewaysTimeout.
		/// </summary>
		private void hardwareDlg_GatewaysRequested(object sender, GatewayListEventArgs e)
		{
			if (e.Refresh)
			{
				InvalidateGateways();
			}

			e.Gateways = Gateways;
		}

		/// <summary>
		/// Lets the dialog send control packets; skipped once the control channel is disposed.
		/// </summary>
		private void hardwareDlg_InvokePacket(object sender, ControlPacketEventArgs e)
		{
			if (controlCommunicator == null)
			{
				return;
			}
			controlCommunicator.Send(e.Packet);
		}

		public virtual string GetMenuName()
		{
			return "ValbeVanBase";
		}

		/// <summary>
		/// MenuItems must be assigned first, since the ReadOnlyCollection constructor rejects null.
		/// </summary>
		public ReadOnlyCollection<MenuItem> GetMenuCommands()
		{
			return new ReadOnlyCollection<MenuItem>(MenuItems);
		}

		public virtual bool MenuItemSelected(MenuItem item)
		{
			return true;
		}

		/// <summary>
		/// Only records the request in IoWasSet.
		/// </summary>
		public void SetIoState()
		{
			IoWasSet = true;
		}

		/// <summary>
		/// Skipped while offline; otherwise marks the device type as Usb2Can and sends the output
		/// state on the control channel.
		/// </summary>
		protected virtual void SendIoState(QuanoTia.SysaTixStatePacket.OutputDataEnum state)
		{
			if (!Online)
			{
				return;
			}

			Device = DeviceEnum.Usb2Can;

			var usb2can = new QuanoTia.ControlCommunication.SysaTixStatePacket();
			usb2can.OutputData = state;
			controlCommunicator.Send(usb2can);
		}

		/// <summary>
		/// Raised through EventHelpers with this instance as sender.
		/// </summary>
		protected void OnFirmwareUpdateFailed()
		{
			EventHelpers<EventArgs>.SignalEventAsync(FirmwareUpdateFailed, this);
		}

		protected void OnFirmwareUpdateRunning(FirmwareUpdateRunningEventArgs args)
		{
			EventHelpers<FirmwareUpdateRunningEventArgs>.SignalEventAsync(FirmwareUpdateRunning, this, args);
		}

		/// <summary>
		/// Called while both device locks are held, after the serial is added, so Online here only
		/// reflects whether a data communicator exists; for the selected gateway without one,
		/// Online is set to build it. The Online getter re-enters connectedDevicesAccessLocker,
		/// which Monitor allows on the same thread.
		/// </summary>
		protected void OnDeviceConnected(uint hwSerialNo)
		{
			if (hwSerialNo == UniqueHardwareID)
			{
				if (!Online)
				{
					Online = true;
				}
			}

			EventHelpers<DeviceConnectedStateChanged>.SignalEventAsync(DeviceConnected, this, new DeviceConnectedStateChanged((int)hwSerialNo));
		}

		/// <summary>
		/// Called by the timer before the serial is removed, so the device still counts toward
		/// Online; for the selected gateway the data communicator is torn down.
		/// </summary>
		protected void OnDeviceDisconnected(uint hwSerialNo)
		{
			if (hwSerialNo == UniqueHardwareID)
			{
				if (Online)
				{
					Online = false;
				}
			}

			EventHelpers<DeviceConnectedStateChanged>.SignalEventAsync(DeviceDisconnected, this, new DeviceConnectedStateChanged((int)hwSerialNo));
		}
	}
}
