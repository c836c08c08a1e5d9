// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the gateway itself. It decodes
// the service's telegrams with QuanoTia's PacketFactory and answers them with QuanoTia's telegram
// classes: StartupRequest -> StartupFirmware, ReadWriteValue (bit rate, controller mode, TX echo of
// CAN0), ControlCanCoupler (reset, bit-rate detection, device mode), SysaTixState (outputs), and
// CAN frames both ways through its CAN controller, whose error counters and state follow what
// happens on the bus (a wrong bit rate gives errors, warning, error passive and bus off). Every
// second it reports its state in a CouplerState telegram.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QuanoTia;
using Tools;

namespace Usb2CanDevice
{
    internal partial class GatewayDevice
    {
        private const ushort CanControllerIndex = 1;
        private const int CouplerStateIntervalMs = 1000;

        private readonly SerialLink link;
        private readonly CanBus bus;
        private readonly PacketFactory factory;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly object locker = new object();
        private Timer couplerStateTimer;

        // identity
        private readonly uint serialNo;
        private byte nodeNo;
        public ushort HardwareId = (ushort)HardwareIdEnum.LCM_300_USB2_1xCAN_1xLIN;
        public ushort HardwareVariant = 1;
        public ushort BootloaderVersion = 0x0102;
        public ushort SystemVersion = 0x0203;
        public ushort ApplicationVersion = 0x0304;

        // CAN controller
        private uint bitRate;
        private int controllerMode;
        private bool txEcho;
        private bool deviceMode;
        private bool detecting;
        private int transmitErrors;
        private int receiveErrors;
        private ControllerStates state = ControllerStates.Run;
        private uint passiveCount, warningCount, busOffCount, stuffErrors, formErrors, ackErrors, bit0Errors, bit1Errors, crcErrors;
        private readonly Queue<KeyValuePair<long, int>> load = new Queue<KeyValuePair<long, int>>();
        private byte outputs;
        private TimeSpan clockOffset;

        /// <summary>Raw byte consumer while a stream (XModem, file write) runs instead of telegrams.</summary>
        private Action<byte[]> rawSink;

        public GatewayDevice(SerialLink link, CanBus bus, uint serialNo, uint bitRate)
        {
            this.link = link;
            this.bus = bus;
            this.serialNo = serialNo;
            this.bitRate = bitRate;
            factory = new PacketFactory("Usb2CanDevice");
            factory.PacketReceived += (sender, e) => Guard(() => OnTelegram(e.Packet));
            link.Received += OnBytes;
            bus.Transmitted += OnBusFrame;
            CreateSdoMaster();
        }

        public void Start()
        {
            couplerStateTimer = new Timer(_ =>
            {
                // while nobody reads the line, a write waits: later ticks do not queue up behind it
                if (!Monitor.TryEnter(couplerStateTimer))
                    return;
                try
                {
                    Guard(SendCouplerState);
                }
                finally
                {
                    Monitor.Exit(couplerStateTimer);
                }
            }, null, Timeout.Infinite, CouplerStateIntervalMs);
            couplerStateTimer.Change(0, CouplerStateIntervalMs);
        }

        private void OnBytes(byte[] data)
        {
            Action<byte[]> sink = rawSink;
            if (sink != null)
                Guard(() => sink(data));
            else
                factory.Push(data);
        }

