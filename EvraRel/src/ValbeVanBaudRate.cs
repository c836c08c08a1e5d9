/*
 * Wraps a CAN bitrate as a selectable baud-rate entry that is either fixed or user-defined. Only
 * user-defined entries can change their rate: the Bps setter clamps it to 1000–100000, and Change
 * keeps prompting until an in-range value is accepted or the dialog is cancelled. For these
 * entries Name appends the rate, and ParseCustomBaudrate reads that suffix back.
 */
using System;
using System.Globalization;
using System.Linq;
using CanComm;
using EvraRel.FileManager;
using QuanoTia;

namespace EvraRel
{
   public class ValbeVanBaudRate : IBaudRate
   {
      public const int MinimumCustomBaudrate = 1000;
      public const int MaximumCustomBaudrate = 100000;
      private uint scanOrder;
      private CanBitrate bitRate;
      /// <summary>
      /// Read from bitRate.Name only once, in the constructor.
      /// </summary>
      private string name = String.Empty;

      public ValbeVanBaudRate(CanBitrate bitRate, uint scanOrder, Boolean isUserDefined = false)
      {
         this.bitRate = bitRate;
         this.name = bitRate.Name;
         this.scanOrder = scanOrder;
         this.IsUserDefined = isUserDefined;
      }

      public CanBitrate Bitrate
      {
         get { return this.bitRate; }
      }

      /// <summary>
      /// Returns null unless the text holds exactly one '~'. It parses the part after the '~' up to
      /// its last space, so "Custom ~ 50,000 bit/s" yields 50000. Any parse failure also returns
      /// null.
      /// </summary>
      public static int? ParseCustomBaudrate(String description)
      {
         try
         {
            if (String.IsNullOrEmpty(description))
               return null;

            String[] all = description.Split(new Char[] { '~' });

            if (all.Count() != 2)
               return null;

            return Int32.Parse(all.Last().Substring(0, all.Last().LastIndexOf(' ')), NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint);
         }
         catch
         {
            return null;
         }
      }

      public String Name
      {
         // Builds the form that ParseCustomBaudrate expects, such as "Custom ~ 50,000 bit/s".
         get { return this.name + (this.IsUserDefined ? (" ~ " + string.Format("{0:#,0}", this.Bps) + " bit/s") : ""); }
      }

      public Int32 Bps
      {
         get { return (Int32)this.bitRate.Rate; }
         // Assignments to fixed entries are ignored. A negative value wraps to a large uint and
         // ends up at the maximum.
         set
         {
            if (this.IsUserDefined)
            {
               this.bitRate.Rate = (uint)value;
               this.bitRate.Rate = Math.Max(this.bitRate.Rate, (uint)MinimumCustomBaudrate);
               this.bitRate.Rate = Math.Min(this.bitRate.Rate, (uint)MaximumCustomBaudrate);
            }
         }
      }

      public UInt32 ScanOrder
      {
         get { return this.scanOrder; }
      }

      public Boolean IsUserDefined { get; private set; }

      public void Select()
      {
      }

      public void Change()
      {
         if (!this.IsUserDefined)
            return;

         using (var bitRateDialog = new EnterStringForm())
         {
            bool inputIsValid = false;
            bitRateDialog.Text = "enter baudrate (bps)";

            // A failed TryParse repeats the prompt with no message, and the content is reset to
            // the current Bps each time.
            do
            {
               bitRateDialog.Content = this.Bps.ToString(CultureInfo.InvariantCulture);

               if (bitRateDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                  break;

               UInt32 newBaudrate;

               if (UInt32.TryParse(bitRateDialog.Content, out newBaudrate))
               {
                  this.Bps = (Int32)newBaudrate;

                  // The comparison is done as Int64 so that inputs above Int32.MaxValue cannot
                  // match. Entering 500 stores 1000, which differs from 500, so the range hint is
                  // shown and the clamped value stays set even if the user then cancels.
                  if (this.Bps == (Int64)newBaudrate)
                  {
                     inputIsValid = true;
                  }
                  else
                  {
                     bitRateDialog.Info = "possible range: " + MinimumCustomBaudrate.ToString(CultureInfo.CurrentCulture) + " to " + MaximumCustomBaudrate.ToString(CultureInfo.CurrentCulture);
                  }
               }

            } while (!inputIsValid);
         }
      }
   }
}
