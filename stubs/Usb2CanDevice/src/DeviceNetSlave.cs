// Part of the USB-to-CAN gateway device stand-in (see Program.cs): a DeviceNet slave (a digital
// I/O module with 4 output and 4 input bytes, the outputs wired back to the inputs) on the
// stand-in bus. It answers the Predefined Master/Slave Connection Set: allocate and release through
// the group 2 unconnected explicit request port, Get/Set_Attribute_Single and Reset on the
// explicit connection (fragmented both ways when longer than a frame), and polled, bit-strobed and
// cyclic/change-of-state I/O once their expected packet rate is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Usb2CanDevice
{
    internal class DeviceNetSlave : IBusNode
    {
        private const byte Explicit = 0x01, Polled = 0x02, BitStrobed = 0x04, MulticastPoll = 0x08,
            ChangeOfState = 0x10, Cyclic = 0x20, AckSuppress = 0x40;

        private const byte ServiceGetAttributeSingle = 0x0E, ServiceSetAttributeSingle = 0x10,
            ServiceReset = 0x05, ServiceAllocate = 0x4B, ServiceRelease = 0x4C, ServiceError = 0x94;

        // general error codes
        private const byte ResourceUnavailable = 0x02, ServiceNotSupported = 0x08, InvalidValue = 0x09,
            AlreadyInState = 0x0B, StateConflict = 0x0C, NotSettable = 0x0E, NotEnoughData = 0x13, AttributeNotSupported = 0x14,
            TooMuchData = 0x15, ObjectDoesNotExist = 0x16, InvalidParameter = 0x20;

        private const int ReactionMs = 2;
        private const int IoSize = 4;

        private enum ConnectionState : byte
        {
            NonExistent = 0,
            Configuring = 1,
            Established = 3,
            TimedOut = 4,
        }

        private class IoConnection
        {
            public ConnectionState State = ConnectionState.Configuring;
            public ushort PacketRate;
            public DateTime LastActivity;
            public DateTime NextProduction;
            public byte[] ProducedPath;
            public byte[] ConsumedPath;
        }

        private readonly CanBus bus;
        private readonly byte mac;
        private byte allocation;
        private byte master = 0xFF;
        private ushort explicitPacketRate = 2500;

        private readonly byte[] outputs = new byte[IoSize];
        private DateTime lastExplicit;
        private byte[] lastProducedInputs;
        private readonly Dictionary<int, IoConnection> io = new Dictionary<int, IoConnection>();

        // fragmented explicit messages
        private List<byte> requestFragments;
        private int requestFragmentCount;
        private byte[] replyBody;
        private int replyOffset;
        private int replyFragmentCount;

        private const ushort VendorId = 0x03A2;
        private const ushort DeviceType = 0x0007; // general purpose discrete I/O
        private const ushort ProductCode = 0x0101;
        private const uint SerialNumber = 0x00C0FFEE;
        private const string ProductName = "Stand-in DIO 4/4";

        public DeviceNetSlave(CanBus bus, byte mac)
        {
            this.bus = bus;
            this.mac = mac;
        }

        public byte Mac
        {
            get { return mac; }
        }

        /// <summary>The inputs: each input byte reads the output byte wired to it.</summary>
        private byte[] Inputs
        {
            get { return (byte[])outputs.Clone(); }
        }

        /// <summary>
        /// Nothing here handles the Duplicate MAC ID check messages (group 2, message ID 7). A
        /// DeviceNet node sends and answers these before going online, but this stub starts online
        /// at once and never detects a second node with the same MAC.
        /// </summary>
        public void Receive(CanFrame frame)
        {
            if (frame.Extended || frame.Rtr || frame.Data.Length == 0)
                return;
            uint id = frame.Id;
            if (id == (0x406u | (uint)mac << 3))
                UnconnectedRequest(frame.Data);
            else if (id == (0x404u | (uint)mac << 3))
                ExplicitRequest(frame.Data);
            else if (id == (0x405u | (uint)mac << 3))
                Poll(frame.Data);
            else if (master != 0xFF && id == (0x400u | (uint)master << 3))
                BitStrobe(frame.Data);
            else if (master != 0xFF && id == (0x402u | (uint)mac << 3))
                Touch(4); // acknowledge of a cyclic/change-of-state production
        }

        public void Tick(DateTime now)
        {
            // the explicit connection is deleted after four times its expected packet rate without traffic
            if ((allocation & Explicit) != 0 && explicitPacketRate != 0 &&
                (now - lastExplicit).TotalMilliseconds > 4 * explicitPacketRate)
                Release(Explicit);
            foreach (KeyValuePair<int, IoConnection> pair in io)
            {
                IoConnection c = pair.Value;
                if (c.State != ConnectionState.Established || c.PacketRate == 0)
                    continue;
                if (pair.Key == 4)
                {
                    bool changed = lastProducedInputs == null || !lastProducedInputs.SequenceEqual(Inputs);
                    if (now >= c.NextProduction || ((allocation & ChangeOfState) != 0 && changed))
                    {
                        lastProducedInputs = Inputs;
                        Send(0x340u | mac, Inputs);
                        c.NextProduction = now.AddMilliseconds(c.PacketRate);
                        c.LastActivity = now;
                    }
                    continue;
                }
                // inactivity watchdog: four times the expected packet rate (at least 2 s, for the
                // latency of the service path)
                if ((now - c.LastActivity).TotalMilliseconds > Math.Max(4 * c.PacketRate, 2000))
                    c.State = ConnectionState.TimedOut;
            }
        }

        private void Touch(int instance)
        {
            IoConnection c;
            if (io.TryGetValue(instance, out c))
                c.LastActivity = DateTime.UtcNow;
        }

        private void UnconnectedRequest(byte[] d)
        {
            if (d.Length < 2)
                return;
            byte requester = (byte)(d[0] & 0x3F);
            byte service = (byte)(d[1] & 0x7F);
            if (service == ServiceAllocate && d.Length >= 6)
            {
                if (d[2] != 0x03 || d[3] != 0x01)
                {
                    UnconnectedError(requester, ObjectDoesNotExist);
                    return;
                }
                byte choice = d[4];
                byte allocator = (byte)(d[5] & 0x3F);
                if (allocation != 0 && allocator != master)
                {
                    UnconnectedError(requester, StateConflict);
                    return;
                }
                if ((choice & MulticastPoll) != 0 || choice == 0)
                {
                    UnconnectedError(requester, ResourceUnavailable);
                    return;
                }
                if ((choice & ChangeOfState) != 0 && (choice & Cyclic) != 0)
                {
                    UnconnectedError(requester, InvalidParameter);
                    return;
                }
                byte connections = (byte)(choice & ~AckSuppress);
                if ((allocation & connections) != 0)
                {
                    UnconnectedError(requester, AlreadyInState);
                    return;
                }
                master = allocator;
                allocation |= choice;
                DateTime now = DateTime.UtcNow;
                lastExplicit = now;
                if ((choice & Polled) != 0)
                    io[2] = new IoConnection { LastActivity = now, ProducedPath = AssemblyPath(100), ConsumedPath = AssemblyPath(150) };
                if ((choice & BitStrobed) != 0)
                    io[3] = new IoConnection { LastActivity = now, ProducedPath = AssemblyPath(100) };
                if ((choice & (ChangeOfState | Cyclic)) != 0)
                    io[4] = new IoConnection { LastActivity = now, ProducedPath = AssemblyPath(100) };
                // message body format 0: 8-bit class, 8-bit instance
                Send(0x403u | (uint)mac << 3, requester, (byte)(0x80 | ServiceAllocate), 0x00);
            }
            else if (service == ServiceRelease && d.Length >= 5)
            {
                byte choice = (byte)(d[4] & ~AckSuppress);
                if ((allocation & choice) == 0)
                {
                    UnconnectedError(requester, StateConflict);
                    return;
                }
                Release(choice);
                Send(0x403u | (uint)mac << 3, requester, (byte)(0x80 | ServiceRelease));
            }
            else
            {
                UnconnectedError(requester, ServiceNotSupported);
            }
        }

        private void Release(byte choice)
        {
            allocation &= (byte)~choice;
            if ((choice & Polled) != 0)
                io.Remove(2);
            if ((choice & BitStrobed) != 0)
                io.Remove(3);
            if ((choice & (ChangeOfState | Cyclic)) != 0)
                io.Remove(4);
            if ((allocation & ~AckSuppress) == 0)
            {
                allocation = 0;
                master = 0xFF;
            }
            if ((choice & Explicit) != 0)
            {
                requestFragments = null;
                replyBody = null;
            }
        }

        private void UnconnectedError(byte requester, byte general)
        {
            Send(0x403u | (uint)mac << 3, requester, ServiceError, general, 0xFF);
        }

        private void ExplicitRequest(byte[] d)
        {
            if ((allocation & Explicit) == 0 || d.Length < 2)
                return;
            lastExplicit = DateTime.UtcNow;
            byte requester = (byte)(d[0] & 0x3F);
            if ((d[0] & 0x80) == 0)
            {
                Execute(requester, d.Skip(1).ToArray());
                return;
            }
            int type = d[1] >> 6;
            int count = d[1] & 0x3F;
            if (type == 3)
            {
                // the master acknowledged a fragment of our reply
                if (replyBody != null && count == replyFragmentCount)
                    SendNextReplyFragment(requester);
                return;
            }
            if (type == 0)
            {
                requestFragments = new List<byte>();
                requestFragmentCount = 0;
            }
            if (requestFragments == null || count != requestFragmentCount)
            {
                // out of sequence: acknowledge with status "too much data / error"
                Send(0x403u | (uint)mac << 3, (byte)(0x80 | requester), (byte)(0xC0 | count), 0x01);
                requestFragments = null;
                return;
            }
            requestFragments.AddRange(d.Skip(2));
            Send(0x403u | (uint)mac << 3, (byte)(0x80 | requester), (byte)(0xC0 | count), 0x00);
            requestFragmentCount = (requestFragmentCount + 1) % 64;
            if (type == 2)
            {
                byte[] body = requestFragments.ToArray();
                requestFragments = null;
                Execute(requester, body);
            }
        }

        /// <summary>body: service, class, instance, data ...</summary>
        private void Execute(byte requester, byte[] body)
        {
            if (body.Length < 3)
            {
                Reply(requester, new byte[] { ServiceError, NotEnoughData, 0xFF });
                return;
            }
            byte service = (byte)(body[0] & 0x7F);
            byte cls = body[1];
            byte instance = body[2];
            byte[] data = body.Skip(3).ToArray();
            byte error;
            byte[] result;
            switch (service)
            {
                case ServiceGetAttributeSingle:
                    if (data.Length < 1)
                    {
                        error = NotEnoughData;
                        result = null;
                        break;
                    }
                    error = GetAttribute(cls, instance, data[0], out result);
                    break;
                case ServiceSetAttributeSingle:
                    if (data.Length < 2)
                    {
                        error = NotEnoughData;
                        result = null;
                        break;
                    }
                    error = SetAttribute(cls, instance, data[0], data.Skip(1).ToArray(), out result);
                    break;
                // Any reset-type byte after class and instance is ignored here. Every reset drops
                // all connections and zeroes the outputs, whereas the CIP identity Reset service
                // tells type 0 (emulate a power cycle) apart from type 1 (return to out-of-box
                // defaults).
                case ServiceReset:
                    if (cls != 1 || instance != 1)
                    {
                        error = ServiceNotSupported;
                        result = null;
                        break;
                    }
                    // a reset of the identity object drops every connection after the reply
                    Reply(requester, new byte[] { 0x80 | ServiceReset });
                    Release(0x7F);
                    Array.Clear(outputs, 0, outputs.Length);
                    return;
                default:
                    error = ServiceNotSupported;
                    result = null;
                    break;
            }
            if (error != 0)
            {
                Reply(requester, new byte[] { ServiceError, error, 0xFF });
                return;
            }
            Reply(requester, new[] { (byte)(0x80 | service) }.Concat(result).ToArray());
        }

        private byte GetAttribute(byte cls, byte instance, byte attribute, out byte[] value)
        {
            value = null;
            switch (cls)
            {
                case 0x01: // identity
                    if (instance != 1)
                        return ObjectDoesNotExist;
                    switch (attribute)
                    {
                        case 1: value = UInt(VendorId); return 0;
                        case 2: value = UInt(DeviceType); return 0;
                        case 3: value = UInt(ProductCode); return 0;
                        case 4: value = new byte[] { 1, 3 }; return 0;
                        // Only the owned bit is ever reported. The CIP identity status word also
                        // has bits such as configured and the fault bits, and this stub always
                        // leaves them at zero.
                        case 5: value = UInt((ushort)(allocation != 0 ? 0x0001 : 0x0000)); return 0; // bit 0: owned
                        case 6: value = BitConverter.GetBytes(SerialNumber); return 0;
                        case 7: value = new[] { (byte)ProductName.Length }.Concat(Encoding.ASCII.GetBytes(ProductName)).ToArray(); return 0;
                    }
                    return AttributeNotSupported;
                case 0x03: // DeviceNet object
                    if (instance != 1)
                        return ObjectDoesNotExist;
                    switch (attribute)
                    {
                        case 1: value = new[] { mac }; return 0;
                        case 2: value = new[] { BaudCode(bus.BitRate) }; return 0;
                        case 5: value = new[] { allocation, master }; return 0;
                    }
                    return AttributeNotSupported;
                case 0x04: // assembly
                    if (instance != 100 && instance != 150)
                        return ObjectDoesNotExist;
                    if (attribute != 3)
                        return AttributeNotSupported;
                    value = instance == 100 ? Inputs : (byte[])outputs.Clone();
                    return 0;
                case 0x05: // connection
                    return GetConnectionAttribute(instance, attribute, out value);
                default:
                    return ObjectDoesNotExist;
            }
        }

        private byte GetConnectionAttribute(byte instance, byte attribute, out byte[] value)
        {
            value = null;
            if (instance == 1)
            {
                if ((allocation & Explicit) == 0)
                    return ObjectDoesNotExist;
                switch (attribute)
                {
                    case 1: value = new[] { (byte)ConnectionState.Established }; return 0;
                    case 2: value = new byte[] { 0 }; return 0;
                    case 4: value = UInt((ushort)(0x403 | mac << 3)); return 0;
                    case 5: value = UInt((ushort)(0x404 | mac << 3)); return 0;
                    case 7: case 8: value = UInt(0xFFFF); return 0;
                    case 9: value = UInt(explicitPacketRate); return 0;
                }
                return AttributeNotSupported;
            }
            IoConnection c;
            if (!io.TryGetValue(instance, out c))
                return ObjectDoesNotExist;
            switch (attribute)
            {
                case 1: value = new[] { (byte)c.State }; return 0;
                case 2: value = new byte[] { 1 }; return 0;
                case 4:
                    value = UInt((ushort)(instance == 2 ? 0x3C0 | mac : instance == 3 ? 0x380 | mac : 0x340 | mac));
                    return 0;
                case 5:
                    value = UInt((ushort)(instance == 2 ? 0x405 | mac << 3 : instance == 3 ? 0x400 | master << 3 : 0x402 | mac << 3));
                    return 0;
                case 7: value = UInt(IoSize); return 0;
                case 8: value = UInt((ushort)(instance == 2 ? IoSize : instance == 3 ? 8 : 0)); return 0;
                case 9: value = UInt(c.PacketRate); return 0;
                case 14: value = (byte[])c.ProducedPath.Clone(); return 0;
                case 16:
                    if (c.ConsumedPath == null)
                        return AttributeNotSupported;
                    value = (byte[])c.ConsumedPath.Clone();
                    return 0;
            }
            return AttributeNotSupported;
        }

        private byte SetAttribute(byte cls, byte instance, byte attribute, byte[] data, out byte[] result)
        {
            result = new byte[0];
            if (cls == 0x04)
            {
                if (instance == 100)
                    return NotSettable;
                if (instance != 150)
                    return ObjectDoesNotExist;
                if (attribute != 3)
                    return AttributeNotSupported;
                if (data.Length < IoSize)
                    return NotEnoughData;
                if (data.Length > IoSize)
                    return TooMuchData;
                Array.Copy(data, outputs, IoSize);
                return 0;
            }
            if (cls != 0x05)
            {
                byte[] current;
                byte error = GetAttribute(cls, instance, attribute, out current);
                return error != 0 ? error : NotSettable;
            }
            if (instance == 1)
            {
                if ((allocation & Explicit) == 0)
                    return ObjectDoesNotExist;
                if (attribute != 9)
                    return NotSettable;
                if (data.Length != 2)
                    return data.Length < 2 ? NotEnoughData : TooMuchData;
                explicitPacketRate = (ushort)(data[0] | data[1] << 8);
                result = UInt(explicitPacketRate);
                return 0;
            }
            IoConnection c;
            if (!io.TryGetValue(instance, out c))
                return ObjectDoesNotExist;
            switch (attribute)
            {
                case 9:
                    if (data.Length != 2)
                        return data.Length < 2 ? NotEnoughData : TooMuchData;
                    c.PacketRate = (ushort)(data[0] | data[1] << 8);
                    c.State = ConnectionState.Established;
                    c.LastActivity = DateTime.UtcNow;
                    c.NextProduction = DateTime.UtcNow;
                    // the rate actually used comes back
                    result = UInt(c.PacketRate);
                    return 0;
                case 14:
                case 16:
                    if (c.State != ConnectionState.Configuring)
                        return StateConflict;
                    if (attribute == 16 && c.ConsumedPath == null)
                        return AttributeNotSupported;
                    if (!IsAssemblyPath(data))
                        return InvalidValue;
                    if (attribute == 14)
                        c.ProducedPath = (byte[])data.Clone();
                    else
                        c.ConsumedPath = (byte[])data.Clone();
                    return 0;
                case 1: case 2: case 4: case 5: case 7: case 8:
                    return NotSettable;
            }
            return AttributeNotSupported;
        }

        private void Poll(byte[] d)
        {
            IoConnection c;
            if (!io.TryGetValue(2, out c) || c.State != ConnectionState.Established)
                return;
            Array.Copy(d, outputs, Math.Min(d.Length, IoSize));
            c.LastActivity = DateTime.UtcNow;
            Send(0x3C0u | mac, Inputs);
        }

        private void BitStrobe(byte[] d)
        {
            IoConnection c;
            if (!io.TryGetValue(3, out c) || c.State != ConnectionState.Established)
                return;
            c.LastActivity = DateTime.UtcNow;
            Send(0x380u | mac, Inputs);
        }

        /// <summary>Sends a reply body (service byte first), fragmented when it does not fit one frame.</summary>
        private void Reply(byte requester, byte[] body)
        {
            if (body.Length <= 7)
            {
                Send(0x403u | (uint)mac << 3, new[] { requester }.Concat(body).ToArray());
                return;
            }
            replyBody = body;
            replyOffset = 0;
            replyFragmentCount = 0;
            SendReplyFragment(requester);
        }

        private void SendNextReplyFragment(byte requester)
        {
            if (replyOffset >= replyBody.Length)
            {
                replyBody = null; // the last fragment was acknowledged
                return;
            }
            replyFragmentCount = (replyFragmentCount + 1) % 64;
            SendReplyFragment(requester);
        }

        private void SendReplyFragment(byte requester)
        {
            int n = Math.Min(6, replyBody.Length - replyOffset);
            int type = replyOffset == 0 ? 0 : replyOffset + n >= replyBody.Length ? 2 : 1;
            var frame = new byte[2 + n];
            frame[0] = (byte)(0x80 | requester);
            frame[1] = (byte)(type << 6 | replyFragmentCount);
            Array.Copy(replyBody, replyOffset, frame, 2, n);
            replyOffset += n;
            Send(0x403u | (uint)mac << 3, frame);
        }

        private void Send(uint id, params byte[] data)
        {
            bus.Send(this, new CanFrame(id, data), ReactionMs);
        }

        private static byte[] UInt(ushort value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>
        /// Any bit rate other than 500 or 250 kbit/s yields code 0, which DeviceNet assigns to 125
        /// kbit/s. A bus at 100 kbit/s therefore reports 125 kbit/s here.
        /// </summary>
        private static byte BaudCode(uint bitRate)
        {
            return (byte)(bitRate == 500000 ? 2 : bitRate == 250000 ? 1 : 0);
        }

        /// <summary>Logical path class 4 (assembly), instance, attribute 3.</summary>
        private static byte[] AssemblyPath(byte instance)
        {
            return new byte[] { 0x20, 0x04, 0x24, instance, 0x30, 0x03 };
        }

        private static bool IsAssemblyPath(byte[] path)
        {
            return path.Length == 6 && path[0] == 0x20 && path[1] == 0x04 && path[2] == 0x24 &&
                (path[3] == 100 || path[3] == 150) && path[4] == 0x30 && path[5] == 0x03;
        }
    }
}
