using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using QuanoTia;
using static QuanoTia.FileTransfer;
using SelveRel.Tools;
using SelveRel.Tools.EventHandling;
using QuanoTia.ControlCommunication;
using QuanoTia.V03;
using QuanoTia.V04;
using ControlCanCouplerPacket = QuanoTia.ControlCommunication.ControlCanCouplerPacket;
using PacketFactory = QuanoTia.PacketFactory;
using PacketType = QuanoTia.PacketType;
using Constants = QuanoTia.Constants;
using AcknowledgePacket = QuanoTia.AcknowledgePacket;
using SysaTixStatePacket = QuanoTia.SysaTixStatePacket;
using SysaTixSidStatePacket = QuanoTia.V03.SysaTixSidStatePacket;
using ErrorEventArgs = Tools.ErrorEventArgs;
using Timer = System.Timers.Timer;

namespace ServiceCommons
{
  #region information object

  /// <summary>
  /// Bridges the gateway's serial packet stream to up to two UDP channels; channel 2 exists only
  /// for SysaTixCoupler2 hardware.
  /// </summary>
  public class Usb2CanConnector : IDisposable
  {
    #region Public Events

    public event EventHandler<StringEventArgs> ErrorHappened;    
    public event EventHandler<EventArgs> XModemFinished;   
    public event EventHandler<EventArgs> XModemFailed;    
    public event EventHandler<XModemProgressEventArgs> XModemProgress;    
    public event EventHandler<ControlPacketEventArgs> ControlPacketReceived;

    #endregion Public Events

    #region Private constants

    private const int sysatixStateTimerInterval = 2000;
    private const int XModemRetryCount = 24;
    /// <summary>
    /// Equals 0x9800000C read as a signed int (0x9800000C - 2^32 = -1744830452). The IOControl
    /// calls build the same value inline.
    /// </summary>
    private const int SIO_UDP_CONNRESET = -1744830452;
    /// <summary>
    /// Selects which cyclic state packet SendStatePacket writes.
    /// </summary>
    private enum DeviceEnum
    {
      Usb2Can = 0, 
      Sid = 1
    }
    #endregion Private constants

    #region Private members

    private readonly Gateway gateway;

    private UdpClient udpHost1;
    private UdpClient udpHost2;
    private IPEndPoint udpClientEndPoint1;
    private IPEndPoint udpClientEndPoint2;
    private Thread udpReadThread1;
    private Thread udpReadThread2;
    private bool udpReadThreadEnabled1;
    private bool udpReadThreadRunning1;
    private bool udpReadThreadEnabled2;
    private bool udpReadThreadRunning2;

    private object firmwareInformationLocker = new object();
    private object lastStateLocker = new object();

    private PacketFactory packetFactory;
    private PacketFactory packetFactoryFromUdp1;
    private PacketFactory packetFactoryFromUdp2;

    private int internalErrorCount;

    private QuanoTia.StartupFirmwarePacket firmwareInformation;

    private QuanoTia.SysaTixStatePacket lastStatePacket;
    private QuanoTia.V03.SysaTixSidStatePacket lastSidStatePacket;
    private DeviceEnum device;
    private System.Timers.Timer stateTimer;

    private bool xModemMode;
    private bool xmodemRequested;
    private string updateFile;

    private System.Threading.Timer updateTimer;
    /// <summary>
    /// The head of the list is the next packet to send. A packet is removed when it is sent after
    /// an ACK.
    /// </summary>
    private List<XModemPacket> xModemPackets;

    private XModemPacket currentXModemPacket;

    private int xModemRetryCounter;
    private bool xmodemTransferStarted = false;
    private bool eotSent = false;
    private int packetCount;

    private readonly QuanoTia.HardwareIdEnum hardwareId;

    private QuanoTia.ControlCommunication.FileTransferRequestPacket lastFileTransferRequest;
    private int expectedStreamSize;

    //wird verwendet, um den zu sendenden Stream in 512 Byte Happen zu zerlegen
    private System.Collections.Generic.List<byte> bytesSentInCurrentStream;

    //ist für das flushen des Schreibkanals zuständig
    private volatile bool isFileWriteStreaming = false;

    //speichert das erste Antwortpaket bezüglich eines FileWriteRequests
    private volatile bool isFirstFileWriteAnswer = false;

    //sobald eine Antwort zu einem FileWrite-Request auf sich warten lässt, muss dafür ein Timeout existieren
    private Timer fileWriteTimeout;

    //Größe der zu schreibenden Datei - notwendig zum Vergleich mit der übertragenen Größe im Antwortpaket
    private long fileSizeToTransfer = 0;

    /// <summary>
    /// Steps that UpdateTimerProc moves through.
    /// </summary>
    private enum UpdateStateEnum
    {
      Init,
      XModemInit,
      Running
    }

    private UpdateStateEnum updateState;

    #endregion Private members

    #region Public methods

    public Usb2CanConnector(Gateway gateway, HardwareIdEnum hardwareId)
    {
      this.gateway = gateway;
      this.hardwareId = hardwareId;

      lastStatePacket = new QuanoTia.SysaTixStatePacket();

      if (Constants.CurrentProtocolVersion >= 3)
        this.lastSidStatePacket = new SysaTixSidStatePacket();

      // MinValue marks that no packet has been received yet.
      this.LastPacketReceived = DateTime.MinValue;

      // Armed for each write request and re-armed after each progress answer; 10 s without an
      // answer aborts the write.
      this.fileWriteTimeout = new System.Timers.Timer();
      this.fileWriteTimeout.Elapsed += FileWriteTimeout_Elapsed;
      this.fileWriteTimeout.Interval = 10000;

      stateTimer = new System.Timers.Timer(sysatixStateTimerInterval);
      stateTimer.Elapsed += stateTimer_Elapsed;
    }

    public Gateway Gateway
    {
      get { return gateway; }
    }

    public uint NettoBytesReceivedFromPort => gateway.NettoBytesReceivedFromPort;

