/*
 * Loads a firmware image, checks its header against the device described by a startup reply, and
 * sends the image to the device as a series of packets. The Communicator raises PacketReceived and
 * PacketTimedout, and the receive handler drives the update steps: start request, AckStart, one
 * chunk per matching acknowledge, then AckDone, AckAbort or Error, with control changes queued
 * through BeginInvoke. ReadFile sets filePresent, a startup reply sets hardwarePresent, and
 * ToggleUpdateButton combines both with the hardware ID match and updateStatus to enable Update.
 * One timer aborts a stalled transfer; the other re-queries the device after the transfer so the
 * new version can be checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace EvraRel
{
    using ValbeVanCommunication;

    using QuanoTia;

    using Tools;

    internal partial class FirmwareUpdateForm : Form
    {
        /// <summary>
        /// Usual path: Idle, UpdateStarted when the start packet is sent, UpdateRunning on
        /// AckStart, DownloadFinished on AckDone, then Idle once the device's next startup reply
        /// has been checked; AbortRequested is set by AbortUpdate until AckAbort returns it to
        /// Idle.
        /// </summary>
        private enum UpdateStatusEnum
        {
            /// <summary>
            /// Nothing to do
            /// </summary>
            Idle,

            /// <summary>
            /// Update command sent
            /// </summary>
            UpdateStarted,

            /// <summary>
            /// Downloading firmware
            /// </summary>
            UpdateRunning,

            /// <summary>
            /// Aborting received
            /// </summary>
            AbortRequested,

            /// <summary>
            /// Download finished successfully
            /// </summary>
            DownloadFinished,
        }

        /// <summary>
        /// Chosen in ReadFile from the address word at file offset 0x08, compared against the three
        /// address constants below.
        /// </summary>
        private enum FirmwareTypeEnum
        {
            Unknown,
            System,
            Application,
            Bootloader,
        }

        /// <summary>
        /// The three start addresses are lower bounds tested from highest to lowest, so each type
        /// covers the range from its own start up to the next higher start.
        /// </summary>
        private const uint AddressSystemStart = 0x1A000000;

        private const uint AddressApplicationStart = 0x1A040000;

        private const uint AddressBootloaderStart = 0x1B000000;

        private const int timeoutForFirmwareUpdatePackets = 5000;

        /// <summary>
        /// Created and connected in the constructor; its two events are detached and it is disposed
        /// in Dispose.
        /// </summary>
        private Communicator communicator;

        /// <summary>
        /// Stamped into each outgoing packet header by SendPacket; a byte, so after 255 the
        /// post-increment wraps to 0.
        /// </summary>
        private byte packetCounter = 1;

        /// <summary>
        /// Volatile because it is written in the packet handler and read by ToggleUpdateButton.
        /// </summary>
        private volatile bool hardwarePresent;

        /// <summary>
        /// Replaced in UpdateFirmware with the chunks built from the file; SendFirmwareChunk
        /// dequeues one per acknowledge.
        /// </summary>
        private Queue<FirmwareUpdatePacket> dataPackets = new Queue<FirmwareUpdatePacket>();

        /// <summary>
        /// True only after ReadFile has found a known firmware type and a length field equal to the
        /// file size.
        /// </summary>
        private volatile bool filePresent;

        /// <summary>
        /// Captured from a text box right after InitializeComponent so highlighted boxes can be
        /// reset to the default colour.
        /// </summary>
        private Color originalTextboxBackground;

        private volatile UpdateStatusEnum updateStatus;

        private FirmwareTypeEnum firmwareFileType;

        /// <summary>
        /// Kept so an incoming acknowledge can be matched to this chunk by header counter before
        /// the next chunk goes out.
        /// </summary>
        private FirmwareUpdatePacket lastChunkSent;

        /// <summary>
        /// Saved because the Close button shows the Cancel text during a transfer and must be
        /// restored afterwards.
        /// </summary>
        private string originalCloseButtonText;

        /// <summary>
        /// Read from the file header in ReadFile and sent as control data of the start packet.
        /// </summary>
        private uint firmwareLength;

        internal FirmwareUpdateForm(GatewayInfo gateway)
        {
            InitializeComponent();

            // Must run after InitializeComponent, since it reads the colour the designer gave the
            // control.
            this.originalTextboxBackground = this.textFileHwID.BackColor;

            this.Text = RM.GetString("firmwareUpdateFormTitle");
            this.buttonUpdate.Text = RM.GetString("buttonUpdate");

            // Stays disabled until ToggleUpdateButton finds both a matching device and a valid
            // file.
            this.buttonUpdate.Enabled = false;

            this.originalCloseButtonText = this.closeButton.Text;

            Random rnd = new Random((int)DateTime.Now.Ticks);
            // The constructor argument is drawn from 50300 to 50399, since Next(100) returns 0 to
            // 99.
            this.communicator = new Communicator(50300 + rnd.Next(100));
            // Handlers are attached before Init and Connect, so they are in place when the startup
            // request below is sent.
            this.communicator.PacketReceived += this.communicator_PacketReceived;
            this.communicator.PacketTimedout += this.communicator_PacketTimedout;
            this.communicator.Init();
            this.communicator.Connect(gateway.Server, (int)gateway.Port);

            // Queries the device right away; the reply fills the Hardware group and sets
            // hardwarePresent.
            this.SendStartupRequest();
        }

        private void selectFirmwareButton_Click(object sender, EventArgs e)
        {
            // Clears the file boxes before the dialog opens, so they stay blank if the user
            // cancels.
            ClearFileTexts();

            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = RM.GetString("mb.title.openFirmwareFile");
                dlg.ValidateNames = true;
                dlg.Multiselect = false;
                dlg.Filter = RM.GetString("mb.filter.openFirmwareFile");
                dlg.FilterIndex = 0;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.tbFirmware.Text = dlg.FileName;
                    // ReadFile re-checks the file and, in its finally block, refreshes the Update
                    // button.
                    ReadFile();
                }
            }
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // Uses the path shown in the text box, which ReadFile has already checked.
            UpdateFirmware(this.tbFirmware.Text);
        }

        private void ClearHardwareTexts()
        {
            this.textHardwareSerial.Text = string.Empty;
            this.textHardwareID.Text = string.Empty;
            this.textHardwareVersion.Text = string.Empty;
            this.textHardwareSystemVersion.Text = string.Empty;
            this.textHardwareFwApplicationVersion.Text = string.Empty;
            this.textHardwareFwBootVersion.Text = string.Empty;

            // Only the three version boxes are reset here; the hardware ID colour is set by
            // ToggleUpdateButton.
            this.textHardwareSystemVersion.BackColor = this.originalTextboxBackground;
            this.textHardwareFwApplicationVersion.BackColor = this.originalTextboxBackground;
            this.textHardwareFwBootVersion.BackColor = this.originalTextboxBackground;
        }

        private void ClearFileTexts()
        {
            // Resets the version caption, which ReadFile renames after the detected firmware type.
            this.labelFileVersion.Text = RM.GetString("labelVersion");
            this.textFileHwID.Text = string.Empty;
            this.textFileHwVariant.Text = string.Empty;
            this.textFileVersion.Text = string.Empty;
            this.textFileBuildVersion.Text = string.Empty;
            // Clears the green or red result colour left on the file version by a previous update.
            this.textFileVersion.BackColor = this.originalTextboxBackground;
        }

        private void buttonFindAdapter_Click(object sender, EventArgs e)
        {
            this.FindAdapter();
        }

        private void FindAdapter()
        {
            // The hardware ID box is emptied before ToggleUpdateButton runs, so whenever a file is
            // loaded its ID no longer matches and Update is disabled, even though hardwarePresent
            // is cleared only afterwards.
            this.ClearHardwareTexts();
            this.ToggleUpdateButton();
            this.hardwarePresent = false;

            // The device's answer refills the boxes; after an update this reply drives the version
            // check.
            this.SendStartupRequest();
        }

        private void SendStartupRequest()
        {
            StartupRequest startupGetRequest = new StartupRequest();
            this.communicator.Send(startupGetRequest);

            // Re-enabled when a startup reply arrives or a packet times out, so only one query is
            // outstanding through the button.
            this.buttonFindAdapter.Enabled = false;
        }

        private void ReadFile()
        {
            try
            {
                // Every file-derived state is reset first, so any early return or exception leaves
                // the file marked as not usable.
                this.filePresent = false;

                this.firmwareLength = 0;

                this.firmwareFileType = FirmwareTypeEnum.Unknown;

                this.ClearFileTexts();

                using (FileStream fs = File.Open(this.tbFirmware.Text, FileMode.Open, FileAccess.Read))
                {
                    // Anything under 1024 bytes is rejected before the header reads at 0x08 and
                    // 0x300.
                    if (fs.Length < 1024)
                    {
                        this.SetErrorMessage(RM.GetString("messageFileTooSmall"));
                        return;
                    }

                    fs.Seek(0x08, SeekOrigin.Begin);

                    var btmp = new byte[sizeof(uint)];

                    fs.Read(btmp, 0, sizeof(uint));

                    // Example: a word of 0x1A040100 is below 0x1B000000 but at least 0x1A040000,
                    // so the file is treated as Application firmware.
                    var address = EndianHelpers.GetUInt32LittleEndian(btmp, 0);

                    if (address >= AddressBootloaderStart)
                    {
                        this.firmwareFileType = FirmwareTypeEnum.Bootloader;
                        // The file's version caption copies the matching hardware caption, so the
                        // user sees which device version it will replace.
                        this.labelFileVersion.Text = this.labelHardwareBootloaderVersion.Text;
                    }
                    else if (address >= AddressApplicationStart)
                    {
                        this.firmwareFileType = FirmwareTypeEnum.Application;
                        this.labelFileVersion.Text = this.labelHardwareApplicationVersion.Text;
                    }
                    else if (address >= AddressSystemStart)
                    {
                        this.firmwareFileType = FirmwareTypeEnum.System;
                        this.labelFileVersion.Text = this.labelHardwareSystemVersion.Text;
                    }
                    else
                    {
                        // No return here: the header fields are still shown, and the check further
                        // down keeps filePresent false.
                        this.SetErrorMessage(RM.GetString("messageUnknownFirmwareType"));
                    }

                    // A 256-byte block starting at 0x300 holds the fields below; the offsets are
                    // relative to that block, so the length field is at file offset 0x308.
                    fs.Seek(0x300, SeekOrigin.Begin);
                    btmp = new byte[256];

                    fs.Read(btmp, 0, 256);

                    this.firmwareLength = EndianHelpers.GetUInt32LittleEndian(btmp, 0x08);
                    ushort hwId = EndianHelpers.GetUInt16LittleEndian(btmp, 0x0C);
                    ushort hwVar = EndianHelpers.GetUInt16LittleEndian(btmp, 0x0E);
                    ushort fwVersion = EndianHelpers.GetUInt16LittleEndian(btmp, 0x10);

                    // Reads at most 46 bytes from block offset 0x12 and stops early at the first
                    // 0xFF byte; 0x12 plus 46 stays within the 256-byte block.
                    var textBuilder = new StringBuilder(46);
                    int i = 0;
                    while (i < 46)
                    {
                        if (btmp[0x12 + i] == 255)
                        {
                            break;
                        }

                        textBuilder.Append((char)btmp[0x12 + i++]);
                    }

                    // Formatted the same way as the hardware ID from the startup reply, because
                    // ToggleUpdateButton matches the two as strings.
                    this.textFileHwID.Text = "0x" + hwId.ToString("X");
                    this.textFileHwVariant.Text = hwVar.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    this.textFileVersion.Text = fwVersion.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    this.textFileBuildVersion.Text = textBuilder.ToString();

                    // The header's length must equal the real file size; a mismatch replaces any
                    // earlier error message.
                    if (this.firmwareLength != fs.Length)
                    {
                        this.SetErrorMessage(RM.GetString("messageFileSizeInvalid"));
                        return;
                    }

                    if (this.firmwareFileType == FirmwareTypeEnum.Unknown)
                    {
                        return;
                    }

                    // Reached only for a known type with a matching length.
                    this.filePresent = true;
                }
            }
            catch (Exception exception)
            {
                this.SetErrorMessage(exception.Message);
            }
            finally
            {
                // Runs on every path, including the early returns and the catch, so the button
                // always reflects the new file state.
                this.ToggleUpdateButton();
            }
        }

        private void ToggleUpdateButton()
        {
            // Two empty boxes count as a match and keep the normal colour; any other difference
            // turns both IDs red.
            this.textHardwareID.BackColor = (this.textHardwareID.Text == this.textFileHwID.Text) ? this.originalTextboxBackground : Color.Red;
            this.textFileHwID.BackColor = (this.textHardwareID.Text == this.textFileHwID.Text) ? this.originalTextboxBackground : Color.Red;

            // Update is enabled only when device and file are both present, the IDs match, and no
            // transfer is starting or running; AbortRequested does not block it.
            this.buttonUpdate.Enabled = this.hardwarePresent && this.filePresent
                                        && (this.textHardwareID.Text == this.textFileHwID.Text)
                                        && (this.updateStatus != UpdateStatusEnum.UpdateStarted)
                                        && (this.updateStatus != UpdateStatusEnum.UpdateRunning);
        }

        public void UpdateFirmware(string pathToFile)
        {
            // Both guards return without a message or state change.
            if (!File.Exists(pathToFile))
            {
                // nothing to update
                return;
            }

            if (this.communicator == null)
            {
                return;
            }

            // The chunks come from the file at the given path, while the start packet below uses
            // the length ReadFile stored.
            this.dataPackets = FirmwareUpdatePacket.CreateUpdatePackets(pathToFile);
            if (this.dataPackets.Count == 0)
            {
                // With no chunks nothing is sent and updateStatus stays unchanged.
                this.progressUpgrade.Enabled = false;
                return;
            }

            // One step per chunk plus one final step for the version check. Example: 3 chunks give
            // a maximum of 4; three sends reach 3, and the check after restart reaches 4.
            this.progressUpgrade.Maximum = this.dataPackets.Count + 1;
            this.progressUpgrade.Value = 0;

            FirmwareUpdateControlPacket startPacket = new FirmwareUpdateControlPacket();
            startPacket.Control = FirmwareUpdateControlPacket.ControlEnum.Start;
            startPacket._ControlData = this.firmwareLength;

            // Set before sending so ToggleUpdateButton disables Update and the Close button turns
            // into Cancel.
            this.updateStatus = UpdateStatusEnum.UpdateStarted;

            this.SendPacket(startPacket);

            this.ToggleUpdateButton();

            this.closeButton.Text = RM.GetString("buttonCancel");

            // If AckStart does not arrive within the designer interval of 10000 ms, the tick
            // handler aborts.
            this.timerCheckTimeout.Start();
        }

        /// <summary>
        /// Sends next firmware data chunk to hardware
        /// </summary>
        /// <returns>false if no data chunk is left</returns>
        public bool SendFirmwareChunk()
        {
            // When the queue is empty nothing is sent and the timeout timer keeps running until
            // AckDone stops it or it fires.
            if ((this.dataPackets == null) || (dataPackets.Count == 0))
            {
                return false;
            }

            // The dequeued chunk is stored before sending, so the acknowledge handler can compare
            // its counter.
            this.lastChunkSent = this.dataPackets.Dequeue();
            this.SendPacket(this.lastChunkSent);

            // Queued through BeginInvoke so the progress bar changes on the form's thread.
            this.BeginInvoke(new IncrementProgressBarDelegate(this.IncrementProgressBar));

            // Stop followed by Start restarts the full interval, so the timeout measures the gap
            // between chunks, not the whole transfer.
            this.timerCheckTimeout.Stop();
            this.timerCheckTimeout.Start();

            return true;
        }

        private void SendPacket(ValbeVanPacket packet)
        {
            // The counter is written into the header just before sending; the acknowledge handler
            // matches on this value.
            packet.Header.Counter = this.packetCounter++;
            this.communicator.Send(packet);
        }

        private void communicator_PacketReceived(object sender, ValbeVanPacketEventArgs e)
        {
            // The type checks below are separate ifs, so a packet is tested against each one in
            // turn; only a matching acknowledge returns early.
            if (e.Packet is AcknowledgePacket)
            {
                if (this.updateStatus == UpdateStatusEnum.UpdateRunning)
                {
                    // Last chunk acknowledged, send next chunk of firmware data
                    if ((this.lastChunkSent != null) && ((this.lastChunkSent.Header.Counter == e.Packet.Header.Counter)))
                    {
                        this.SendFirmwareChunk();
                        return;
                    }
                }
            }

            // A startup reply may answer either the Find Adapter query or the re-query after a
            // finished transfer.
            if (e.Packet is StartupFirmwarePacket startupPacket)
            {
                this.BeginInvoke(new Action(
                    () =>
                        {
                            this.textHardwareID.Text = "0x" + startupPacket.HwId.ToString("X");

                            this.textHardwareVersion.Text = startupPacket.HwVariant.ToString();

                            this.textHardwareSystemVersion.Text = startupPacket.FwVersionSystem.ToString();

                            this.textHardwareFwApplicationVersion.Text = startupPacket.FwVersionApplication.ToString();

                            this.textHardwareFwBootVersion.Text = startupPacket.FwVersionBootLoader.ToString();

                            // A serial of uint.MaxValue is shown as invalid instead of as
                            // FFFFFFFF.
                            this.textHardwareSerial.Text = startupPacket.SerialNo == uint.MaxValue
                                                              ? "<invalid>"
                                                              : startupPacket.SerialNo.ToString("X");

                            this.buttonFindAdapter.Enabled = true;

                            this.ToggleUpdateButton();

                            // Only after AckDone: the device has sent its startup reply and its
                            // reported version is now compared with the file's.
                            if (this.updateStatus == UpdateStatusEnum.DownloadFinished)
                            {
                                // overwrite colors in case of success
                                var success = false;
                                // An Unknown file type leaves success false, so the result is
                                // reported as an error.
                                switch (this.firmwareFileType)
                                {
                                    case FirmwareTypeEnum.System:
                                        success = this.textHardwareSystemVersion.Text == this.textFileVersion.Text;
                                        this.textHardwareSystemVersion.BackColor = success
                                                                                    ? Color.LightGreen
                                                                                    : Color.Red;
                                        break;
                                    case FirmwareTypeEnum.Application:
                                        success = this.textHardwareFwApplicationVersion.Text
                                                  == this.textFileVersion.Text;
                                        this.textHardwareFwApplicationVersion.BackColor = success
                                                                                               ? Color.LightGreen
                                                                                               : Color.Red;
                                        break;
                                    case FirmwareTypeEnum.Bootloader:
                                        success = this.textHardwareFwBootVersion.Text == this.textFileVersion.Text;
                                        this.textHardwareFwBootVersion.BackColor = success
                                                                                       ? Color.LightGreen
                                                                                       : Color.Red;
                                        break;
                                }

                                if (success)
                                {
                                    this.SetInfoMessage(RM.GetString("messageUpdateFinished"));
                                    this.textFileVersion.BackColor = Color.LightGreen;
                                }
                                else
                                {
                                    this.SetErrorMessage(RM.GetString("messageUpdateFinishedCheckVersion"));
                                    this.textFileVersion.BackColor = Color.Red;
                                }

                                // Fills the final step that UpdateFirmware reserved in the
                                // progress maximum.
                                this.IncrementProgressBar();

                                this.updateStatus = UpdateStatusEnum.Idle;
                            }
                        }));

                // Set right after the UI work is queued, not inside it.
                this.hardwarePresent = true;
            }

            if (e.Packet is FirmwareUpdateControlPacket packet)
            {
                if (packet.Control == FirmwareUpdateControlPacket.ControlEnum.AckStart)
                {
                    // The device has accepted the start request; from here each matching
                    // acknowledge sends the next chunk.
                    this.updateStatus = UpdateStatusEnum.UpdateRunning;

                    this.BeginInvoke(new EnableProgressbarDelegate(this.EnableProgressbar), true);
                    this.BeginInvoke(new SetMessageDelegate(this.SetInfoMessage), RM.GetString("messageUpdatingFirmware"));

                    // Sends the first chunk; later ones are sent from the acknowledge branch
                    // above.
                    this.SendFirmwareChunk();
                }

                if (packet.Control == FirmwareUpdateControlPacket.ControlEnum.AckDone)
                {
                    // After this, the startup reply triggered by the restart timer performs the
                    // version check.
                    this.updateStatus = UpdateStatusEnum.DownloadFinished;

                    this.BeginInvoke(new SetMessageDelegate(this.SetInfoMessage), RM.GetString("messageDownloadFinished"));
                    this.BeginInvoke(new EnableProgressbarDelegate(this.EnableProgressbar), false);

                    this.timerCheckTimeout.Stop();
                    // After 10000 ms the tick handler calls FindAdapter, which asks the device for
                    // its versions again.
                    this.timerFirmwareRestart.Start();

                    this.BeginInvoke(new Action(
                        () =>
                        {
                            this.closeButton.Text = this.originalCloseButtonText;
                        }));
                }

                if (packet.Control == FirmwareUpdateControlPacket.ControlEnum.AckAbort)
                {
                    this.updateStatus = UpdateStatusEnum.Idle;

                    this.BeginInvoke(new SetMessageDelegate(this.SetInfoMessage), RM.GetString("messageUpdateAborted"));
                    this.BeginInvoke(new EnableProgressbarDelegate(this.EnableProgressbar), false);

                    this.timerCheckTimeout.Stop();
                    // The device is also re-queried after an abort, so the Hardware group shows
                    // its current state.
                    this.timerFirmwareRestart.Start();

                    this.BeginInvoke(new Action(
                        () =>
                        {
                            this.closeButton.Text = this.originalCloseButtonText;
                        }));
                }

                if (packet.Control == FirmwareUpdateControlPacket.ControlEnum.Error)
                {
                    this.updateStatus = UpdateStatusEnum.Idle;

                    // The packet's control data is shown as the error text, and no re-query
                    // follows.
                    this.BeginInvoke(new SetMessageDelegate(this.SetErrorMessage), packet.ControlData.ToString());
                    this.BeginInvoke(new EnableProgressbarDelegate(this.EnableProgressbar), false);

                    this.timerCheckTimeout.Stop();
                    this.BeginInvoke(new Action(
                        () =>
                        {
                            this.closeButton.Text = this.originalCloseButtonText;
                        }));
                }
            }
        }

        private delegate void EnableProgressbarDelegate(bool enable);

        /// <summary>
        /// Re-enables Find Adapter and refreshes Update so a lost reply does not leave the buttons
        /// stuck.
        /// </summary>
        private void communicator_PacketTimedout(object sender, ValbeVanPacketEventArgs e)
        {
            this.ToggleUpdateButton();
            this.buttonFindAdapter.Enabled = true;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // During a transfer this button reads Cancel and aborts instead of closing the form.
            if ((this.updateStatus == UpdateStatusEnum.UpdateRunning) || (this.updateStatus == UpdateStatusEnum.UpdateStarted))
            {
                this.AbortUpdate();
            }
            else
            {
                this.Close();
            }
        }

        private void SetInfoMessage(string text)
        {
            this.labelMessage.ForeColor = Color.DarkGreen;
            this.labelMessage.Text = text;
        }

        private void SetErrorMessage(string text)
        {
            this.labelMessage.ForeColor = Color.Red;
            this.labelMessage.Text = text;
        }

        private delegate void SetMessageDelegate(string text);

        private void IncrementProgressBar()
        {
            // Raises ArgumentOutOfRangeException if Value is already at Maximum.
            this.progressUpgrade.Value++;
        }

        private delegate void IncrementProgressBarDelegate();

        private void EnableProgressbar(bool enable)
        {
            this.progressUpgrade.Enabled = enable;
        }

        /// <summary>
        /// Without setting the effect here, the drop is refused and DragDrop is never raised.
        /// </summary>
        private void FirmwareUpdateForm_DragEnter(object sender, DragEventArgs e)
        {
            // make sure they're actually dropping files (not text or anything else)
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // allow them to continue
                // (without this, the cursor stays a "no-drop" icon)
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void FirmwareUpdateForm_DragDrop(object sender, DragEventArgs e)
        {
            // The old path and file fields are cleared before the dropped file is read.
            this.tbFirmware.Text = string.Empty;

            this.ClearFileTexts();

            // transfer the filenames to a string array
            string[] s = (string[])e.Data.GetData(DataFormats.FileDrop);

            // make sure it's valid
            if (s.Count() > 0)
            {
                // load the first file into the file list
                this.tbFirmware.Text = s.First();
                // Only the first dropped file is used.
                this.ReadFile();
            }
        }

        /// <summary>
        /// Fires when the start packet or the latest chunk goes unanswered for the whole timer
        /// interval.
        /// </summary>
        private void timerCheckTimeout_Tick(object sender, EventArgs e)
        {
            this.SetErrorMessage(RM.GetString("messageTimeout"));

            this.closeButton.Text = this.originalCloseButtonText;
            this.timerCheckTimeout.Stop();

            // AbortUpdate sets the status straight to AbortRequested, which still allows
            // ToggleUpdateButton to enable Update.
            this.updateStatus = UpdateStatusEnum.Idle;
            this.AbortUpdate();
        }

        private void timerFirmwareRestart_Tick(object sender, EventArgs e)
        {
            // Stopped first so it fires only once per finished or aborted transfer.
            this.timerFirmwareRestart.Stop();
            this.FindAdapter();
        }

        /// <summary>
        /// Asks the device to stop; its AckAbort reply sets Idle and starts the re-query timer.
        /// </summary>
        private void AbortUpdate()
        {
            FirmwareUpdateControlPacket abortPacket =
                new FirmwareUpdateControlPacket { Control = FirmwareUpdateControlPacket.ControlEnum.Abort };
            this.SendPacket(abortPacket);

            this.updateStatus = UpdateStatusEnum.AbortRequested;

            this.ToggleUpdateButton();
        }
    }
}
