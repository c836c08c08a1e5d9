/*
 * Connects a CAN controller, reached through the Ixxat VCI3 bus access layer, to the application's
 * CAN interface contracts. The device comes from a HardwareSelection dialog, and lazy properties
 * open its channel, control and socket objects on first use. Send writes frames through the
 * channel writer. A background thread polls the channel reader while readThreadEnable is set: it
 * turns data frames into packages, counts error frames, matches self-received echoes against
 * pendingSendQueue to raise PackageSent, and passes the rest to PackageReceivedUnfiltered. The
 * Online setter initialises, starts and stops the line. Reset, Recover and HardwareChanged release
 * the VCI objects through Dispose so the lazy properties reopen them on next use.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Threading;

using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using Ixxat.Vci3;
using Ixxat.Vci3.Bal;
using Ixxat.Vci3.Bal.Can;

using ControlsBase;
using SysaTix;

namespace VCIv3Interface
{
	/// <summary>
	/// The flags Passive, TxEcho, CAN20Aactive and CAN20Bactive are read only when the line is
	/// initialised (through OperatingMode) or when a frame is built, so a change takes effect at
	/// the next Online= true or Send.
	/// </summary>
	public class VCIv3Interface : CanComm.ICanInterface, CommBase.ICommInterface, IDisposable, ICloneable, CanComm.ICanInterfaceSettings
	{
		/// <summary>
		/// Codes held in the first data byte of an error frame, which ReadThreadProc compares to
		/// pick a counter; a code of 5 matches none of them and is dropped without being counted.
		/// </summary>
		private const byte ErrorStuff= 1;
		private const byte ErrorForm= 2;
		private const byte ErrorAck= 3;
		private const byte ErrorBit= 4;
		private const byte ErrorCrc= 6;
		private const byte ErrorOther= 7;

		/// <summary>
		/// Both flags are written by UI calls and read by the reader thread, hence volatile;
		/// initialized gates the Online getter and Save, and readThreadEnable gates each polling
		/// pass.
		/// </summary>
		private volatile bool initialized;
		private volatile bool readThreadEnable;
		private HardwareSelection hardwareDlg;
		private ICanChannel channelBuffer;
		private ICanMessageReader msgReaderBuffer;
		private ICanMessageWriter msgWriterBuffer;
		private ICanControl canControlBuffer;
		private ICanSocket canSocket;
		private Thread readThread;
		private bool can20bActive;
		/// <summary>
		/// Packages sent while TxEcho is on wait here for their self-received copy; Send, Reset and
		/// the reader thread all lock the list itself before touching it.
		/// </summary>
		private ArrayList pendingSendQueue;
		/// <summary>
		/// Incremented only by the reader thread and reported by GetStatus as entries 6 to 12; they
		/// keep accumulating across Reset.
		/// </summary>
		private volatile uint errCntStuff;
		private volatile uint errCntForm;
		private volatile uint errCntAck;
		private volatile uint errCntBit1;
		private volatile uint errCntBit0;
		private volatile uint errCntCRC;
		private volatile uint errCntOther;
		/// <summary>
		/// Zero means not yet read; TimeStampDiv fills it from the socket on first use.
		/// </summary>
		private uint timestampDiv;
		private CanOperatingModes operatingMode;
		private CanBitrate[] bitRates;
		private VCIv3BaudRate[] baudRates;
		private VCIv3BaudRate baudrate;
		private bool passive;
		private bool txEcho;
		private IBalObject balObjBuffer;
		private IMessageWindow messageWindow;
		/// <summary>
		/// Frame timestamps become a DateTime counted from year 1; adding startDateTime's ticks
		/// maps them to wall-clock time, and lastPackageReceived keeps the latest raw value for
		/// SetCurrentTime.
		/// </summary>
		private DateTime startDateTime;
		private DateTime lastPackageReceived;
		/// <summary>
		/// Static, so it is shared by all instances; Recover raises it and clears it only after
		/// success, and the Online setter calls Recover only while it is zero, so a failure during
		/// recovery clears initialized instead of recovering again.
		/// </summary>
		private static int errorCnt;

		private bool can20aActive= true;
		/// <summary>
		/// Opens socket 0 as a channel with 16384-entry receive and transmit FIFOs, non-exclusive,
		/// and activates it. On a VciException it reports the error, runs Recover and returns null,
		/// so the writer and reader getters can fail with a NullReferenceException, which Send
		/// catches.
		/// </summary>
		private ICanChannel CanChannel
		{
			get
			{
				try
				{
					if (channelBuffer == null)
					{
						channelBuffer= (ICanChannel)balObj.OpenSocket(0,typeof(ICanChannel));
						channelBuffer.Initialize(16384,16384,false);
						channelBuffer.Activate();
					}
					return channelBuffer;
				}
				catch (VciException e)
				{
					MessageHelper(e.Message);
					Recover();
					return null;
				}

			}
		}
		/// <summary>
		/// The writer and reader are cached; Dispose clears the caches so the next access opens
		/// them again from a fresh channel.
		/// </summary>
		private ICanMessageWriter canWriter
		{
			get
			{
				if (msgWriterBuffer == null)
				{
					msgWriterBuffer = CanChannel.GetMessageWriter();
				}
				return msgWriterBuffer;
			}
		}
		/// <summary>
		/// Locked because the reader thread and GetStatus can both reach this getter at the same
		/// time.
		/// </summary>
		private ICanMessageReader canReader
		{
			get
			{
				lock(this)
				{
					if (msgReaderBuffer == null)
					{
						msgReaderBuffer= CanChannel.GetMessageReader();
					}
					return msgReaderBuffer;
				}
			}
		}
		private ICanControl canControl
		{
			get
			{
				if (canControlBuffer == null)
				{
					canControlBuffer = (ICanControl)balObj.OpenSocket(0,typeof(ICanControl));
				}
				return canControlBuffer;
			}
		}
		private ICanSocket CanSocket
		{
			get
			{
				if (canSocket == null)
				{
					canSocket = (ICanSocket)balObj.OpenSocket(0,typeof(ICanSocket));
				}
				return canSocket;
			}
		}
		/// <summary>
		/// Timestamp ticks per second, the clock frequency divided by the counter divisor; for
		/// example an 80 MHz clock with divisor 80 gives 1,000,000, so a timestamp of 2,500,000
		/// reads as 2.5 s.
		/// </summary>
		private uint TimeStampDiv
		{
			get
			{
				if (timestampDiv == 0)
				{
					timestampDiv= CanSocket.ClockFrequency / CanSocket.TimeStampCounterDivisor;
				}
				return timestampDiv;
			}
		}
		/// <summary>
		/// ErrFrame is always set so error frames reach the reader and feed the counters. ListOnly
		/// is added when Passive is set, and Standard and/or Extended follow the two CAN 2.0 flags;
		/// with both flags off only ErrFrame (plus ListOnly) is set.
		/// </summary>
		private CanOperatingModes OperatingMode
		{
			get
			{
				operatingMode= CanOperatingModes.ErrFrame;
				if (Passive)
				{
					operatingMode|= CanOperatingModes.ListOnly;
				}
				if (CAN20Aactive && !CAN20Bactive)
				{
					operatingMode|= CanOperatingModes.Standard;
				}
				if (!CAN20Aactive && CAN20Bactive)
				{
					operatingMode|= CanOperatingModes.Extended;
				}
				if (CAN20Aactive && CAN20Bactive)
				{
					operatingMode|= CanOperatingModes.Standard | CanOperatingModes.Extended;
				}
				return operatingMode;
			}
		}
		private IVciDevice canDevice
		{
			get
			{
				if (hardwareDlg != null)
				{
					return hardwareDlg.Device;
				}
				return null;
			}
		}
		public bool CAN20B
		{
			get {return true;}
		}
		/// <summary>
		/// Any failure opening the control object, such as having no device, reports the feature as
		/// absent.
		/// </summary>
		public bool CAN20AoB
		{
			get
			{
				try
				{
					return (canControl.Features & CanFeatures.StdOrExt) != 0;
				}
				catch
				{
					return false;
				}
			}
		}
		public bool CAN20AuB
		{
			get
			{
				try
				{
					return (canControl.Features & CanFeatures.StdAndExt) != 0;
				}
				catch
				{
					return false;
				}
			}
		}
		/// <summary>
		/// Any failure, including the NullReferenceException raised when canDevice is null, becomes
		/// a VciException, so callers that catch VciException also handle the case of no device
		/// being selected.
		/// </summary>
		private IBalObject balObj
		{
			get
			{
				if (balObjBuffer == null)
				{
					try
					{
						balObjBuffer= canDevice.OpenBusAccessLayer();
					}
					catch (Exception e)
					{
						throw new VciException("No device selected",e);
					}
				}
				return balObjBuffer;
			}
		}

		private volatile string uniqueHardwareID= "";

		/// <summary>
		/// The order is fixed: GetStatus fills the entries by index, and GetWarningLevel parses
		/// entries 2 to 5 as booleans.
		/// </summary>
		private CanComm.CanStatus[] status= new CanComm.CanStatus[]{
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[0]),
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[1]),
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[2]),
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[3]),
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[4]),
																	   new CanComm.CanStatus(CanComm.CanStatus.CommonNames[5]),
																	   new CanComm.CanStatus("Stuff error"),
																	   new CanComm.CanStatus("Form error"),
																	   new CanComm.CanStatus("Acknowledge error"),
																	   new CanComm.CanStatus("Bit 1 error"),
																	   new CanComm.CanStatus("Bit 0 error"),
																	   new CanComm.CanStatus("CRC error"),
																	   new CanComm.CanStatus("Other")};
		private string name= string.Empty;
		private string manufacturer= string.Empty;
		private Auth auth= MainFrame.auth;

		public event Can.Delegates.CanOutgoing PackageSent;
		public event Can.Delegates.CanOutgoingError PackageSendError;
		public event Can.Delegates.CanIncoming PackageReceivedUnfiltered;


		/// <summary>
		/// Builds one VCIv3BaudRate per CiA bitrate, carrying its index. The reader thread is
		/// created here but not started; the Online setter starts it.
		/// </summary>
		public VCIv3Interface(IMessageWindow messageWindow)
		{
			this.messageWindow= new MessageWindowInvoker(messageWindow);

			bitRates= CanBitrate.CiaBitRates;
			baudRates= new VCIv3BaudRate[bitRates.Length];
			for (uint i= 0; i < bitRates.Length; i++)
			{
				baudRates[i]= new VCIv3BaudRate(bitRates[i],i);
			}

			name= "IXXAT VCI";

			hardwareDlg= new HardwareSelection();
			hardwareDlg.HardwareChanged += new HardwareSelection.HardwareChangedDelegate(HardwareChanged);
			CreateReadThread(false);

			pendingSendQueue= new ArrayList();
		}

		~VCIv3Interface()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns false when no writer can be obtained, whether because no device is selected or
		/// the channel failed to open.
		/// </summary>
		public bool Send(Can.ICanOutgoing package)
		{
			try
			{
				if (canWriter == null) {return false;}
			}
			catch (Exception) {return false;}

			CanMessage message= new CanMessage();
			message.Identifier= (uint)package.COBID;

			// Copies the data byte by byte and casts its length to byte for DataLength.
			if (package.Data != null)
			{
				for (int i= 0; i < package.Data.Length; i++)
				{
					message[i]= package.Data[i];
				}
				message.DataLength= (byte)package.Data.Length;
			}
			else
			{
				message.DataLength= 0;
			}
			message.FrameType= CanMsgFrameType.Data;
			message.TimeStamp= 0;

			// A remote frame carries no payload, so DataLength is set from the package's DLC
			// instead.
			if (package.RTR)
			{
				message.RemoteTransmissionRequest= true;
				message.DataLength= package.DLC;
			}

			if (TxEcho)
			{
				message.SelfReceptionRequest= true;
			}
			else
			{
				message.SelfReceptionRequest= false;
			}

			// When 2.0B is active, every frame is sent in extended format, even if 2.0A is active
			// as well.
			if (CAN20Bactive) 
			{
				message.ExtendedFrameFormat= true;
			}

			bool result= canWriter.SendMessage(message);
			// With TxEcho on, PackageSent waits until the reader thread sees the echoed frame;
			// otherwise it fires as soon as the writer accepts the frame. On a rejected frame,
			// PackageSendError receives a CANTxFailedException.
			if (result)
			{
				if (TxEcho)
				{
					lock (pendingSendQueue) {pendingSendQueue.Add(package);}
					return result;
				}
				else if (PackageSent != null)
				{
					PackageSent(package);
					return result;
				}
			}
			else if (PackageSendError != null)
			{
				PackageSendError(new CanComm.CANOutgoingErr(package,new CanComm.CANTxFailedException("Tx failed")));
			}

			return result;
		}

		/// <summary>
		/// Returns the same array instance on every call. If an exception occurs part-way through,
		/// the entries not yet reached keep their previous values.
		/// </summary>
		public CanComm.CanStatus[] GetStatus()
		{
			try
			{
				status[0].Value= string.Format("{0}%",canControl.LineStatus.Busload);
				status[1].Value= canControl.LineStatus.IsTransmitPending.ToString();
				status[2].Value= canControl.LineStatus.IsInInitMode.ToString();
				// Reports True when the receive FIFO is full, that is when FillCount has reached
				// Capacity.
				status[3].Value= (canReader.Capacity - canReader.FillCount > 0) ? "False" : "True";
				status[4].Value= canControl.LineStatus.HasErrorOverrun.ToString();
				status[5].Value= canControl.LineStatus.IsBusOff.ToString();
				status[6].Value= errCntStuff.ToString();
				status[7].Value= errCntForm.ToString();
				status[8].Value= errCntAck.ToString();
				status[9].Value= errCntBit1.ToString();
				status[10].Value= errCntBit0.ToString();
				status[11].Value= errCntCRC.ToString();
				status[12].Value= errCntOther.ToString();
			}
			catch (Exception) {}
			
			return status;
		}

		/// <summary>
		/// Conditions are checked in order, and each later Error overrides an earlier Warning. For
		/// example, an error overrun together with bus-off yields Error with "Error warning\nBus
		/// off" once the leading newline is trimmed. Any parse failure or exception yields Error
		/// with "Invalid status".
		/// </summary>
		public CanComm.WarningLevel GetWarningLevel(out string warning)
		{
			warning= string.Empty;
			CanComm.WarningLevel level= CanComm.WarningLevel.No;

			try
			{
				CanComm.CanStatus[] status= GetStatus();
				if (status.GetLength(0) < 6) {return level;}
				if (bool.Parse(status[4].Value))
				{
					level= CanComm.WarningLevel.Warning;
					warning+= "\nError warning";
				}
				if (bool.Parse(status[2].Value))
				{
					level= CanComm.WarningLevel.Error;
					warning+= "\nInit Mode";
				}
				if (bool.Parse(status[3].Value))
				{
					level= CanComm.WarningLevel.Error;
					warning+= "\nData overrun";
				}
				if (bool.Parse(status[5].Value))
				{
					level= CanComm.WarningLevel.Error;
					warning+= "\nBus off";
				}
			}
			catch
			{
				warning= "Invalid status";
				level= CanComm.WarningLevel.Error;
			}

			// Every message is appended with a leading newline, so only the first one needs
			// trimming.
			warning= warning.TrimStart('\n');

			return level;
		}

		/// <summary>
		/// Does nothing until both a baud rate and a device are set.
		/// </summary>
		public void Reset()
		{
			if (BaudRate == null || hardwareDlg.Device == null)
			{
				return;
			}

			try
			{
				initialized= false;
				Online= false;
				canControl.ResetLine();
				// Releases every VCI object but keeps the thread and the dialog; Online= true then
				// reopens them through the lazy properties and initialises the line again.
				Dispose(false);
				// Queued echoes are dropped because the line reset means they will not arrive.
				lock (pendingSendQueue) {pendingSendQueue.Clear();}
				Online= true;
				initialized= true;
			}
			catch
			{
				Recover();
			}
		}

		public CanComm.IBaudRate[] SupportedBaudRates
		{
			get
			{
				CanComm.IBaudRate[] result= baudRates;
				return result;
			}
		}

		/// <summary>
		/// The setter casts its value, so anything other than a VCIv3BaudRate or null throws
		/// InvalidCastException.
		/// </summary>
		public CanComm.IBaudRate BaudRate
		{
			get
			{
				return baudrate;
			}
			set
			{
				baudrate= (VCIv3BaudRate)value;
			}
		}

		public bool Passive
		{
			get
			{
				return passive;
			}
			set
			{
				passive= value;
			}
		}

		public bool TxEcho
		{
			get
			{
				return txEcho;
			}
			set
			{
				txEcho= value;
			}
		}

		public bool CAN20Aactive
		{
			get {return can20aActive;}
			set {can20aActive= value;}
		}


		public bool CAN20Bactive
		{
			get {return can20bActive;}
			set {can20bActive= value;}
		}

		public bool BaudrateDetectionCapable()
		{
			return true;
		}

		/// <summary>
		/// Takes the line offline while the controller probes the CiA bitrate table, then brings it
		/// back online. Returns null when no rate is found or a VciException occurs.
		/// </summary>
		public CanComm.IBaudRate DetectBaudrate(int timeout)
		{

			CanComm.IBaudRate baud= null;
			int i= -1;
			try
			{
				bool temp= Online;
				if (temp)
				{
					Online= false;
				}
				i= canControl.DetectBaud(100,bitRates);
				if (temp)
				{
					Online= true;
				}
			}
			catch (VciException)
			{
			}
			finally
			{
				if (i > -1)
				{
					baud= new VCIv3BaudRate(bitRates[i],0);
				}
			}

			return baud;
		}

		public string Name
		{
			get {return name;}
		}

		public string Manufacturer
		{
			get {return manufacturer;}
		}

		public string Info
		{
			get {return "IXXAT Automation GmbH";}
		}

		public bool Online
		{
			// Reports false when not initialised, when the line is bus-off or in init mode, or
			// when reading the line status throws.
			get
			{
				bool result= false;
				try
				{
					if (initialized)
					{
						// A stopped line (init mode) is offline as well.
						result= !canControl.LineStatus.IsBusOff && !canControl.LineStatus.IsInInitMode;
					}
					return result;
				}
				catch
				{
					return result;
				}
			}
			set
			{
				try
				{
					if (value)
					{
						// A failed authorisation check stops the line and the reader loop instead
						// of bringing the line up.
						if (!IsAuthorized())
						{
							readThreadEnable= false;
							canControl.StopLine();
							return;
						}

						// A null baudrate throws here, and the general catch below only reports
						// it.
						canControl.InitLine(OperatingMode,baudrate.Bitrate);
						// Start is called only while the thread has not yet run, because a Thread
						// cannot be started twice.
						if (this.readThread.ThreadState != System.Threading.ThreadState.Running && this.readThread.ThreadState != System.Threading.ThreadState.WaitSleepJoin)
							this.readThread.Start();
						readThreadEnable= true;
						canControl.StartLine();
						// Storing the ID lets HardwareChanged announce a removal only for a device
						// that has been online.
						uniqueHardwareID= hardwareDlg.Device.UniqueHardwareId.ToString();
					}
					else
					{
						readThreadEnable= false;
						canControl.StopLine();
					}
				}
				catch(VciException e) 
				{
					MessageHelper(e.Message);
					// Only the first failure triggers Recover; a failure during a recovery just
					// marks the interface uninitialised.
					if (errorCnt == 0)
						Recover();
					else
						initialized= false;
				}
				catch(Exception e)
				{
					MessageHelper(e.Message);
				}
			}
		}

		private delegate void DeferedLoadDelegate(string xmlString);
		/// <summary>
		/// Produces XML only once initialised, and an empty string otherwise or on any error. The
		/// attribute names must match the ones DeferedLoad reads.
		/// </summary>
		public string Save()
		{
			try
			{
				lock(this)
				{
					if (initialized)
					{
						StringWriter stringWriter = new StringWriter();
						XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);

						xmlWriter.WriteStartElement("Settings");
						xmlWriter.WriteAttributeString("hardwareID", hardwareDlg.Device.UniqueHardwareId.ToString());
						xmlWriter.WriteAttributeString("baudrate", baudrate.Name);
						xmlWriter.WriteAttributeString("passive", XmlConvert.ToString(passive));
						xmlWriter.WriteAttributeString("txecho", XmlConvert.ToString(txEcho));
						xmlWriter.WriteAttributeString("can20A", XmlConvert.ToString(can20aActive));
						xmlWriter.WriteAttributeString("can20B", XmlConvert.ToString(can20bActive));
						xmlWriter.WriteEndElement();
						xmlWriter.Close();
						return stringWriter.ToString();		
					}
					return string.Empty;
				}
			}
			catch {return string.Empty;}
		}
		/// <summary>
		/// Returns at once; the settings are applied on a thread-pool thread through the delegate's
		/// BeginInvoke, so the caller sees no result or error.
		/// </summary>
		public void Load(string xmlString)
		{
			DeferedLoadDelegate d= new DeferedLoadDelegate(DeferedLoad);
			d.BeginInvoke(xmlString,null,null);
		}
		/// <summary>
		/// Runs under the same lock(this) as Save, CreatePackage and the reader getter.
		/// </summary>
		private void DeferedLoad(string xmlString)
		{
			lock (this)
			{
				XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
				XmlTextReader xmlReader = new XmlTextReader(xmlString, XmlNodeType.Element, context);
				// Reads the string as an element fragment with no resolver, so nothing external is
				// fetched.
				xmlReader.XmlResolver = null;
				try
				{
					if (!xmlReader.IsStartElement("Settings")) {return;}

					string uniqueID= xmlReader["hardwareID"];
					uniqueHardwareID= uniqueID;
					string baud= xmlReader["baudrate"];
					VCIv3BaudRate baudrate= null;
					// Looks up the rate by name; if no name matches, BaudRate is set to null.
					foreach (VCIv3BaudRate rate in SupportedBaudRates)
					{
						if (rate.Name == baud)
						{
							baudrate= rate;
							break;
						}
					}
					hardwareDlg.SetDevice(uniqueID);
					BaudRate= baudrate;
					passive= XmlConvert.ToBoolean(xmlReader["passive"]);
					txEcho= XmlConvert.ToBoolean(xmlReader["txecho"]);
					can20aActive= XmlConvert.ToBoolean(xmlReader["can20A"]);
					can20bActive= XmlConvert.ToBoolean(xmlReader["can20B"]);

					name= hardwareDlg.HardwareName;
					manufacturer= hardwareDlg.HardwareManufacturer;

					// An empty hardware name means the stored device was not found, so the line
					// stays offline and the default name is restored.
					if (name != string.Empty)
					{
						Online= true;
						initialized= true;
					}
					else
					{
						name= "IXXAT VCI";
					}
				}
				catch (Exception)
				{
					// The local of this name is out of scope here, so this clears the field; Reset
					// then returns early until a rate is set again.
					baudrate= null;
				}
			}
		}

		/// <summary>
		/// With disposing true, the reader thread is aborted and the dialog disposed; both paths
		/// release the VCI objects.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (hardwareDlg != null) {hardwareDlg.HardwareChanged -= new HardwareSelection.HardwareChangedDelegate(HardwareChanged);}
			if (disposing)
			{
				readThread.Abort();
				hardwareDlg.Dispose();
			}
			// The objects opened from the bus access layer are disposed before the layer itself.
			DisposeObj(canSocket);
			DisposeObj(canControlBuffer);
			DisposeObj(msgReaderBuffer);
			DisposeObj(msgWriterBuffer);
			DisposeObj(channelBuffer);
			DisposeObj(balObjBuffer);

			canControlBuffer= null;
			msgReaderBuffer= null;
			msgWriterBuffer= null;
			channelBuffer= null;
			balObjBuffer= null;
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public Object Clone()
		{
			return null;
		}

		/// <summary>
		/// An initialised interface returns true without showing the dialog; a selection with an
		/// empty hardware name counts as no selection.
		/// </summary>
		public bool OnSelect()
		{
			if (initialized) {return true;}

			bool result= false;
			if (hardwareDlg.ShowDialog() == DialogResult.OK)
			{
				name= hardwareDlg.HardwareName;
				manufacturer= hardwareDlg.HardwareManufacturer;
				if (name != string.Empty)
				{
					result= true;
					initialized= true;
				}
				else
				{
					name= "IXXAT VCI";
					initialized= false;
				}
			}
			return result;
		}

		/// <summary>
		/// Succeeds at once when the stored authorisation passes the first check. Otherwise, if the
		/// second check passes, it computes the remaining demo hours and shows the expiry message
		/// when none are left, then offers the activation dialog.
		/// </summary>
		private bool IsAuthorized()
		{
			// The two CheckAuth calls differ only in the last argument; only the first one counts
			// as already authorised.
			if (auth != null && BitTiming.CheckAuth(auth,DateTime.Now,false))
			{
				return true;
			}
			else
			{
				if (auth != null && BitTiming.CheckAuth(auth,DateTime.Now,true))
				{
					int left= BitTiming.TimeLeft();
					int hours= BitTiming.Demo(auth.HardwareID,auth.Key) - left;
					if (left != -1 && hours <= 0)
					{
						MessageBox.Show(string.Format(RM.GetString("msg.demoexpired"),-hours));
					}
				}

				// Cancelling the dialog returns false; on OK a new Auth is built from the entries
				// and serialised as XML into the config directory.
				using (ActivateDlg dlg= new ActivateDlg(auth))
				{
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						auth= new Auth();
						auth.UserName= dlg.RegisterUserName;
						auth.CompanyName= dlg.RegisterCompanyName;
						auth.SerialNumber= dlg.SerialNumber;
						auth.HardwareID= dlg.HardwareID;
						auth.Key= dlg.Key;

						TextWriter authFile= null;
						try
						{
							authFile= new StreamWriter(Path.Combine(ApplicationSettings.Settings.ConfigDir,"selverel.dll"));
							XmlSerializer format= new XmlSerializer(typeof(Auth));
							format.Serialize(authFile,auth);
							authFile.Close();
						}
						catch
						{
						}
						finally {if (authFile!=null) authFile.Close();}

						// If the entries fail for today, offsets of -3 to +1 days are tried, and i
						// keeps the offset that passed.
						bool valid= BitTiming.CheckAuth(auth,DateTime.Now,true);
						int i= 0;
						if (!valid)
						{
							for (i= -3; i <= 1; i++)
							{
								valid= BitTiming.CheckAuth(auth,DateTime.Now.AddDays(i),true);
								if (valid) {break;}
							}
						}
						if (valid)
						{
							try
							{
								// For a non-zero offset, the stored HardwareID is regenerated for
								// that shifted date before the file is written again.
								if (i != 0)
								{
									TextWriter authWriter= null;
									auth.HardwareID= SysaTix.BitTiming.GenerateChallenge(auth.UserName,auth.CompanyName,SysaTix.BitTiming.Serial(auth.SerialNumber),DateTime.Now.AddDays(i));
									try
									{
										authWriter= new StreamWriter(Path.Combine(ApplicationSettings.Settings.ConfigDir,"selverel.dll"));
										XmlSerializer format= new XmlSerializer(typeof(Auth));
										format.Serialize(authWriter,auth);
										authWriter.Close();
									}
									catch
									{
									}
									finally
									{
										if (authWriter != null) {authWriter.Close();}
									}
								}
								// The date, shifted by the same offset, is stored through both
								// calls before success is reported.
								SysaTix.BitTiming.StoreMode2(DateTime.Now.AddDays(i));
								SysaTix.BitTiming.StoreMode1(DateTime.Now.AddDays(i));

								return true;
							}
							catch(UnauthorizedAccessException)
							{	
								// When storing is refused, the file just written is deleted so a
								// partial activation is not left behind.
								string fileName= Path.Combine(ApplicationSettings.Settings.ConfigDir,"selverel.dll");
								if (File.Exists(fileName))
								{
									try {File.Delete(fileName);} catch {}
								}
								MessageBox.Show(	RM.GetString("mb.unableToStoreActivation"),
									RM.GetString("mb.unableToStoreActivationCaption"),
									MessageBoxButtons.OK,MessageBoxIcon.Stop);
								return false;
							}
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
		}

		public void ShowSettings()
		{
			if (hardwareDlg.ShowDialog() == DialogResult.OK)
			{
				name= hardwareDlg.HardwareName;
				manufacturer= hardwareDlg.HardwareManufacturer;
			}
		}

		/// <summary>
		/// Sets the start so the last received frame maps exactly to time. For example, if the last
		/// frame's relative time was 10 s, start becomes time minus 10 s, and a later frame at 15 s
		/// shows as time plus 5 s.
		/// </summary>
		public void SetCurrentTime(DateTime time)
		{
			startDateTime= new DateTime(time.Ticks - lastPackageReceived.Ticks);
		}

		/// <summary>
		/// Accepts null and objects that are not IDisposable.
		/// </summary>
		private void DisposeObj(object obj)
		{
			if (obj != null)
			{
				IDisposable dispObj= obj as IDisposable;
				if (dispObj != null)
				{
					dispObj.Dispose();
					obj= null;
				}
			}
		}

		private void MessageHelper(string message)
		{
			if (messageWindow != null) {messageWindow.Print("CAN-Interface",-1,-1,message);}
		}

		/// <summary>
		/// The buffers are sized once, from the reader's capacity at thread start, and reused for
		/// every batch. Polling sleeps 100 ms whenever the loop is disabled or the FIFO is empty.
		/// </summary>
		public void ReadThreadProc()
		{
			// Touching canReader here opens the channel, so the thread needs a selected device
			// when it starts.
			CanMessage[] messages= new CanMessage[(int)canReader.Capacity];
			CanComm.CanIncoming[] packages= new CanComm.CanIncoming[(int)canReader.Capacity];

			while (true)
			{
				if (readThreadEnable)
				{
					if (canReader != null)
					{
						int read= canReader.FillCount;
						int conLeft= read;
						if (read > 0)
						{
							// ReadMessages also takes the frames that came in after FillCount, so its
							// count, not FillCount, says how many entries this pass holds.
							read= conLeft= canReader.ReadMessages(messages);

							// flag array to check if message has been processed
							bool[] processed= new bool[read];
							// reset all flags
							for (uint i=0; i<read; i++)
							{
								processed[i]= false;
							}
							// conLeft counts the entries still to deliver; each frame that is
							// consumed (error, info, other, or a matched echo) is flagged and
							// subtracted.
							for (uint i=0; i<read; i++)
							{
								switch (messages[i].FrameType)
								{
									case CanMsgFrameType.Data:
										packages[i]= (CanComm.CanIncoming)CreatePackage(messages[i]);
										break;

									// Error frames only feed the counters and are never delivered
									// as packages.
									case CanMsgFrameType.Error:
										byte errorType= messages[i][0];
										if (errorType == ErrorAck) {errCntAck++;}
										if (errorType == ErrorBit) {errCntBit0++;}
										if (errorType == ErrorCrc) {errCntCRC++;}
										if (errorType == ErrorForm) {errCntForm++;}
										if (errorType == ErrorStuff) {errCntStuff++;}
										if (errorType == ErrorOther) {errCntOther++;}

										processed[i]= true;
										conLeft--;
										break;

									case CanMsgFrameType.Info:
										processed[i]= true;
										conLeft--;
										break;

									default:
										processed[i]= true;
										conLeft--;
										break;
								}

								// A self-received frame is matched against the queue by identifier
								// and RTR flag. Remote frames must also match the DLC; data frames
								// must match the length and every byte. The first match gets the
								// frame's timestamp, leaves the queue and is flagged, so it is not
								// delivered again as incoming data.
								if (TxEcho)
								{
									CanMessage readMsg= messages[i];
									if (readMsg.SelfReceptionRequest)
									{
										bool identical= true;
										Can.ICanOutgoing confirmed= null;
										lock (pendingSendQueue)
										{
										for (int j= 0; j < pendingSendQueue.Count; j++)
										{
											Can.ICanOutgoing tx= (Can.ICanOutgoing)pendingSendQueue[j];
											if (readMsg.Identifier == tx.COBID &&
												readMsg.RemoteTransmissionRequest == tx.RTR)
											{
												identical= true;
												if (tx.RTR)
												{
													if (readMsg.DataLength == tx.DLC)
													{
														identical= true;
													}
													else
													{
														identical= false;
													}

												}
												else if (readMsg.DataLength == (tx.Data != null ? tx.Data.Length : 0))
												{
													for (int dig= 0; dig < readMsg.DataLength; dig++)
													{
														if (readMsg[dig] != tx.Data[dig])
														{
															identical= false;
															break;
														}
													}
												}
												else
												{
													identical= false;
												}
												if (identical)
												{
													// Converts the timestamp to a time of day; for
													// example 3725.25 s gives 250 ms, 5 s, 2 min, 1 h on
													// day 1.
													double interim= (double)readMsg.TimeStamp/(double)TimeStampDiv;
													int millisec= 0;
													int seconds= 0;
													int minutes= 0;
													int hours=0;
													int days= 1;

													if (interim > 0)
													{
														millisec= (int)((interim - (int)interim)*1000);
														seconds= (int)(interim%60);
														interim-= seconds;
														minutes= (int)(interim/60)%60;
														interim-= minutes * 60;
														hours= (int)(interim/3600)%24;
														interim-= hours * 3600;
														days= (int)(interim/86400)+ 1;
														interim-= days * 86400;
													}

													// Day-of-month starts at 1, which is why days
													// defaults to 1 when the timestamp is not positive.
													DateTime msgTime= new DateTime(1,1,days,hours,minutes,seconds,millisec);
													lastPackageReceived= msgTime;
													tx.Time= msgTime.AddTicks(startDateTime.Ticks);

													confirmed= tx;
													pendingSendQueue.Remove(tx);
													processed[i]= true;
													conLeft--;
													break;
												}
											}
										}
										}
										// Raised after the queue lock is released, so handlers do
										// not run while holding it.
										if (confirmed != null && PackageSent != null) {PackageSent(confirmed);}
									}
								}
							}

							// Zero means every frame in the batch was consumed, so the next poll
							// starts without raising the event.
							if (conLeft < 0) {break;}
							if (conLeft <= 0) {continue;}

							// A new array is built for each batch, so handlers may keep it while
							// the packages buffer is reused.
							CanComm.CanIncoming[] conPackages= new CanComm.CanIncoming[conLeft];
							if (conLeft != read)
							{
								int resIndex= 0;
								for (int j= 0; j < read; j++)
								{
									if (!processed[j])
									{
										Array.Copy(packages,j,conPackages,resIndex,1);
										resIndex++;
									}
								}
							}
							else
							{
								// With nothing flagged, the first read entries are copied as they
								// are; otherwise only the unflagged ones are copied, in order.
								Array.Copy(packages,conPackages,conLeft);
							}
							// Handler exceptions are printed so they do not end the reader thread.
							try
							{
								if (PackageReceivedUnfiltered != null) {PackageReceivedUnfiltered(conPackages);}
							}
							catch (Exception ex)
							{
								if (messageWindow != null) {messageWindow.Print("CAN-Interface receive",-1,-1,ex.Message + "\r\n" + ex.StackTrace);}
							}
						}
						else
						{
							Thread.Sleep(100);
						}
					}
				}
				else
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Builds an incoming package from a data frame, converting its timestamp the same way the
		/// echo matching does and recording it in lastPackageReceived.
		/// </summary>
		private Can.ICanIncoming CreatePackage(CanMessage message)
		{
			lock(this)
			{
				int len;

				// Payloads are clipped to 8 bytes, the classic CAN maximum.
				if (message.DataLength <= 8)
					len= (int)message.DataLength;
				else
					len= 8;

				byte[] data= new byte[len];

				for (int i=0; i < (message.DataLength <= 8 ? message.DataLength : 8); i++)
				{
					data[i]= message[i];
				}

				double interim= (double)message.TimeStamp/(double)TimeStampDiv;
				int millisec= 0;
				int seconds= 0;
				int minutes= 0;
				int hours=0;
				int days= 1;

				if (interim > 0)
				{
					millisec= (int)((interim - (int)interim)*1000);
					seconds= (int)(interim%60);
					interim-= seconds;
					minutes= (int)(interim/60)%60;
					interim-= minutes * 60;
					hours= (int)(interim/3600)%24;
					interim-= hours * 3600;
					days= (int)(interim/86400)+ 1;
					interim-= days * 86400;
				}

				// Once the timestamp reaches 31 days, the day no longer fits in January and the
				// constructor throws, so the time falls back to DateTime.MinValue.
				DateTime temp;
				try
				{
					temp= new DateTime(1,1,days,hours,minutes,seconds,millisec);

					lastPackageReceived= temp;
					temp= temp.AddTicks(startDateTime.Ticks);
				}
				catch {temp= DateTime.MinValue;}

				// A remote frame's package carries its DLC instead of data bytes.
				Can.ICanIncoming pack= null;
				if (message.RemoteTransmissionRequest)
				{
					pack= new CanComm.CanIncoming((int)message.Identifier,
						message.DataLength,
						temp);
				}
				else
				{
					pack= new CanComm.CanIncoming((int)message.Identifier,
						data,
						temp);
				}

				return pack;
			}
		}

		/// <summary>
		/// Rebuilds everything around the same device ID: it disposes all objects, including the
		/// thread and the dialog, selects the ID again in a new dialog, starts a new reader thread
		/// and brings the line online. It returns early with a message if the device is gone, and
		/// swallows any other failure.
		/// </summary>
		private void Recover()
		{
			if (hardwareDlg.Device == null)
			{
				MessageHelper("no hardware found");
				return;
			}

			try
			{
				// Raised before the attempt, so a nested failure inside Online= true below does
				// not recover again.
				++errorCnt;
				string id= hardwareDlg.Device.UniqueHardwareId.ToString();
				Dispose(true);
				hardwareDlg.Dispose();
				initialized= false;
				hardwareDlg= new HardwareSelection();
				hardwareDlg.SetDevice(id);

				if (hardwareDlg.Device == null)
				{
					MessageHelper("no hardware found");
					return;
				}

				// The new thread starts at once but only polls after Online= true sets
				// readThreadEnable.
				CreateReadThread(true);

				initialized= true;
				Online= true;
				errorCnt= 0;
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Builds the reader thread around ReadThreadProc, starting it only when asked; the
		/// constructor defers the start, Recover does not.
		/// </summary>
		private void CreateReadThread(bool start)
		{
			ThreadStart job= new ThreadStart(this.ReadThreadProc);
			this.readThread= new Thread(job);
			this.readThread.Name= "VCI CanMessageReader";
			this.readThread.Priority= System.Threading.ThreadPriority.Normal;
			if (start)
			{			
				this.readThread.Start();
			}
		}

		/// <summary>
		/// Acts only when the dialog reports that no device remains: it stops the read loop and
		/// releases the VCI objects but keeps the thread and the dialog.
		/// </summary>
		private void HardwareChanged()
		{
			if (hardwareDlg.Device == null)
			{
				// The removal message appears only if the device had gone online, because only the
				// Online setter fills uniqueHardwareID.
				if (uniqueHardwareID != string.Empty)
					MessageHelper(Name + " has been removed.");
				
				initialized= false;
				readThreadEnable= false;
				Dispose(false);
				uniqueHardwareID= string.Empty;
			}
		}
	}
}