    public uint NettoBytesSentToPort => gateway.NettoBytesSentToPort;

    public int InternalErrorCount
    {
      get { return internalErrorCount; }
    }

    public QuanoTia.StartupFirmwarePacket FirmwareInformation
    {
      get
      {
        // Returns a copy filled from the stored raw data, so callers never share the stored
        // packet. Before any startup packet arrives, the result is a default packet.
        var packet = new QuanoTia.StartupFirmwarePacket();

        lock (firmwareInformationLocker)
        {
          if (firmwareInformation != null)
            packet.Fill(firmwareInformation.RawData);
        }

        return packet;
      }
    }

    public DateTime LastPacketReceived { get; private set; }

    public bool IsXModemInit { get; private set; }

    public bool AllowCommunication
    { get; private set; }

    public void Init()
    {
      xModemMode = false;

      //initialize packet factory - parse incomping serial stream to telegrams
      packetFactory = new PacketFactory("Usb2Can");
      packetFactory.PacketReceived += packetFactory_PacketReceived;
      packetFactory.ErrorHappened += packetFactory_ErrorHappened;
      packetFactory.StreamPacketFinished += PacketFactory_StreamPacketFinished;
      packetFactory.StreamStarting += PacketFactory_StreamStarting;
      packetFactory.StreamReadError += PacketFactory_StreamReadError;

      //initialize packet factory - parse incomping UDP stream to telegrams
      packetFactoryFromUdp1 = new PacketFactory("Usb2Can Udp1");
      packetFactoryFromUdp1.PacketReceived += packetFactoryFromUdp1_PacketReceived;
      packetFactoryFromUdp1.ErrorHappened += packetFactoryFromUdp1_ErrorHappened;

      //initialize packet factory - parse incomping UDP stream to telegrams
      if (hardwareId == QuanoTia.HardwareIdEnum.SysaTixCoupler2)
      {
        packetFactoryFromUdp2 = new PacketFactory("Usb2Can Udp2");
        packetFactoryFromUdp2.PacketReceived += packetFactoryFromUdp2_PacketReceived;
        packetFactoryFromUdp2.ErrorHappened += packetFactoryFromUdp2_ErrorHappened;
      }

      // Subscribed before Start, so no data from the gateway is missed.
      gateway.DataReceived += gateway_DataReceived;
      gateway.Init();
      gateway.Start();

      //erstelle UDP-Host zum UDP-Client-Kommunikation für Channel1
      udpHost1 = new UdpClient(this.gateway.Channel1Port, AddressFamily.InterNetwork);
      //SIO_UDP_CONNRESET (opcode setting: I, T==3) Windows: Ignore "Connection reset by peer" received from earlier UDP packet.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT) udpHost1.Client.IOControl(unchecked((int)(0x80000000 | 12 | ((uint)0x18 << 24))), new byte[] { 0, 0, 0, 0 }, null); 

      //erstelle UDP-Host zum UDP-Client-Kommunikation für Channel2
      if (hardwareId == HardwareIdEnum.SysaTixCoupler2)
      {
        udpHost2 = new UdpClient(this.gateway.Channel2Port, AddressFamily.InterNetwork);
        // Four zero bytes turn off Windows' SIO_UDP_CONNRESET reporting. Without this, an ICMP
        // port-unreachable caused by a send to a client that has gone away makes the next Receive
        // throw a connection-reset SocketException.
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) udpHost2.Client.IOControl(unchecked( (int)(0x80000000 | 12 | ((uint)0x18 << 24)) ), new byte[] { 0, 0, 0, 0 }, null);
      }

      //erstelle Thread für Channel 1 in dem eingehende UDP-Pakete abgerufen werden
      udpReadThreadEnabled1 = true;
      udpReadThreadRunning1 = true;
      ThreadStart udpReadProc = UdpReadProc1;
      udpReadThread1 = new Thread(udpReadProc);
      udpReadThread1.IsBackground = true;
      udpReadThread1.Name = "ValbeVanService CommunicationHost(1): " + gateway.Channel1Port.ToString(CultureInfo.InvariantCulture);
      udpReadThread1.Priority = ThreadPriority.Normal;
      udpReadThread1.Start();

      //erstelle Thread für Channel 2 in dem eingehende UDP-Pakete abgerufen werden
      if (hardwareId == HardwareIdEnum.SysaTixCoupler2)
      {
        udpReadThreadEnabled2 = true;
        udpReadThreadRunning2 = true;
        udpReadProc = UdpReadProc2;
        udpReadThread2 = new Thread(udpReadProc);
        udpReadThread2.IsBackground = true;
        udpReadThread2.Name = "ValbeVanService CommunicationHost(2): " + gateway.Channel2Port.ToString(CultureInfo.InvariantCulture);
        udpReadThread2.Priority = ThreadPriority.Normal;
        udpReadThread2.Start();
      }

      // The state timer starts only after the gateway and sockets are up, since its first tick
      // writes to the gateway.
      stateTimer.Enabled = true;
    }

    public void InitUpdate(string file)
    {
      Log.Info("Init - UpdateMode: " + file);

      eotSent = false;
      xmodemTransferStarted = false;
      xmodemRequested = false;
      IsXModemInit = false;
      updateState = UpdateStateEnum.Init;
      xModemRetryCounter = Usb2CanConnector.XModemRetryCount;

      // Makes gateway_DataReceived bypass the packet factory for the rest of the update.
      xModemMode = true;

      // packetCount keeps the original total, while the list itself shrinks as packets are sent.
      xModemPackets = new List<XModemPacket>(XModemPacket.CreatePackets(file));
      packetCount = xModemPackets.Count();
      Log.Debug("No of xmodem packets: " + packetCount);
      updateFile = file;
      updateTimer = new System.Threading.Timer(UpdateTimerProc, null, 500, 1000);

      gateway.DataReceived += gateway_DataReceived;
      gateway.Init();
      gateway.Start();
      gateway.GetWeakWriteBufferLock();
    }