        private void OnTelegram(ValbeVanPacket packet)
        {
            Program.Log("serial in: " + (PacketType)packet.Header.TelegramType + " " + BitConverter.ToString(packet.RawData));
            if (packet is INeedAcknowledge)
                link.Write(new AcknowledgePacket(packet), false);

            switch ((PacketType)packet.Header.TelegramType)
            {
                case PacketType.StartupRequestFromSysatix:
                case PacketType.StartupRequestToSysatix:
                    SendStartupFirmware();
                    break;
                case PacketType.ReadWriteValue:
                    ReadWriteValue((ReadWriteValuePacket)packet);
                    break;
                case PacketType.ControlCanCoupler:
                    ControlCoupler((ControlCanCouplerPacket)packet);
                    break;
                case PacketType.SysaTixState:
                    lock (locker)
                        outputs = ((SysaTixStatePacket)packet)._OutputData;
                    break;
                case PacketType.Can20aData:
                case PacketType.Can20bData:
                    Transmit((CanDataPacket)packet);
                    break;
                case PacketType.RealTimeClock:
                    SetClock((RealTimeClockPacket)packet);
                    break;
                case PacketType.SdoRequestControl:
                    SdoControl((QuanoTia.V02.SdoRequestControlPacket)packet);
                    break;
                case PacketType.FileTransferRequest:
                    FileTransferRequest((QuanoTia.V04.FileTransferRequestPacket)packet);
                    break;
            }
        }

        private void SendStartupFirmware()
        {
            var raw = new byte[20];
            raw[0] = Constants.CurrentProtocolVersion;
            raw[1] = (byte)PacketType.StartupFirmware;
            raw[2] = link.NextCounter();
            raw[3] = nodeNo;
            EndianHelpers.SetUInt32LittleEndian(raw, 4, serialNo);
            EndianHelpers.SetUInt16LittleEndian(raw, 8, HardwareId);
            EndianHelpers.SetUInt16LittleEndian(raw, 10, HardwareVariant);
            EndianHelpers.SetUInt16LittleEndian(raw, 12, BootloaderVersion);
            EndianHelpers.SetUInt16LittleEndian(raw, 14, SystemVersion);
            EndianHelpers.SetUInt16LittleEndian(raw, 16, ApplicationVersion);
            // the telegram class reads its CRC but does not expose it as IHaveCheckSum
            EndianHelpers.SetUInt16LittleEndian(raw, 18, QuanoTia.Crc.CalcCrc16(raw, 18));
            var packet = new StartupFirmwarePacket();
            packet.Fill(raw);
            link.Write(packet, false);
        }

        private void ReadWriteValue(ReadWriteValuePacket request)
        {
            var reply = new ReadWriteValuePacket { Index = request.Index, SubIndex = request.SubIndex, Value = request.Value };
            bool write = request.Action == ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
            bool read = request.Action == ReadWriteValuePacket.ReadWriteActionEnum.Read;
            if (request.Index == FirmwareUpdateIndex)
            {
                if (write && request.SubIndex == 1 && request.Value == 1)
                {
                    EnterFirmwareUpdate();
                    return;
                }
                reply.Action = ReadWriteValuePacket.ReadWriteActionEnum.FalseAction;
                link.Write(reply);
                return;
            }
            if (request.Action == ReadWriteValuePacket.ReadWriteActionEnum.ParameterizationStart ||
                request.Action == ReadWriteValuePacket.ReadWriteActionEnum.ParameterizationStop)
            {
                reply.Action = request.Action == ReadWriteValuePacket.ReadWriteActionEnum.ParameterizationStart
                    ? ReadWriteValuePacket.ReadWriteActionEnum.ParameterizationStarted
                    : ReadWriteValuePacket.ReadWriteActionEnum.ParameterizationStopped;
                link.Write(reply);
                return;
            }
            if ((request.Index == SdoClientIndex || request.Index == StorageIndex) && (read || write))
            {
                reply.Action = Settings(request, reply) ? request.Action : ReadWriteValuePacket.ReadWriteActionEnum.FalseAction;
                link.Write(reply);
                return;
            }
            if (request.Index != CanControllerIndex || (!read && !write))
            {
                reply.Action = ReadWriteValuePacket.ReadWriteActionEnum.NotDefined;
                link.Write(reply);
                return;
            }
            reply.Action = request.Action;
            lock (locker)
            {
                switch ((ReadWriteValuePacket.SubIndexEnum)request.SubIndex)
                {
                    case ReadWriteValuePacket.SubIndexEnum.BusSpeed:
                        if (write)
                        {
                            if (request.Value < 1000 || request.Value > 1000000)
                            {
                                reply.Action = ReadWriteValuePacket.ReadWriteActionEnum.FalseAction;
                                break;
                            }
                            bitRate = (uint)request.Value;
                            detecting = false;
                            ResetController();
                        }
                        reply.Value = (int)bitRate;
                        break;
                    case ReadWriteValuePacket.SubIndexEnum.DeviceMode:
                        if (write)
                            controllerMode = request.Value;
                        reply.Value = controllerMode;
                        break;
                    case ReadWriteValuePacket.SubIndexEnum.TxLoopbackBitActive:
                        if (write)
                            txEcho = request.Value != 0;
                        reply.Value = txEcho ? 1 : 0;
                        break;
                    default:
                        reply.Action = ReadWriteValuePacket.ReadWriteActionEnum.NotDefined;
                        break;
                }
            }
            link.Write(reply);
        }

