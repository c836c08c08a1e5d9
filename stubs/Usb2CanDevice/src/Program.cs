// Stand-in for the USB-to-CAN gateway device (hardware id 19) that the gateway service talks to
// over its serial line, and for the CAN bus behind it: one CANopen node whose object dictionary
// comes from an EDS/DCF file, and one DeviceNet slave. It opens the device end of a pseudo
// terminal pair (socat links it to the port in the service's config.xml) and runs until the line
// is hung up or it is stopped (Ctrl+C).
//
//   mono Usb2CanDevice.exe PORT [--eds FILE] [--node N] [--mac N] [--bitrate N] [--serial N]
//                               [--folder DIR] [--hwid N] [--verbose]
//
// PORT     the device end of the pseudo terminal pair, e.g. /tmp/ttyDEV
// --eds    object dictionary of the CANopen node (default: Usb2CanDevice.eds beside the program)
// --node   CANopen node id (default: a DCF's [DeviceComissioning] NodeID, else 5)
// --mac    DeviceNet MAC id of the slave (default 10)
// --bitrate bit rate of the bus and the gateway's start rate (default 250000)
// --serial the gateway's serial number (default 12345)
// --folder the gateway's file system (file transfer, recorder files, firmware images)
// --hwid   the hardware id it reports (default 19; the service refuses other ids than its own)
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Usb2CanDevice
{
    internal static class Program
    {
        public static bool Verbose;

        private static int Main(string[] args)
        {
            if (args.Length < 1 || args[0].StartsWith("--"))
            {
                Console.Error.WriteLine("usage: Usb2CanDevice PORT [--eds FILE] [--node N] [--mac N] [--bitrate N] [--serial N] [--folder DIR] [--hwid N] [--verbose]");
                return 2;
            }
            string port = args[0];
            string eds = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Usb2CanDevice.eds");
            byte? node = null;
            byte mac = 10;
            uint bitRate = 250000;
            uint serial = 12345;
            string folder = null;
            ushort hardwareId = 19;
            for (int i = 1; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--eds": eds = value; i++; break;
                    case "--node": node = byte.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--mac": mac = byte.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--bitrate": bitRate = uint.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--serial": serial = uint.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--folder": folder = value; i++; break;
                    case "--hwid": hardwareId = ushort.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "--verbose": Verbose = true; break;
                    default:
                        Console.Error.WriteLine("unknown option " + args[i]);
                        return 2;
                }
            }
            if (node == null)
            {
                // a DCF names the node id it was commissioned with
                string commissioned = new IniFile(eds).Get("DeviceComissioning", "NodeID");
                node = commissioned != null ? (byte)ObjectDictionary.ParseNumber(commissioned, 0) : (byte)5;
            }
            if (node < 1 || node > 127 || mac > 63)
            {
                Console.Error.WriteLine("node id 1..127, MAC id 0..63");
                return 2;
            }

            var od = new ObjectDictionary(eds, node.Value);
            var bus = new CanBus(bitRate);
            var canopen = new CanOpenNode(bus, od, node.Value);
            var devicenet = new DeviceNetSlave(bus, mac);
            bus.Add(canopen);
            bus.Add(devicenet);

            var link = new SerialLink(port);
            var gateway = new GatewayDevice(link, bus, serial, bitRate) { HardwareId = hardwareId };
            if (folder != null)
            {
                Directory.CreateDirectory(folder);
                gateway.Folder = Path.GetFullPath(folder);
                gateway.FirmwareFolder = Path.Combine(gateway.Folder, "Firmware");
            }
            gateway.CheckRecorderConfiguration();

            var stop = new ManualResetEvent(false);
            link.Closed += () => stop.Set();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            link.Start();
            bus.Start();
            gateway.Start();
            canopen.PowerOn();
            Console.WriteLine("Usb2CanDevice on " + port + ": CANopen node " + node + " (" + Path.GetFileName(eds) + "), DeviceNet MAC " +
                mac + ", " + bitRate + " bit/s, serial " + serial);
            stop.WaitOne();
            return 0;
        }

        public static void Log(string text)
        {
            if (Verbose)
                Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + text);
        }
    }
}
