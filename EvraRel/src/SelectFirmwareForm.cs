/*
 * Lets the user pick a zipped firmware package, checks each entry's header, compares it with the
 * hardware that answers over the control channel, and starts the update. Replies arrive through
 * the communicator's PacketReceived event: gateway-info packets fill the device fields, and
 * update-state packets drive the three progress bars and the message label. The flags
 * hardwarePresent, filePresent, updateRunning and updateFinished are set by these paths, and
 * ToggleButtons combines them to enable the buttons. When the application part finishes, a pool
 * thread waits 20 seconds and asks for the adapter again, and the next info reply is checked
 * against the file's versions.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using SelveRel.Tools.EventHandling;

using ValbeVanCommunication;
using QuanoTia.ControlCommunication;
using System.IO;
using Ionic.Zip;
using QuanoTia;
using Tools;

namespace EvraRel
{
  public partial class SelectFirmwareForm : Form
  {
    /// <summary>
    /// Thresholds for the 32-bit word at offset 8 of each zip entry. ReadFile tests them from the
    /// highest down, so a value at or above a bound selects that type even if it also clears a
    /// lower bound.
    /// </summary>
    private const uint AddressSystemStart = 0x1A00_0000;
    private const uint AddressApplicationStart = 0x1A04_0000;
    private const uint AddressBootloaderStart = 0x1B00_0000;

    /// <summary>
    /// Firmware kind taken from that word. Unknown is only the starting value before the thresholds
    /// are tested.
    /// </summary>
    private enum FirmwareTypeEnum
    {
      Unknown = 0,
      System = 1,
      Application = 2,
      Bootloader = 3
    }

    private ValbeVanCommunication.ControlChannelCommunicator controlCommunicator;
    /// <summary>
    /// Saved before any coloring so that every red or green marking can be undone by restoring this
    /// value.
    /// </summary>
    private Color originalTextboxBackground;

    /// <summary>
    /// Cancelled in OnClosed so that a pending 20-second re-query returns without touching a closed
    /// form.
    /// </summary>
    private CancellationTokenSource cancellationToken = new CancellationTokenSource();

    /// <summary>
    /// Set when a gateway-info packet arrives and cleared at the start of each adapter search.
    /// </summary>
    private bool hardwarePresent;
    /// <summary>
    /// True only while the chosen zip opened and every entry read so far passed the size, type and
    /// hardware ID checks.
    /// </summary>
    private bool filePresent;
    /// <summary>
    /// Disables both the update button and the file button while an update runs. It is cleared when
    /// the application part finishes or a new search starts.
    /// </summary>
    private bool updateRunning;
    /// <summary>
    /// When set, the next gateway-info reply compares device and file versions and colors them.
    /// </summary>
    private bool updateFinished;

    /// <summary>
    /// Raised asynchronously with the zip path. The handler performs the actual transfer.
    /// </summary>
    public event EventHandler<StringEventArgs> UpdateFirmware;

    /// <summary>
    /// The PacketReceived subscription made here is removed again in Dispose, with a delegate for
    /// the same method.
    /// </summary>
    public SelectFirmwareForm(ValbeVanCommunication.ControlChannelCommunicator controlCommunicator)
    {
      InitializeComponent();
      this.controlCommunicator = controlCommunicator;
      this.controlCommunicator.PacketReceived += new EventHandler<QuanoTia.ControlCommunication.ControlPacketEventArgs>(controlCommunicator_PacketReceived);
      this.originalTextboxBackground = this.textHardwareID.BackColor;

      this.Text = RM.GetString("firmwareUpdateFormTitle");
      this.buttonUpdate.Text = RM.GetString("buttonUpdate");
      this.labelWarning.Text = RM.GetString("firmwareUpdateWarning");
    }

    /// <summary>
    /// The first search is started here rather than in the constructor because FindAdapter uses
    /// Invoke, which needs the window handle to exist.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      FindAdapter();
    }

    protected override void OnClosed(EventArgs e)
    {
      this.cancellationToken.Cancel();

      base.OnClosed(e);
    }

    /// <summary>
    /// Clearing both flags stops the reply to this manual search from being treated as the
    /// post-update check.
    /// </summary>
    private void buttonFindAdapter_Click(object sender, EventArgs e)
    {
      this.updateFinished = false;
      this.updateRunning = false;
      FindAdapter();
    }

    /// <summary>
    /// Also called from a pool thread after an update, so the work is marshalled to the GUI thread.
    /// </summary>
    private void FindAdapter()
    {
      //Invoke FindAdapterProc method in the gui thread
      this.Invoke(new Action(() => { FindAdapterProc(); }));
    }

    /// <summary>
    /// The hardware fields are blanked and the update button is disabled until a GatewayInfoPacket
    /// answers this request.
    /// </summary>
    private void FindAdapterProc()
    {
      ClearHardwareTexts();

      this.updateRunning = false;
      this.hardwarePresent = false;
      ToggleButtons();

      RequestGatewaysPacket packet = new RequestGatewaysPacket();
      this.controlCommunicator.Send(packet, true);
    }

    /// <summary>
    /// Handles two packet kinds. Update-state packets go to the progress bars. Any other packet is
    /// tested as a GatewayInfoPacket, and other types are ignored.
    /// </summary>
    private void controlCommunicator_PacketReceived(object sender, QuanoTia.ControlCommunication.ControlPacketEventArgs e)
    {
      UpdateStatePacket updateStatePacket = e.Packet as UpdateStatePacket;
      if (updateStatePacket != null)
      {
        // InProgress, Finished and Failed are each tested on their own, so a single packet can
        // update progress and report an end state.
        if (updateStatePacket.InProgress)
        {
          SetInfoMessage("updating " + updateStatePacket.FileType.ToString());
          switch (updateStatePacket.FileType)
          {
            case UpdateStatePacket.FileTypeEnum.Bootloader:
              SetProgress(this.progressBootloader, updateStatePacket.CurrentUpdatePacket, updateStatePacket.NoOfUpdatePackets);
              break;
            case UpdateStatePacket.FileTypeEnum.System:
              SetProgress(this.progressSystem, updateStatePacket.CurrentUpdatePacket, updateStatePacket.NoOfUpdatePackets);
              break;
            case UpdateStatePacket.FileTypeEnum.Application:
              SetProgress(this.progressApplication, updateStatePacket.CurrentUpdatePacket, updateStatePacket.NoOfUpdatePackets);
              break;
          }
        }
        if (updateStatePacket.Finished)
        {
          SetInfoMessage("update of " + updateStatePacket.FileType.ToString() + " finished, waiting for device...");
          // Only the application part ends the run. After a bootloader or system part only the
          // message changes, and the run stays marked as running.
          if (updateStatePacket.FileType == UpdateStatePacket.FileTypeEnum.Application)
          {
            // schedule find adapter after 20 seconds
            ThreadPool.QueueUserWorkItem(delegate(object x)
            {
              CancellationToken token = (CancellationToken)x;
              token.WaitHandle.WaitOne(20000);
              if (token.IsCancellationRequested)
              {
                return;
              }
              FindAdapter();
              SetInfoMessage(string.Empty);
            }, cancellationToken.Token);
            this.updateRunning = false;
            this.updateFinished = true;
            ToggleButtons();
          }
        }
        if (updateStatePacket.Failed)
        {
          SetErrorMessage("update of " + updateStatePacket.FileType.ToString() + " failed");
        }
      }
      else
      {
        GatewayInfoPacket info = e.Packet as GatewayInfoPacket;
        if (info != null)
        {
          // Formatted as "0x" plus uppercase hex, the same way ReadFile writes the file's ID. For
          // example, 0x12AB becomes "0x12AB", which lets ToggleButtons compare the two as strings.
          this.textCurrentHardwareID.Text = "0x" + info.HwId.ToString("X");
          this.textCurrentHardwareVersion.Text = info.HwVariant.ToString();
          this.textCurrentHardwareSystemVersion.Text = info.FwSystemVersion.ToString();
          this.textCurrentHardwareFwApplicationVersion.Text = info.FwAppVersion.ToString();
          this.textCurrentHardwareFwBootVersion.Text = info.FwBootloaderVersion.ToString();
          // A serial of UInt32.MaxValue is shown as "<invalid>" instead of 4294967295.
          this.textCurrentHardwareSerial.Text = info.HwSerialNo == UInt32.MaxValue ? "<invalid>" : info.HwSerialNo.ToString();

          this.hardwarePresent = true;

          if (this.updateFinished)
          {
            // The versions are compared as decimal text on both sides. A part that was missing
            // from the file has empty text and therefore turns red.
            var blOK = this.textCurrentHardwareFwBootVersion.Text == this.textBootloaderVersion.Text;
            var systemOK = this.textCurrentHardwareSystemVersion.Text == this.textSystemVersion.Text;
            var appOK = this.textCurrentHardwareFwApplicationVersion.Text == this.textApplicationVersion.Text;

            this.textCurrentHardwareFwBootVersion.BackColor = this.textBootloaderVersion.BackColor = blOK ? Color.LightGreen : Color.Red;
            this.textCurrentHardwareSystemVersion.BackColor = this.textSystemVersion.BackColor = systemOK ? Color.LightGreen : Color.Red;
            this.textCurrentHardwareFwApplicationVersion.BackColor = this.textApplicationVersion.BackColor = appOK ? Color.LightGreen : Color.Red;
          }
        }
      }
    }

    /// <summary>
    /// Update is enabled only when a valid file and a device are both present, no update is
    /// running, and the file's hardware ID text equals the device's. For example, "0x12AB" against
    /// "0x12AC" keeps it disabled.
    /// </summary>
    private void ToggleButtons()
    {
      this.buttonUpdate.Enabled = this.filePresent && this.hardwarePresent && !this.updateRunning && this.textCurrentHardwareID.Text == this.textHardwareID.Text;
      this.buttonSelectFile.Enabled = !this.updateRunning;
    }

    /// <summary>
    /// Maximum is set before Value. Setting Value first could raise an out-of-range exception when
    /// the new count is above the old maximum.
    /// </summary>
    private void SetProgress(ProgressBar bar, int val, int maxVal)
    {
      bar.Enabled = true;
      bar.Maximum = maxVal;
      bar.Value = val;
    }

    private void buttonSelectFile_Click(object sender, EventArgs e)
    {
      using (OpenFileDialog ofd = new OpenFileDialog())
      {
        ofd.Title = RM.GetString("mb.title.openFirmwareFile");
        ofd.ValidateNames = true;
        ofd.Multiselect = false;
        ofd.Filter = RM.GetString("mb.filter.openFirmwareFile");
        ofd.FilterIndex = 0;
        // Setting tbFile.Text triggers tbFile_TextChanged, which runs ReadFile and then
        // ToggleButtons.
        if (ofd.ShowDialog() == DialogResult.OK)
        {
          this.tbFile.Text = ofd.FileName;
        }
        else
        {
          // Clearing the path also goes through TextChanged and ReadFile, and the explicit
          // ToggleButtons call then refreshes the buttons.
          this.tbFile.Text = string.Empty;
          ToggleButtons();
        }
      }
    }

    private void tbFile_TextChanged(object sender, EventArgs e)
    {
      ReadFile();
    }

    private void buttonUpdate_Click(object sender, EventArgs e)
    {
      // Clears the earlier result's green and red marks before the new run.
      RestoreTextBoxColors();
      SetInfoMessage("starting update, waiting for device");
      OnUpdateFirmware(this.tbFile.Text);
      this.updateFinished = false; 
      this.updateRunning = true;
      ToggleButtons();
      this.progressBootloader.Value = 0;
      this.progressSystem.Value = 0;
      this.progressApplication.Value = 0;
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Invoke blocks the caller until the label has been updated on the GUI thread.
    /// </summary>
    private void SetInfoMessage(string text)
    {
      //Invoke SetInfoMessageProc method in the gui thread with "text" parameter.
      this.Invoke(new StringArgumentDelegate(txt => { SetInfoMessageProc(txt); }), text);
    }

    private void SetErrorMessage(string text)
    {
      //Invoke SetErrorMessageProc method in the gui thread with "text" parameter.
      this.Invoke(new StringArgumentDelegate(txt => { SetErrorMessageProc(txt); }), text);
    }

    private void SetInfoMessageProc(string text)
    {
      this.labelMessage.ForeColor = Color.DarkGreen;
      this.labelMessage.Text = text;
    }

    private void SetErrorMessageProc(string text)
    {
      this.labelMessage.ForeColor = Color.Red;
      this.labelMessage.Text = text;
    }

    private void ClearHardwareTexts()
    {
      this.textCurrentHardwareSerial.Text = string.Empty;
      this.textCurrentHardwareID.Text = string.Empty;
      this.textCurrentHardwareVersion.Text = string.Empty;
      this.textCurrentHardwareSystemVersion.Text = string.Empty;
      this.textCurrentHardwareFwApplicationVersion.Text = string.Empty;
      this.textCurrentHardwareFwBootVersion.Text = string.Empty;

      this.textCurrentHardwareSystemVersion.BackColor = this.originalTextboxBackground;;
      this.textCurrentHardwareFwApplicationVersion.BackColor = this.originalTextboxBackground;;
      this.textCurrentHardwareFwBootVersion.BackColor = this.originalTextboxBackground;;
    }

    private void ClearFileTexts()
    {
      this.textHardwareID.Text = string.Empty;
      this.textSystemVersion.Text = string.Empty;
      this.textApplicationVersion.Text = string.Empty;
      this.textBootloaderVersion.Text = string.Empty;

      RestoreTextBoxColors();
    }

    private void RestoreTextBoxColors()
    {
      this.textSystemVersion.BackColor = this.originalTextboxBackground;
      this.textApplicationVersion.BackColor = this.originalTextboxBackground;
      this.textBootloaderVersion.BackColor = this.originalTextboxBackground;

      this.textCurrentHardwareFwBootVersion.BackColor = this.originalTextboxBackground;
      this.textCurrentHardwareSystemVersion.BackColor = this.originalTextboxBackground;
      this.textCurrentHardwareFwApplicationVersion.BackColor = this.originalTextboxBackground;
    }

    /// <summary>
    /// Rebuilds the file fields from scratch for every path change. Each zip entry is one firmware
    /// part, identified by its header. Any failed check clears filePresent, and finally always
    /// refreshes the buttons, even after the early return.
    /// </summary>
    private void ReadFile()
    {
      // Clearing textHardwareID first means the first entry's ID is accepted, and later entries
      // are compared against it.
      ClearFileTexts();
      this.filePresent = false;
      try
      {
        using (var f = ZipFile.Read(this.tbFile.Text))
        {
          this.filePresent = true;
          foreach (var entry in f)
          {
            FirmwareTypeEnum ft = FirmwareTypeEnum.Unknown;
            using (var extractedFile = new MemoryStream())
            {
              entry.Extract(extractedFile);
              uint NoOfBytes = 0;

              // The reads below end at 0x300 + 0x100 = 1024 bytes, so shorter entries are rejected
              // before seeking.
              if (extractedFile.Length < 1024)
              {
                this.filePresent = false;
                SetErrorMessage(RM.GetString("messageFileTooSmall"));
                return;
              }

              // determine type of firmware
              extractedFile.Seek(8, SeekOrigin.Begin);
              byte[] ba = new byte[4];
              extractedFile.Read(ba, 0, 4);
              uint stackPtr = EndianHelpers.GetUInt32LittleEndian(ba, 0);
              // For example, 0x1A04_1000 is below AddressBootloaderStart but not below
              // AddressApplicationStart, so the entry is Application.
              if (stackPtr >= AddressBootloaderStart)
              {
                ft = FirmwareTypeEnum.Bootloader;
              }
              else if (stackPtr >= AddressApplicationStart)
              {
                ft = FirmwareTypeEnum.Application;
              }
              else if (stackPtr >= AddressSystemStart)
              {
                ft = FirmwareTypeEnum.System;
              }
              else
              {
                // The entry is skipped with continue, so later entries are still read. filePresent
                // stays false and update stays disabled.
                this.filePresent = false;
                SetErrorMessage(RM.GetString("messageUnknownFirmwareType"));
                continue;
              }

              extractedFile.Seek(0x300, SeekOrigin.Begin);
              byte[] buffer = new byte[0x100];
              extractedFile.Read(buffer, 0, 0x100);
              // Header fields sit at file offset 0x300 plus the buffer index: the size at 0x308,
              // the hardware ID at 0x30C, then two further 16-bit fields at 0x30E and 0x310. All
              // are little-endian.
              NoOfBytes = EndianHelpers.GetUInt32LittleEndian(buffer, 8);
              ushort hardwareID = EndianHelpers.GetUInt16LittleEndian(buffer, 12);
              ushort nodeID = EndianHelpers.GetUInt16LittleEndian(buffer, 14);
              ushort version = EndianHelpers.GetUInt16LittleEndian(buffer, 16);
              StringBuilder sb = new StringBuilder(46);
              // Up to 46 bytes from index 18 are read as one char each, stopping at the first 0xff
              // byte.
              for (int i = 0; i < 46; i++)
              {
                // Break on 0xff
                if (buffer[18 + i] == 0xff) break;
                sb.Append((char)buffer[18 + i]);
              }
              // A mismatch with an earlier entry's ID turns the field red. The ID is still
              // overwritten with this entry's value.
              if (!string.IsNullOrEmpty(this.textHardwareID.Text) && this.textHardwareID.Text != "0x" + hardwareID.ToString("X"))
              {
                this.textHardwareID.BackColor = Color.Red;
                this.filePresent = false;
              }

              this.textHardwareID.Text = "0x" + hardwareID.ToString("X");
              switch (ft)
              {
                case FirmwareTypeEnum.Bootloader:
                  this.textBootloaderVersion.Text = version.ToString();
                  this.textBootloaderText.Text = sb.ToString();
                  break;
                case FirmwareTypeEnum.System:
                  this.textSystemVersion.Text = version.ToString();
                  this.textSystemText.Text = sb.ToString();
                  break;
                case FirmwareTypeEnum.Application:
                  this.textApplicationVersion.Text = version.ToString();
                  this.textApplicationText.Text = sb.ToString();
                  break;
                default:
                  this.filePresent = false;
                  break;
              }

              // The declared size must equal the extracted length exactly. On a mismatch the loop
              // stops, so later entries are not read.
              if ((ulong)NoOfBytes != (ulong)extractedFile.Length)
              {
                this.filePresent = false;
                SetErrorMessage(RM.GetString("messageFileSizeInvalid"));
                break;
              }
            }
          }

          // Each of the three parts whose version is still empty was not found in the zip and is
          // marked red.
          if (string.IsNullOrEmpty(this.textBootloaderVersion.Text))
          {
            this.textBootloaderVersion.BackColor = Color.Red;
          }
          if (string.IsNullOrEmpty(this.textSystemVersion.Text))
          {
            this.textSystemVersion.BackColor = Color.Red;
          }
          if (string.IsNullOrEmpty(this.textApplicationVersion.Text))
          {
            this.textApplicationVersion.BackColor = Color.Red;
          }
        }
      }
      catch (FileNotFoundException)
      {
        SetErrorMessage("Die Datei konnte nicht gefunden werden");
      }
      catch (Exception ex)
      {
        SetErrorMessage(ex.Message);
      }
      finally
      {
        ToggleButtons();
      }
    }

    protected virtual void OnUpdateFirmware(string firmware)
    {
      // Raised through SignalEventAsync, so the click handler goes on to set updateRunning without
      // waiting for the update itself.
      EventHelpers<StringEventArgs>.SignalEventAsync(UpdateFirmware, this, new StringEventArgs(firmware));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.controlCommunicator.PacketReceived -= new EventHandler<QuanoTia.ControlCommunication.ControlPacketEventArgs>(controlCommunicator_PacketReceived);
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lets SetInfoMessage and SetErrorMessage pass their text argument through Control.Invoke.
    /// </summary>
    private delegate void StringArgumentDelegate(string text);

  }
}
