/*
 * Edits a recorder configuration as rows in a grid and moves it to and from a connected device as
 * a semicolon-separated file. Each user operation is a small state machine. A Start method sets
 * CurrentCommand and disables the controls. Events from the file tools and the communicator are
 * then mapped to RecorderFormAction values and routed through HandleCommands to the handler for
 * the running command, which finishes by re-enabling the controls and resetting CurrentCommand to
 * None. Grid cells show display names, while the file holds short codes. The four pair lists
 * translate between the two, and the Is*Valid checks colour cells and gate the Download button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CanComm;
using ValbeVanCommunication;
using EvraRel.FileManager;
using QuanoTia;
using SelveRel.Visuals;
using Tools;

namespace EvraRel
{
    public partial class RecorderForm : BaseForm
    {
        /// <summary>
        /// Each list pairs a display name shown in a combo column (Key) with the code written to
        /// the file (Value). Lookups go both ways: Key to Value when saving, Value to Key when
        /// loading.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> typeColumnPairList;
        private readonly List<KeyValuePair<string, string>> canControllerColumnPairList;
        private readonly List<KeyValuePair<string, string>> baudrateColumnPairList;
        private readonly List<KeyValuePair<string, string>> startConditionColumnPairList;

        /// <summary>
        /// These indexes address both the grid columns and the fields of a file line, so they must
        /// match the designer's column order (Type, CanController, Baudrate, StartCondition, then
        /// the Filesize and NrOfFiles columns) and the field order that SaveConfig writes.
        /// </summary>
        private const int ColumnType = 0;
        private const int ColumnCanController = 1;
        private const int ColumnBaudrate = 2;
        private const int ColumnStartCondition = 3;
        private const int ColumnFilesize = 4;
        private const int ColumnNrOfFiles = 5;

        /// <summary>
        /// Both limits are exclusive upper bounds checked with "&lt;": filesize may be at most
        /// 99999999 and the number of files at most 65534. No lower bound is checked, so a negative
        /// number that parses still passes.
        /// </summary>
        private const int MaxFileSize = 100000000;
        private const int MaxNrOfFiles = 65535;

        /// <summary>
        /// Created in the constructor. All of its events are handled by this form, and OnClosed
        /// unsubscribes them again before Dispose disposes the object.
        /// </summary>
        private readonly FileManager.Tools tools;
        private readonly Communicator communicator;
        private readonly ValbeVanInterfaceBase valbevanInterface;

        /// <summary>
        /// The same file name is used in the device directory and in the local temp directory, so a
        /// file read from the device lands at LocalFilePathRecorderConfig.
        /// </summary>
        private const string FileNameRecorderConfig = "Recorder.csv";
        private const string FileNameRecorderError = "Recorder_Error.csv";
        /// <summary>
        /// Device-side directory. Path.Combine("/", "Recorder.csv") gives "/Recorder.csv" for the
        /// device path.
        /// </summary>
        private const string DestDirRecorderConfig = "/";

        /// <summary>
        /// Marker line made only of separators. SaveConfig writes it twice at the top of the file,
        /// and LoadConfig and ValidateErrorFile skip it only when it appears within the first two
        /// lines.
        /// </summary>
        private const string EmptyHeaderLine = ";;;;;;;;;;;";

        /// <summary>
        /// Captured in the constructor so that SetInfoMessage can return the status label to its
        /// normal colour after a warning or error.
        /// </summary>
        private readonly Color originalToolstripTextBackColor;
        private readonly Color originalComboBoxBackColor;
        /// <summary>
        /// The operation in progress. None means idle, and every Start method does nothing unless
        /// it is None, so only one device operation runs at a time.
        /// </summary>
        private RecorderFormCommand CurrentCommand { get; set; }
        /// <summary>
        /// Cleared and set by the device connect and disconnect handlers.
        /// DgvOperations_CellFormatting reads it so the Download button stays off while the
        /// selected device is gone.
        /// </summary>
        private bool deviceConnected = true;

        /// <summary>
        /// Fixed name in the system temp directory. Upload and download both use it, and OnClosed
        /// deletes it.
        /// </summary>
        private string LocalFilePathRecorderConfig => Path.Combine(Path.GetTempPath(), FileNameRecorderConfig);
        private string LocalFilePathRecorderError => Path.Combine(Path.GetTempPath(), FileNameRecorderError);
        private string DestFilePathRecorderConfig => Path.Combine(DestDirRecorderConfig, FileNameRecorderConfig);
        private string DestFilePathRecorderError => Path.Combine(DestDirRecorderConfig, FileNameRecorderError);

        /// <summary>
        /// Inputs to the state machine. The Start values come from the toolbar, and the remaining
        /// values are raised by the tools and communicator event handlers.
        /// </summary>
        private enum RecorderFormAction
        {
            StartFileExists,
            StartUploadFile,
            StartDownloadFile,
            StartDeleteFile,
            StartValidateFile,
            Timeout,
            FileRead,
            Error,
            DeleteFinished,
            FileWritten,
            FilesizeRead,
            DeviceRestarted,
        }

        /// <summary>
        /// Download_* values are successive steps of one download operation, and all of them are
        /// dispatched to HandleDownloadCommand.
        /// </summary>
        private enum RecorderFormCommand
        {
            None,
            Download_Delete_Config,
            Download_Delete_Error,
            Download_File,
            Download_Reset,
            Download_Error,
            Upload,
            Delete,
            FileExist,
            Validate
        }

        /// <summary>
        /// Builds the lookup lists from the interface's gateways and supported baud rates, fills
        /// the combo columns, subscribes to the tools, communicator and interface events, and adds
        /// one row with default values. The defaults use First() on every list, so at least one
        /// gateway and one supported baud rate are required, otherwise the constructor throws.
        /// </summary>
        public RecorderForm(ValbeVanInterfaceBase ValbeVanInterface, Communicator communicator,
            ControlChannelCommunicator controlCommunicator)
        {
            // Must run first, because the following lines read colours and images from controls
            // that InitializeComponent creates.
            InitializeComponent();

            // Running counter captured by the gateway lambda below. Each gateway gets its
            // zero-based position as its code.
            var gatewayIdx = 0;

            this.originalToolstripTextBackColor = this.toolStripStatusLabel.BackColor;
            // The template colour of the first combo column is reused later to restore every combo
            // cell that was painted red.
            this.originalComboBoxBackColor = this.dgvRecorder.Columns[0].CellTemplate.Style.BackColor;

            this.buttonDownloadConfiguration.Image = this.imageList16.Images[1];
            this.buttonUploadConfiguration.Image = this.imageList16.Images[0];
            this.buttonDeleteConfiguration.Image = this.imageList16.Images[2];
            this.buttonValidateConfiguration.Image = this.imageList16.Images[3];

            // Only one type exists: the grid shows "Config" and the file holds "C".
            this.typeColumnPairList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Config", "C")
            };

            // Gateways are numbered in enumeration order. For example, three gateways give the
            // codes "0", "1" and "2", each shown by its CommLine. Two gateways with the same
            // CommLine make that name fail IsCanControllerValid, because the match count must be
            // exactly one.
            this.canControllerColumnPairList = new List<KeyValuePair<string, string>>();
            ValbeVanInterface.Gateways.ToList()
                .ForEach(gateway =>
                {
                    this.canControllerColumnPairList.Add(new KeyValuePair<string, string>(gateway.CommLine, (gatewayIdx++).ToString()));
                });

            // The file stores the rate as its Bps number converted to a string, while the grid
            // shows the rate's Name.
            this.baudrateColumnPairList = new List<KeyValuePair<string, string>>();
            ValbeVanInterface.SupportedBaudRates.ToList().ForEach(baudrate =>
                {
                    this.baudrateColumnPairList.Add(new KeyValuePair<string, string>(baudrate.Name, baudrate.Bps.ToString()));
                });

            // Fixed start conditions with codes "1" to "3".
            this.startConditionColumnPairList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Switch", "1"),
                new KeyValuePair<string, string>("Input1", "2"),
                new KeyValuePair<string, string>("Input2", "3"),
            };

            // Columns come only from the designer and are bound through their DataPropertyName, so
            // no extra columns are generated.
            this.dgvRecorder.AutoGenerateColumns = false;

            // The combo columns list only the display names. The codes stay in the pair lists and
            // are looked up when saving.
            this.typeColumnPairList.ForEach(type =>
            {
                ((DataGridViewComboBoxColumn)this.dgvRecorder.Columns[ColumnType]).Items.Add(type.Key);
            });

            this.canControllerColumnPairList.ForEach(controller =>
            {
                ((DataGridViewComboBoxColumn)this.dgvRecorder.Columns[ColumnCanController]).Items.Add(controller.Key);
            });

            this.baudrateColumnPairList.ForEach(baudrate =>
            {
                ((DataGridViewComboBoxColumn)this.dgvRecorder.Columns[ColumnBaudrate]).Items.Add(baudrate.Key);
            });

            this.startConditionColumnPairList.ForEach(condition =>
            {
                ((DataGridViewComboBoxColumn)this.dgvRecorder.Columns[ColumnStartCondition]).Items.Add(condition.Key);
            });

            // Kept subscribed for rows the grid itself creates. The initial row below does not
            // raise this event, because user row adding is switched off in the designer.
            this.dgvRecorder.DefaultValuesNeeded += DgvRecorder_DefaultValuesNeeded;

            // Passing the form to the tools object gives it the form as context. ActionTimeout is
            // set before any operation is started.
            this.tools = new FileManager.Tools(controlCommunicator, this)
            {
                ActionTimeout = 5000
            };
            // Every tools event is turned into a RecorderFormAction and routed through
            // HandleCommands. An event that arrives while CurrentCommand is None is ignored there.
            this.tools.Timeout += Tools_Timeout;
            this.tools.FileReadToDestination += Tools_FileReadToDestination;
            this.tools.Error += Tools_Error;
            this.tools.DeleteFinished += Tools_DeleteFinished;
            this.tools.FileWritten += Tools_FileWritten;
            this.tools.FilesizeRead += Tools_FilesizeRead;

            // Adds the single starting row and fills it by calling the default-values handler
            // directly.
            var rowIndex = this.dgvRecorder.Rows.Add();
            var eventargs = new DataGridViewRowEventArgs(this.dgvRecorder.Rows[rowIndex]);
            this.DgvRecorder_DefaultValuesNeeded(this, eventargs);

            // Only PacketTimedout and a restart packet during Download_Reset reach the state
            // machine from the communicator.
            this.communicator = communicator;
            this.communicator.PacketReceived += Communicator_PacketReceived;
            this.communicator.PacketTimedout += Communicator_PacketTimedout;

            // The connect and disconnect events are filtered by the serial number of the selected
            // gateway in their handlers.
            this.valbevanInterface = ValbeVanInterface;
            this.valbevanInterface.DeviceConnected += ValbeVanInterface_DeviceConnected;
            this.valbevanInterface.DeviceDisconnected += ValbeVanInterface_DeviceDisconnected;
        }

        /// <summary>
        /// Starts the check for an existing configuration once the window handle exists. Its result
        /// decides which of the Delete, Upload and Validate buttons are enabled.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.StartFileExistsCommand();
        }

        /// <summary>
        /// The three status setters differ only in background colour: the original colour for
        /// information, orange for warnings and red for errors.
        /// </summary>
        private void SetInfoMessage(string message)
        {
            this.toolStripStatusLabel.Text = message;
            this.toolStripStatusLabel.BackColor = this.originalToolstripTextBackColor;
        }

        private void SetWarningMessage(string message)
        {
            this.toolStripStatusLabel.Text = message;
            this.toolStripStatusLabel.BackColor = Color.Orange;
        }

        private void SetErrorMessage(string message)
        {
            this.toolStripStatusLabel.Text = message;
            this.toolStripStatusLabel.BackColor = Color.Red;
        }

        /// <summary>
        /// Disables the whole toolbar and the grid while an operation runs. The Enabled flags of
        /// the individual buttons are separate and stay as the handlers set them.
        /// </summary>
        private void ToggleControls(bool enabled)
        {
            this.mainToolStrip.Enabled = enabled;
            this.dgvRecorder.Enabled = enabled;
        }

        /// <summary>
        /// Valid only when exactly one pair has this display name. A null value matches nothing,
        /// because string.Equals(null) is false, so it is invalid.
        /// </summary>
        private bool IsTypeValid(object value)
        {
            if (this.typeColumnPairList.Where(type =>
                {
                    return type.Key.Equals(value);
                }).Count() != 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns true. If the cell matches no pair, FirstOrDefault yields a default pair,
        /// so the code comes back as null. SaveConfig then writes that null as an empty field.
        /// </summary>
        private bool GetTypeValue(DataGridViewRow row, out string value)
        {
            var columnValue = this.typeColumnPairList.FirstOrDefault(type =>
            {
                return type.Key.Equals(row.Cells[ColumnType].Value);
            });

            value = columnValue.Value;
            return true;
        }

        /// <summary>
        /// Maps a file code back to its display name. Split always returns at least one element, so
        /// this Length test passes for every line.
        /// </summary>
        private bool GetTypeKey(string[] columnData, out string key)
        {
            if (columnData.Length > 0)
            {
                // A code that matches no pair yields a null key while true is still returned. The
                // cell is then left empty and painted red by the formatting handler.
                var columnValue = this.typeColumnPairList.FirstOrDefault(type =>
                {
                    return type.Value.Equals(columnData[ColumnType]);
                });

                key = columnValue.Key;
                return true;
            }

            key = string.Empty;
            return false;
        }

        /// <summary>
        /// Same rule as IsTypeValid, with an explicit null check first.
        /// </summary>
        private bool IsCanControllerValid(object value)
        {
            if (value == null || this.canControllerColumnPairList.Where(type =>
                {
                    return type.Key.Equals(value);
                }).Count() != 1)
            {
                return false;
            }

            return true;
        }

        private bool GetCanControllerValue(DataGridViewRow row, out string value)
        {
            var columnValue = this.canControllerColumnPairList.FirstOrDefault(type =>
            {
                return type.Key.Equals(row.Cells[ColumnCanController].Value);
            });

            value = columnValue.Value;
            return true;
        }

        /// <summary>
        /// The field must exist: a line with only two fields, such as "C;0", passes this check but
        /// fails the baud rate check below, so LoadConfig throws.
        /// </summary>
        private bool GetCanControllerKey(string[] columnData, out string key)
        {
            if (columnData.Length > 1)
            {
                var columnValue =
                             this.canControllerColumnPairList.FirstOrDefault(type =>
                {
                    return type.Value.Equals(columnData[ColumnCanController]);
                });

                key = columnValue.Key;
                return true;
            }

            key = string.Empty;
            return false;
        }

        /// <summary>
        /// Compares the grid value with the baud rate Names, not with their Bps numbers.
        /// </summary>
        private bool IsBaudrateValid(object value)
        {
            if (value == null || this.baudrateColumnPairList.Where(type =>
                {
                    return type.Key.Equals(value);
                }).Count() != 1)
            {
                return false;
            }

            return true;
        }

        private bool GetBaudrateValue(DataGridViewRow row, out string value)
        {
            var columnValue = this.baudrateColumnPairList.FirstOrDefault(type =>
            {
                return type.Key.Equals(row.Cells[ColumnBaudrate].Value);
            });

            value = columnValue.Value;
            return true;
        }

        /// <summary>
        /// Field index 2 holds the Bps string, for example the Bps value that the constructor
        /// stored for a supported rate.
        /// </summary>
        private bool GetBaudrateKey(string[] columnData, out string key)
        {
            if (columnData.Length > 2)
            {
                var columnValue =  this.baudrateColumnPairList.FirstOrDefault(type =>
                {
                    return type.Value.Equals(columnData[ColumnBaudrate]);
                });

                key = columnValue.Key;
                return true;
            }

            key = string.Empty;
            return false;
        }

        /// <summary>
        /// Accepts only the names "Switch", "Input1" and "Input2".
        /// </summary>
        private bool IsStartConditionValid(object value)
        {
            if (value == null || this.startConditionColumnPairList.Where(type =>
                {
                    return type.Key.Equals(value);
                }).Count() != 1)
            {
                return false;
            }

            return true;
        }

        private bool GetStartConditionValue(DataGridViewRow row, out string value)
        {
            var columnValue = this.startConditionColumnPairList.FirstOrDefault(type =>
            {
                return type.Key.Equals(row.Cells[ColumnStartCondition].Value);
            });

            value = columnValue.Value;
            return true;
        }

        /// <summary>
        /// Codes "1" to "3" map back to the three start condition names. Any other code gives a
        /// null key.
        /// </summary>
        private bool GetStartConditionKey(string[] columnData, out string key)
        {
            if (columnData.Length > 3)
            {
                var columnValue = this.startConditionColumnPairList.FirstOrDefault(type =>
                {
                    return type.Value.Equals(columnData[ColumnStartCondition]);
                });

                key = columnValue.Key;
                return true;
            }

            key = string.Empty;
            return false;
        }

        /// <summary>
        /// The cell value may be the int 0 set as a default or a string written by LoadConfig or by
        /// editing. ToString lets both be parsed the same way.
        /// </summary>
        private bool IsFileSizeValid(object value)
        {
            if (value == null)
            {
                return false;
            }

            // Non-numeric text and numbers outside the int range fail TryParse and count as
            // invalid.
            if (int.TryParse(value.ToString(), out var filesize))
            {
                if (filesize < MaxFileSize)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike IsFileSizeValid, there is no null check here. A null cell throws a
        /// NullReferenceException in ToString, which SaveConfig's catch turns into an error
        /// message.
        /// </summary>
        private bool GetFileSizeValue(DataGridViewRow row, out int filesize)
        {
            if (int.TryParse(row.Cells[ColumnFilesize].Value.ToString(), out filesize))
            {
                if (filesize < MaxFileSize)
                {
                    return true;
                }
            }

            // TryParse may have set a value of the limit or more before this point, so it is reset
            // to 0 on failure.
            filesize = 0;
            return false;
        }

        /// <summary>
        /// Field 4 of a file line. For example, "100000000" parses but equals MaxFileSize, so the
        /// line is rejected.
        /// </summary>
        private bool GetFileSizeKey(string[] columnData, out int filesize)
        {
            if (columnData.Length > 4)
            {
                if (int.TryParse(columnData[ColumnFilesize], out filesize))
                {
                    if (filesize < MaxFileSize)
                    {
                        return true;
                    }
                }
            }

            filesize = 0;
            return false;
        }

        /// <summary>
        /// For example, "65534" is valid and "65535" is not, because the comparison is exclusive.
        /// </summary>
        private bool IsNrOfFilesValid(object value)
        {
            if (value == null)
            {
                return false;
            }

            if (int.TryParse(value.ToString(), out var nrOfFiles))
            {
                if (nrOfFiles < MaxNrOfFiles)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The same null-cell behaviour as GetFileSizeValue applies here.
        /// </summary>
        private bool GetNrOfFilesValue(DataGridViewRow row, out int nrOfFiles)
        {
            if (int.TryParse(row.Cells[ColumnNrOfFiles].Value.ToString(), out nrOfFiles))
            {
                if (nrOfFiles < MaxNrOfFiles)
                {
                    return true;
                }
            }

            nrOfFiles = 0;
            return false;
        }

        /// <summary>
        /// Needs at least six fields. The timestamp fields after index 5 are never read back.
        /// </summary>
        private bool GetNrOfFilesKey(string[] columnData, out int nrOfFiles)
        {
            if (columnData.Length > 5)
            {
                if (int.TryParse(columnData[ColumnNrOfFiles], out nrOfFiles))
                {
                    if (nrOfFiles < MaxNrOfFiles)
                    {
                        return true;
                    }
                }
            }

            nrOfFiles = 0;
            return false;
        }

        /// <summary>
        /// Fills a new row with the first entry of each list and zero for both numbers. An empty
        /// list makes First() throw.
        /// </summary>
        private void DgvRecorder_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            e.Row.Cells[ColumnType].Value = this.typeColumnPairList.First().Key;
            e.Row.Cells[ColumnCanController].Value = this.canControllerColumnPairList.First().Key;
            e.Row.Cells[ColumnBaudrate].Value = this.baudrateColumnPairList.First().Key;
            e.Row.Cells[ColumnStartCondition].Value = this.startConditionColumnPairList.First().Key;
            e.Row.Cells[ColumnFilesize].Value = 0;
            e.Row.Cells[ColumnNrOfFiles].Value = 0;
        }

        /// <summary>
        /// Replaces the grid contents with the rows of a file read from the device. Returns false
        /// and shows an error after the first bad field. The grid is cleared before reading, so a
        /// failure partway leaves the rows already read, including the row just added with only
        /// some cells set.
        /// </summary>
        private bool LoadConfig(string file)
        {
            var isSuccessfull = true;

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    //clear rows of datagridview
                    this.dgvRecorder.Rows.Clear();

                    var rowCount = 0;
                    // Peek returns -1 at end of stream, which ends the loop.
                    while (reader.Peek() > 0)
                    {
                        var fileLine = reader.ReadLine();

                        if (rowCount >= 2 || !fileLine.Equals(EmptyHeaderLine))
                        {
                            var rowIndex = this.dgvRecorder.Rows.Add();
                            var config = this.dgvRecorder.Rows[rowIndex];
                            // Keeps empty fields, so the field positions match the column
                            // constants. The trailing ";" written by SaveConfig adds one empty
                            // last field.
                            var columnData = fileLine.Split(new string[]{ ";" }, StringSplitOptions.None);

                            //Type
                            if (GetTypeKey(columnData, out var type))
                            {
                                // The cell receives the display name, not the code, because the
                                // combo columns list display names.
                                config.Cells[ColumnType].Value = type;
                            }
                            else
                            {
                                throw new Exception("Invalid Type value in line" + rowCount);
                            }

                            //CAN Controller
                            if (GetCanControllerKey(columnData, out var canController))
                            {
                                config.Cells[ColumnCanController].Value = canController;
                            }
                            else
                            {
                                throw new Exception("Invalid CAN Controller value in line" + rowCount);
                            }

                            //Baudrate
                            if (GetBaudrateKey(columnData, out var baudrate))
                            {
                                config.Cells[ColumnBaudrate].Value = baudrate;
                            }
                            else
                            {
                                throw new Exception("Invalid Baudrate value in line" + rowCount);
                            }

                            //Start Condition
                            if (GetStartConditionKey(columnData, out var startCondition))
                            {
                                config.Cells[ColumnStartCondition].Value = startCondition;
                            }
                            else
                            {
                                throw new Exception("Invalid Start Condition value in line" + rowCount);
                            }

                            //Filesize
                            if (GetFileSizeKey(columnData, out var filesize))
                            {
                                // Numbers are stored as strings. The validity checks use ToString,
                                // so this matches the int defaults.
                                config.Cells[ColumnFilesize].Value = filesize.ToString();
                            }
                            else
                            {
                                throw new Exception("Invalid Filesize value in line" + rowCount);
                            }

                            //No of Files
                            if (GetNrOfFilesKey(columnData, out var nrOfFiles))
                            {
                                config.Cells[ColumnNrOfFiles].Value = nrOfFiles.ToString();
                            }
                            else
                            {
                                throw new Exception("Invalid no of files value in line" + rowCount);
                            }
                        }

                        // Counts every line read, including skipped header lines, so the line
                        // number in the messages is the zero-based line in the file.
                        rowCount++;
                    }
                }
            }
            catch (Exception e)
            {
                this.SetErrorMessage("Error while uploading file: " + e.Message);
                isSuccessfull = false;
            }

            return isSuccessfull;
        }

        /// <summary>
        /// Writes the grid to a local file in the device format: two marker lines, then one line
        /// per row. Any exception, including a null numeric cell, is caught, shown as an error and
        /// reported as false.
        /// </summary>
        private bool SaveConfig(string file)
        {
            var isSuccessfull = true;

            try
            {
                using (StreamWriter stream = new StreamWriter(file))
                {
                    // The two marker lines are the header that LoadConfig and ValidateErrorFile
                    // skip.
                    var line = EmptyHeaderLine;
                    stream.WriteLine(line);
                    stream.WriteLine(line);

                    // A row with Config, the first controller, Switch, filesize 1000 and 10 files
                    // starts "C;0;" then the Bps string, then ";1;1000;10;", followed by the
                    // timestamp fields.
                    foreach (DataGridViewRow row in this.dgvRecorder.Rows)
                    {
                        var fileLine = string.Empty;

                        //Type
                        if (this.GetTypeValue(row, out var type))
                        {
                            fileLine += type + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid Type value in line" + row.Index);
                        }

                        //CAN Controller
                        if (this.GetCanControllerValue(row, out var canController))
                        {
                            fileLine += canController + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid CAN Controller value in line" + row.Index);
                        }

                        //Baudrate
                        if (this.GetBaudrateValue(row, out var baudrate))
                        {
                            fileLine += baudrate + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid Baudrate value in line" + row.Index);
                        }

                        //Start Condition
                        if (this.GetStartConditionValue(row, out var startCondition))
                        {
                            fileLine += startCondition + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid Start Condition value in line" + row.Index);
                        }

                        //Filesize
                        if (this.GetFileSizeValue(row, out var filesize))
                        {
                            fileLine += filesize + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid Filesize value in line" + row.Index);
                        }

                        //No of Files
                        if (this.GetNrOfFilesValue(row, out var nrOfFiles))
                        {
                            fileLine += nrOfFiles + ";";
                        }
                        else
                        {
                            throw new Exception("Invalid no of files value in line" + row.Index);
                        }

                        // The current local time is appended to every row as five more fields,
                        // each followed by ";". Values are not zero-padded, so month 3 is written
                        // as "3".
                        var dateTimeNow = DateTime.Now;

                        fileLine += dateTimeNow.Year.ToString() + ";";
                        fileLine += dateTimeNow.Month.ToString() + ";";
                        fileLine += dateTimeNow.Day.ToString() + ";";
                        fileLine += dateTimeNow.Hour.ToString() + ";";
                        fileLine += dateTimeNow.Minute.ToString() + ";";

                        // Every line ends with a separator, which gives a final empty field when
                        // the line is split again.
                        stream.WriteLine(fileLine);
                    }
                }
            }
            catch (Exception e)
            {
                this.SetErrorMessage("Error while creating download file: " + e.Message);
                isSuccessfull = false;
            }

            return isSuccessfull;
        }

        /// <summary>
        /// Returns true only when the file holds nothing but marker lines in its first two
        /// positions. An empty file or two marker lines gives true. Any third line, or a first or
        /// second line that is not the marker, gives false. Read errors are shown and give false.
        /// </summary>
        private bool ValidateErrorFile(string file)
        {
            var isSuccessfull = true;

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    var rowCount = 0;
                    while (reader.Peek() > 0)
                    {
                        var fileLine = reader.ReadLine();

                        // Same skip rule as LoadConfig. Here, any line that would be treated as
                        // data means the device reported errors.
                        if (rowCount >= 2 || !fileLine.Equals(EmptyHeaderLine))
                        {
                            isSuccessfull = false;
                        }

                        rowCount++;
                    }
                }
            }
            catch (Exception e)
            {
                this.SetErrorMessage("Error while validating file: " + e.Message);
                isSuccessfull = false;
            }

            return isSuccessfull;
        }

        /// <summary>
        /// Each Start method follows the same order: it checks that nothing is running, disables
        /// the controls, sets the command and only then feeds the start action. The handler
        /// therefore sees the new command, and a failure can reset it.
        /// </summary>
        private void StartDeleteFileCommand()
        {
            if (this.CurrentCommand == RecorderFormCommand.None)
            {
                this.ToggleControls(false);
                this.CurrentCommand = RecorderFormCommand.Delete;
                this.HandleCommands(RecorderFormAction.StartDeleteFile);
            }
        }

        private void StartDownloadFileCommand()
        {
            if (this.CurrentCommand == RecorderFormCommand.None)
            {
                this.ToggleControls(false);
                // A download begins at its first step, deleting the old config on the device.
                // HandleDownloadCommand advances CurrentCommand through the later steps.
                this.CurrentCommand = RecorderFormCommand.Download_Delete_Config;
                this.HandleCommands(RecorderFormAction.StartDownloadFile);
            }
        }

        /// <summary>
        /// Called from OnHandleCreated when the form opens.
        /// </summary>
        private void StartFileExistsCommand()
        {
            if (this.CurrentCommand == RecorderFormCommand.None)
            {
                this.ToggleControls(false);
                this.CurrentCommand = RecorderFormCommand.FileExist;
                this.HandleCommands(RecorderFormAction.StartFileExists);
            }
        }

        private void StartUploadFileCommand()
        {
            if (this.CurrentCommand == RecorderFormCommand.None)
            {
                this.ToggleControls(false);
                this.CurrentCommand = RecorderFormCommand.Upload;
                this.HandleCommands(RecorderFormAction.StartUploadFile);
            }
        }

        private void StartValidateFileCommand()
        {
            if (this.CurrentCommand == RecorderFormCommand.None)
            {
                this.ToggleControls(false);
                this.CurrentCommand = RecorderFormCommand.Validate;
                this.HandleCommands(RecorderFormAction.StartValidateFile);
            }
        }

        /// <summary>
        /// Overload for actions that carry no message. The handlers receive an empty string as the
        /// error text.
        /// </summary>
        private void HandleCommands(RecorderFormAction action_in)
        {
            this.HandleCommands(action_in, string.Empty);
        }

        /// <summary>
        /// Routes an action to the handler of the running command. When a handler reports that the
        /// command is finished, this method re-enables the toolbar and grid and resets
        /// CurrentCommand to None, which lets the next Start method run.
        /// </summary>
        private void HandleCommands(RecorderFormAction action_in, string errorMessage)
        {
            var commandFinished = false;

            switch (this.CurrentCommand)
            {
                case RecorderFormCommand.Delete:
                    commandFinished = this.HandleDeleteCommand(action_in, errorMessage);
                    break;
                case RecorderFormCommand.FileExist:
                    commandFinished = this.HandleFileExistsCommand(action_in);
                    break;
                case RecorderFormCommand.Upload:
                    commandFinished = this.HandleUploadCommand(action_in, errorMessage);
                    break;
                // All download steps share one handler, which switches on CurrentCommand itself.
                case RecorderFormCommand.Download_Delete_Config:
                case RecorderFormCommand.Download_Delete_Error:
                case RecorderFormCommand.Download_File:
                case RecorderFormCommand.Download_Reset:
                case RecorderFormCommand.Download_Error:
                    commandFinished = this.HandleDownloadCommand(action_in, errorMessage);
                    break;
                case RecorderFormCommand.Validate:
                    commandFinished = this.HandleValidateCommand(action_in, errorMessage);
                    break;
                // Idle: late events, such as a packet timeout, are dropped without touching the
                // controls.
                case RecorderFormCommand.None:
                    break;
                default:
                    this.SetErrorMessage("Unknown command: " + this.CurrentCommand.ToString());
                    commandFinished = true;
                    break;
            }

            if (commandFinished)
            {
                this.ToggleControls(true);
                this.CurrentCommand = RecorderFormCommand.None;
            }
        }

        /// <summary>
        /// A start that throws ends the command at once. Otherwise the command stays running until
        /// the tools report DeleteFinished, Error or Timeout.
        /// </summary>
        private bool HandleDeleteCommand(RecorderFormAction action_in, string errorMessage)
        {
            var commandFinished = false;

            switch (action_in)
            {
                case RecorderFormAction.StartDeleteFile:
                    this.SetInfoMessage("Deleting configuration file started.");
                    try
                    {
                        this.tools.StartDeleteFile(this.DestFilePathRecorderConfig);
                    }
                    catch (Exception e)
                    {
                        this.SetErrorMessage("Error while deleting file: " + e.Message);
                        commandFinished = true;
                    }
                    break;
                // After a successful delete there is nothing to upload, delete or validate, so
                // those three buttons are turned off.
                case RecorderFormAction.DeleteFinished:
                    this.buttonDeleteConfiguration.Enabled = false;
                    this.buttonUploadConfiguration.Enabled = false;
                    this.buttonValidateConfiguration.Enabled = false;
                    this.SetWarningMessage("No recorder configuration on device");
                    commandFinished = true;
                    break;
                case RecorderFormAction.Error:
                    this.SetErrorMessage("Error while deleting file: " + errorMessage);
                    commandFinished = true;
                    break;
                case RecorderFormAction.Timeout:
                    this.SetErrorMessage("Timeout while deleting file.");
                    commandFinished = true;
                    break;
                default:
                    this.SetErrorMessage("Unknown action while deleting file: " + action_in.ToString());
                    commandFinished = true;
                    break;
            }

            return commandFinished;
        }

        /// <summary>
        /// Queries the size of the device config file only to learn whether the file exists.
        /// Success enables Delete and Upload, while Timeout or Error is taken to mean there is no
        /// configuration.
        /// </summary>
        private bool HandleFileExistsCommand(RecorderFormAction action_in)
        {
            var commandFinished = false;

            switch (action_in)
            {
                // The buttons are disabled before the query, so they stay off if the query cannot
                // even start.
                case RecorderFormAction.StartFileExists:
                    try
                    {
                        this.buttonDeleteConfiguration.Enabled = false;
                        this.buttonUploadConfiguration.Enabled = false;
                        this.buttonValidateConfiguration.Enabled = false;

                        this.tools.StartGetFileSize(this.DestFilePathRecorderConfig);
                    }
                    catch
                    {
                        // An exception from starting the query is reported as a missing
                        // connection, without its message.
                        this.SetWarningMessage("No connection to device");
                        commandFinished = true;
                    }

                    break;
                case RecorderFormAction.FilesizeRead:
                    this.buttonDeleteConfiguration.Enabled = true;
                    this.buttonUploadConfiguration.Enabled = true;
                    // Validate stays off here. The device connect handler and DeviceConnected are
                    // the only shown paths that turn it on.
                    this.buttonValidateConfiguration.Enabled = false;
                    commandFinished = true;
                    break;
                case RecorderFormAction.Timeout:
                case RecorderFormAction.Error:
                    this.buttonDeleteConfiguration.Enabled = false;
                    this.buttonUploadConfiguration.Enabled = false;
                    this.buttonValidateConfiguration.Enabled = false;
                    this.SetWarningMessage("No recorder configuration on device");
                    commandFinished = true;
                    break;
                default:
                    this.SetErrorMessage("Unknown action while reading file size: " + action_in.ToString());
                    commandFinished = true;
                    break;
            }

            return commandFinished;
        }

        /// <summary>
        /// Reads the device config into the temp directory and then loads it into the grid.
        /// </summary>
        private bool HandleUploadCommand(RecorderFormAction action_in, string errorMessage)
        {
            var commandFinished = false;

            switch (action_in)
            {
                case RecorderFormAction.StartUploadFile:
                    this.SetInfoMessage("Uploading file started.");
                    try
                    {
                        // The destination is the temp directory. With the same file name, the file
                        // is expected at LocalFilePathRecorderConfig when FileRead arrives.
                        this.tools.StartReadFileToDestination(this.DestFilePathRecorderConfig, Path.GetTempPath());
                    }
                    catch (Exception e)
                    {
                        this.SetWarningMessage("Error while uploading file: " + e.Message);
                        commandFinished = true;
                    }
                    break;
                case RecorderFormAction.FileRead:
                    // On failure LoadConfig has already shown its own error, so only success needs
                    // a message here. The command ends in both cases.
                    if (this.LoadConfig(this.LocalFilePathRecorderConfig))
                    {
                        this.SetInfoMessage("File was uploaded successfully.");
                    }
                    commandFinished = true;
                    break;
                case RecorderFormAction.Error:
                    this.SetErrorMessage("Error while uploading file: " + errorMessage);
                    commandFinished = true;
                    break;
                case RecorderFormAction.Timeout:
                    this.SetErrorMessage("Timeout while uploading file.");
                    commandFinished = true;
                    break;
                default:
                    this.SetErrorMessage("Unknown action while uploading file: " + action_in.ToString());
                    commandFinished = true;
                    break;
            }

            return commandFinished;
        }

        /// <summary>
        /// Download chain: save the grid locally, delete the device config, delete the device error
        /// file, then write the local file to the device directory. The delete steps move on after
        /// DeleteFinished, Error or Timeout alike, so a delete that fails, for example because the
        /// file is missing, does not stop the chain.
        /// </summary>
        private bool HandleDownloadCommand(RecorderFormAction action_in, string errorMessage)
        {
            var commandFinished = false;

            switch (this.CurrentCommand)
            {
                case RecorderFormCommand.Download_Delete_Config:
                    switch (action_in)
                    {
                        case RecorderFormAction.StartDownloadFile:
                            try
                            {
                                // Nothing is deleted on the device unless the grid was saved
                                // locally first. A save failure has already shown its message.
                                if (this.SaveConfig(this.LocalFilePathRecorderConfig))
                                {
                                    this.SetInfoMessage("Deleting configuration file started.");
                                    this.tools.StartDeleteFile(this.DestFilePathRecorderConfig);
                                }
                                else
                                {
                                    //error while saving config file locally
                                    commandFinished = true;
                                }
                            }
                            catch (Exception e)
                            {
                                this.SetErrorMessage("Error while deleting config file: " + e.Message);
                                commandFinished = true;
                            }
                            break;
                        // Still in Download_Delete_Config. Any outcome of the config delete moves
                        // on to deleting the error file.
                        case RecorderFormAction.Timeout:
                        case RecorderFormAction.Error:
                        case RecorderFormAction.DeleteFinished:
                            //delete error file next
                            this.SetInfoMessage("Deleting error file started.");
                            try
                            {
                                this.tools.StartDeleteFile(this.DestFilePathRecorderError);                            
                                // The state moves on only after the delete has been started; a
                                // synchronous throw from StartDeleteFile ends the command with an error.
                                this.CurrentCommand = RecorderFormCommand.Download_Delete_Error;
                            }
                            catch (Exception e)
                            {
                                this.SetErrorMessage("Error while deleting error file: " + e.Message);
                                commandFinished = true;
                            }
                            break;
                        default:
                            this.SetErrorMessage("Unknown action while deleting config file: " + action_in.ToString());
                            commandFinished = true;
                            break;
                    }
                    break;
                // Any outcome of the error-file delete moves on to writing the file.
                case RecorderFormCommand.Download_Delete_Error:
                    if (action_in == RecorderFormAction.Timeout ||
                        action_in == RecorderFormAction.Error ||
                        action_in == RecorderFormAction.DeleteFinished)
                    {
                        this.SetInfoMessage("Downloading file started.");
                        try
                        {
                            // Switched before the write starts, so every event from the write is
                            // handled by the Download_File branch below.
                            this.CurrentCommand = RecorderFormCommand.Download_File;
                            this.tools.StartWriteFileFromSource(this.LocalFilePathRecorderConfig, DestDirRecorderConfig, false, false, true);
                        }
                        catch (Exception e)
                        {
                            this.SetErrorMessage("Error while downloading file file: " + e.Message);
                            commandFinished = true;
                        }
                    }
                    else
                    {
                        this.SetErrorMessage("Unknown action while deleting error file: " + action_in.ToString());
                        commandFinished = true;
                    }
                    break;
                // The last step. Any result ends the command.
                case RecorderFormCommand.Download_File:

                    switch (action_in)
                    {
                        case RecorderFormAction.FileWritten:
                            this.buttonDeleteConfiguration.Enabled = true;
                            this.buttonUploadConfiguration.Enabled = true;
                            // Validate stays off after writing, although the message asks for
                            // validation.
                            this.buttonValidateConfiguration.Enabled = false;
                            this.SetWarningMessage("File was downloaded successfully, " +
                                "please restart device and execute validation " +
                                "with validation button.");
                            commandFinished = true;
                            break;
                        case RecorderFormAction.Error:
                            this.SetErrorMessage("Error while downloading file: " + errorMessage);
                            commandFinished = true;
                            break;
                        case RecorderFormAction.Timeout:
                            this.SetErrorMessage("Timeout while downloading file.");
                            commandFinished = true;
                            break;
                        default:
                            this.SetErrorMessage("Unknown action while downloading file: " + action_in.ToString());
                            commandFinished = true;
                            break;
                    }
                    break;
            }

            return commandFinished;
        }

        /// <summary>
        /// Reads the device's error file into the temp directory and passes it to
        /// ValidateErrorFile. Only that file's content decides the result.
        /// </summary>
        private bool HandleValidateCommand(RecorderFormAction action_in, string errorMessage)
        {
            var commandFinished = false;

            switch (action_in)
            {
                case RecorderFormAction.StartValidateFile:
                    this.SetInfoMessage("Validating Recorder Configuration on device started.");
                    try
                    {
                        // The error file is expected to arrive at LocalFilePathRecorderError,
                        // because the temp directory and file name match.
                        this.tools.StartReadFileToDestination(
                            this.DestFilePathRecorderError, Path.GetTempPath());
                    }
                    catch (Exception e)
                    {
                        this.SetErrorMessage("Error while validating Recorder Configuration: " + e.Message);
                        commandFinished = true;
                    }
                    break;
                case RecorderFormAction.FileRead:
                    if (this.ValidateErrorFile(this.LocalFilePathRecorderError))
                    {
                        this.SetInfoMessage("Recorder Configuration was validated successfully from device.");
                    }
                    else
                    {
                        this.SetErrorMessage("Recorder Configuration was not validated from device.");
                    }
                    commandFinished = true;
                    break;
                case RecorderFormAction.Error:
                    this.SetErrorMessage("Error while validating Recorder Configuration: " + errorMessage);
                    commandFinished = true;
                    break;
                case RecorderFormAction.Timeout:
                    this.SetErrorMessage("Timeout while validating Recorder Configuration.");
                    commandFinished = true;
                    break;
                default:
                    this.SetErrorMessage("Unknown action while validating Recorder Configuration: " + action_in.ToString());
                    commandFinished = true;
                    break;
            }

            return commandFinished;
        }

        /// <summary>
        /// Runs for every painted cell. It turns Download off first and turns it back on only when
        /// the cell is valid, every cell of the grid is valid and the device is connected.
        /// </summary>
        private void DgvOperations_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            this.buttonDownloadConfiguration.Enabled = false;

            // Each combo column restores the template colour captured in the constructor when a
            // cell that was red becomes valid. The two numeric columns restore plain white
            // instead.
            switch (e.ColumnIndex)
            {
                case ColumnType:
                    if (!this.IsTypeValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    // Only a cell still showing red is reset. Other cells keep whatever style the
                    // grid gives them.
                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = this.originalComboBoxBackColor;
                        e.FormattingApplied = true;
                    }
                    break;
                case ColumnCanController:
                    if (!this.IsCanControllerValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = this.originalComboBoxBackColor;
                        e.FormattingApplied = true;
                    }
                    break;
                case ColumnBaudrate:
                    if (!this.IsBaudrateValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = this.originalComboBoxBackColor;
                        e.FormattingApplied = true;
                    }
                    break;
                case ColumnStartCondition:
                    if (!this.IsStartConditionValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = this.originalComboBoxBackColor;
                        e.FormattingApplied = true;
                    }
                    break;
                case ColumnFilesize:
                    if (!this.IsFileSizeValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = Color.White;
                        e.FormattingApplied = true;
                    }
                    break;
                case ColumnNrOfFiles:
                    if (!this.IsNrOfFilesValid(e.Value))
                    {
                        e.CellStyle.BackColor = Color.Red;
                        e.FormattingApplied = true;
                        return;
                    }

                    if (e.CellStyle.BackColor == Color.Red)
                    {
                        e.CellStyle.BackColor = Color.White;
                        e.FormattingApplied = true;
                    }
                    break;
                // Any column index outside 0 to 5 is painted red and leaves Download disabled.
                default:
                    e.CellStyle.BackColor = Color.Red;
                    e.FormattingApplied = true;
                    return;
            }

            // The whole grid is checked, not just this cell, so one bad cell anywhere keeps
            // Download off after any valid cell is painted.
            this.buttonDownloadConfiguration.Enabled = this.deviceConnected && this.IsGridValid();
        }

        /// <summary>
        /// Applies the same six checks as the cell formatting to every row. An empty grid has no
        /// invalid row and counts as valid.
        /// </summary>
        private bool IsGridValid()
        {
            foreach (DataGridViewRow row in this.dgvRecorder.Rows)
            {
                if (!this.IsTypeValid(row.Cells[ColumnType].Value) ||
                    !this.IsCanControllerValid(row.Cells[ColumnCanController].Value) ||
                    !this.IsBaudrateValid(row.Cells[ColumnBaudrate].Value) ||
                    !this.IsStartConditionValid(row.Cells[ColumnStartCondition].Value) ||
                    !this.IsFileSizeValid(row.Cells[ColumnFilesize].Value) ||
                    !this.IsNrOfFilesValid(row.Cells[ColumnNrOfFiles].Value))
                {
                    return false;
                }
            }

            return true;
        }

        private void DgvRecorder_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Sets the same text and red colour that SetErrorMessage would set, but directly.
            this.toolStripStatusLabel.Text = "error in line " + e.RowIndex + " / column " + e.ColumnIndex;
            this.toolStripStatusLabel.BackColor = Color.Red;
        }

        /// <summary>
        /// The toolbar buttons only request a command. Their Start methods do nothing while another
        /// command runs.
        /// </summary>
        private void ButtonUploadConfiguration_Click(object sender, EventArgs e)
        {
            this.StartUploadFileCommand();
        }

        private void ButtonDownloadConfiguration_Click(object sender, EventArgs e)
        {
            this.StartDownloadFileCommand();
        }

        private void ButtonDeleteConfiguration_Click(object sender, EventArgs e)
        {
            this.StartDeleteFileCommand();
        }

        private void ButtonValidateConfiguration_Click(object sender, EventArgs e)
        {
            this.StartValidateFileCommand();
        }

        /// <summary>
        /// The tools handlers carry no data into the state machine. Only Tools_Error passes its
        /// message on.
        /// </summary>
        private void Tools_FileWritten(object sender, FileEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.FileWritten);
        }

        private void Tools_DeleteFinished(object sender, FileEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.DeleteFinished);
        }

        private void Tools_Error(object sender, Tools.ErrorEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.Error, e.Message);
        }

        private void Tools_FileReadToDestination(object sender, FileEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.FileRead);
        }

        private void Tools_Timeout(object sender, TimeoutEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.Timeout);
        }

        private void Tools_FilesizeRead(object sender, FileEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.FilesizeRead);
        }

        /// <summary>
        /// A packet timeout counts as a Timeout for whichever command is running. While idle it is
        /// ignored.
        /// </summary>
        private void Communicator_PacketTimedout(object sender, ValbeVanPacketEventArgs e)
        {
            this.HandleCommands(RecorderFormAction.Timeout);
        }

        private void Communicator_PacketReceived(object sender, ValbeVanPacketEventArgs e)
        {
            // Only a StartupFirmwarePacket received while CurrentCommand is Download_Reset is
            // forwarded, as DeviceRestarted. All other packets are ignored here.
            if (this.CurrentCommand == RecorderFormCommand.Download_Reset && e.Packet is StartupFirmwarePacket)
            {
                this.HandleCommands(RecorderFormAction.DeviceRestarted);
            }
        }

        /// <summary>
        /// Only the gateway currently selected on the interface counts. Events for other serial
        /// numbers change nothing.
        /// </summary>
        private void ValbeVanInterface_DeviceDisconnected(object sender, DeviceConnectedStateChanged e)
        {
            // Turns off all four buttons and clears deviceConnected, so cell formatting cannot
            // re-enable Download.
            if (this.valbevanInterface.SelectedGateway.SerialNo == e.HwSerialNo)
            {
                this.deviceConnected = false;
                this.SetWarningMessage("Device disconnected!");
                this.buttonDownloadConfiguration.Enabled = false;
                this.buttonDeleteConfiguration.Enabled = false;
                this.buttonUploadConfiguration.Enabled = false;
                this.buttonValidateConfiguration.Enabled = false;
            }
        }

        /// <summary>
        /// Re-enables all four buttons, including Validate, without checking whether a
        /// configuration exists on the device.
        /// </summary>
        private void ValbeVanInterface_DeviceConnected(object sender, DeviceConnectedStateChanged e)
        {
            if (this.valbevanInterface.SelectedGateway.SerialNo == e.HwSerialNo)
            {
                this.deviceConnected = true;
                this.SetInfoMessage("Device connected!");
                this.buttonDownloadConfiguration.Enabled = true;
                this.buttonDeleteConfiguration.Enabled = true;
                this.buttonUploadConfiguration.Enabled = true;
                this.buttonValidateConfiguration.Enabled = true;
            }
        }

        /// <summary>
        /// Closing runs OnClosed, which unsubscribes all handlers and deletes the local temp config
        /// file.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