    public void SendFileTransferRequestPacket(QuanoTia.ControlCommunication.FileTransferRequestPacket packet)
    {
      lastFileTransferRequest = packet;

      //das eigentliche Paket is etwas anders als das, was wir zum Client schicken
      QuanoTia.V04.FileTransferRequestPacket pkgToSend = new QuanoTia.V04.FileTransferRequestPacket()
      {
        FileData = packet.FileData,
        Recursive = packet.Recursive,
        RequestType = packet.RequestType,
        _FunctionParameter = packet._FunctionParameter
      };

      //Steuerung des FileWriteTimeouts
      this.isFirstFileWriteAnswer = true;

      // Write requests take the gateway's weak write lock and clear its write buffer before
      // sending. The lock is released when the transfer finishes, when the device rejects it, or
      // when the 10 s timeout fires.
      if(packet.RequestType == RequestTypeEnum.FileWrite ||
        packet.RequestType == RequestTypeEnum.FileWriteResetPosition ||
        packet.RequestType == RequestTypeEnum.FileWriteStream ||
        packet.RequestType == RequestTypeEnum.FileWriteStreamResetPosition)
      {
        this.Gateway.GetWeakWriteBufferLock();
        this.Gateway.ClearWriteBuffer(true);
        //Timeout für den Fall anschalten, dass wir den Kanal freigeben (nachdem die Datei komplett gesendet wurde), aber keine Antwort empfangen
        this.fileWriteTimeout.Enabled = true;
      }

      this.Gateway.Write(pkgToSend, true, true);
      Log.Debug("sent filetransferRequestPacket " + pkgToSend);
    }

    public void StopCommunication()
    {
      gateway.Stop();
    }

    public void ChangeChannel1Port(int port)
    {
      if (gateway.Channel1Port == port)
      {
        return;
      }

      // Disabled first, so the SocketException that Close raises in the blocked Receive is logged
      // as info. The read loop then sleeps until the new socket is assigned and the flag is set
      // again.
      udpReadThreadEnabled1 = false;
      gateway.Channel1Port = port;

      udpHost1.Close();
      udpHost1 = new UdpClient(this.gateway.Channel1Port, AddressFamily.InterNetwork);
      // The new socket needs the same connection-reset suppression as the one created in Init.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT) udpHost1.Client.IOControl(unchecked((int)(0x80000000 | 12 | ((uint)0x18 << 24))), new byte[] { 0, 0, 0, 0 }, null);

      udpReadThreadEnabled1 = true;
    }

    public void ChangeChannel2Port(int port)
    {
      if (gateway.Channel2Port == port)
      {
        return;
      }

      udpReadThreadEnabled2 = false;
      gateway.Channel2Port = port;

      udpHost2.Close();
      udpHost2 = new UdpClient(this.gateway.Channel2Port, AddressFamily.InterNetwork);
      // The new socket needs the same connection-reset suppression as the one created in Init.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT) udpHost2.Client.IOControl(unchecked((int)(0x80000000 | 12 | ((uint)0x18 << 24))), new byte[] { 0, 0, 0, 0 }, null);

      udpReadThreadEnabled2 = true;
    }