        private void ControlCoupler(ControlCanCouplerPacket request)
        {
            if ((request.Device & CanControllerInfoEnum.CAN0) == 0)
                return;
            lock (locker)
            {
                switch (request.Control)
                {
                    case ControlEnum.ResetController:
                        detecting = false;
                        ResetController();
                        break;
                    case ControlEnum.DetectBaudrateBaudrateDetected:
                        // listens (sending nothing) until a frame shows the bus's bit rate
                        detecting = true;
                        break;
                    case ControlEnum.ActivateDeviceMode:
                        deviceMode = true;
                        nodeNo = (byte)request.Value;
                        break;
                    case ControlEnum.DeactivateDeviceMode:
                        deviceMode = false;
                        break;
                }
            }
        }

        /// <summary>A fresh start of the controller: error counters and state (the caller holds the lock).</summary>
        private void ResetController()
        {
            transmitErrors = 0;
            receiveErrors = 0;
            state = ControllerStates.Run;
        }

        private bool Silent
        {
            get { return (controllerMode & 0x08) != 0; }
        }

        private bool LoopBack
        {
            get { return (controllerMode & 0x10) != 0; }
        }

        private void Transmit(CanDataPacket packet)
        {
            var frame = new CanFrame
            {
                Id = packet.CobId,
                Extended = packet is Can20bDataPacket,
                Rtr = packet.RTR,
                Data = packet.RTR ? new byte[0] : packet.CanData.Take(Math.Min((int)packet.CanDataLen, 8)).ToArray(),
            };
            lock (locker)
            {
                if (state == ControllerStates.Busoff || detecting)
                    return;
                if (LoopBack)
                {
                    // internal loop back: the controller receives its own frame
                    SendToService(frame, false);
                    if (Silent)
                        return;
                }
                else if (Silent)
                {
                    return;
                }
                if (bitRate != bus.BitRate)
                {
                    // nobody on the bus understands the frame: no acknowledge
                    ackErrors++;
                    transmitErrors += 8;
                    UpdateState();
                    return;
                }
            }
            Program.Log("CAN out: " + frame);
            bus.Send(null, frame, 0);
        }

        private void OnBusFrame(CanFrame frame, object sender)
        {
            bool forward;
            bool echo = false;
            if (bootloader)
                return;
            lock (locker)
            {
                if (detecting)
                {
                    detecting = false;
                    bitRate = bus.BitRate;
                    ResetController();
                    var reply = new ControlCanCouplerPacket
                    {
                        Device = CanControllerInfoEnum.CAN0,
                        Control = ControlEnum.DetectBaudrateBaudrateDetected,
                        Value = bitRate,
                    };
                    link.Write(reply);
                    // the frame that showed the rate was not received
                    return;
                }
                if (state == ControllerStates.Busoff)
                    return;
                if (sender == null || sender == SdoMaster)
                {
                    // our own frame went out
                    transmitErrors = Math.Max(0, transmitErrors - 1);
                    echo = txEcho;
                    forward = false;
                }
                else if (bitRate != bus.BitRate)
                {
                    // at another bit rate the frame reads as garbage
                    formErrors++;
                    receiveErrors++;
                    forward = false;
                }
                else
                {
                    receiveErrors = Math.Max(0, receiveErrors - 1);
                    forward = true;
                }
                if (forward || sender == null || sender == SdoMaster)
                    load.Enqueue(new KeyValuePair<long, int>(clock.ElapsedMilliseconds, frame.Bits));
                UpdateState();
            }
            if (forward || echo)
                SendToService(frame, echo);
            if (forward)
                SdoMaster.Receive(frame);
        }

