/*
 * Bridges a local control channel to USB-to-CAN/LIN gateway hardware reached over serial ports,
 * and can push firmware to that hardware. Start reads config.xml to build the gateway list, queues
 * any firmware files already in the update folder, opens the control channel on a port chosen by
 * hardware id, sets up a connector for each configured gateway, and then starts a background scan
 * thread. The scan thread drops connectors that have been silent for more than five seconds. When
 * no connector is left, it probes serial ports and attaches one new connector, in normal mode or
 * in firmware-update mode. Control packets are handled under connectorsLocker, and most of them go
 * to the first connector. Stop stops the scan thread that Start created, so it must come after
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using QuanoTia;
using QuanoTia.ControlCommunication;
using ValbeVanCommunication;
using Ionic.Zip;

using Microsoft.Win32;

namespace ServiceCommons
{
    public class ServiceMain : IDisposable
    {
        /// <summary>
        /// Built by LoadConfiguration and never null once that method returns, because its finally
        /// block creates an empty manager. Its Gateways list is read and changed by Start, the scan
        /// thread, the packet handler and Stop.
        /// </summary>
        private GatewayManager gatewayManager;
        /// <summary>
        /// Created in Start only for the two hardware ids that map to a port, so it stays null for
        /// any other id and is set back to null by Stop. Only SendBusStatePacket checks it for null
        /// before sending.
        /// </summary>
        private ControlChannelCommunicator controlCommunicator;
        /// <summary>
        /// Root folder for config.xml and the FirmwareUpdate subfolder. The constructor creates it
        /// if it is missing.
        /// </summary>
        private string pathToApplicationData;
        private Log log;

        /// <summary>
        /// Recomputed on every read. For example, a data path "data" gives "data\FirmwareUpdate" on
        /// Windows.
        /// </summary>
        private string FirmwareUpdateDirectory { get { return Path.Combine(this.pathToApplicationData, "FirmwareUpdate"); } }

        /// <summary>
        /// The constructor overwrites this initial value. The value picks the control port in Start
        /// and is passed to every Gateway and connector created here.
        /// </summary>
        private readonly HardwareIdEnum allowedHardwareId = HardwareIdEnum.LCM_300_USB2_1xCAN_1xLIN; // =19

        /// <summary>
        /// Filled by the constructor in a fixed order, and RequestBaudratesPacket replies are sent
        /// in that same order. The capacity of 10 matches the ten entries added.
        /// </summary>
        private List<CanBitrate> canBitrates = new List<CanBitrate>(10);

        /// <summary>
        /// The live connectors. The scan thread and the control packet handler change or read this
        /// list inside connectorsLocker, while the coupler-state handlers read it without the lock.
        /// </summary>
        private List<Usb2CanConnector> connectors = new List<Usb2CanConnector>();
        private object connectorsLocker = new object();
        private Thread scanThread;
        /// <summary>
        /// Ends the ScanProc loop once it is false, and is checked before each pass.
        /// </summary>
        private bool scanThreadRunning;
        /// <summary>
        /// Gates the work inside each pass. StartScanThread and StopScanThread always set it
        /// together with scanThreadRunning.
        /// </summary>
        private bool scanThreadEnabled;
        /// <summary>
        /// Set from the ProbeAllPorts option in config.xml. When true, every serial port is probed
        /// instead of only the ports found through the registry.
        /// </summary>
        private bool probeAllPorts = false;
        private ReadOnlyCollection<string> registeredSelverelPorts = new ReadOnlyCollection<string>(new List<string>());
        private string serviceName;
        /// <summary>
        /// Compared with the REV_ token of a device hardware id by containment, not by equality.
        /// For example, "01" matches "REV_0112".
        /// </summary>
        private string portRevision;
        /// <summary>
        /// Queue of firmware file paths in the order bootloader, system, application. Index 0 is
        /// the file whose XModem result is awaited next. A non-empty queue makes the scan thread
        /// open newly probed ports in update mode.
        /// </summary>
        private List<string> updateFiles = new List<string>();

        /// <summary>
        /// Stores the settings, makes sure the data folder exists, creates the log, and builds the
        /// bitrate table that RequestBaudratesPacket replies use.
        /// </summary>
        public ServiceMain(string pathToApplicationData, string serviceName, string companyName, HardwareIdEnum allowedHardwareId, string portRevision)
        {
            // Registered before anything else, so that failures on any thread later in the process
            // reach CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

            this.pathToApplicationData = pathToApplicationData;
            this.serviceName = serviceName;
            this.allowedHardwareId = allowedHardwareId;
            this.portRevision = portRevision;

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(pathToApplicationData))
                Directory.CreateDirectory(pathToApplicationData);

            log = new Log(companyName, serviceName);

            // Each entry holds the rate in bit/s, a display name, a scan order and a flag. Scan
            // order runs from 1 at 1000 kbit/s up to 9 at 10 kbit/s, with 2000 kbit/s placed last
            // at 10.
            canBitrates.Add(new CanBitrate(10000, "CiA 10 kbit/s", 9, false));
            canBitrates.Add(new CanBitrate(20000, "CiA 20 kbit/s", 8, false));
            canBitrates.Add(new CanBitrate(50000, "CiA 50 kbit/s", 7, false));
            canBitrates.Add(new CanBitrate(100000, "    100 kbit/s", 6, false));
            canBitrates.Add(new CanBitrate(125000, "CiA 125 kbit/s", 5, false));
            canBitrates.Add(new CanBitrate(250000, "CiA 250 kbit/s", 4, false));
            canBitrates.Add(new CanBitrate(500000, "CiA 500 kbit/s", 3, false));
            canBitrates.Add(new CanBitrate(800000, "CiA 800 kbit/s", 2, false));
            canBitrates.Add(new CanBitrate(1000000, "CiA 1000 kbit/s", 1, false));
            canBitrates.Add(new CanBitrate(2000000, "    2000 kbit/s", 10, false));
        }

        /// <summary>
        /// Exceptions anywhere in this method are logged, and the finally block starts the scan
        /// thread on every path. That includes the early return for an unknown hardware id, which
        /// leaves controlCommunicator null while scanning still begins.
        /// </summary>
        public void Start(string[] args)
        {
            try
            {
                Log.Info("Start");

                // Must run first because it guarantees a non-null gatewayManager for the loop
                // below and for the scan thread.
                LoadConfiguration();

                #region create firmware-directory

                // A failure here is only logged. The GetFiles calls below would then throw inside
                // their own try and be logged as well.
                if (!Directory.Exists(FirmwareUpdateDirectory))
                {
                    try
                    {
                        Directory.CreateDirectory(FirmwareUpdateDirectory);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
                #endregion

                #region get firmware-construct with 3 individual ones if available
                // For each of the three prefixes, only the first matching file in the top folder
                // is taken. The queue therefore holds 0 to 3 paths in bootloader, system,
                // application order. For example, a folder holding System_a.bin and
                // Application_b.bin yields two entries, with the system file first.
                try
                {
                    string updateFile = null;

                    // The assignment inside the condition stores the result of FirstOrDefault,
                    // which is null when nothing matches, so the branch is skipped.
                    if (!String.IsNullOrEmpty(updateFile = Directory.GetFiles(FirmwareUpdateDirectory, "Bootloader*", SearchOption.TopDirectoryOnly).FirstOrDefault()))
                    {
                        Log.Warning("found updateFile(bootloader): " + updateFile);
                        this.updateFiles.Add(updateFile);
                    }
                    if (!String.IsNullOrEmpty(updateFile = Directory.GetFiles(FirmwareUpdateDirectory, "System*", SearchOption.TopDirectoryOnly).FirstOrDefault()))
                    {
                        Log.Warning("found updateFile(system): " + updateFile);
                        this.updateFiles.Add(updateFile);
                    }
                    if (!String.IsNullOrEmpty(updateFile = Directory.GetFiles(FirmwareUpdateDirectory, "Application*", SearchOption.TopDirectoryOnly).FirstOrDefault()))
                    {
                        Log.Warning("found updateFile(application): " + updateFile);
                        this.updateFiles.Add(updateFile);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                #endregion

                // Every case that reaches the constructor below replaces this initial value.
                int port = UInt16.MaxValue;
                // LCM_300 maps to control port 55555 and LCM_301 Rev00 to 55556. Any other id logs
                // an error and returns without a control channel.
                switch (allowedHardwareId)
                {
                    case HardwareIdEnum.LCM_300_USB2_1xCAN_1xLIN:
                        port = 55555;
                        break;
                    case HardwareIdEnum.LCM_301_USB3_1xCAN_1xLIN_Rev00:
                        port = 55556;
                        break;
                    default:
                        Log.Error("invalid hardwareId");
                        return;
                }

                this.controlCommunicator = new ControlChannelCommunicator(port);
                this.controlCommunicator.Init();
                // Incoming control packets are dispatched to controlCommunicator_PacketReceived,
                // which runs each one under connectorsLocker.
                this.controlCommunicator.PacketReceived += new EventHandler<QuanoTia.ControlCommunication.ControlPacketEventArgs>(controlCommunicator_PacketReceived);

                // Sets up one connector for each gateway loaded from config.xml. Each connector
                // gets its event handlers and receives a StartupRequest.
                foreach (Gateway gateway in this.gatewayManager.Gateways)
                {
                    Usb2CanConnector connector = null;

                    try
                    {
                        Log.Info("Initializing manager for gateway " + gateway.ToString());
                        connector = new Usb2CanConnector(gateway, allowedHardwareId);
                        connector.Init();
                        // Connector errors are only written to the log.
                        connector.ErrorHappened += new EventHandler<StringEventArgs>(usb2CanConnector_ErrorHappened);
                        connector.ControlPacketReceived += Usb2CanConnector_ControlPacketReceived;
                        gateway.CouplerStateCan0Updated += Gateway_CouplerStateCan0Updated;
                        gateway.CouplerStateCan1Updated += Gateway_CouplerStateCan1Updated;
                        gateway.CouplerStateSidUpdated += Gateway_CouplerStateSidUpdated;

                        // The connector is added before the StartupRequest is written, so that
                        // coupler-state events caused by the reply can find it through
                        // connectors.FirstOrDefault.
                        this.connectors.Add(connector);
                        gateway.Write(new StartupRequest());

                        Log.Info("Initialized manager for gateway " + gateway.ToString());
                    }
                    catch
                    {
                        // A failing gateway has its connector disposed and the exception swallowed
                        // without logging. The gateway stays in gatewayManager.Gateways and the
                        // loop goes on with the next one.
                        if (connector != null)
                            connector.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception (OnStart): " + ex.Message + "\r\n" + ex.StackTrace);
            }
            finally
            {
                // Runs even after a caught exception or the early return, so port scanning always
                // starts.
                this.StartScanThread();
            }
        }

        private void usb2CanConnector_ErrorHappened(object sender, StringEventArgs e)
        {
            Log.Error(e.Message);
        }

        /// <summary>
        /// Stops the scan thread first, so it cannot add or remove gateways while they are being
        /// disposed. It then stops and disposes every gateway, closes the control channel and saves
        /// the configuration. "Stop" is logged before the log is disposed so that the message is
        /// still written.
        /// </summary>
        public void Stop()
        {
            try
            {
                // StopScanThread uses scanThread directly, so Start must have run before Stop.
                this.StopScanThread();

                foreach (Gateway gateway in this.gatewayManager.Gateways)
                {
                    gateway.Stop();
                    gateway.Dispose();
                }

                if (this.controlCommunicator != null)
                {
                    this.controlCommunicator.Dispose();
                    this.controlCommunicator = null;
                }

                this.SaveConfiguration();

                Log.Info("Stop");
                this.log.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Fixes the vendor and product ids and passes on only the revision filter.
        /// </summary>
        private static ReadOnlyCollection<string> GetRegisteredSelverelComports(string revision)
        {
            return GetPortByVPidAndRev("1FC9", "0081", revision); // 1FC9 = vendor id
        }

        /// <summary>
        /// Gets a collection with portNames
        /// </summary>
        /// <param name="revision">Revision number as string such as "00" </param>
        /// <param name="VID"></param>
        /// <param name="PID"></param>
        /// <returns>ReadOnlyCollection&lt;string&gt; with port names such as "COM6" </returns>
        private static ReadOnlyCollection<string> GetPortByVPidAndRev(string VID, string PID, string revision)
        {
            // Walks HKLM\SYSTEM\CurrentControlSet\Enum through three levels: bus keys, device keys
            // and instance keys. A device key is used when its name starts with VID_x&PID_y,
            // ignoring case. The pattern is anchored only at the start, so
            // "VID_1FC9&PID_0081&MI_00" also matches. Each matching instance contributes its
            // PortName when the REV_ token of its first HardwareID contains the revision.
            Regex _rx = new Regex(string.Format("^VID_{0}&PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            List<string> ports = new List<string>();
            RegistryKey rk1 = Registry.LocalMachine;
            RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
            // With no Enum key, an empty collection is returned and the caller then probes no
            // ports.
            if (rk2 == null) // no Windows registry (Mono)
                return new ReadOnlyCollection<string>(ports);
            foreach (string s3 in rk2.GetSubKeyNames())
            {
                RegistryKey rk3 = rk2.OpenSubKey(s3);
                foreach (string s in rk3.GetSubKeyNames())
                {
                    if (_rx.Match(s).Success)
                    {
                        RegistryKey rk4 = rk3.OpenSubKey(s);
                        foreach (string s2 in rk4.GetSubKeyNames())
                        {
                            RegistryKey rk5 = rk4.OpenSubKey(s2);
                            // An instance whose PortName is null or empty is skipped without
                            // looking at its hardware id.
                            string name = (string)rk5.OpenSubKey("Device Parameters").GetValue("PortName");
                            if (!String.IsNullOrEmpty(name))
                            {
                                try
                                {
                                    // Containment is used here, not equality, so revisions "01"
                                    // and "12" both match "REV_0112". A missing HardwareID value,
                                    // or one without a REV_ token, makes this chain throw. That
                                    // exception is logged, and only this instance is skipped.
                                    if (((string[])rk5.GetValue("HardwareID")).FirstOrDefault() // = "USB\VID_1FC9&PID_0081&REV_0112"
                                        .Split(new char[] { '\\', '&' }) // = "USB VID_1FC9 PID_0081 REV_0112"
                                        .FirstOrDefault(spl => spl.ToUpper().StartsWith("REV_")) // = "REV_0112"
                                        .Contains(revision))
                                        ports.Add(name);
                                }
                                catch (Exception ex)
                                {
                                    Log.Exception(ex);
                                }
                            }
                        }
                    }
                }
            }
            // Returns a read-only wrapper around a copy of the collected names.
            return new ReadOnlyCollection<string>(ports.Where(p => p != null).ToList());
        }

        /// <summary>
        /// Both flags are set before the thread starts, so the first check in ScanProc passes.
        /// Because the thread is a background thread, it does not keep the process alive on exit.
        /// </summary>
        private void StartScanThread()
        {
            this.scanThreadEnabled = true;
            this.scanThreadRunning = true;
            ThreadStart stThreadProc = new ThreadStart(ScanProc);
            this.scanThread = new Thread(stThreadProc);
            this.scanThread.IsBackground = true;
            this.scanThread.Name = "ValbeVanCommunication ScanThread";
            this.scanThread.Priority = ThreadPriority.BelowNormal;
            this.scanThread.Start();
        }

        /// <summary>
        /// Clears both flags, then interrupts the thread to wake it from Thread.Sleep. ScanProc
        /// catches the resulting ThreadInterruptedException, re-checks scanThreadRunning and leaves
        /// its loop. If the thread is not blocked, the interrupt takes effect at its next Sleep. A
        /// thread still alive after the 1000 ms Join is aborted.
        /// </summary>
        private void StopScanThread()
        {
            this.scanThreadEnabled = false;
            this.scanThreadRunning = false;
            this.scanThread.Interrupt();
            this.scanThread.Join(1000);
            if (this.scanThread.IsAlive)
            {
                this.scanThread.Abort();
            }
        }

        /// <summary>
        /// Reads data\config.xml, expecting a root Configuration element that holds Options and
        /// Gateways children. There is no catch here, so a parse error reaches Start's catch. The
        /// finally block still leaves a non-null gatewayManager, and a missing file also ends with
        /// an empty manager.
        /// </summary>
        void LoadConfiguration()
        {
            try
            {
                string fileName = Path.Combine(this.pathToApplicationData, "config.xml");

                if (!File.Exists(fileName))
                {
                    Log.Info("no configuration data in '" + pathToApplicationData + "'");
                    return;
                }

                Log.Info("Loading configuration data from '" + fileName + "'");

                // The Elements() of an XDocument yields only the root element, so the loop body
                // runs at most once, and only when the root is named Configuration.
                foreach (XElement configurationNode in XDocument.Load(fileName, LoadOptions.PreserveWhitespace).Elements())
                {
                    if (configurationNode.Name != "Configuration") continue;

                    foreach (XElement optionsNode in configurationNode.Elements())
                    {
                        if (optionsNode.Name == "Options")
                        {
                            foreach (XElement elem in optionsNode.Elements())
                            {
                                if (elem.Name == "ProbeAllPorts")
                                {
                                    Log.Info("Probing all ports");
                                    // The comparison ignores case, so "True" and "TRUE" give true
                                    // while "1" or "yes" give false. The log line above is written
                                    // whenever the element exists, whatever its value.
                                    this.probeAllPorts = elem.Value.ToUpper() == bool.TrueString.ToUpper();
                                }
                            }
                        }
                        else if (optionsNode.Name == "Gateways")
                            this.gatewayManager = new GatewayManager(optionsNode);
                    }
                }
            }
            finally
            {
                if (gatewayManager == null)
                    gatewayManager = new GatewayManager();
            }
        }

        void SaveConfiguration()
        {
        }

        /// <summary>
        /// Each pass sleeps 1 s and then, while enabled, removes timed-out connectors under the
        /// lock. Only when no connector remains does it probe ports, and it stops after the first
        /// one that answers. As a result, this thread attaches at most one connector at a time.
        /// </summary>
        private void ScanProc()
        {
            while (this.scanThreadRunning)
            {
                try
                {

                    Thread.Sleep(1000);

                    if (this.scanThreadEnabled)
                    {
                        lock (connectorsLocker)
                        {
                            List<Usb2CanConnector> list = new List<Usb2CanConnector>();
                            foreach (Usb2CanConnector connector in connectors)
                            {
                                // A connector is treated as gone after more than 5 s without a
                                // packet. For example, a last packet 6 s ago is removed, while
                                // exactly 5.0 s is kept.
                                if ((System.DateTime.UtcNow - connector.LastPacketReceived).TotalSeconds > 5)
                                {
                                    // hardware has been disconnected
                                    connector.ErrorHappened -= usb2CanConnector_ErrorHappened;
                                    try
                                    {
                                        // If any of these steps throws, the connector is not added
                                        // to the removal list, so it stays in connectors and is
                                        // tried again on the next pass.
                                        connector.Dispose();
                                        connector.Gateway.Stop();
                                        connector.Gateway.Dispose();
                                        this.gatewayManager.Gateways.Remove(connector.Gateway);
                                        list.Add(connector);
                                        Log.Info("removed Port " + connector.Gateway.Port);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Exception(ex);
                                    }
                                }
                            }
                            // Connectors are removed after the foreach ends, because removing them
                            // during enumeration would throw InvalidOperationException.
                            list.ForEach(delegate (Usb2CanConnector c) { connectors.Remove(c); });
                        }

                        // Here continue goes back to the while check, so the next pass waits
                        // another second before looking again.
                        if (connectors.Count > 0)
                            continue;

                        List<string> portsToCheck = new List<string>();
                        if (probeAllPorts)
                        {
                            // SerialPort.GetPortNames returns names such as "COM3".
                            portsToCheck = new List<string>(SerialPort.GetPortNames());
                        }
                        else
                        {
                            var validPorts = GetRegisteredSelverelComports(portRevision);
                            // Only ports that currently exist and also match the vendor, product
                            // and revision in the registry are probed.
                            portsToCheck = new List<string>(SerialPort.GetPortNames().Intersect(validPorts));
                        }

                        if (portsToCheck.Count > 0)
                            Log.Info("Probing ports: " + string.Join(", ", portsToCheck));

                        foreach (string portName in portsToCheck)
                        {
                            // Once a port has been accepted in this pass, no further ports are
                            // tried.
                            if (connectors.Count > 0)
                            {
                                break;
                            }
                            // A port already owned by a gateway ends probing for this pass rather
                            // than just skipping that port.
                            if (gatewayManager.Gateways.Select(g => g.Port).Contains(portName))
                            {
                                break;
                            }

                            Usb2CanConnector testConnector = null;

                            try
                            {
                                // Together with the 2 s wait below, each attempt costs at least 3
                                // s. For example, three silent ports take at least 9 s.
                                Thread.Sleep(1000);
                                Log.Info("trying to add Port " + portName);
                                Gateway gateway = new Gateway(allowedHardwareId);
                                gateway.Port = portName;

                                testConnector = new Usb2CanConnector(gateway, allowedHardwareId);
                                // An empty update queue opens the port normally and forwards its
                                // control packets. Otherwise the port is opened for an XModem
                                // transfer of the front file in the queue.
                                if (updateFiles.Count == 0)
                                {
                                    testConnector.Init();
                                    testConnector.ControlPacketReceived += Usb2CanConnector_ControlPacketReceived;
                                }
                                else
                                {
                                    Log.Debug("init connector in update mode");
                                    testConnector.InitUpdate(updateFiles.First());

                                    // The XModem handlers pop the front of updateFiles, so they
                                    // must stay in step with the file passed to InitUpdate.
                                    testConnector.XModemFinished += testConnector_XModemFinished;
                                    testConnector.XModemFailed += testConnector_XModemFailed;
                                    testConnector.XModemProgress += testConnector_XModemProgress;
                                }
                                Thread.Sleep(2000);

                                // The device must have sent a packet within the last 2 s of the
                                // check. For example, a packet 0.5 s before the check is accepted,
                                // while a silent port is disposed.
                                if ((DateTime.UtcNow - testConnector.LastPacketReceived).TotalSeconds < 2)
                                {
                                    // The lock keeps this addition from interleaving with the
                                    // control packet handler, which walks connectors under the
                                    // same lock.
                                    lock (connectorsLocker)
                                    {
                                        testConnector.Gateway.CouplerStateCan0Updated += Gateway_CouplerStateCan0Updated;
                                        testConnector.Gateway.CouplerStateCan1Updated += Gateway_CouplerStateCan1Updated;
                                        testConnector.Gateway.CouplerStateSidUpdated += Gateway_CouplerStateSidUpdated;

                                        connectors.Add(testConnector);
                                        // Adding the gateway lets the port check above skip this
                                        // port on later passes, and lets the timeout removal find
                                        // it.
                                        gatewayManager.Gateways.Add(gateway);



                                        Log.Info("added port " + portName);

                                        {
                                            StartupRequest request = new StartupRequest();
                                            // The same startup request that Start writes to
                                            // configured gateways.
                                            gateway.Write(request);
                                        }
                                    }
                                }
                                else
                                {
                                    testConnector.Gateway.Dispose();
                                    testConnector.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failing ports are normal during probing, so they are logged as
                                // information and the loop moves on to the next port.
                                if (testConnector != null)
                                {
                                    testConnector.Gateway.Dispose();
                                    testConnector.Dispose();
                                }
                                Log.Info("unable to use " + portName + ": " + ex.Message);
                            }
                        }
                    }
                }
                catch (System.Threading.ThreadInterruptedException) { }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex) { System.Console.WriteLine(ex.Message); Log.Exception(ex); }
            }
        }

        /// <summary>
        /// Finds the connector that owns the sending gateway and reports under CAN0, the channel
        /// for which SendBusStatePacket copies SidStatePacket values. Senders that are not a
        /// Gateway, or that have no connector, are ignored.
        /// </summary>
        private void Gateway_CouplerStateSidUpdated(object sender, EventArgs e)
        {
            Gateway gateway = sender as Gateway;
            if (gateway == null)
                return;

            Usb2CanConnector connector = connectors.FirstOrDefault(c => c.Gateway == gateway);
            if (connector == null)
                return;

            SendBusStatePacket(CanControllerInfoEnum.CAN0, connector.FirmwareInformation.SerialNo);
        }

        /// <summary>
        /// Reports the CAN1 coupler state of the sending gateway's connector, identified by its
        /// firmware serial number.
        /// </summary>
        private void Gateway_CouplerStateCan1Updated(object sender, EventArgs e)
        {
            Gateway gateway = sender as Gateway;
            if (gateway == null)
                return;

            Usb2CanConnector connector = connectors.FirstOrDefault(c => c.Gateway == gateway);
            if (connector == null)
                return;

            SendBusStatePacket(CanControllerInfoEnum.CAN1, connector.FirmwareInformation.SerialNo);
        }

        /// <summary>
        /// Reports the CAN0 coupler state of the sending gateway's connector, identified by its
        /// firmware serial number.
        /// </summary>
        private void Gateway_CouplerStateCan0Updated(object sender, EventArgs e)
        {
            Gateway gateway = sender as Gateway;
            if (gateway == null)
                return;

            Usb2CanConnector connector = connectors.FirstOrDefault(c => c.Gateway == gateway);
            if (connector == null)
                return;

            SendBusStatePacket(CanControllerInfoEnum.CAN0, connector.FirmwareInformation.SerialNo);
        }

        /// <summary>
        /// The whole packet is handled under connectorsLocker, which excludes the scan thread's add
        /// and remove steps. The first matching type branch runs. Most commands go to
        /// connectors.FirstOrDefault(), and only the statistics and bus-state requests look a
        /// connector up by serial number. Three branches also need the protocol version to be at
        /// least 3, 5 or 6. Any exception is logged, and the lock is released.
        /// </summary>
        private void controlCommunicator_PacketReceived(object sender, QuanoTia.ControlCommunication.ControlPacketEventArgs e)
        {
            lock (connectorsLocker)
            {
                try
                {
                    Log.Debug("controlCommunicator received " + e.Packet.ToString());

                    if (e.Packet is RequestGatewaysPacket)
                    {
                        // Sends one GatewayInfoPacket per connector that allows communication,
                        // numbered from 1, with Parts set to the number of gateways in the
                        // manager. For example, two gateways where only one allows communication
                        // give a single packet with PartNo 1 and Parts 2.
                        int counter = 1;
                        foreach (Usb2CanConnector connector in connectors.Where(c => c.AllowCommunication))
                        {
                            StartupFirmwarePacket packet = connector.FirmwareInformation;
                            GatewayInfoPacket infoPacket = new GatewayInfoPacket();
                            // FirmwareInformation can be null before the startup reply arrives,
                            // and then the hardware and firmware fields keep their defaults.
                            if (packet != null)
                            {
                                infoPacket.HwId = packet.HwId;
                                infoPacket.HwSerialNo = packet.SerialNo;
                                infoPacket.HwVariant = packet.HwVariant;
                                infoPacket.FwSystemVersion = packet.FwVersionSystem;
                                infoPacket.FwBootloaderVersion = packet.FwVersionBootLoader;
                                infoPacket.FwAppVersion = packet.FwVersionApplication;
                            }


                            infoPacket.IsActive = connector.Gateway.IsEnabled;
                            infoPacket.Parts = (ushort)this.gatewayManager.Gateways.Count();
                            infoPacket.PartNo = (ushort)(counter++);
                            infoPacket.Port1 = (uint)connector.Gateway.Channel1Port;
                            infoPacket.Port2 = (uint)connector.Gateway.Channel2Port;
                            infoPacket.HasError = connector.Gateway.HasError;
                            infoPacket.ComPortName = connector.Gateway.Port;

                            controlCommunicator.Send(infoPacket);
                            Log.Debug("controlCommunicator sent GatewayInfoPacket");
                        }
                    }
                    else if (e.Packet is RequestBaudratesPacket)
                    {
                        // Sends one packet per table entry in constructor order. The ten entries
                        // go out with PartNo 1 to 10 and Parts 10.
                        int counter = 1;
                        foreach (CanBitrate bitRate in canBitrates)
                        {
                            var packet = new BaudrateInfoPacket();
                            packet.PartNo = (ushort)(counter++);
                            packet.Parts = (ushort)canBitrates.Count();
                            packet.Baudrate = bitRate.Rate;
                            packet.Name = bitRate.Name;
                            packet.ScanOrder = bitRate.ScanOrder;
                            this.controlCommunicator.Send(packet);
                            Log.Debug("controlCommunicator sent BaudrateInfoPacket");
                        }
                    }
                    else if (e.Packet is ConfigureGatewayPacket)
                    {
                        // The generic packet is parsed again from its raw bytes into the
                        // action-specific subtype through Fill. The change applies to the first
                        // connector, and HwSerialNo is used only in the error message.
                        switch (((ConfigureGatewayPacket)e.Packet).Action)
                        {
                            case ConfigureGatewayAction.ChangePorts:
                                #region changePorts
                                {
                                    Log.Debug("ConfigureGatewayPacket: changePort");
                                    ChangePortsConfigureGatewayPacket packet = new ChangePortsConfigureGatewayPacket();
                                    packet.Fill(((ControlPacket)e.Packet).RawData);
                                    var connector = connectors.FirstOrDefault();

                                    if (connector == null)
                                        Log.Error("Request to change ports on gateway with serial '" + packet.HwSerialNo + "' requested, but no connector found!");
                                    else
                                    {
                                        // The unsigned port numbers are cast to int before being
                                        // handed to the connector.
                                        connector.ChangeChannel1Port((int)packet.Port0);
                                        connector.ChangeChannel2Port((int)packet.Port1);

                                        this.SaveConfiguration();
                                        Log.Info("finished ConfigureGateway");
                                    }
                                }
                                #endregion
                                break;

                            case ConfigureGatewayAction.ChangeActive:
                                #region changeActive
                                {
                                    Log.Debug("ConfigureGatewayPacket: changeActive");
                                    ChangeActiveConfigureGatewayPacket packet = new ChangeActiveConfigureGatewayPacket();
                                    packet.Fill(((ControlPacket)e.Packet).RawData);
                                    var connector = connectors.FirstOrDefault();

                                    if (connector != null)
                                    {
                                        // This flag is what later GatewayInfoPacket replies report
                                        // as IsActive.
                                        connector.Gateway.IsEnabled = packet.IsActive;

                                        this.SaveConfiguration();
                                        Log.Info("finished ConfigureGateway");
                                    }
                                    else
                                        Log.Error("Request to change IsActive on gateway with serial '" + packet.HwSerialNo + "' requested, but no connector found!");
                                }
                                #endregion
                                break;

                            default:
                                break;
                        }
                    }
                    else if (e.Packet is RequestStatisticsPacket)
                    {
                        RequestStatisticsPacket rsp = e.Packet as RequestStatisticsPacket;
                        // Answers only when a connector has a matching firmware serial. The
                        // control byte counts cover the whole control channel, not just this
                        // gateway.
                        Usb2CanConnector connector = connectors.FirstOrDefault(c => c.FirmwareInformation.SerialNo == rsp.HwSerialNo);
                        if (connector != null)
                        {
                            StatisticsPacket statisticsPacket = new StatisticsPacket();
                            statisticsPacket.HwSerialNo = connector.FirmwareInformation.SerialNo;
                            statisticsPacket.NettoBytesReceived = connector.Gateway.NettoBytesReceivedFromPort;
                            statisticsPacket.NettoBytesSent = connector.Gateway.NettoBytesSentToPort;
                            statisticsPacket.ControlBytesReceived = controlCommunicator.BytesReceived;
                            statisticsPacket.ControlBytesSent = controlCommunicator.BytesSent;
                            controlCommunicator.Send(statisticsPacket);
                            Log.Debug("controlCommunicator sent StatisticsPacket");
                        }
                    }
                    else if (e.Packet is RequestBusStatePacket)
                    {
                        RequestBusStatePacket rbsp = e.Packet as RequestBusStatePacket;
                        // SendBusStatePacket does the lookup and silently ignores unknown serial
                        // numbers.
                        SendBusStatePacket(rbsp.Info, rbsp.HwSerialNo);
                    }
                    else if (e.Packet is QuanoTia.ControlCommunication.ControlCanCouplerPacket)
                    {
                        // Copies Control, Device and Value into the device-side packet type of the
                        // same name and writes it to the first gateway.
                        QuanoTia.ControlCommunication.ControlCanCouplerPacket pkt = e.Packet as QuanoTia.ControlCommunication.ControlCanCouplerPacket;

                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.ControlCanCouplerPacket packet = new QuanoTia.ControlCanCouplerPacket();
                            packet.Control = pkt.Control;
                            packet.Device = pkt.Device;
                            packet.Value = pkt.Value;
                            connector.Gateway.Write(packet);
                            Log.Debug("sent " + packet.ToString());
                        }
                    }
                    else if (e.Packet is SetBaudratePacket)
                    {
                        // CAN0 maps to Index 1 and CAN1 to Index 2. For example, CAN1 at 500000
                        // writes Index 2, BusSpeed, Value 500000. Any other device returns from
                        // the whole handler, which also releases the lock.
                        var request = e.Packet as SetBaudratePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.ReadWriteValuePacket writeValuePacket = new QuanoTia.ReadWriteValuePacket();
                            switch (request.Device)
                            {
                                case CanControllerInfoEnum.CAN0:
                                    writeValuePacket.Index = 0x1;
                                    break;
                                case CanControllerInfoEnum.CAN1:
                                    writeValuePacket.Index = 0x2;
                                    break;
                                default:
                                    Log.Error("request to set baudrate for invalid device: " + (int)request.Device);
                                    return;
                            }

                            writeValuePacket.SubIndex = (byte)QuanoTia.ReadWriteValuePacket.SubIndexEnum.BusSpeed;
                            writeValuePacket.Value = (int)request.Baudrate;
                            writeValuePacket.Action = QuanoTia.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
                            connector.Gateway.Write(writeValuePacket);
                            Log.Debug("sent " + writeValuePacket.ToString());
                        }
                    }
                    else if (e.Packet is ToggleModePacket)
                    {
                        // Same index mapping as the baudrate branch, but it writes the requested
                        // mode to the DeviceMode sub-index.
                        var request = e.Packet as ToggleModePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.ReadWriteValuePacket writeValuePacket = new QuanoTia.ReadWriteValuePacket();
                            switch (request.Device)
                            {
                                case CanControllerInfoEnum.CAN0:
                                    writeValuePacket.Index = 0x1;
                                    break;
                                case CanControllerInfoEnum.CAN1:
                                    writeValuePacket.Index = 0x2;
                                    break;
                                default:
                                    Log.Error("request to toggle mode for invalid device: " + (int)request.Device);
                                    return;
                            }

                            writeValuePacket.SubIndex = (byte)QuanoTia.ReadWriteValuePacket.SubIndexEnum.DeviceMode;
                            writeValuePacket.Value = (int)request._Mode;
                            writeValuePacket.Action = QuanoTia.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
                            connector.Gateway.Write(writeValuePacket);
                            Log.Debug("sent " + writeValuePacket.ToString());
                        }
                    }
                    else if (e.Packet is ToggleTxEchoModePacket)
                    {
                        // Same index mapping, writing 1 or 0 to the TxLoopbackBitActive sub-index.
                        var request = e.Packet as ToggleTxEchoModePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.ReadWriteValuePacket writeValuePacket = new QuanoTia.ReadWriteValuePacket();
                            switch (request.Device)
                            {
                                case CanControllerInfoEnum.CAN0:
                                    writeValuePacket.Index = 0x1;
                                    break;
                                case CanControllerInfoEnum.CAN1:
                                    writeValuePacket.Index = 0x2;
                                    break;
                                default:
                                    Log.Error("request to toggle txEcho for invalid device: " + (int)request.Device);
                                    return;
                            }

                            writeValuePacket.SubIndex = (byte)QuanoTia.ReadWriteValuePacket.SubIndexEnum.TxLoopbackBitActive;
                            writeValuePacket.Value = (request.EnableTxEcho ? 1 : 0);
                            writeValuePacket.Action = QuanoTia.ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
                            connector.Gateway.Write(writeValuePacket);
                            Log.Debug("sent " + writeValuePacket.ToString());
                        }
                    }
                    else if (e.Packet is QuanoTia.ControlCommunication.SysaTixStatePacket)
                    {
                        // The output data is handed to the connector through SetStatePacket
                        // instead of being written to the gateway directly.
                        var request = e.Packet as QuanoTia.ControlCommunication.SysaTixStatePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.SysaTixStatePacket state = new QuanoTia.SysaTixStatePacket();
                            state.OutputData = request.OutputData;
                            connector.SetStatePacket(state);
                            Log.Debug("set " + state.ToString());
                        }
                    }
                    else if ((e.Packet is QuanoTia.ControlCommunication.SysaTixSidStatePacket) && QuanoTia.ControlCommunication.Constants.CurrentProtocolVersion >= 0x03)
                    {
                        var request = e.Packet as QuanoTia.ControlCommunication.SysaTixSidStatePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            QuanoTia.V03.SysaTixSidStatePacket state = new QuanoTia.V03.SysaTixSidStatePacket();
                            state._OutputData = (byte)request.OutputData;
                            connector.SetSidStatePacket(state);
                            Log.Debug("set " + state.ToString());
                        }
                    }
                    else if ((e.Packet is RequestFirmwareUpdatePacket) && QuanoTia.ControlCommunication.Constants.CurrentProtocolVersion >= 0x05)
                    {
                        // Taken only when the protocol constant is at least 5. The container is
                        // unpacked first, and communication on the first connector stops only if
                        // that succeeds. Once that connector has left connectors, the next probe
                        // sees a non-empty updateFiles and opens the port in update mode.
                        RequestFirmwareUpdatePacket request = e.Packet as RequestFirmwareUpdatePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            Log.Debug("received firmware update request with file " + request.FileLocation);
                            if (!PrepareFirmwareUpdate(request.FileLocation))
                            {
                                Log.Debug("firmware update preparation failed");
                                return;
                            }
                            Log.Debug("stopping communication");
                            connector.StopCommunication();
                        }
                    }
                    else if ((e.Packet is FileTransferRequestPacket) && QuanoTia.ControlCommunication.Constants.CurrentProtocolVersion >= 0x06)
                    {
                        // Taken only when the protocol constant is at least 6, and the request is
                        // passed to the first connector unchanged.
                        FileTransferRequestPacket request = e.Packet as FileTransferRequestPacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            connector.SendFileTransferRequestPacket(request);
                        }
                    }
                    else if (e.Packet is QuanoTia.ControlCommunication.ReadWriteValuePacket)
                    {
                        var request = e.Packet as QuanoTia.ControlCommunication.ReadWriteValuePacket;
                        var connector = connectors.FirstOrDefault();
                        if (connector != null)
                        {
                            // The device-side packet is built directly from the control-side
                            // request by its constructor.
                            QuanoTia.ReadWriteValuePacket packet = new QuanoTia.ReadWriteValuePacket(request);
                            connector.Gateway.Write(packet);
                            Log.Debug("sent " + packet.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Finds the connector by firmware serial and sends nothing when there is none or when the
        /// control channel is null. Under the gateway's coupler lock, it copies the state that
        /// matches controllerInfo. For CAN0, SidStatePacket values are applied after
        /// CouplerStateCan0, so they win when both exist. If no matching state exists, the packet
        /// carries only the serial number and the controller info.
        /// </summary>
        void SendBusStatePacket(QuanoTia.CanControllerInfoEnum controllerInfo, UInt32 hwSerialNo)
        {
            {
                Usb2CanConnector connector = connectors.FirstOrDefault(c => c.FirmwareInformation.SerialNo == hwSerialNo);
                if (connector == null || controlCommunicator == null)
                    return;

                BusStatePacket bsp = new BusStatePacket();
                bsp.HwSerialNo = hwSerialNo;
                bsp.Info = controllerInfo;

                lock (connector.Gateway.CouplerStateAccessLocker)
                {
                    if (connector.Gateway.CouplerStateCan0 != null)
                    {
                        if (controllerInfo == CanControllerInfoEnum.CAN0)
                        {
                            bsp.DeviceModeActive = connector.Gateway.CouplerStateCan0.DeviceModeActive;
                            bsp.ControllerState = connector.Gateway.CouplerStateCan0.ControllerState;

                            bsp.AckError = connector.Gateway.CouplerStateCan0.AckError;
                            bsp.Bit0Error = connector.Gateway.CouplerStateCan0.Bit0Error;
                            bsp.Bit1Error = connector.Gateway.CouplerStateCan0.Bit1Error;
                            bsp.Busload = connector.Gateway.CouplerStateCan0.Busload;
                            bsp.BusoffState = connector.Gateway.CouplerStateCan0.BusoffState;
                            bsp.CrcError = connector.Gateway.CouplerStateCan0.CrcError;
                            bsp.FormError = connector.Gateway.CouplerStateCan0.FormError;
                            bsp.PassiveState = connector.Gateway.CouplerStateCan0.PassiveState;
                            bsp.StuffError = connector.Gateway.CouplerStateCan0.StuffError;
                            bsp.InputData = connector.Gateway.CouplerStateCan0.InputData;
                        }
                    }
                    if (connector.Gateway.CouplerStateCan1 != null)
                    {
                        if (controllerInfo == CanControllerInfoEnum.CAN1)
                        {
                            bsp.DeviceModeActive = connector.Gateway.CouplerStateCan1.DeviceModeActive;
                            bsp.ControllerState = connector.Gateway.CouplerStateCan1.ControllerState;

                            bsp.AckError = connector.Gateway.CouplerStateCan1.AckError;
                            bsp.Bit0Error = connector.Gateway.CouplerStateCan1.Bit0Error;
                            bsp.Bit1Error = connector.Gateway.CouplerStateCan1.Bit1Error;
                            bsp.Busload = connector.Gateway.CouplerStateCan1.Busload;
                            bsp.BusoffState = connector.Gateway.CouplerStateCan1.BusoffState;
                            bsp.CrcError = connector.Gateway.CouplerStateCan1.CrcError;
                            bsp.FormError = connector.Gateway.CouplerStateCan1.FormError;
                            bsp.PassiveState = connector.Gateway.CouplerStateCan1.PassiveState;
                            bsp.StuffError = connector.Gateway.CouplerStateCan1.StuffError;
                            bsp.InputData = connector.Gateway.CouplerStateCan1.InputData;
                        }
                    }
                    if (connector.Gateway.SidStatePacket != null)
                    {
                        if (controllerInfo == CanControllerInfoEnum.CAN0)
                        {
                            bsp.DeviceModeActive = connector.Gateway.SidStatePacket.DeviceModeActive;
                            bsp.ControllerState = connector.Gateway.SidStatePacket.ControllerState;

                            bsp.AckError = connector.Gateway.SidStatePacket.AckError;
                            bsp.Bit0Error = connector.Gateway.SidStatePacket.Bit0Error;
                            bsp.Bit1Error = connector.Gateway.SidStatePacket.Bit1Error;
                            bsp.Busload = connector.Gateway.SidStatePacket.Busload;
                            bsp.BusoffState = connector.Gateway.SidStatePacket.BusoffState;
                            bsp.CrcError = connector.Gateway.SidStatePacket.CrcError;
                            bsp.FormError = connector.Gateway.SidStatePacket.FormError;
                            bsp.PassiveState = connector.Gateway.SidStatePacket.PassiveState;
                            bsp.StuffError = connector.Gateway.SidStatePacket.StuffError;
                            // The SID input value is cast into the coupler-state input enum type.
                            bsp.InputData = (QuanoTia.CouplerStatePacket.InputDataEnum)connector.Gateway.SidStatePacket.InputData;
                        }
                    }
                }

                controlCommunicator.Send(bsp);
                Log.Debug("controlCommunicator sent BusStatePacket");
            }
        }

        /// <summary>
        /// Clears the queue and the update folder, copies the container in and extracts its entries
        /// after checking that each stays inside the folder, then deletes the container. It
        /// succeeds only with exactly one bootloader, one system and one application file, queued
        /// in that order. On any false return or exception, the finally block clears the queue and
        /// empties the folder, because clean is set only on success.
        /// </summary>
        private bool PrepareFirmwareUpdate(string file)
        {
            bool clean = false;
            this.updateFiles.Clear();
            try
            {
                #region cleanList
                foreach (string fileName in Directory.GetFiles(this.FirmwareUpdateDirectory))
                {
                    File.Delete(fileName);
                }
                #endregion

                if (!File.Exists(file))
                {
                    Log.Error("firmware " + file + " not found");
                    return false;
                }

                #region create firmware-directory
                string updateDir = FirmwareUpdateDirectory;
                if (!Directory.Exists(updateDir))
                {
                    Directory.CreateDirectory(updateDir);
                }
                else
                {
                    Directory.EnumerateFiles(updateDir).ToList().ForEach(f => File.Delete(f));
                }
                #endregion

                #region copy firmware-container into service-directory
                // The container keeps its own file name. For example, a source "D:\fw\pack.zip" is
                // copied to the update folder as pack.zip. File.Copy does not overwrite, but the
                // folder was just emptied.
                string packedConstruct = Path.Combine(updateDir, file.Split(Path.DirectorySeparatorChar).Last());
                File.Copy(file, packedConstruct);
                #endregion

                #region get container-content
                List<string> updateFilesInternal = new List<string>();
                using (ZipFile zip = ZipFile.Read(packedConstruct))
                {
                    foreach (ZipEntry e in zip)
                    {
                        // The first entry that resolves outside the folder aborts the whole
                        // update, and the finally block removes files already extracted.
                        if (!IsInsideDirectory(updateDir, e.FileName))
                        {
                            Log.Error("container entry " + e.FileName + " is outside of the update directory");
                            return false;
                        }
                        Log.Info("extracting " + e.FileName);
                        e.Extract(updateDir);
                        // Entry names are recorded as they appear in the container, so an entry
                        // "fw/Bootloader.bin" does not count below as a bootloader file.
                        updateFilesInternal.Add(e.FileName);
                    }
                }
                #endregion

                File.Delete(packedConstruct);

                #region get possible firmware-files
                // The prefix counts ignore case because each name is lowercased first.
                int cBootloader = updateFilesInternal.Count(f => f.ToLower().StartsWith("bootloader"));
                int cSystem = updateFilesInternal.Count(f => f.ToLower().StartsWith("system"));
                int cApplication = updateFilesInternal.Count(f => f.ToLower().StartsWith("application"));

                // For each prefix, exactly one file is queued, more than one fails at once, and
                // none adds nothing. For example, a container without a system file leaves two
                // entries and is rejected by the count check below.
                if (cBootloader == 1)
                {
                    string updateFile = updateFilesInternal.FirstOrDefault(f => f.ToLower().StartsWith("bootloader"));
                    Log.Debug("found bootloader-file: " + updateFile);
                    this.updateFiles.Add(Path.Combine(updateDir, updateFile));
                }
                else if (cBootloader > 1)
                {
                    Log.Debug("no bootloader-file");
                    return false;
                }

                if (cSystem == 1)
                {
                    string updateFile = updateFilesInternal.FirstOrDefault(f => f.ToLower().StartsWith("system"));
                    Log.Debug("found system-file: " + updateFile);
                    this.updateFiles.Add(Path.Combine(updateDir, updateFile));
                }
                else if (cSystem > 1)
                {
                    Log.Debug("no system-file");
                    return false;
                }

                if (cApplication == 1)
                {
                    string updateFile = updateFilesInternal.FirstOrDefault(f => f.ToLower().StartsWith("application"));
                    Log.Debug("found application-file: " + updateFile);
                    this.updateFiles.Add(Path.Combine(updateDir, updateFile));
                }
                else if (cApplication > 1)
                {
                    Log.Debug("no app-file");
                    return false;
                }
                if (this.updateFiles.Count != 3)
                {
                    Log.Debug("there have to be 3 files in the container! Invalid count");
                    this.updateFiles.Clear();
                    return false;
                }
                #endregion
                // Setting clean here makes the finally block keep the extracted files and the
                // queue.
                return clean = true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }
            finally
            {
                if (!clean)
                {
                    this.updateFiles.Clear();
                    foreach (string fileName in Directory.GetFiles(this.FirmwareUpdateDirectory))
                    {
                        File.Delete(fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a trailing separator to the base so that, for example, a base "upd" cannot accept
        /// "upd2\x" by prefix. GetFullPath resolves "..", so an entry "..\x.bin" lands in the
        /// parent folder and returns false. A rooted entry replaces the base in Path.Combine and is
        /// checked as it stands.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string entryName)
        {
            string basePath = Path.GetFullPath(baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pops and deletes the front file, which is the one whose transfer just failed, and stops
        /// listening to this connector's XModem events. Files still queued are left in place.
        /// updateFiles must not be empty here, because First throws on an empty list.
        /// </summary>
        private void testConnector_XModemFailed(object sender, EventArgs e)
        {
            string file = this.updateFiles.First();
            this.updateFiles.RemoveAt(0);

            File.Delete(file);

            Log.Error("XModem update for " + file + " failed");

            var connector = sender as Usb2CanConnector;
            if (connector != null)
            {
                connector.XModemFinished -= this.testConnector_XModemFinished;
                connector.XModemFailed -= this.testConnector_XModemFailed;
                connector.XModemProgress -= this.testConnector_XModemProgress;
            }

            CreateAndSendXModemStatePacket(file, 0, 0, false, true);
        }

        /// <summary>
        /// Pops and deletes the front file after a successful transfer, unsubscribes from this
        /// connector and reports the file as finished. updateFiles must not be empty here.
        /// </summary>
        private void testConnector_XModemFinished(object sender, EventArgs e)
        {
            string file = this.updateFiles.First();
            this.updateFiles.RemoveAt(0);

            File.Delete(file);

            Log.Info("XModem update for " + file + " successful");

            var connector = sender as Usb2CanConnector;
            if (connector != null)
            {
                connector.XModemFinished -= testConnector_XModemFinished;
                connector.XModemFailed -= testConnector_XModemFailed;
                connector.XModemProgress -= testConnector_XModemProgress;
            }

            CreateAndSendXModemStatePacket(file, 0, 0, true, false);
        }

        /// <summary>
        /// Forwards the packet count and current packet unchanged as an in-progress state packet.
        /// </summary>
        private void testConnector_XModemProgress(object sender, XModemProgressEventArgs e)
        {
            CreateAndSendXModemStatePacket(e.FileName, e.PacketCount, e.CurrentPacket);
        }

        /// <summary>
        /// Relays every control packet a connector produces to the control channel unchanged.
        /// </summary>
        private void Usb2CanConnector_ControlPacketReceived(object sender, ControlPacketEventArgs e)
        {
            controlCommunicator.Send(e.Packet);
        }

        /// <summary>
        /// InProgress is true only when neither finished nor failed is set. The file type comes
        /// from a case-sensitive search in the full path, with Bootloader checked first. For
        /// example, "...\System_2.bin" reports System, while a path containing none of the three
        /// words keeps the default type.
        /// </summary>
        void CreateAndSendXModemStatePacket(string fileName, int packetCount, int currentPacket, bool finished = false, bool failed = false)
        {
            UpdateStatePacket packet = new UpdateStatePacket();
            packet.NoOfUpdatePackets = packetCount;
            packet.CurrentUpdatePacket = currentPacket;
            packet.Failed = failed;
            packet.Finished = finished;
            packet.InProgress = !(finished || failed);

            if (fileName.Contains("Bootloader"))
                packet.FileType = UpdateStatePacket.FileTypeEnum.Bootloader;
            else if (fileName.Contains("System"))
                packet.FileType = UpdateStatePacket.FileTypeEnum.System;
            else if (fileName.Contains("Application"))
                packet.FileType = UpdateStatePacket.FileTypeEnum.Application;

            controlCommunicator.Send(packet);
        }

        /// <summary>
        /// Ignores ThreadAbortException, such as the one from StopScanThread's Abort, and logs
        /// anything else. An exception object that is not an Exception reaches the log as null.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is ThreadAbortException)
                return;

            Log.Exception(e.ExceptionObject as Exception);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the log and the control channel, and tells the runtime not to finalize this
        /// object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the log and the control channel. Stopping the scan thread and the gateways
        /// is left to Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.log.Dispose();

                if (this.controlCommunicator != null)
                {
                    this.controlCommunicator.Dispose();
                }
            }
        }

        #endregion
    }
}
