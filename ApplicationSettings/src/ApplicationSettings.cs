/*
 * Holds the program's shared settings and helpers. App locates the entry assembly's folder and a
 * help file in it, and Colors maps ColorName values to stock brushes and colors. Settings is a
 * lazily created singleton: its constructor blanks the MRU slots and then loads an XML file from
 * the per-user application-data folder. If that file is missing, it offers to copy the files of an
 * older version first. LoadAppSettings reads the sections in the same fixed order that
 * SaveAppSettings writes them, so the two must be changed together. LogDumpFilename turns a
 * date/time token pattern into a ".can" path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace ApplicationSettings
{
    /// <summary>
    /// Static-only holder; the private constructor means no instance can be created.
    /// </summary>
    public class App
    {

        private App()
        {
            // prevent instantiation
        }

        /// <summary>
        /// Location is the full path of the entry assembly file, so the result is its folder.
        /// GetEntryAssembly returns null when there is no managed entry point, and then the "."
        /// fallback is used instead.
        /// </summary>
        public static string Dir
        {
            get
            {
                Assembly a = Assembly.GetEntryAssembly();
                return Path.GetDirectoryName(a?.Location ?? ".");
            }
        }

        public static string Help
        {
            get
            {
                // The null check keeps Path.Combine from throwing ArgumentNullException; with an
                // empty first part the help file name comes back unchanged as a relative path.
                return Path.Combine(Dir == null ? "" : Dir, "sysatix.chm");
            }
        }

    } // End of class App

    /// <summary>
    /// Standard is a member here but gets no entry in either Colors dictionary.
    /// </summary>
    public enum ColorName { Standard, Black, Blue, Brown, DarkBlue, DarkGreen, DarkMagenta, DarkRed, Green, Orange, OrangeRed, Red }

    public class Colors
    {

        /// <summary>
        /// Filled once by the static constructor below. Indexing either dictionary with
        /// ColorName.Standard throws KeyNotFoundException, because only the other eleven names are
        /// added. Brown maps to SaddleBrown rather than Brown.
        /// </summary>
        public static Dictionary<ColorName, Brush> LocalBrushes = new Dictionary<ColorName, Brush>();
        public static Dictionary<ColorName, Color> LocalColors = new Dictionary<ColorName, Color>();

        /// <summary>
        /// Runs once before the first use of Colors. Both dictionaries receive the same eleven
        /// keys, so a name added to one should be added to the other to keep lookups symmetric.
        /// </summary>
        static Colors()
        {
            LocalBrushes.Add(ColorName.Black, Brushes.Black);
            LocalBrushes.Add(ColorName.Blue, Brushes.Blue);
            LocalBrushes.Add(ColorName.DarkBlue, Brushes.DarkBlue);
            LocalBrushes.Add(ColorName.Green, Brushes.Green);
            LocalBrushes.Add(ColorName.DarkGreen, Brushes.DarkGreen);
            LocalBrushes.Add(ColorName.Red, Brushes.Red);
            LocalBrushes.Add(ColorName.DarkRed, Brushes.DarkRed);
            LocalBrushes.Add(ColorName.OrangeRed, Brushes.OrangeRed);
            LocalBrushes.Add(ColorName.DarkMagenta, Brushes.DarkMagenta);
            LocalBrushes.Add(ColorName.Orange, Brushes.Orange);
            LocalBrushes.Add(ColorName.Brown, Brushes.SaddleBrown);

            LocalColors.Add(ColorName.Black, Color.Black);
            LocalColors.Add(ColorName.Blue, Color.Blue);
            LocalColors.Add(ColorName.DarkBlue, Color.DarkBlue);
            LocalColors.Add(ColorName.Green, Color.Green);
            LocalColors.Add(ColorName.DarkGreen, Color.DarkGreen);
            LocalColors.Add(ColorName.Red, Color.Red);
            LocalColors.Add(ColorName.DarkRed, Color.DarkRed);
            LocalColors.Add(ColorName.OrangeRed, Color.OrangeRed);
            LocalColors.Add(ColorName.DarkMagenta, Color.DarkMagenta);
            LocalColors.Add(ColorName.Orange, Color.Orange);
            LocalColors.Add(ColorName.Brown, Color.SaddleBrown);
        }

    }

    public class Settings
    {
        /// <summary>
        /// Bounds both the size of the mru array and the loader's count of mru elements; raising it
        /// raises both.
        /// </summary>
        private const int MaxMruCount = 8;

        private readonly string[] OldVersions = new string[]
        {
            "1.1.56.0",
            "1.1.55.0",
            "1.1.54.0",
            "1.1.53.0",
            "1.1.52.0",
            "1.1.51.0",
            "1.1.50.0",
            "1.1.49.0"
        };

        /// <summary>
        /// Written as the File attribute of FocusedFile and replaced on load only when that
        /// attribute is present.
        /// </summary>
        public string focusedDocument = null;
        string dolFormatVersion = "1.0";
        string ccdFormatVersion = "3.0";

        /// <summary>
        /// Tokens understood by LogDumpFilename are YYYY, MM, DD, hh, mm, ss and uuu; anything else
        /// is copied literally, so "-" and "_" here appear unchanged in the name.
        /// </summary>
        public static string StandardLogDumpNamingConv = "YYYYMMDD-hhmmss_uuu";

        /// <summary>
        /// Computed once at type initialisation from the company name in the assembly attributes,
        /// under the all-users application-data folder, so it is shared by every user.
        /// </summary>
        private static string configDir = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName + "\\SysaTix");
        /// <summary>
        /// Same folder as configDir plus the product version, so each version gets its own
        /// subfolder; the log4net log file is placed under it.
        /// </summary>
        private static string configDirVersionDependent = Path.Combine(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName + "\\SysaTix"), Application.ProductVersion);
        /// <summary>
        /// Per-user folder whose path ends in company, product and version; Application creates it
        /// if it does not exist. The config, the window layout and the migrated files all live
        /// here.
        /// </summary>
        private static string configDirCurrentUser = Application.UserAppDataPath;

        /// <summary>
        /// Recomputed on each read, but configDirCurrentUser never changes, so it always names the
        /// same file.
        /// </summary>
        private string ConfigName { get { return Path.Combine(configDirCurrentUser, "SysaTix.config"); } }

        public static string ConfigDir { get { return configDir; } }
        public static string ConfigDirVersionDependent { get { return configDirVersionDependent; } }

        /// <summary>
        /// Fixed eight slots; an empty string marks an unused slot, which SaveAppSettings skips.
        /// </summary>
        public string[] mru = new string[MaxMruCount];
        public List<string> openDocuments = new List<string>();

        public string ActiveInterfaceString = string.Empty;
        public string ActiveClassString = string.Empty;

        // Anzahl der Elemente im CAN-Log
        public int CanLogCount = 100000;

        // Bus info string
        public string BusInfoString = string.Empty;

        // Show ASCII column in CommandEditor
        public bool ShowASCIIColumn = true;

        // Show bit representation in CAN-Log
        public bool ShowBits = false;

        // Show comments in the CAN-Log file
        public bool ShowCommentsInCanLog = false;

        // Show bus status changes in the CAN-Log file
        public bool ShowBusStatusChangesInCanLog = false;

        // Update vendor list from CIA website
        public bool UpdateCIAVendorList = true;

        // CIA vendor list url
        public string CIAVendorList = "https://www.can-cia.org/services/canopen-vendor-id/xml/";

        // Use Proxy Server
        public bool UseProxy = false;

        // Proxy
        public string Proxy = string.Empty;

        // CANopen EDS objects location
        public string EdsPoolLocation = "Eds\\DeviceNet";

        // EDS Export location
        public string EdsExportLocation = string.Empty;

        // DeviceNet recent vendors
        private string[] deviceNetRecentVendors = new string[MaxDeviceNetRecentVendorsCount];

        /// <summary>
        /// Equal to the initial EdsPoolLocation, so SaveAppSettings writes an EdsPool element only
        /// after the location has been changed.
        /// </summary>
        private const string DefaultEdsPoolLocation = "Eds\\DeviceNet";

        // CANopen modular EDS objects location
        public string ModularEdsPoolLocation
        {
            // Fixed value that is neither saved nor loaded, unlike EdsPoolLocation.
            get { return "Eds\\DeviceNet\\modular"; }
        }
        // CANopen linear EDS objects location
        public string LinearEdsPoolLocation
        {
            get { return "Eds\\DeviceNet\\linear"; }
        }

        private const int MaxDeviceNetRecentVendorsCount = 10;

        // DeviceNet recent vendors
        public string[] DeviceNetRecentVendors
        {
            get
            {
                // Returns the live array rather than a copy, so a caller writing into it changes
                // what SaveAppSettings stores.
                return deviceNetRecentVendors;
            }
        }

        // DeviceNet eds editor tool node
        private int deviceNetEdsEditorToolNode = 63;
        /// <summary>
        /// Tool and target node share the range 0..63 and must differ.
        /// </summary>
        public int DeviceNetEdsEditorToolNode
        {
            get
            {
                return deviceNetEdsEditorToolNode;
            }
            set
            {
                // Out-of-range values and values equal to the current target node are silently
                // ignored and the old value stays. With defaults 63/1, setting the tool node to 1
                // leaves it at 63.
                if (value >= 0 && value <= 63 && value != deviceNetEdsEditorTargetNode)
                    deviceNetEdsEditorToolNode = value;
            }
        }

        // DeviceNet eds editor target node
        private int deviceNetEdsEditorTargetNode = 1;
        public int DeviceNetEdsEditorTargetNode
        {
            get
            {
                return deviceNetEdsEditorTargetNode;
            }
            set
            {
                // Checks against the tool node's current value, so the order in which the two
                // nodes are assigned decides which assignments succeed.
                if (value >= 0 && value <= 63 && value != deviceNetEdsEditorToolNode)
                    deviceNetEdsEditorTargetNode = value;
            }
        }

        /// <summary>
        /// Moves a vendor to the front of a ten-slot most-recent list without duplicating it.
        /// </summary>
        public void AddDeviceNetRecentVendor(string vendor)
        {
            // Array.Copy handles the overlapping source and destination as if the source were
            // copied first. For a found vendor it shifts only slots 0..i-1 down by one,
            // overwriting its old slot: [A,B,C] plus C gives [A,A,B] and then [C,A,B].
            int i = Array.IndexOf(deviceNetRecentVendors, vendor);
            // For a new vendor every slot moves down one and the last entry drops off, so the list
            // never grows past MaxDeviceNetRecentVendorsCount.
            if (i != -1)
                Array.Copy(deviceNetRecentVendors, 0, deviceNetRecentVendors, 1, i);
            else
                Array.Copy(deviceNetRecentVendors, 0, deviceNetRecentVendors, 1, deviceNetRecentVendors.Length - 1);
            deviceNetRecentVendors[0] = vendor;
        }

        // After trigger, log this many packets at maximum (0 = infinite)
        public int NoOfPacketsToLogAfterTrigger { get; set; } = 0;

        /// <summary>
        /// Starts from the static default but is an instance copy, so a value loaded from the file
        /// does not change StandardLogDumpNamingConv.
        /// </summary>
        public string logDumpNamingConv = StandardLogDumpNamingConv;
        public string logDumpDirectory = @"C:\";
        public int logDumpNoOfPackets = 100;

        // no packets till timeout and no trigger os equivalent to a trigger
        private int logDumpTimeoutValue = 1000;

        /// <summary>
        /// Unlike the node setters, any value is accepted, including zero and negatives.
        /// </summary>
        public int LogDumpTimeoutValue
        {
            get { 
                return logDumpTimeoutValue; 
            }
            set { 
                logDumpTimeoutValue = value; 
            }
        }

        /// <summary>
        /// Format version of DOL file we currently produce
        /// </summary>
        public string DolFormatVersion
        {
            get { return dolFormatVersion; }
        }

        /// <summary>
        /// Format version of CCD file we currently produce
        /// </summary>
        public string CcdFormatVersion
        {
            get { return ccdFormatVersion; }
        }

        /// <summary>
        /// Scans the pattern left to right and grows a pending token one character at a time. A
        /// token that matches a keyword is replaced by the zero-padded part of dt; anything else is
        /// emitted literally. For example, 7 hours and 42 milliseconds become "07" and "042".
        /// </summary>
        public string LogDumpFilename(DateTime dt)
        {
            // if the naming convention is empty
            // return empty string
            if (logDumpNamingConv.Length == 0)
            {
                // An empty pattern returns an empty string with no ".can" and no directory, so
                // callers get no usable path.
                return "";
            }

            // i counts the characters already pulled into processString; processString holds the
            // token being built, and returnValue holds the finished output.
            int i = 0;
            String processString = "";
            String returnValue = "";

            try
            {
                // prime the process string with the first character of the naming convention
                processString = logDumpNamingConv.Substring(0, 1);
                
                // iterate over the naming convention string
                while (++i <= logDumpNamingConv.Length)
                {
                    // Each loop pass either lengthens the pending token, emits a keyword, or emits
                    // a literal. The keyword and literal branches step i back so the next pass
                    // re-reads the character after the emitted token.
                    switch (processString)
                    {
                        // building blocks for keywords; as long as there are enough characters in naming convention
                        // string, continue constructing that element
                        case "Y":
                        case "YY":
                        case "YYY":
                        case "M":
                        case "D":
                        case "h":
                        case "m":
                        case "s":
                        case "u":
                        case "uu":
                            // At the end of the pattern nothing is added. A trailing partial token
                            // such as "YY" then leaves the loop and is appended literally after
                            // it.
                            if (i < logDumpNamingConv.Length)
                            {
                                processString += logDumpNamingConv.Substring(i, 1);
                            }
                            break;

                        // keywords, replace them with appropriate values and start anew
                        case "YYYY":
                            // PadLeft pads only short values; years with more than four digits are
                            // not cut.
                            returnValue += dt.Year.ToString().PadLeft(4, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "MM":
                            returnValue += dt.Month.ToString().PadLeft(2, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "DD":
                            returnValue += dt.Day.ToString().PadLeft(2, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "hh":
                            returnValue += dt.Hour.ToString().PadLeft(2, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "mm":
                            returnValue += dt.Minute.ToString().PadLeft(2, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "ss":
                            returnValue += dt.Second.ToString().PadLeft(2, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;
                        case "uuu":
                            returnValue += dt.Millisecond.ToString().PadLeft(3, '0');

                            processString = "";
                            i--;    // adjust index to point to the letter right after the keyword
                            break;

                        // otherwise start anew
                        default:
                            // A token that can no longer become a keyword, such as "-" or "MX", is
                            // emitted as it stands. Stepping i back makes the next pass start a
                            // fresh token at the following character.
                            if(processString.Length > 0)
                            {
                                returnValue += processString;
                                processString = "";
                                i--;
                            }
                            else
                            {
                                // With an empty token this branch fetches the next character; it
                                // is reached right after each keyword, when i has been stepped
                                // back onto the unread character.
                                if (i < logDumpNamingConv.Length)
                                {
                                    processString += logDumpNamingConv.Substring(i, 1);
                                }
                            }
                            break;
                    } // end of switch
                }
            }
            catch (Exception ex)
            {
                // On any exception the user sees a message box and the pending token is dropped,
                // but ".can" and the directory are still added to whatever was built so far.
                System.Windows.Forms.MessageBox.Show("Exception occured while processing the filename of the log dump file. The message is:\n" + ex.Message,
                    "Exception", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                processString = "";
            }

            // append the rest of the string keywords don't care about
            returnValue += processString;

            // so far so good - add ".can" and prefix with a directory
            returnValue += ".can";
            // An empty directory leaves a bare file name that is relative to the current working
            // directory.
            if (logDumpDirectory.Length > 0)
            {
                returnValue = Path.Combine(logDumpDirectory, returnValue);
            }

            return returnValue;
        }

        public string LogDumpMissingFilename(DateTime dt)
        {
            // The suffix goes after the ".can" extension, giving a name ending in ".can_missing";
            // with an empty pattern the result is just "_missing".
            return (LogDumpFilename(dt) + "_missing");
        }

        /// <summary>
        /// Built once when the Settings instance is created from the static log file values; there
        /// is no setter, so it stays fixed for the instance's lifetime.
        /// </summary>
        private string log4NetConfig = Log4NetStandard;
        public string Log4NetConfig { get { return log4NetConfig; } }

        static private string Log4NetStandard
        {
            get
            {
                // The log file path, size limit and backup count are concatenated into the text.
                // The rolling appender rolls by size at 100KB and keeps up to 100 backups, and the
                // root level DEBUG sends all messages to both the console and the file.
                return
                    @"  <log4net>
					<appender name=""Console"" type=""log4net.Appender.ConsoleAppender"">
					  <layout type=""log4net.Layout.PatternLayout"">
						<!-- F..nur File, L..nur Zeile, l..File+Zeile,t..Thread,d..DateTime,c..Logger,p..Level,m..Message,n..newline -->
						<conversionPattern value=""%d %p [%t,%c] %l - %m%n"" />
						<!--original: conversionPattern value=%5level [%thread] (%file:%line) - %message%newline /-->
					  </layout>
					</appender>
					<appender name=""RollingFile"" type=""log4net.Appender.RollingFileAppender"">
				   		  <file value=""" + logFileName + @""" />
					  <appendToFile value=""true"" />
					  <maximumFileSize value=""" + logFileSize + @""" />
					  <maxSizeRollBackups value=""" + logFileCount + @""" />
					  <rollingStyle value=""Size"" />
					  <layout type=""log4net.Layout.PatternLayout"">
						<!-- orig conversionPattern value=""%level %thread %logger - %message%newline"" /-->
						<conversionPattern value=""%d %p [%t,%c]%n %l - %m%n"" />
					  </layout>
					</appender>
					<root>
					  <!-- mit diesem Level werden alle Meldungen ausgegeben -->
					  <level value=""DEBUG"" />
					  <!-- über diese beiden Kanäle werden die Daten hinausgeschrieben -->
					  <appender-ref ref=""Console"" />
					  <appender-ref ref=""RollingFile"" />
					</root>
				  </log4net>";
            }
        }

        /// <summary>
        /// Slots are blanked before loading so that slots not filled from the file hold
        /// string.Empty, which SaveAppSettings treats as unused.
        /// </summary>
        private Settings()
        {
            for (int i = 0; i < mru.Length; i++)
                mru[i] = String.Empty;

            // Loading may show a message box and copy files, so the first access to Instance can
            // block on user input.
            LoadAppSettings();
        }

        /// <summary>
        /// Created on the first Instance read and never replaced afterwards.
        /// </summary>
        static Settings instance = null;

        public static Settings Instance
        {
            get
            {
                // The lock makes the null check and creation atomic, so concurrent first readers
                // get one instance; the constructor, including any dialog, runs while the lock is
                // held.
                lock (typeof(Settings))
                {
                    if (instance == null)
                        instance = new Settings();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Saves the interface class and its comm parameters
        /// </summary>
        public void SaveAppSettings()
        {
            // Writes every section in the order LoadAppSettings expects. The loader checks
            // sections strictly in sequence, so reordering here makes it skip every section that
            // comes too early for it.
            string filename = ConfigName;
            XmlTextWriter xmlTextWriter = null;

            try
            {
                // Creates or overwrites ConfigName; the folder exists because UserAppDataPath
                // created it.
                xmlTextWriter = new XmlTextWriter(filename, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xmlTextWriter.WriteStartDocument(standalone: true);
                xmlTextWriter.WriteStartElement("SysaTixConfig");

                xmlTextWriter.WriteAttributeString("version", "1.0");

                // Write the contents of the MRU
                xmlTextWriter.WriteStartElement("MruList");

                // Only non-empty slots are written, so unused slots do not come back as entries on
                // the next load.
                foreach (string filenameMru in mru)
                {
                    if (filenameMru != string.Empty)
                    {
                        xmlTextWriter.WriteStartElement("mru");
                        xmlTextWriter.WriteAttributeString("file", filenameMru);
                        xmlTextWriter.WriteEndElement();
                    }
                }

                xmlTextWriter.WriteEndElement();

                // Write the currently open documents
                xmlTextWriter.WriteStartElement("OpenDocuments");

                foreach (string filenameMru in openDocuments)
                {
                    xmlTextWriter.WriteStartElement("doc");
                    xmlTextWriter.WriteAttributeString("file", filenameMru);
                    xmlTextWriter.WriteEndElement();
                }

                xmlTextWriter.WriteEndElement();

                // Write focused file
                xmlTextWriter.WriteStartElement("FocusedFile");
                xmlTextWriter.WriteAttributeString("File", this.focusedDocument);
                xmlTextWriter.WriteEndElement();

                // CommandEditor
                xmlTextWriter.WriteStartElement("CommandEditor");
                xmlTextWriter.WriteAttributeString("ShowASCIIColumn", XmlConvert.ToString(ShowASCIIColumn));
                xmlTextWriter.WriteEndElement();

                // CanLog Window
                xmlTextWriter.WriteStartElement("CanLogWindow");
                xmlTextWriter.WriteAttributeString("showbits", XmlConvert.ToString(ShowBits));
                xmlTextWriter.WriteEndElement();

                // CanLogFile
                xmlTextWriter.WriteStartElement("CanLogFile");
                xmlTextWriter.WriteAttributeString("showCommentsInCanLog", XmlConvert.ToString(ShowCommentsInCanLog));
                xmlTextWriter.WriteAttributeString("showBusStatusChangesInCanLog", XmlConvert.ToString(ShowBusStatusChangesInCanLog));
                xmlTextWriter.WriteAttributeString("canLogCount", XmlConvert.ToString(CanLogCount));
                xmlTextWriter.WriteEndElement();

                // Write the active interface class
                if (ActiveClassString != string.Empty)
                {
                    xmlTextWriter.WriteStartElement("Interface");
                    xmlTextWriter.WriteAttributeString("class", ActiveClassString);
                    // The interface parameters are inserted verbatim as inner XML and read back
                    // with ReadInnerXml, so the string must be well-formed XML content or the
                    // saved file breaks.
                    xmlTextWriter.WriteRaw(ActiveInterfaceString);
                    xmlTextWriter.WriteEndElement();
                }

                // write bus info
                if (BusInfoString != string.Empty)
                {
                    xmlTextWriter.WriteStartElement("BusInfo");
                    // Same raw round-trip as the interface parameters; an empty string omits the
                    // element entirely.
                    xmlTextWriter.WriteRaw(BusInfoString);
                    xmlTextWriter.WriteEndElement();
                }

                // Internet connection
                xmlTextWriter.WriteStartElement("Internet");
                xmlTextWriter.WriteAttributeString("useproxy", XmlConvert.ToString(UseProxy));
                xmlTextWriter.WriteAttributeString("proxy", Proxy);
                xmlTextWriter.WriteAttributeString("updatevendorlist", XmlConvert.ToString(UpdateCIAVendorList));
                xmlTextWriter.WriteEndElement();

                // eds pool location
                if (EdsPoolLocation != DefaultEdsPoolLocation)
                {
                    // Omitted while unchanged; the loader then keeps its default, giving the same
                    // result.
                    xmlTextWriter.WriteStartElement("EdsPool");
                    xmlTextWriter.WriteAttributeString("location", EdsPoolLocation);
                    xmlTextWriter.WriteEndElement();
                }

                // eds export location
                xmlTextWriter.WriteStartElement("EdsExport");
                xmlTextWriter.WriteAttributeString("location", EdsExportLocation);
                xmlTextWriter.WriteEndElement();

                // devicenet recent vendor list
                if (deviceNetRecentVendors[0] != null)
                {
                    xmlTextWriter.WriteStartElement("DeviceNetRecentVendors");
                    // Stops at the first null slot, so only the leading filled entries are
                    // written; slot 0 being null omits the element altogether.
                    for (int i = 0; i < deviceNetRecentVendors.Length && DeviceNetRecentVendors[i] != null; i++)
                    {
                        xmlTextWriter.WriteStartElement("vendor");
                        xmlTextWriter.WriteAttributeString("name", deviceNetRecentVendors[i]);
                        xmlTextWriter.WriteEndElement();
                    }
                    xmlTextWriter.WriteEndElement();
                }

                // write log dump options
                xmlTextWriter.WriteStartElement("logDump");
                xmlTextWriter.WriteAttributeString("naming", logDumpNamingConv);
                // Plain ToString here is read back with Convert.ToInt32 on load. XmlConvert and
                // ToString produce the same text for ints, but the converter pairs should stay
                // matched.
                xmlTextWriter.WriteAttributeString("noPackets", logDumpNoOfPackets.ToString());
                xmlTextWriter.WriteAttributeString("NoOfPacketsToLogAfterTrigger", NoOfPacketsToLogAfterTrigger.ToString());
                xmlTextWriter.WriteAttributeString("directory", logDumpDirectory);
                xmlTextWriter.WriteAttributeString("timeout", logDumpTimeoutValue.ToString());
                xmlTextWriter.WriteEndElement();
                
                // write devicenet options
                xmlTextWriter.WriteStartElement("deviceNet");
                xmlTextWriter.WriteAttributeString("targetNode", DeviceNetEdsEditorTargetNode.ToString());
                xmlTextWriter.WriteAttributeString("toolNode", DeviceNetEdsEditorToolNode.ToString());
                xmlTextWriter.WriteEndElement();
                
                // write bus info options
                xmlTextWriter.WriteStartElement("BusInfoOptions");
                // bool.ToString gives "True"/"False"; the loader reads these with
                // Convert.ToBoolean, which accepts either case. XmlConvert.ToBoolean, used for the
                // lowercase attributes above, would reject "True".
                xmlTextWriter.WriteAttributeString("BusInfoAllowProductInsert", BusInfoAllowProductInsert.ToString());
                xmlTextWriter.WriteAttributeString("BusInfoApplyPredefOnInsert", BusInfoApplyPredefOnInsert.ToString());
                xmlTextWriter.WriteAttributeString("BusInfoApplyDcfOnInsert", BusInfoApplyDcfOnInsert.ToString());
                xmlTextWriter.WriteAttributeString("BusInfoApplyPredefOnStartup", BusInfoApplyPredefOnStartup.ToString());
                xmlTextWriter.WriteEndElement();
                
                // write advanced options
                xmlTextWriter.WriteStartElement("AdvancedOptions");
                xmlTextWriter.WriteAttributeString("SdoAutoRead", SdoAutoRead.ToString());
                xmlTextWriter.WriteAttributeString("SdoAutoReadOnlyOnLeftMouseButton", SdoAutoReadOnlyOnLeftMouseButton.ToString());
                xmlTextWriter.WriteAttributeString("SwitchLsbMsbSdoWrite", SwitchLsbMsbSdoWrite.ToString());
                xmlTextWriter.WriteAttributeString("PostfixEdsComments", PostfixEdsComments.ToString());
                xmlTextWriter.WriteAttributeString("UseDeviceNet", UseDeviceNet.ToString());
                xmlTextWriter.WriteEndElement();

                // write curve options
                xmlTextWriter.WriteStartElement("Curve");
                // Written with XmlConvert but read with Convert.ToInt32; both use plain digits for
                // an int, so the value round-trips.
                xmlTextWriter.WriteAttributeString("RefreshInterval", XmlConvert.ToString(CurveRefreshInterval));
                xmlTextWriter.WriteEndElement();

                // Closes the SysaTixConfig root opened at the top.
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteEndDocument();
            }
            catch (Exception ex)
            {
                // Errors are reported only by a message box; the method returns normally, so
                // callers cannot tell that saving failed.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closing flushes the buffered output to the file.
                if (xmlTextWriter != null)
                    xmlTextWriter.Close();
            }

        }

        /// <summary>
        /// Loads the interface class and its comm parameters
        /// </summary>
        private void LoadAppSettings()
        {
            // Only when the current user has no config: each old version's folder is tried, and
            // the user is asked whether to adopt its files.
            if (!File.Exists(ConfigName))
            {
                Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                AssemblyName an = a.GetName();

                // The executing assembly's version is what gets replaced in the path below.
                string currentVersion = an.Version.ToString();

                foreach (string oldVersion in OldVersions)
                {
                    string appData = Application.UserAppDataPath;
                    // UserAppDataPath ends in the product version, so replacing the current
                    // version string with an old one points at that version's sibling folder. If
                    // the version text does not occur in the path, prevApp equals appData and no
                    // old file is found.
                    string prevApp = appData.Replace(currentVersion, oldVersion);

                    var fnames = new List<string> { "SysaTix.config", "channels.xml", "filter.xml", "SysaTix.windowLayout" };
                    // Only the first name, the config file, decides whether to ask; the other
                    // three files are copied only if they happen to exist.
                    if (File.Exists(Path.Combine(prevApp, fnames.First())))
                    {
                        var msgBoxResult = MessageBox.Show("SysaTix could not find a configuration file, but there is a file from a previous version.\n" 
                            + "Should the configuration of SysaTix "+oldVersion+" be used?", 
                            "Found old configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question, 
                            MessageBoxDefaultButton.Button1);
                        // Answering No goes on to the next older version and may ask again, once
                        // per version that has a config file.
                        if(msgBoxResult == DialogResult.Yes)
                        {
                            foreach (string fname in fnames)
                            {
                                try
                                {
                                    // File.Copy without overwrite throws when a source is missing
                                    // or a target already exists; each such failure is swallowed,
                                    // so a partial copy still counts as done.
                                    File.Copy(Path.Combine(prevApp, fname), Path.Combine(appData, fname));
                                }
                                catch { }
                            }
                            // Stops at the first accepted version so that older versions cannot
                            // overwrite the files just copied.
                            break;
                        }
                    }
                }

            }

            // Re-checked because the migration may have created the file; without one, all fields
            // keep their initial values.
            if (!File.Exists(ConfigName))
                return;

            XmlTextReader xmlTextReader = null;

            try
            {
                xmlTextReader = new XmlTextReader(ConfigName);
                // With no resolver, external DTDs and entities in the file are not fetched.
                xmlTextReader.XmlResolver = null;
                // Dropping whitespace lets the advance loops below land directly on element nodes
                // between the indented lines.
                xmlTextReader.WhitespaceHandling = WhitespaceHandling.None;
                // Skips the XML declaration. ReadStartElement then throws if the root is not
                // SysaTixConfig, which the empty catch turns into keeping all defaults.
                xmlTextReader.MoveToContent();

                // SysaTix
                xmlTextReader.ReadStartElement("SysaTixConfig");

                // MruList
                if (xmlTextReader.IsStartElement("MruList"))
                {
                    // Advances past the current start tag and any end tags to the next element. An
                    // empty <MruList /> therefore lands on the next section, where the mru test
                    // fails and the OpenDocuments test still matches.
                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                    int filenamesfound = 0;

                    // At most eight names are taken. With a ninth mru element the reader stays on
                    // it, so none of the following section tests match and those settings keep
                    // their defaults.
                    while (xmlTextReader.IsStartElement("mru") && filenamesfound < MaxMruCount)
                    {

                        if (xmlTextReader["file"] != null)
                            mru[filenamesfound++] = xmlTextReader["file"];

                        while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                    }
                }

                // OpenDocuments
                if (xmlTextReader.IsStartElement("OpenDocuments"))
                {
                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }

                    while (xmlTextReader.IsStartElement("doc"))
                    {

                        // Unlike the MRU list, this list has no cap; every doc element is added.
                        if (xmlTextReader["file"] != null)
                            openDocuments.Add(xmlTextReader["file"]);

                        while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                    }
                }

                // FocusedFile
                if (xmlTextReader.IsStartElement("FocusedFile"))
                {
                    if (xmlTextReader["File"]!=null)
                        focusedDocument=xmlTextReader["File"];
                    
                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                //.. Command Editor
                if (xmlTextReader.IsStartElement("CommandEditor"))
                {
                    if (xmlTextReader["ShowASCIIColumn"] != null)
                        ShowASCIIColumn = XmlConvert.ToBoolean(xmlTextReader["ShowASCIIColumn"]);

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                //.. Can Log
                if (xmlTextReader.IsStartElement("CanLogWindow"))
                {
                    if (xmlTextReader["showbits"] != null)
                        ShowBits = XmlConvert.ToBoolean(xmlTextReader["showbits"]);

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                //.. Can Log File
                if (xmlTextReader.IsStartElement("CanLogFile"))
                {
                    if (xmlTextReader["showCommentsInCanLog"] != null)
                        ShowCommentsInCanLog = XmlConvert.ToBoolean(xmlTextReader["showCommentsInCanLog"]);

                    if (xmlTextReader["showBusStatusChangesInCanLog"] != null)
                        ShowBusStatusChangesInCanLog = XmlConvert.ToBoolean(xmlTextReader["showBusStatusChangesInCanLog"]);

                    if (xmlTextReader["canLogCount"] != null)
                        CanLogCount = XmlConvert.ToInt32(xmlTextReader["canLogCount"]);

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // Interface
                if (xmlTextReader.IsStartElement("Interface"))
                {
                    if (xmlTextReader["class"] != null)
                        ActiveClassString = xmlTextReader["class"];

                    // Reads everything between the Interface tags as a string and leaves the
                    // reader on the node after the closing tag. A self-closing element gives an
                    // empty string.
                    ActiveInterfaceString = xmlTextReader.ReadInnerXml();

                    // The type test comes before Read because ReadInnerXml has already moved on;
                    // when it already sits on the next section, reading first would skip that
                    // whole section.
                    while ((xmlTextReader.NodeType != XmlNodeType.Element) && xmlTextReader.Read()) { }
                }

                // BusInfo
                if (xmlTextReader.IsStartElement("BusInfo"))
                {
                    BusInfoString = xmlTextReader.ReadInnerXml();

                    // Same positioning rule as for Interface, since ReadInnerXml has already
                    // advanced.
                    while ((xmlTextReader.NodeType != XmlNodeType.Element) && xmlTextReader.Read()) { }
                }

                // Internet connection
                if (xmlTextReader.IsStartElement("Internet"))
                {
                    if (xmlTextReader["useproxy"] != null)
                        UseProxy = XmlConvert.ToBoolean(xmlTextReader["useproxy"]);

                    if (xmlTextReader["proxy"] != null)
                        Proxy = xmlTextReader["proxy"];

                    if (xmlTextReader["updatevendorlist"] != null)
                        UpdateCIAVendorList = XmlConvert.ToBoolean(xmlTextReader["updatevendorlist"]);

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }


                // EdsPool
                if (xmlTextReader.IsStartElement("EdsPool"))
                {
                    if (xmlTextReader["location"] != null)
                        EdsPoolLocation = xmlTextReader["location"];

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // Eds Export
                if (xmlTextReader.IsStartElement("EdsExport"))
                {
                    if (xmlTextReader["location"] != null)
                        EdsExportLocation = xmlTextReader["location"];

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // devicenet recent vendor list
                if (xmlTextReader.IsStartElement("DeviceNetRecentVendors"))
                {
                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                    int vendorsfound = 0;

                    // Capped at the array size, so a longer list cannot overflow
                    // deviceNetRecentVendors.
                    while (xmlTextReader.IsStartElement("vendor") && vendorsfound < MaxDeviceNetRecentVendorsCount)
                    {
                        if (xmlTextReader["name"] != null)
                            deviceNetRecentVendors[vendorsfound++] = xmlTextReader["name"];

                        while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                    }
                }

                // logDump
                if (xmlTextReader.IsStartElement("logDump"))
                {
                    if (xmlTextReader["naming"] != null)
                        logDumpNamingConv = xmlTextReader["naming"];
                    if (xmlTextReader["noPackets"] != null)
                        logDumpNoOfPackets = Convert.ToInt32(xmlTextReader["noPackets"], 10); 
                    if (xmlTextReader["NoOfPacketsToLogAfterTrigger"] != null)
                        NoOfPacketsToLogAfterTrigger = Convert.ToInt32(xmlTextReader["NoOfPacketsToLogAfterTrigger"], 10);
                    if (xmlTextReader["directory"] != null)
                        logDumpDirectory = xmlTextReader["directory"];
                    if (xmlTextReader["timeout"] != null)
                    {
                        int number = 0;
                        // An unparsable timeout gives 100, whereas a missing attribute keeps the
                        // initial 1000, so the two cases give different values.
                        if (Int32.TryParse(xmlTextReader["timeout"], out number))
                        {
                            logDumpTimeoutValue = number;
                        }
                        else
                        {
                            logDumpTimeoutValue = 100;
                        }
                    }

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // deviceNet
                if (xmlTextReader.IsStartElement("deviceNet"))
                {
                    // Assigned through the checking setters, target first: each new value is
                    // compared with the other node's current value, so a stored pair that collides
                    // at that moment is ignored.
                    if (xmlTextReader["targetNode"] != null)
                        DeviceNetEdsEditorTargetNode = Convert.ToInt32(xmlTextReader["targetNode"], 10);
                    if (xmlTextReader["toolNode"] != null)
                        DeviceNetEdsEditorToolNode = Convert.ToInt32(xmlTextReader["toolNode"], 10);

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // BusInfoOptions
                if (xmlTextReader.IsStartElement("BusInfoOptions"))
                {
                    if (xmlTextReader["BusInfoAllowProductInsert"] != null)
                    {
                        // Convert.ToBoolean accepts "True"/"False" in any case but throws on "1"
                        // or "0".
                        BusInfoAllowProductInsert = Convert.ToBoolean(xmlTextReader["BusInfoAllowProductInsert"]);
                    }
                    if (xmlTextReader["BusInfoApplyPredefOnInsert"] != null)
                    {
                        BusInfoApplyPredefOnInsert = Convert.ToBoolean(xmlTextReader["BusInfoApplyPredefOnInsert"]);
                    }
                    if (xmlTextReader["BusInfoApplyDcfOnInsert"] != null)
                    {
                        BusInfoApplyDcfOnInsert = Convert.ToBoolean(xmlTextReader["BusInfoApplyDcfOnInsert"]);
                    }
                    if (xmlTextReader["BusInfoApplyPredefOnStartup"] != null)
                    {
                        BusInfoApplyPredefOnStartup = Convert.ToBoolean(xmlTextReader["BusInfoApplyPredefOnStartup"]);
                    }

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // AdvancedOptions
                if (xmlTextReader.IsStartElement("AdvancedOptions"))
                {
                    if (xmlTextReader["SdoAutoRead"] != null)
                    {
                        SdoAutoRead = Convert.ToBoolean(xmlTextReader["SdoAutoRead"]);
                    }
                    if (xmlTextReader["SdoAutoReadOnlyOnLeftMouseButton"] != null)
                    {
                        SdoAutoReadOnlyOnLeftMouseButton = Convert.ToBoolean(xmlTextReader["SdoAutoReadOnlyOnLeftMouseButton"]);
                    }
                    if (xmlTextReader["SwitchLsbMsbSdoWrite"] != null)
                    {
                        SwitchLsbMsbSdoWrite = Convert.ToBoolean(xmlTextReader["SwitchLsbMsbSdoWrite"]);
                    }
                    if (xmlTextReader["PostfixEdsComments"] != null)
                    {
                        PostfixEdsComments = Convert.ToBoolean(xmlTextReader["PostfixEdsComments"]);
                    }
                    if (xmlTextReader["UseDeviceNet"] != null)
                    {
                        UseDeviceNet = Convert.ToBoolean(xmlTextReader["UseDeviceNet"]);
                    }

                    while (xmlTextReader.Read() && xmlTextReader.NodeType != XmlNodeType.Element) { }
                }

                // Curve
                if (xmlTextReader.IsStartElement("Curve"))
                {
                    // Last section, so no advance is needed; the reader is closed in finally.
                    if (xmlTextReader["RefreshInterval"] != null)
                    {
                        CurveRefreshInterval = Convert.ToInt32(xmlTextReader["RefreshInterval"]);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Closing releases the file even when parsing stopped early in the empty catch.
                if (xmlTextReader != null)
                    xmlTextReader.Close();
            }
        }

        /// <summary>
        /// Stored beside the config in the per-user folder and one of the files the migration
        /// copies.
        /// </summary>
        public string WindowLayoutConfigFile
        {
            get
            {
                return Path.Combine(configDirCurrentUser, "SysaTix.windowLayout");
            }
        }

        /// <summary>
        /// Default false; persisted in the AdvancedOptions section as "True"/"False".
        /// </summary>
        public bool SdoAutoRead { get; set; }
        public bool SdoAutoReadOnlyOnLeftMouseButton { get; set; }
        public bool SwitchLsbMsbSdoWrite { get; set; }

        /// <summary>
        /// Default false; persisted in the BusInfoOptions section.
        /// </summary>
        public bool BusInfoAllowProductInsert { get; set; }
        public bool BusInfoApplyPredefOnInsert{get; set; }
        public bool BusInfoApplyDcfOnInsert{get; set; }
        public bool BusInfoApplyPredefOnStartup{get; set; }

        public bool PostfixEdsComments { get; set; }

        public bool UseDeviceNet { get; set; }

        /// <summary>
        /// Refresh interval of the curve control in milliseconds
        /// </summary>
        public int CurveRefreshInterval { get; set; } = 1000;
        /// <summary>
        /// This and the next value are never saved or loaded, so they return to 10000 each time the
        /// program starts.
        /// </summary>
        public int MaxPacketsInCurveQueues { get; set; } = 10000;
        public int MaxPacketsInIntermediateCurveQueues { get; set; } = 10000;

        /// <summary>
        /// Static and built from the version-dependent shared folder, so each product version
        /// writes its log under its own logData subfolder. Declared after
        /// configDirVersionDependent, which static initialisation order requires.
        /// </summary>
        private static string logFileName = Path.Combine(configDirVersionDependent, "logData\\SysaTix.log");
        /// <summary>
        /// Spliced as text into the log4net configuration.
        /// </summary>
        private static string logFileSize = "100KB";
        private static string logFileCount = "100";

    } // End of class Settings
} // End of namespace ApplicationSettings

namespace ApplicationSettings.Options
{
    /// <summary>
    /// Options panels implement this pair: Init receives the Settings instance and Apply takes no
    /// argument, so a panel must keep whatever Init gave it if Apply is to use it.
    /// </summary>
    public interface IOptionsDlgPanel
    {
        void Init(Settings settings);
        void Apply();
    }
}