        private void SendToService(CanFrame frame, bool echo)
        {
            Program.Log("CAN in: " + frame + (echo ? " (echo)" : ""));
            CanDataPacket packet = frame.Extended ? (CanDataPacket)new Can20bDataPacket() : new Can20aDataPacket();
            packet.CobId = frame.Id;
            packet.RTR = frame.Rtr;
            packet.CanData = frame.Data;
            packet.CanDataLen = (byte)frame.Data.Length;
            packet.Channel = CanDataPacket.DataChannels.Can0;
            packet.IsTxEcho = echo;
            EndianHelpers.SetUInt16LittleEndian(packet.RawData, 3, (ushort)clock.ElapsedMilliseconds);
            link.Write(packet);
        }

        /// <summary>Controller state from the error counters (CAN fault confinement); counts each entry into a state.</summary>
        private void UpdateState()
        {
            ControllerStates next;
            // Bus off lasts until ResetController clears the counters, which happens on a reset
            // telegram, a bit-rate write, a detected bit rate or the end of a firmware update.
            // Under ISO 11898 fault confinement, a bus-off node may go back to error active after
            // 128 occurrences of 11 consecutive recessive bits; this stub never recovers on its
            // own.
            if (transmitErrors >= 256 || state == ControllerStates.Busoff)
                next = ControllerStates.Busoff;
            else if (transmitErrors >= 128 || receiveErrors >= 128)
                next = ControllerStates.Error;
            else if (transmitErrors >= 96 || receiveErrors >= 96)
                next = ControllerStates.Warning;
            else
                next = ControllerStates.Run;
            if (next != state)
            {
                if (next == ControllerStates.Warning)
                    warningCount++;
                else if (next == ControllerStates.Error)
                    passiveCount++;
                else if (next == ControllerStates.Busoff)
                    busOffCount++;
            }
            state = next;
        }

        private void SendCouplerState()
        {
            if (bootloader)
                return;
            var packet = new CouplerStatePacket();
            lock (locker)
            {
                long now = clock.ElapsedMilliseconds;
                while (load.Count > 0 && load.Peek().Key < now - 1000)
                    load.Dequeue();
                int bits = load.Sum(l => l.Value);
                packet.Info = CanControllerInfoEnum.CAN0;
                packet.DeviceModeActive = deviceMode;
                packet.ControllerState = state;
                packet.Busload = (byte)Math.Min(100, bitRate == 0 ? 0 : bits * 100L / bitRate);
                packet._InputData = 0;
                packet.PassiveState = passiveCount;
                packet.WarningState = warningCount;
                packet.BusoffState = busOffCount;
                packet.StuffError = stuffErrors;
                packet.FormError = formErrors;
                packet.AckError = ackErrors;
                packet.Bit0Error = bit0Errors;
                packet.Bit1Error = bit1Errors;
                packet.CrcError = crcErrors;
            }
            link.Write(packet);
        }

        private void SetClock(RealTimeClockPacket request)
        {
            if ((request.Command & RealTimeClockPacket.CommandEnum.RtcWrite) != 0)
            {
                lock (locker)
                    clockOffset = request.Time - DateTime.Now;
            }
            if ((request.Command & RealTimeClockPacket.CommandEnum.RtcRead) != 0)
            {
                var reply = new RealTimeClockPacket { Feedback = RealTimeClockPacket.FeedbackEnum.CommandSuccess };
                reply.Time = Now;
                link.Write(reply);
            }
        }

        /// <summary>The device's clock (set through RealTimeClock telegrams).</summary>
        public DateTime Now
        {
            get { return DateTime.Now + clockOffset; }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("device: " + ex);
            }
        }
    }
}