    /// <summary>
    /// called, when a packet was received at the serial port.
    /// the packet will be processed and displayed in GUI
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactory_PacketReceived(object sender, ValbeVanPacketEventArgs e)
    {
      LastPacketReceived = DateTime.UtcNow;

      bool sendOverChannel1 = false;
      bool sendOverChannel2 = false;

      // The acknowledge is sent before any filtering, so packets that are dropped or returned
      // early below are still acknowledged.
      if (e.Packet is INeedAcknowledge)
      {
        // create and send an acknowledge 
        var acknowledge = new AcknowledgePacket(e.Packet);

        gateway.Write(acknowledge, false, false);
      }

      // Acknowledgements from the device end here and are never forwarded to UDP clients.
      if (e.Packet.Header.TelegramType == (byte)PacketType.Acknowledge)
        return;

      if (e.Packet.Header.TelegramType == (byte)PacketType.CouplerState)
      {

        var couplerState = e.Packet as QuanoTia.CouplerStatePacket;

        if (couplerState == null)
        {
          return;
        }
        // A coupler state report switches the cyclic state packet to the Usb2Can kind and replaces
        // the stored packet with a default one. Nothing changes if the device type already
        // matches.
        if (device != DeviceEnum.Usb2Can)
          SetStatePacket(new SysaTixStatePacket());

        lock (gateway.CouplerStateAccessLocker)
        {
          // Info is a flag set. A report with both channel bits set is stored for both CAN
          // channels.
          if ((couplerState.Info & CanControllerInfoEnum.CAN0) == CanControllerInfoEnum.CAN0)
          {
            gateway.CouplerStateCan0 = couplerState;
          }

          if ((couplerState.Info & CanControllerInfoEnum.CAN1) == CanControllerInfoEnum.CAN1)
          {
            gateway.CouplerStateCan1 = couplerState;
          }
        }

        return;
      }

      if (e.Packet.Header.TelegramType == (byte)PacketType.SidState)
      {
        var sidState = e.Packet as QuanoTia.V03.SidStatePacket;

        if (sidState == null)
        {
          return;
        }
        // The same switch for SID devices: the first SidState after another type resets the cyclic
        // packet to a default SID state packet.
        if (device != DeviceEnum.Sid)
          SetSidStatePacket(new SysaTixSidStatePacket());

        lock (gateway.CouplerStateAccessLocker)
        {
          if ((sidState.Info & CanControllerInfoEnum.CAN0) == CanControllerInfoEnum.CAN0)
          {
            gateway.SidStatePacket = sidState;
          }
        }

        return;
      }

      if (e.Packet.Header.TelegramType == (byte)PacketType.StartupFirmware)
      {
        var firmwareInfoPacket = e.Packet as QuanoTia.StartupFirmwarePacket;

        //check the HardwareId
        if (firmwareInfoPacket.HwId == (ushort)hardwareId)
        {
          this.AllowCommunication = true;
        }
        else
        {
          this.AllowCommunication = false;
          this.StopCommunication();
          Log.Error($"found hardware with ID { firmwareInfoPacket.HwId}. Won't use that.");
        }

        lock (firmwareInformationLocker)
        {
          firmwareInformation = firmwareInfoPacket;
        }

        sendOverChannel1 = true;
        sendOverChannel2 = true;
      }

      if (e.Packet.Header.TelegramType == (byte)PacketType.FileTransferResponse)
      {
        bool sendControlPacket = false;
        var receivedResponse = e.Packet as QuanoTia.V04.FileTransferResponsePacket;

        //behandle Responses für File-Write und FileWriteStream
        if (receivedResponse.RequestType == RequestTypeEnum.FileReadStream ||
          receivedResponse.RequestType == RequestTypeEnum.FileReadStreamWriteLocal)
        {
          // Nothing is forwarded for read-stream answers; they only release the write lock.
          this.Gateway.ReleaseWeakWriteBufferLock();
          return;
        }
        else if (receivedResponse.RequestType == RequestTypeEnum.FileWrite ||
          receivedResponse.RequestType == RequestTypeEnum.FileWriteResetPosition ||
          receivedResponse.RequestType == RequestTypeEnum.FileWriteStream ||
          receivedResponse.RequestType == RequestTypeEnum.FileWriteStreamResetPosition)
        {
          // After the first answer, each further write answer reports how many bytes the device
          // has received so far. Progress goes out, and the timeout is re-armed until Size equals
          // the local file length.
          if (!isFirstFileWriteAnswer)
          {
            //Timeout aus diesem Grund löschen
            this.fileWriteTimeout.Enabled = false;

            //an das Frontend feuern
            this.SendProgressPacket((int)receivedResponse.Size, (int)this.fileSizeToTransfer);

            //letzten empfangstzeitpunkt speichern :-)
            this.LastPacketReceived = DateTime.UtcNow;

            //prüfen, ob wir fertig sind
            if (receivedResponse.Size == this.fileSizeToTransfer)
            {
              //den Schreibkanal wieder freigeben
              this.Gateway.ReleaseWeakWriteBufferLock();
            }
            else //nein, wir sind bislang ncicht fertig, Timeout neu anschalten :-)
            {
              this.fileWriteTimeout.Enabled = true;
            }
          }
          else //das ist die erste Antwort bezüglich eines FileWrite-Requests (bei File-Stream inklusive EOT)
          {
            // The first answer only approves or rejects the write. Data is streamed only after a
            // zero in _ReturnValue1.
            this.isFirstFileWriteAnswer = false;

            //alles okay?
            if (receivedResponse._ReturnValue1 == 0)
            {
              //hier streamen wir
              this.isFileWriteStreaming = true;

              FileInfo fileToUpload = new FileInfo(lastFileTransferRequest.FileDataLocal);

              // Streaming starts only if the device holds fewer bytes than the local file.
              // Otherwise the answer is forwarded and the channel is released at once.
              if (lastFileTransferRequest != null &&
                  (lastFileTransferRequest.RequestType == RequestTypeEnum.FileWriteResetPosition
                  || lastFileTransferRequest.RequestType == RequestTypeEnum.FileWriteStreamResetPosition
                  || lastFileTransferRequest.RequestType == RequestTypeEnum.FileWrite
                  || lastFileTransferRequest.RequestType == RequestTypeEnum.FileWriteStream) &&
                  fileToUpload.Exists &&
                  receivedResponse.Size < fileToUpload.Length)
              {
                //letzten empfangstzeitpunkt speichern :-)
                this.LastPacketReceived = DateTime.UtcNow;
                //im Fehlerfall wollen wir ja auch ein Timeout :-)
                this.fileWriteTimeout.Enabled = true;

                //merken, wir wollen das Update bis zum Schluss holen ;-)
                this.fileSizeToTransfer = fileToUpload.Length;

                //in einem ThreadPool-Thread den Upload der Datei starten
                ThreadPool.QueueUserWorkItem((x) =>
                {
                  //wir öffnen die Datei und lesen 512 Bytes aus
                  using (FileStream uploadFileStream = File.Open(lastFileTransferRequest.FileDataLocal, FileMode.Open, FileAccess.Read))
                  {
                    // The file goes out in 512-byte chunks: a 1300-byte file is sent as 512, 512
                    // and 276 bytes, and the following zero-length read ends the loop.
                    byte[] buffer = new byte[512];
                    int readLength = 0;

                    try
                    {
                      //Dateifunktion + while-Schleife geben sich die Hand, sobald wir isFileWriteStreaming auf false setzen, ist die Datei komplett raus. :-)
                      do
                      {
                        // When the timeout clears isFileWriteStreaming, the loop stops after the
                        // current chunk.
                        readLength = uploadFileStream.Read(buffer, 0, 512);
                        this.Gateway.WriteRaw(buffer.Take(readLength), true);
                      }
                      while (readLength > 0 && this.isFileWriteStreaming);
                    }
                    finally
                    {
                      // Runs on end of file and on exceptions alike, so the flag never stays set
                      // after this worker ends.
                      this.isFileWriteStreaming = false;
                    }
                  }
                });
              }
              else //dat iss se komplett raus geschippert :-)
              {
                //okay - gleich weitersenden
                sendControlPacket = true;
                this.fileWriteTimeout.Enabled = false;

                //den Schreibkanal wieder freigeben
                this.gateway.ReleaseWeakWriteBufferLock();
              }
            }
            else //wir bekommen im ersten Feld schon einen Wert ungleich Null
            {
              //wir senden den fehlercode weiter
              sendControlPacket = true;
              this.fileWriteTimeout.Enabled = false;

              //den Schreibkanal wieder freigeben
              this.gateway.ReleaseWeakWriteBufferLock();
            }

          }
        }
        else
          sendControlPacket = true;

        //prüfen, ob wir die Nachricht weiterleiten müssen
        if (sendControlPacket)
        {
          // Only the request type and the two return values are forwarded; Size and the other
          // fields of the device answer are dropped.
          var responsePacket = new QuanoTia.ControlCommunication.FileTransferResponsePacket()
          {
            RequestType = receivedResponse.RequestType,
            _ReturnValue0 = receivedResponse._ReturnValue0,
            _ReturnValue1 = receivedResponse._ReturnValue1
          };

          OnControlPacketReceived(responsePacket);
        }
      }

      if (e.Packet.Header.TelegramType == (byte)PacketType.ControlCanCoupler)
      {
        var packet = new ControlCanCouplerPacket(e.Packet as QuanoTia.ControlCanCouplerPacket);
        OnControlPacketReceived(packet);
        // Control coupler packets go only to control listeners, never to UDP.
        return;
      }

      if (e.Packet.Header.TelegramType == (byte)PacketType.ReadWriteValue)
      {
        var readWriteValuePacket = e.Packet as QuanoTia.ReadWriteValuePacket;
        if (readWriteValuePacket == null)
        {
          Log.Error("Internal Error: TelegramType in PacketHeader signals ReadWriteValue. Unable to cast to it.");
          internalErrorCount++;
          return;
        }
        OnControlPacketReceived(new QuanoTia.ControlCommunication.ReadWriteValuePacket(readWriteValuePacket));
      }

      // CAN data goes only to the channel named in the packet. Every other packet that reaches
      // this point goes to both channels, including firmware info, read/write values and file
      // transfer responses.
      if (e.Packet.Header.TelegramType == (byte)PacketType.Can20aData ||
          e.Packet.Header.TelegramType == (byte)PacketType.Can20bData)
      {
        var canDataPacket = e.Packet as CanDataPacket;
        if (canDataPacket == null)
        {
          Log.Error("Internal Error: TelegramType in PacketHeader signals CanData. Unable to cast to it.");
          internalErrorCount++;
          return;
        }

        if (canDataPacket.Channel == CanDataPacket.DataChannels.Can0)
          sendOverChannel1 = true;
        if (canDataPacket.Channel == CanDataPacket.DataChannels.Can1)
          sendOverChannel2 = true;
      }
      else
      {
        sendOverChannel1 = true;
        sendOverChannel2 = true;
      }

      if ((sendOverChannel1 | sendOverChannel2))
      {
        // A two-byte 0xAF 0xFE prefix goes before the raw packet: a 10-byte packet becomes a
        // 12-byte datagram.
        byte[] dataBuffer = new byte[e.Packet.RawData.Length + 2];
        //ValbeVan UDP Kommunikationsheader 0xAFFE
        dataBuffer[0] = 0xAF;
        dataBuffer[1] = 0xFE;

        e.Packet.RawData.CopyTo(dataBuffer, 2);

        if (sendOverChannel1 && this.udpClientEndPoint1 != null)
        {
          // The address is rebuilt as a dotted string from its bytes. The host sockets are
          // InterNetwork only, so the learned endpoint has four address bytes.
          string host1 = String.Join(".", udpClientEndPoint1.Address.GetAddressBytes());
          // A short-lived UdpClient per datagram sends from an ephemeral port, not from the
          // channel port the client talked to.
          UdpClient udpClientToPush = new UdpClient(host1, udpClientEndPoint1.Port);
          udpClientToPush.Send(dataBuffer, dataBuffer.Length);
          udpClientToPush.Close();
        }

        if (sendOverChannel2 && this.udpClientEndPoint2 != null)
        {
          string host2 = String.Join(".", udpClientEndPoint2.Address.GetAddressBytes());
          UdpClient udpClientToPush = new UdpClient(host2, udpClientEndPoint2.Port);
          udpClientToPush.Send(dataBuffer, dataBuffer.Length);
          udpClientToPush.Close();
        }
      }
    }

