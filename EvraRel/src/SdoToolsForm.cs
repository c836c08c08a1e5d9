/*
 * Lets the user build a list of file transfers in a grid, push communication settings to the
 * device and start up to four SDO transfers at once, logging each step newest-first. The grid is
 * bound to the fileActions list, which is filled by hand or by LoadConfig from XML and written
 * back by SaveConfig. The Write button hands master node, timeout, retries and inhibit time to the
 * wrapper, and only a successful master-node step enables Start. Start validates the rows and
 * passes the valid ones to the wrapper, whose progress, finish and abort events find the matching
 * row by node, index and subindex and update its Progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Xml.Linq;

using QuanoTia;
using ValbeVanCommunication;

namespace EvraRel
{
    /// <summary>
    /// This form can perform file-transfer-operations via SDO
    /// </summary>
    public partial class SdoToolsForm : Form
    {
        #region local Variables
        /// <summary>
        /// Taken from tbMasterNode after InitializeComponent; the timer in
        /// buttonSetParameters_Click restores all four parameter boxes to this colour.
        /// </summary>
        private readonly Color originalBackColor;
        /// <summary>
        /// Grid rows map index-for-index onto this list through the BindingSource, which
        /// DgvOperations_CellFormatting relies on when it reads fileActions[e.RowIndex].
        /// </summary>
        private readonly BindingList<FileAction> fileActions = new BindingList<FileAction>();
        /// <summary>
        /// Built by whichever public constructor runs and disposed in Dispose.
        /// </summary>
        private readonly CommunicationWrapper wrapper;
        /// <summary>
        /// Stays 0 until the Write button parses the master-node box; Start rejects any action
        /// whose TargetNode equals it.
        /// </summary>
        private byte currentMasterNode;
        #endregion

        #region construction and destruction
        /// <summary>
        /// Empty constructor for visual studio
        /// </summary>
        private SdoToolsForm()
        {
            // Both public constructors chain here, so controls, grid binding and colours are set
            // up before the wrapper exists.
            InitializeComponent();

            originalBackColor = tbMasterNode.BackColor;
            // Start stays disabled until buttonSetParameters_Click sets the master node
            // successfully.
            buttonStart.Enabled = false;

            // Only the designer's columns are shown; each binds to a FileAction property through
            // its DataPropertyName.
            dgvOperations.AutoGenerateColumns = false;
            // The handler is empty, but having one stops the grid from showing its default error
            // dialog for bad cell values.
            dgvOperations.DataError += dgvOperations_DataError;

            ((DataGridViewComboBoxColumn)(dgvOperations.Columns["Channel"])).Items.AddRange(Enum.GetNames(typeof(SdoChannelEnum)));
            ((DataGridViewComboBoxColumn)(dgvOperations.Columns["Action"])).Items.AddRange(Enum.GetNames(typeof(FileAction.FileActionEnum)));
            ((DataGridViewComboBoxColumn)(dgvOperations.Columns["Controller"])).Items.AddRange(Enum.GetNames(typeof(CanControllerInfoEnum)));

            // The combo columns were just filled with enum names, so the string properties
            // ControllerName, ChannelName and ActionName they bind to find matching items.
            var bindingSource = new BindingSource(fileActions, null);
            dgvOperations.DataSource = bindingSource;
            // Colours cells to flag rows that are incomplete or not yet usable.
            dgvOperations.CellFormatting += DgvOperations_CellFormatting;
        }

        /// <summary>
        /// Create this form using a Communicator-Object
        /// </summary>
        /// <param name="communicator">The communicator-Object to use</param>
        /// <param name="controlCommunicator">The communicator for the controlChannel</param>
        public SdoToolsForm(Communicator communicator, ControlChannelCommunicator controlCommunicator) : this()
        {
            // All four handlers update the grid and the log; Initialize runs only after the
            // wrapper is ready because it queries the device through it.
            wrapper = new CommunicationWrapper(communicator, controlCommunicator);
            wrapper.DownloadRunning += wrapper_DownloadRunning;
            wrapper.UploadRunning += wrapper_UploadRunning;
            wrapper.Finished += wrapper_SdoSendFinished;
            wrapper.Aborted += wrapper_Aborted;

            Initialize();
        }

        /// <summary>
        /// Create this form using a GatewayInfo-Object
        /// </summary>
        /// <param name="gateway">The gateway-Object to use</param>
        internal SdoToolsForm(GatewayInfo gateway) : this()
        {
            // Same wiring as the other public constructor, but the wrapper is built from the
            // gateway's server and port.
            wrapper = new CommunicationWrapper(gateway.Server, (int)gateway.Port);
            wrapper.DownloadRunning += wrapper_DownloadRunning;
            wrapper.UploadRunning += wrapper_UploadRunning;
            wrapper.Finished += wrapper_SdoSendFinished;
            wrapper.Aborted += wrapper_Aborted;

            Initialize();
        }

        /// <summary>
        /// Enables the MMC and USB buttons by asking the device what is present. Below protocol
        /// version 2 the Write button, Start and the grid are disabled. Any exception is only
        /// logged, so buttons the queries never reached keep their designer state.
        /// </summary>
        private void Initialize()
        {
            try
            {
                buttonEnableMmc.Enabled = wrapper.IsMmcPresent();
                buttonEnableUsb.Enabled = wrapper.IsUsbPresent();

                if (Constants.CurrentProtocolVersion < 2)
                {
                    AddLog("USB to CAN Converter protocolVersion: " + Constants.CurrentProtocolVersion.ToString(CultureInfo.CurrentCulture) + ". " +
                        "Update Firmware for SDO-Transfer functionality.");
                    buttonSetParameters.Enabled = false;
                    buttonStart.Enabled = false;
                    dgvOperations.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        /// <summary>
        /// Called when form is closed
        /// </summary>
        /// <param name="e">Event-Information</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // The wrapper is released only on an explicit dispose, not from a finalizer pass.
            if (disposing && (wrapper != null))
            {
                wrapper.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region devenv.net generated Methods
        private void dgvOperations_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Column numbers follow the designer's AddRange order: 0 Controller, 1 Channel, 4
        /// Directory, 5 File, 6 Node, 7 Index, 8 SubIndex. With no controller the row is grey and
        /// column 0 orange; else with no channel it is grey and column 1 orange; otherwise empty
        /// text or a value below 1 turns that cell red. Example: controller set, channel None gives
        /// a grey row with an orange SDO Channel cell.
        /// </summary>
        private void DgvOperations_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The grid's blank new row has index fileActions.Count and has no item behind it.
            if (fileActions.Count <= e.RowIndex)
                return;
            var a = fileActions[e.RowIndex];
            if (a.Controller == CanControllerInfoEnum.None)
            {
                e.CellStyle.BackColor = Color.Gray;
                if (e.ColumnIndex == 0)
                    e.CellStyle.BackColor = Color.Orange;
                e.FormattingApplied = true;
            }
            else if (a.Channel == SdoChannelEnum.None)
            {
                e.CellStyle.BackColor = Color.Gray;
                if (e.ColumnIndex == 1)
                    e.CellStyle.BackColor = Color.Orange;
                e.FormattingApplied = true;
            }
            else
            {
                // Reordering the designer columns would move these checks to other cells.
                switch (e.ColumnIndex)
                {
                    case 4:
                        if (String.IsNullOrEmpty(a.Directory))
                        {
                            e.CellStyle.BackColor = Color.Red;
                            e.FormattingApplied = true;
                        }
                        break;
                    case 5:
                        if (String.IsNullOrEmpty(a.File))
                        {
                            e.CellStyle.BackColor = Color.Red;
                            e.FormattingApplied = true;
                        }
                        break;
                    case 6:
                        // Same threshold as the Start checks: 0 or negative counts as missing.
                        if (a.TargetNode < 1)
                        {
                            e.CellStyle.BackColor = Color.Red;
                            e.FormattingApplied = true;
                        }
                        break;
                    case 7:
                        if (a.TargetIndex < 1)
                        {
                            e.CellStyle.BackColor = Color.Red;
                            e.FormattingApplied = true;
                        }
                        break;
                    case 8:
                        if (a.TargetSubIndex < 1)
                        {
                            e.CellStyle.BackColor = Color.Red;
                            e.FormattingApplied = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the first row whose node, index and subindex match the reported action; if
        /// several rows share that triple only the first gets the progress.
        /// </summary>
        private void wrapper_UploadRunning(object sender, FileActionEventArgs e)
        {
            var action = fileActions.FirstOrDefault(f => f.TargetNode == e.Action.TargetNode && f.TargetIndex == e.Action.TargetIndex && f.TargetSubIndex == e.Action.TargetSubIndex);
            if (action != null)
            {
                action.Progress = e.Action.Progress;
                dgvOperations.Invalidate();
            }
            // Logged even when no row matches.
            AddLog(e.Action.File + " " + e.Action.Progress);
        }

        private void wrapper_DownloadRunning(object sender, FileActionEventArgs e)
        {
            var action = fileActions.FirstOrDefault(f => f.TargetNode == e.Action.TargetNode && f.TargetIndex == e.Action.TargetIndex && f.TargetSubIndex == e.Action.TargetSubIndex);
            if (action != null)
            {
                action.Progress = e.Action.Progress;
                dgvOperations.Invalidate();
            }
            AddLog(e.Action.File + " " + e.Action.Progress);
        }

        /// <summary>
        /// Sets the row to 100 whatever progress the event carries.
        /// </summary>
        private void wrapper_SdoSendFinished(object sender, FileActionEventArgs e)
        {
            var action = fileActions.FirstOrDefault(f => f.TargetNode == e.Action.TargetNode && f.TargetIndex == e.Action.TargetIndex && f.TargetSubIndex == e.Action.TargetSubIndex);
            if (action != null)
            {
                action.Progress = 100;
                dgvOperations.Invalidate();
            }
            AddLog("Finished SDO send for " + e.Action.Directory + e.Action.File);
        }

        /// <summary>
        /// Only logs; the row keeps its last progress value.
        /// </summary>
        private void wrapper_Aborted(object sender, FileActionAbortedEventArgs e)
        {
            AddLog("Aborted SDO send for " + e.Action.Directory + e.Action.File + ": " + e.Status + " " + e.SdoError);
        }

        /// <summary>
        /// Prepends, so the newest entry is on top; the whole text is rebuilt on every call.
        /// </summary>
        private void AddLog(string text)
        {
            tbLog.Text = text + "\r\n" + tbLog.Text;
        }

        /// <summary>
        /// Clears the list first, even for an empty path, so a failure partway through leaves only
        /// the rows read before it. A missing or malformed Properties, Files, enum or number
        /// attribute throws out to buttonLoadConfiguration_Click. IsBlockTransfer defaults to false
        /// when absent.
        /// </summary>
        private void LoadConfig(string file)
        {
            fileActions.Clear();
            if (!String.IsNullOrEmpty(file))
            {
                var doc = XElement.Load(file);
                var properties = doc.Element("Properties");
                // Casting a missing attribute to string gives null, which leaves the box empty.
                tbMasterNode.Text = (string)properties.Attribute("MasterNode");
                tbTimeout.Text = (string)properties.Attribute("Timeout");
                tbRetries.Text = (string)properties.Attribute("Retries");
                tbInhibitTime.Text = (string)properties.Attribute("InhibitTime");
                foreach (var file1 in doc.Element("Files").Elements())
                {
                    var action = new FileAction((string)file1.Attribute("Directory"), (string)file1.Attribute("File"),       
                                                (FileAction.FileActionEnum)Enum.Parse(typeof(FileAction.FileActionEnum), (string)file1.Attribute("ActionName")),       
                                                (CanControllerInfoEnum)Enum.Parse(typeof(CanControllerInfoEnum), (string)file1.Attribute("ControllerName")),
                                                (SdoChannelEnum)Enum.Parse(typeof(SdoChannelEnum), (string)file1.Attribute("ChannelName")), 
                                                int.Parse((string)file1.Attribute("TargetNode")), int.Parse((string)file1.Attribute("TargetIndex")), 
                                                int.Parse((string)file1.Attribute("TargetSubIndex")),
                                                file1.Attribute("IsBlockTransfer") != null ? bool.Parse((string)file1.Attribute("IsBlockTransfer")) : false);

                    try
                    {
                        // A flag is true only when the text equals bool.TrueString exactly;
                        // SaveConfig writes bool.ToString(), so saved files read back unchanged,
                        // while a missing attribute gives false.
                        action.TargetNodeShowHex = (string)file1.Attribute("TargetNodeShowHex") == bool.TrueString;
                        action.TargetIndexShowHex = (string)file1.Attribute("TargetIndexShowHex") == bool.TrueString;
                        action.TargetSubIndexShowHex = (string)file1.Attribute("TargetSubIndexShowHex") == bool.TrueString;
                    }
                    catch { }
                    // Mono's grid moves onto its new row when the empty list gets its first item,
                    // before that item's row exists, and adds a further item there (out of range);
                    // so the new row is taken away while an item is added.
                    dgvOperations.AllowUserToAddRows = false;
                    fileActions.Add(action);
                    dgvOperations.AllowUserToAddRows = true;
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file; the XML is written as UTF-16 with the
        /// element and attribute names LoadConfig reads. Progress is not saved.
        /// </summary>
        private void SaveConfig(string file)
        {
            using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                using (var xmlTextWriter = new XmlTextWriter(stream, Encoding.Unicode))
                {
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteStartElement("Configuration");

                    xmlTextWriter.WriteStartElement("Properties");
                    xmlTextWriter.WriteAttributeString("MasterNode", tbMasterNode.Text);
                    xmlTextWriter.WriteAttributeString("Timeout", tbTimeout.Text);
                    xmlTextWriter.WriteAttributeString("Retries", tbRetries.Text);
                    xmlTextWriter.WriteAttributeString("InhibitTime", tbInhibitTime.Text);
                    xmlTextWriter.WriteEndElement();

                    xmlTextWriter.WriteStartElement("Files");
                    foreach (var action in fileActions)
                    {
                        xmlTextWriter.WriteStartElement("File");
                        xmlTextWriter.WriteAttributeString("Directory", action.Directory);
                        xmlTextWriter.WriteAttributeString("File", action.File);
                        xmlTextWriter.WriteAttributeString("ActionName", action.ActionName);
                        xmlTextWriter.WriteAttributeString("ControllerName", action.ControllerName);
                        xmlTextWriter.WriteAttributeString("ChannelName", action.ChannelName);
                        // Numbers are written in decimal whatever the ShowHex flags say, so
                        // LoadConfig's int.Parse reads them back.
                        xmlTextWriter.WriteAttributeString("TargetNode", action.TargetNode.ToString());
                        xmlTextWriter.WriteAttributeString("TargetNodeShowHex", action.TargetNodeShowHex.ToString());
                        xmlTextWriter.WriteAttributeString("TargetIndex", action.TargetIndex.ToString());
                        xmlTextWriter.WriteAttributeString("TargetIndexShowHex", action.TargetIndexShowHex.ToString());
                        xmlTextWriter.WriteAttributeString("TargetSubIndex", action.TargetSubIndex.ToString());
                        xmlTextWriter.WriteAttributeString("TargetSubIndexShowHex", action.TargetSubIndexShowHex.ToString());
                        xmlTextWriter.WriteAttributeString("IsBlockTransfer", action.IsBlockTransfer.ToString());
                        xmlTextWriter.WriteEndElement();
                    }
                    xmlTextWriter.WriteEndElement();
                    xmlTextWriter.WriteEndElement();
                }
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs four steps in order: master node, timeout, retries, inhibit time. A value the
        /// wrapper rejects returns early and skips the later steps, while a parse exception only
        /// marks that box red and moves on. The finally block runs on every path, including early
        /// returns.
        /// </summary>
        private void buttonSetParameters_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Read as hex without a 0x prefix: "1A" gives 26. The int is then cut to a
                    // byte, so "1FF" (511) becomes 255.
                    currentMasterNode = (byte)int.Parse(tbMasterNode.Text, NumberStyles.AllowHexSpecifier);
                    if (!wrapper.SetMasterNodeAddress(currentMasterNode))
                    {
                        tbMasterNode.BackColor = Color.Red;
                        AddLog("error setting master node address " + currentMasterNode);
                        return;
                    }
                    else
                    {
                        AddLog("set master node address " + currentMasterNode);
                        // The only place Start is enabled.
                        buttonStart.Enabled = true;
                        tbMasterNode.BackColor = Color.LightGreen;
                    }
                }
                catch (Exception ex)
                {
                    tbMasterNode.BackColor = Color.Red;
                    AddLog(ex.Message);
                }

                try
                {
                    // Decimal milliseconds; the designer default is 1200.
                    int timeout = int.Parse(tbTimeout.Text);
                    if (!wrapper.SetTimeout(timeout))
                    {
                        tbTimeout.BackColor = Color.Red;
                        AddLog("error setting timeout " + timeout);
                        return;
                    }
                    else
                    {
                        AddLog("set timeout " + timeout);
                        tbTimeout.BackColor = Color.LightGreen;
                    }
                }
                catch (Exception ex)
                {
                    tbTimeout.BackColor = Color.Red;
                    AddLog(ex.Message);
                }

                try
                {
                    // byte.Parse allows 0 to 255; "300" throws OverflowException, which the catch
                    // below logs.
                    byte retries = byte.Parse(tbRetries.Text);
                    if (!wrapper.SetRetries(retries))
                    {
                        tbRetries.BackColor = Color.Red;
                        AddLog("error setting retries " + retries);
                        return;
                    }
                    else
                    {
                        AddLog("set retries " + retries);
                        tbRetries.BackColor = Color.LightGreen;
                    }
                }
                catch (Exception ex)
                {
                    tbRetries.BackColor = Color.Red;
                    AddLog(ex.Message);
                }

                try
                {
                    // Last step, so a rejected value is logged without returning.
                    byte inhibitTime = byte.Parse(tbInhibitTime.Text);
                    if (!wrapper.SetInhibitTime(inhibitTime))
                    {
                        tbInhibitTime.BackColor = Color.Red;
                        AddLog("error setting inhibit-time " + inhibitTime);
                    }
                    else
                    {
                        AddLog("set inhibit time " + inhibitTime);
                        tbInhibitTime.BackColor = Color.LightGreen;
                    }
                }
                catch (Exception ex)
                {
                    tbInhibitTime.BackColor = Color.Red;
                    AddLog(ex.Message);
                }
            }
            finally
            {
                // Restores the colours after 2 seconds on a pool thread; BeginInvoke moves the
                // change back to the UI thread, and the IsDisposed check skips it once the form is
                // gone.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    Thread.Sleep(2000);
                    if (IsDisposed)
                        return;
                    BeginInvoke(new Action(() =>
                    {
                        tbMasterNode.BackColor = originalBackColor;
                        tbTimeout.BackColor = originalBackColor;
                        tbRetries.BackColor = originalBackColor;
                        tbInhibitTime.BackColor = originalBackColor;
                    }));
                });
            }
        }

        private void buttonEnableMmc_Click(object sender, EventArgs e)
        {
            // Checks presence again rather than trusting the enabled state set in Initialize.
            if (wrapper.IsMmcPresent())
            {
                if (wrapper.ToggleMmc(true, false))
                {
                    AddLog("Enabling MMC successful");
                    AddLog("To return to CAN-mode, please eject storage device");
                }
                else
                {
                    AddLog("Enabling MMC not successful");
                }
            }
            else
            {
                AddLog("no MMC present");
            }
        }

        private void buttonEnableUsb_Click(object sender, EventArgs e)
        {
            if (wrapper.IsUsbPresent())
            {
                // The result only chooses the log wording.
                bool complete = wrapper.ToggleUsb(true, false);
                AddLog("Enabling USB " + (complete ? string.Empty : "not ") + "successful");
            }
            else
            {
                AddLog("no USB present");
            }
        }

        /// <summary>
        /// Shows an open dialog filtered to *.lst.xml. SerializationException gets a file-format
        /// message; any other failure from LoadConfig, such as bad XML or an unparsable number,
        /// gets the general one.
        /// </summary>
        private void buttonLoadConfiguration_Click(object sender, EventArgs e)
        {
            using (var openFileDialog1 = new OpenFileDialog())
            {
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Filter = "SysaTix SDO-Transfer Files (.lst.xml)|*.lst.xml|All Files (*.*)|*.*";
                openFileDialog1.FilterIndex = 1;

                try
                {
                    // The file is checked again after the dialog, in case it vanished meanwhile.
                    if (openFileDialog1.ShowDialog() == DialogResult.OK && System.IO.File.Exists(openFileDialog1.FileName))
                        LoadConfig(openFileDialog1.FileName);
                }
                catch (SerializationException ex)
                {
                    MessageBox.Show("Error in file format: " + ex.Message, "Error loading file",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message, "Error loading file",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void buttonSaveConfiguration_Click(object sender, EventArgs e)
        {
            // Any error from SaveConfig, such as an unwritable path, is shown in a message box.
            using (var saveFileDialog1 = new SaveFileDialog())
            {
                saveFileDialog1.Filter = "SysaTix SDO-Transfer Files (.lst.xml)|*.lst.xml|All Files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;

                try
                {
                    if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        SaveConfig(saveFileDialog1.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: " + ex.Message, "Error loading file",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Only rows with both a controller and a channel take part; the others are silently
        /// ignored. The checks run in order and the first failure is logged and nothing starts.
        /// Example: two rows on the same channel log "Each action has to be done on its own
        /// Channel".
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            var actions =
                fileActions.Where(f => f.Channel != SdoChannelEnum.None && f.Controller != CanControllerInfoEnum.None).ToList();
            if (actions.Count() == 0)
                AddLog("There has to be at least 1 valid action");
            else if (actions.Count > 4)
                AddLog("There can be at max 4 actions");
            else if (actions.Select(a => a.Channel).Distinct().Count() != actions.Count)
                AddLog("Each action has to be done on its own Channel");
            else if (actions.Count(a => String.IsNullOrEmpty(a.Directory)) > 0 || actions.Count(a => String.IsNullOrEmpty(a.File)) > 0)
                AddLog("Each action has to have directory and file");
            else if (actions.Count(a => a.TargetNode == currentMasterNode) > 0)
                AddLog("An action tried to communicate to the master node");
            else if (actions.Select(a => a.TargetNode.ToString() + a.TargetIndex.ToString() + a.TargetSubIndex.ToString()).Distinct().Count() != actions.Count())
                AddLog("Only one communication per SDO-channel is allowed");
            else if (actions.Count(a => a.TargetNode < 1) > 0)
                AddLog("An action has no target node");
            else if (actions.Count(a => a.TargetIndex < 1) > 0)
                AddLog("An action has no target index");
            else if (actions.Count(a => a.TargetSubIndex < 1) > 0)
                AddLog("An action has no target subindex");
            else
            {
                foreach (var action in actions)
                    AddLog("Starting SDO send for " + action.Directory + action.File);
                // Progress and results come back through the wrapper events wired in the
                // constructors.
                wrapper.StartSdoTransfer(actions);
            }
        }
        #endregion
    }
}
