using System;
using System.IO;
using System.Reflection;
using System.Threading;
using QuanoTia;
using ServiceCommons;

namespace ValbeVanService
{
    /// <summary>
    /// Runs the gateway service in a console until Ctrl+C or the end of standard input.
    /// Arguments (all optional, in this order): data folder (default: the program's folder, which
    /// holds config.xml), service name, company name, allowed hardware id (name or number),
    /// port revision.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string serviceName = args.Length > 1 ? args[1] : "ValbeVanService";
            string companyName = args.Length > 2 ? args[2] : "SelveRel";
            HardwareIdEnum hardwareId = args.Length > 3
                ? (HardwareIdEnum)Enum.Parse(typeof(HardwareIdEnum), args[3], true)
                : HardwareIdEnum.LCM_300_USB2_1xCAN_1xLIN;
            string portRevision = args.Length > 4 ? args[4] : "00";

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            var stdinThread = new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stop.Set();
            });
            stdinThread.IsBackground = true;

            var service = new ServiceMain(dataFolder, serviceName, companyName, hardwareId, portRevision);
            service.Start(args);
            Console.WriteLine(serviceName + " running; Ctrl+C or end of input stops it.");
            stdinThread.Start();

            stop.WaitOne();
            service.Stop();
            return 0;
        }
    }
}