    /// <summary>
    /// starts filestream
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PacketFactory_StreamStarting(object sender, SizeEventArgs e)
    {
      expectedStreamSize = e.Size;
      // The whole stream is collected in memory, with capacity set to the announced size.
      bytesSentInCurrentStream = new List<byte>(expectedStreamSize);

      // A local read creates or truncates the target file now, and the completed stream is
      // appended to it later. Remote reads instead announce the size to control listeners.
      if (lastFileTransferRequest.RequestType == RequestTypeEnum.FileReadStreamWriteLocal)
      {
        //create file / cut it if it already exists
        using (new FileStream(lastFileTransferRequest.FileDataLocal, FileMode.Create))
        {
          ;
        }
      }
      else
      {
        //notify the remote listenern that we are starting a read of size <Size>
        var responsePacket = new QuanoTia.ControlCommunication.FileTransferResponsePacket()
        {
          RequestType = lastFileTransferRequest.RequestType,
          Size = (uint)e.Size,
        };

        OnControlPacketReceived(responsePacket);
      }
    }

    /// <summary>
    /// receives the stream packets from the lower level and forwards them towards the GUI or writes them to disk
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PacketFactory_StreamPacketFinished(object sender, StreamDataEventArgs e)
    {
      LastPacketReceived = DateTime.UtcNow;

      if (lastFileTransferRequest == null)
      {
        Log.Error("Stream packet finished, but no request available?");
      }

      int totalBytesReceivedInStream = e.Data.Count();
      bytesSentInCurrentStream.AddRange(e.Data);

      if (lastFileTransferRequest.RequestType == RequestTypeEnum.FileReadStreamWriteLocal)
      {
        int bytesInCurrentStream = bytesSentInCurrentStream.Count;

        //erst wenn der Stream komplett empfangen wurde, wird er in die Datei geschrieben
        if (bytesInCurrentStream == expectedStreamSize)
        {
          using (FileStream localFileStream = new FileStream(lastFileTransferRequest.FileDataLocal, FileMode.Append))
          {
            localFileStream.Write(bytesSentInCurrentStream.ToArray(), 0, expectedStreamSize);
          }
        }

        SendProgressPacket(bytesInCurrentStream, expectedStreamSize);
      }
      else
      {
        //einfach weiter nach oben schicken - Streamfinished gibt nur Events, aber keine Pakete weiter :-)
        int x = 0;
        // Splits the chunk into ObjectDataPackets of StreamBlockSize bytes. With 1000 bytes and a
        // block size of 256 this gives 256, 256, 256 and 232, and each packet carries the total
        // stream size.
        while(x < totalBytesReceivedInStream)
        {
          var dataPacket = new QuanoTia.ControlCommunication.ObjectDataPacket()
          {
            ByteCountTotal = (uint)expectedStreamSize,
            ObjectData = e.Data.Skip(x).Take(QuanoTia.ControlCommunication.ObjectDataPacket.StreamBlockSize).ToArray(),
          };

          this.OnControlPacketReceived(dataPacket);

          x += QuanoTia.ControlCommunication.ObjectDataPacket.StreamBlockSize;

          //dem Thread 1 ms Ruhe gönnen
          Thread.Sleep(1);
        }
      }
    }

