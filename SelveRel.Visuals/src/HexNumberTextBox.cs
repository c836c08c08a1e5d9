/*
 * A text box that accepts only hexadecimal numbers. Each typed character, each paste and each Text
 * assignment is checked against the parse and the optional value and length limits before the
 * change is allowed. Key presses and WM_PASTE build the text as it would look after the edit and
 * pass it to checkInput. A failed check blocks the edit and raises InvalidInput with the rejected
 * text. The limit fields are read on every check, so changing them affects the next edit, not text
 * already shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Globalization;
using SelveRel.Tools;

namespace SelveRel.Visuals
{
    [ToolboxBitmap(typeof(NumberTextBox), "SelveRel_icon.ico")]
    public class HexNumberTextBox : TextBox
    {
        #region Event Raisers

        public event EventHandler<InvalidInputEventArgs> InvalidInput;

        /// <summary>
        /// Calls each subscriber separately. Handlers whose target needs a thread switch are queued
        /// with BeginInvoke and not awaited; the rest run synchronously on the calling thread. Each
        /// call gets its own InvalidInputEventArgs.
        /// </summary>
        protected void OnInvalidInput(string input)
        {
            if (InvalidInput != null)
            {
                foreach (EventHandler<InvalidInputEventArgs> handler in InvalidInput.GetInvocationList())
                {
                    ISynchronizeInvoke synchInkoke = handler.Target as ISynchronizeInvoke;
                    if (synchInkoke != null && synchInkoke.InvokeRequired)
                    {
                        synchInkoke.BeginInvoke(handler, new object[] { this, new InvalidInputEventArgs(input) });
                    }
                    else
                    {
                        handler.Invoke(this, new InvalidInputEventArgs(input));
                    }
                }
            }
        }

        #endregion

        #region Param props

        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Gibt an, ob die MinValue und MaxValue aktiv sind")]
        public bool MinMaxValueEnabled
        {
            get { return minMaxValueEnabled; }
            set { minMaxValueEnabled = value; }
        }

        [Category("Behavior")]
        [DefaultValue(0.0)]
        [Description("Gibt an, was der erlaubte Minimalwert ist")]
        public double MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        [Category("Behavior")]
        [DefaultValue(0.0)]
        [Description("Gibt an, was der erlaubte Maximalwert ist")]
        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Gibt an, ob die MinLength und MaxLength aktiv sind")]
        public bool MinMaxLengthEnabled
        {
            get { return minMaxLengthEnabled; }
            set { minMaxLengthEnabled = value; }
        }

        [Category("Behavior")]
        [DefaultValue(0.0)]
        [Description("Gibt an was die erlaubte Mindestlänge ist")]
        public double MinLength
        {
            get { return minLength; }
            set { minLength = value; }
        }

        [Category("Behavior")]
        [DefaultValue(0)]
        [Description("Gibt an, was die erlaubte Maximallänge ist")]
        public override int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        public IFormatProvider FormatProvider
        {
            get { return this.formatProvider; }
            set { this.formatProvider = value; }
        }

        #endregion

        #region Param checks

        /// <summary>
        /// Every rejection, from the parse or a limit check, ends in the catch, which raises
        /// InvalidInput and returns false. An empty string fails the parse, as does a value too
        /// large for Int64.
        /// </summary>
        private bool checkInput(string input)
        {
            try
            {
                // Prenüfung der Hex Zahl
                long test = Int64.Parse(input, NumberStyles.HexNumber);
                long test2 = input.Length;
                // NumberStyles.HexNumber lets Parse accept trailing white space, so a trailing
                // space is rejected here explicitly.
                if (input.EndsWith(" "))
                    throw new OutOfRangeException();

                // Nur wenn Min/Max Restriktionen aktiviert sind
                if (minMaxValueEnabled)
                {
                    // Compares the parsed value with the double bounds; e.g. with MinValue 0 and
                    // MaxValue 255, "FF" (255) passes and "100" (256) is rejected. Sixteen hex
                    // digits with the top bit set, such as "FFFFFFFFFFFFFFFF", parse as negative
                    // (-1).
                    if (test < minValue || test > maxValue)
                        throw new OutOfRangeException();
                }

                // Nur wenn Min/Max Restriktionen aktiviert sind
                if (minMaxLengthEnabled)
                {
                    // Counts characters, not the value; with MaxLength 4, "ABCD" passes and
                    // "ABCDE" fails.
                    if (test2 > maxLength)
                        throw new OutOfRangeException();
                }

                // Input erfolgreich geprüft
                return true;
            }
            catch
            {
                // Input enthält Fehler
                OnInvalidInput(input);
                return false;
            }
        }

        #endregion

        public override string Text
        {
            get
            {
                return base.Text.Trim();
            }
            set
            {
                // An empty string is accepted without a check. Any other rejected value is dropped
                // silently after InvalidInput is raised, and the current text stays.
                if (value == String.Empty || checkInput(value))
                    base.Text = value.Trim();
            }
        }

        #region Hooks

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Prenüfung des aktuellen Eingabezeichens
            if (!char.IsControl(e.KeyChar))
            {
                // Builds the text as it would be after the keystroke by replacing the selection
                // with the typed character; e.g. "AB" with the caret at 1 and no selection becomes
                // "ACB" when C is typed. Control characters such as backspace skip the check.
                string input = base.Text.Substring(0, this.SelectionStart) + e.KeyChar.ToString() + base.Text.Substring(this.SelectionStart + this.SelectionLength);
                if (!checkInput(input))
                    e.Handled = true;
            }

            base.OnKeyPress(e);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // WM_PASTE message?
                case 0x302:
                    // Get clipboard data
                    IDataObject iData = Clipboard.GetDataObject();
                    // Verify that the contents of the Clipboard are text
                    if (iData.GetDataPresent(DataFormats.Text))
                    {
                        // Assign the string for the checking
                        string strData = iData.GetData(DataFormats.Text).ToString();
                        // Splices the clipboard text into the current text in place of the
                        // selection, as OnKeyPress does, so the whole result is validated. If the
                        // check fails, base.WndProc is not called and nothing is pasted; non-text
                        // clipboard content passes through.
                        string oldText = base.Text;
                        if (this.SelectionLength > 0)
                        {
                            if (SelectionStart == 0)
                                oldText = strData + oldText.Substring(this.SelectionLength, oldText.Length - this.SelectionLength);
                            else
                                oldText = oldText.Substring(0, SelectionStart) + strData + oldText.Substring(this.SelectionStart + this.SelectionLength, oldText.Length - this.SelectionStart - this.SelectionLength);
                        }
                        else
                            oldText = oldText.Substring(0, this.SelectionStart) + strData + oldText.Substring(this.SelectionStart, oldText.Length - this.SelectionStart);

                        // Prenüfung der eingefügten Zahl
                        if (checkInput(oldText))
                            base.WndProc(ref m);
                    }
                    else
                        base.WndProc(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Limits default to 0 and both switches to false, so no value or length limit applies
        /// until enabled.
        /// </summary>
        private double minValue = 0;
        private double maxValue = 0;
        private double minLength = 0;
        private int maxLength = 0;
        private bool minMaxValueEnabled = false;
        private bool minMaxLengthEnabled = false;
        private IFormatProvider formatProvider;

        #endregion
    }
}