    private void PacketFactory_StreamReadError(object sender, ErrorEventArgs e)
    {
      QuanoTia.ControlCommunication.FileTransferErrorPacket packetToForward = new QuanoTia.ControlCommunication.FileTransferErrorPacket()
      {
        _ErrorCode = e.ErrorCode
      };

      OnControlPacketReceived(packetToForward);
    }

    /// <summary>
    /// called, when a packet was received at the UDP port.
    /// the packet will be processed and displayed in GUI
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactoryFromUdp1_PacketReceived(object sender, ValbeVanPacketEventArgs e)
    {
      HandlePacketReceived(e.Packet, CanDataPacket.DataChannels.Can0);
    }

    /// <summary>
    /// called, when a packet was received at the UDP port.
    /// the packet will be processed and displayed in GUI
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactoryFromUdp2_PacketReceived(object sender, ValbeVanPacketEventArgs e)
    {
      HandlePacketReceived(e.Packet, CanDataPacket.DataChannels.Can1);
    }

    /// <summary>
    /// processes and displays packets from UDP Factory
    /// </summary>
    /// <param name="packet">Packet from UDP Factory</param>
    /// <param name="channel">Currently used data channel</param>
    private void HandlePacketReceived(ValbeVanPacket packet, CanDataPacket.DataChannels channel)
    {
      // Packets from a UDP client are stamped with the channel of the socket they arrived on,
      // whatever channel they carried.
      var canDataPacket = packet as CanDataPacket;

      // Locking the gateway keeps these writes from interleaving with the cyclic state packet
      // send.
      lock (gateway)
      {
        if (canDataPacket != null)
        {
          canDataPacket.Channel = channel;
          gateway.Write(canDataPacket, true, false);
        }
        else
        {
          gateway.Write(packet, true, false);
        }
        Log.Debug("sent: " + packet);
      }
    }

    /// <summary>
    /// called, when an error happends in packet factory. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactory_ErrorHappened(object sender, StringEventArgs e)
    {
      OnErrorHappened("Serial: " + e.Message);
    }

    /// <summary>
    /// called, when an error happends in packet factory. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactoryFromUdp1_ErrorHappened(object sender, StringEventArgs e)
    {
      OnErrorHappened("UDP1: " + e.Message);
    }

    /// <summary>
    /// called, when an error happends in packet factory. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void packetFactoryFromUdp2_ErrorHappened(object sender, StringEventArgs e)
    {
      OnErrorHappened("UDP2: " + e.Message);
    }

    private void SendProgressPacket(int actual, int maximum)
    {
      //Progress-Event :-)
      var progressPacket = new QuanoTia.ControlCommunication.ProgressPacket()
      {
        _Maximum = (uint)maximum,
        _Actual = (uint)actual
      };

      this.OnControlPacketReceived(progressPacket);
    }

    /// <summary>
    /// Ends a stalled write: stops the streaming worker, releases the write lock and reports
    /// Timeout to control listeners.
    /// </summary>
    private void FileWriteTimeout_Elapsed(object sender, ElapsedEventArgs e)
    {
      //Dateiübertragung ggf. abbrechen
      this.isFileWriteStreaming = false;

      //Timeout reseten
      fileWriteTimeout.Enabled = false;

      //Schreibkanal freigeben
      this.Gateway.ReleaseWeakWriteBufferLock();

      var errorPacket = new QuanoTia.ControlCommunication.FileTransferErrorPacket()
      {
        Error = QuanoTia.ControlCommunication.FileTransferErrorPacket.ErrorEnum.Timeout
      };

      OnControlPacketReceived(errorPacket);
    }

    /// <summary>
    /// called, when data is received at serial port
    /// the data is forwarded to the packet factory, where incomming data is parsed.
    /// if, during update, the XMODEM-Handshake occures, the first packet is sent directly.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">gateway eventargs. contains the received data</param>
    private void gateway_DataReceived(object sender, GatewayDataEventArgs e)
    {
      try
      {
        // In XMODEM the receiver sends 'C' to ask for a CRC-mode transfer. It is only looked for
        // after the update-mode request went out, and anywhere in the chunk, not only as the last
        // byte.
        if (xmodemRequested && e.Data.Contains((byte) 'C'))
          IsXModemInit = true;

        if (xModemMode)
        {
          LastPacketReceived = DateTime.UtcNow;
          // Until the device has answered with 'C', incoming data only refreshes
          // LastPacketReceived and is otherwise dropped. In update mode nothing reaches
          // packetFactory.
          if (!xmodemTransferStarted)
          {
            return;
          }
          // ack received
          byte lastByte = e.Data.Last();
          // Only the last byte of the received chunk decides: 0x06 ACK, 0x15 NAK, 0x18 CAN.
          // Earlier bytes in the same chunk are ignored.
          if (lastByte == (byte)0x06)
          {
            Log.Debug("xmodem - ACK");
            // With the queue empty, the first ACK after the last data packet is answered with EOT
            // (0x04). The ACK for the EOT is answered with ESC, and the update completes.
            if (xModemPackets.Count == 0)
            {
              // no packet remaining    
              if (eotSent)
              {
                Log.Debug("no further packets - finished. sending ESC");
                gateway.WriteRaw((byte)0x1B, true);
                // finish
                OnXModemFinished();
              }
              else
              {
                Log.Debug("no further packets - finished sending packets");
                gateway.WriteRaw((byte)0x04, true);
                eotSent = true;
              }

              return;
            }
            else if (xModemPackets.Count > 0)
            {
              // Each ACK resets the retry budget for the packet about to be sent. The counter is
              // decremented before the check, so for such a packet the 24th consecutive NAK fails
              // the update, after at most 23 resends.
              xModemRetryCounter = Usb2CanConnector.XModemRetryCount;
              // packets remaining
              // get next packet
              currentXModemPacket = xModemPackets.FirstOrDefault();
              if (currentXModemPacket != null)
              {
                // send packet
                gateway.WriteRaw(currentXModemPacket.Data, true);
                // remove packet from queue
                xModemPackets.RemoveAt(0);

                // In XMODEM framing, byte 1 is the one-byte block number. The reported current
                // packet therefore wraps modulo 256, while packetCount is the full count taken in
                // InitUpdate.
                OnXModemProgress(updateFile.Split(System.IO.Path.DirectorySeparatorChar).Last(), packetCount, currentXModemPacket.Data[1]);
                Log.Debug("sending packet no " + currentXModemPacket.Data[1] + " (" + currentXModemPacket.Data.Length + "). Packets left: " + xModemPackets.Count());
              }
            }
          }
          else if (lastByte == (byte)0x15)
          {
            Log.Debug("xmodem - NAK");
            if (currentXModemPacket == null)
            {
              Log.Error("xmodem - NAK: current packet is null - nothing to retry");
              return;
            }
            xModemRetryCounter--;
            // retry last packet if counter > 0
            if (xModemRetryCounter == 0)
            {
              OnXModemFailed();
            }
            else
            {
              Log.Info("xmodem - NAK: retrying packet no " + currentXModemPacket.Data[1]);
              gateway.WriteRaw(currentXModemPacket.Data, true);
            }
          }
          else if (lastByte == (byte)0x18)
          {
            Log.Debug("XMODEM - CAN");
            //abort transfer
            OnXModemFailed();
          }
        }
        else
        {
          packetFactory.Push(e.Data);
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Timer proc to advance through update states
    /// </summary>
    /// <param name="state"></param>
    private void UpdateTimerProc(object state)
    {
      // The timer first fires after 500 ms, then every second. Init repeats the update-mode
      // request on each tick until 'C' has been seen. XModemInit sends the first packet on the
      // next tick. Running disposes the timer, and from then on the ACK/NAK handling in
      // gateway_DataReceived drives the transfer.
      switch (updateState)
      {
        case UpdateStateEnum.Init:
          if (IsXModemInit)
          {                    //we found a CMD_Update capable device and it seems to be in update mode.
            Log.Debug("XModem-Init detected");
            xmodemTransferStarted = true;
            updateState = UpdateStateEnum.XModemInit;
          }
          else
          {
            Log.Debug("trying to put device to xmodem-mode");
            // try to set firmware into update mode
            var packet = new QuanoTia.ReadWriteValuePacket();
            packet.Action = QuanoTia.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
            packet.Index = 4;
            packet.SubIndex = 1;
            packet.Value = 1;
            gateway.Write(packet, true, true);
            xmodemRequested = true;
          }
          break;
        case UpdateStateEnum.XModemInit:
          // firmware is in update mode
          // get first packet
          currentXModemPacket = xModemPackets.FirstOrDefault();
          if (currentXModemPacket != null)
          {
            Log.Debug("Starting xmodem transfer");
            gateway.WriteRaw(currentXModemPacket.Data, true);
          }
          else
          {
            Log.Error("xmodem init: no packets");
          }
          updateState = UpdateStateEnum.Running;
          break;
        case UpdateStateEnum.Running:
          // Disposed from inside its own callback; this is the last state, so the timer has no
          // further work.
          updateTimer.Dispose();
          updateTimer = null;
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// reads UPD packets. new packets are transfered to upd factory for parsing.
    /// </summary>
    private void UdpReadProc1()
    {
      while (udpReadThreadRunning1)
      {
        try
        {
          if (udpReadThreadEnabled1)
          {
            // Receive overwrites udpClientEndPoint1 with the sender of each datagram, so device
            // packets always go back to whichever client sent last on this port. Until a first
            // datagram arrives the endpoint stays null and nothing is forwarded on channel 1.
            byte[] data = udpHost1.Receive(ref udpClientEndPoint1); // blocking
            packetFactoryFromUdp1.Push(data);
          }
          else
          {
            // Port change in progress; polls every 10 ms until the new socket is in place.
            Thread.Sleep(10);
          }
        }
        catch (SocketException e)
        {
          // A SocketException while disabled is expected from closing the socket during a port
          // change or Dispose. The loop goes on, then resumes or exits depending on the Enabled
          // and Running flags.
          if (!udpReadThreadEnabled1)
          {
            Log.Info("SocketException während udpReadThreadEnabled1 = false in UdpReadProc: " + e.Message);
            continue;
          }

          Log.Exception(e);
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          Log.Exception(e);
        }
      }
    }

    /// <summary>
    /// reads UPD packets. new packets are transfered to upd factory for parsing.
    /// </summary>
    private void UdpReadProc2()
    {
      while (udpReadThreadRunning2)
      {
        try
        {
          if (udpReadThreadEnabled2)
          {
            // Same as channel 1: the last sender on this port becomes the target for channel 2
            // traffic, and nothing is forwarded before the first datagram.
            byte[] data = udpHost2.Receive(ref udpClientEndPoint2); // blocking
            packetFactoryFromUdp2.Push(data);
          }
          else
          {
            Thread.Sleep(10);
          }
        }
        catch (SocketException e)
        {
          if (!udpReadThreadEnabled2)
          {
            Log.Info("SocketException während udpReadThreadEnabled2 = false in UdpReadProc: " + e.Message);
            continue;
          }

          Log.Exception(e);
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          Log.Exception(e);
        }
      }
    }

    /// <summary>
    /// Sets the Config Packet on Channel 1, which is sent out cyclic
    /// </summary>
    /// <param name="packet">A SysaTixState packet to be sent port1</param>
    public void SetStatePacket(QuanoTia.SysaTixStatePacket packet)
    {
      lock (lastStateLocker)
      {
        lastStatePacket = packet;
        device = DeviceEnum.Usb2Can;
        // Sent immediately instead of waiting up to 2 s for the next timer tick.
        SendStatePacket();
      }
    }

    /// <summary>
    /// Sets the Sid Config Packet on Channel 1, which is sent out cyclic
    /// </summary>
    /// <param name="packet">A SidState packet to be sent port1</param>
    public void SetSidStatePacket(QuanoTia.V03.SysaTixSidStatePacket packet)
    {
      lock (lastStateLocker)
      {
        lastSidStatePacket = packet;
        device = DeviceEnum.Sid;
        SendStatePacket();
      }
    }

    /// <summary>
    /// Called from cyclingtimer. Strts state packet sending.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">elapsed event (useless)</param>
    private void stateTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // The timer is stopped while sending, so a slow write can't let System.Timers.Timer start an
      // overlapping Elapsed on another pool thread. The 2 s interval counts from re-enabling.
      stateTimer.Enabled = false;
      SendStatePacket();
      stateTimer.Enabled = true;
    }

    /// <summary>
    /// Sends the correct state packet to the USB2Can Coupler
    /// </summary>
    private void SendStatePacket()
    {
      // Lock order is lastStateLocker, then gateway. No shown code takes them in the opposite
      // order. SetStatePacket already holds lastStateLocker when it calls this method; that is
      // allowed because Monitor locks are reentrant.
      lock (lastStateLocker)
      {
        lock (gateway)
        {
          switch (device)
          {
            case DeviceEnum.Usb2Can:
              gateway.Write(lastStatePacket, true, false);
              break;
            case DeviceEnum.Sid:
              gateway.Write(lastSidStatePacket, true, false);
              break;
          }
        }
      }
    }

    #endregion Private methods

    #region Protected methods

    protected virtual void OnErrorHappened(string errorMessage)
    {
      EventHelpers<StringEventArgs>.SignalEventAsync(ErrorHappened, this, new StringEventArgs(errorMessage));
    }
    
    protected virtual void OnXModemFinished()
    {
      // ESC goes out and 50 ms pass before the gateway is stopped; OnXModemFailed does the same.
      gateway.WriteRaw((byte)0x1B, true);
      Thread.Sleep(50);
      StopCommunication();
      EventHelpers<EventArgs>.SignalEventAsync(XModemFinished, this);
    }

    protected virtual void OnXModemFailed()
    {
      gateway.WriteRaw((byte)0x1B, true);
      Thread.Sleep(50);
      StopCommunication();
      EventHelpers<EventArgs>.SignalEventAsync(XModemFailed, this);
    }

    protected virtual void OnXModemProgress(string fileName, int packetCount, int currentPacket)
    {
      EventHelpers<XModemProgressEventArgs>.SignalEventAsync(XModemProgress, this,
        new XModemProgressEventArgs(fileName, packetCount, currentPacket));
    }

    protected virtual void OnControlPacketReceived(ControlPacket packet)
    {
      EventHelpers<ControlPacketEventArgs>.SignalEventAsync(ControlPacketReceived, this, new ControlPacketEventArgs(packet));
    }

    #endregion Protected methods

    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Actual disposing routine. Standard dispose pattern.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // Timers are disposed first, so no callback starts new gateway writes while the rest is torn
      // down.
      if (disposing)
      {
        this.fileWriteTimeout.Dispose();

        if (this.updateTimer != null)
          this.updateTimer.Dispose();

        this.stateTimer.Dispose();

        // Both flags are cleared before the sockets close. The SocketException from closing a
        // socket blocked in Receive is then treated as expected, and the loop ends.
        udpReadThreadEnabled1 = false;
        udpReadThreadRunning1 = false;
        if (udpReadThread1 != null)
        {
          udpReadThread1.Interrupt();
          // Waits at most 100 ms for the thread before aborting it.
          udpReadThread1.Join(100);
          if (udpReadThread1.IsAlive)
          {
            udpReadThread1.Abort();
          }
          udpReadThread1 = null;
        }

        udpReadThreadEnabled2 = false;
        udpReadThreadRunning2 = false;
        if (udpReadThread2 != null)
        {
          udpReadThread2.Interrupt();
          udpReadThread2.Join(100);
          if (udpReadThread2.IsAlive)
          {
            udpReadThread2.Abort();
          }
          udpReadThread2 = null;
        }
        
        if (udpHost1 != null)
        {
          udpHost1.Close();
          udpHost1 = null;
        }
        
        if (udpHost2 != null)
        {
          udpHost2.Close();
          udpHost2 = null;
        }

        if (packetFactory != null)
        {
          packetFactory.Dispose();
          packetFactory = null;          
        }
        
        if (packetFactoryFromUdp1 != null)
        {
          packetFactoryFromUdp1.Dispose();
          packetFactoryFromUdp1 = null;          
        }
        
        if (packetFactoryFromUdp2 != null)
        {
          packetFactoryFromUdp2.Dispose();
          packetFactoryFromUdp2 = null;          
        }
      }
    }

    #endregion IDisposable Members
  }

  #endregion information object
}
