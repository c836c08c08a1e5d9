#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Security.Permissions;
using SelveRel.Tools;

#endregion

namespace SelveRel.Visuals
{
	///<summary>Eine benutzerdefinierte TextBox, die nur Text-Eingaben passend zum InputType zulässt</summary>
	[ToolboxBitmap(typeof(NumberTextBox), "SelveRel_icon.ico")]
	public class NumberTextBox : TextBox
	{
		#region Private Felder

		private NumberInputType inputType;
		/// <summary>
		/// MinValue and MaxValue both default to 0, so turning on MinMaxEnabled without setting
		/// them makes 0 the only accepted number.
		/// </summary>
		private double minValue;
		private double maxValue;
        private bool minMaxEnabled;
        private bool allowEmpty;
        /// <summary>
        /// A null provider makes Convert use the current culture, so whether "1,5" or "1.5" parses
        /// depends on the machine's settings.
        /// </summary>
        private IFormatProvider formatProvider;

        #endregion

		#region Konstruktor

        /// <summary>Standardkonstruktor für die NumberTextBox</summary>
        public NumberTextBox()
            : base()
        {
        }

        #endregion

        #region Öffentliche Felder

        /// <summary>Event, das geworfen wird, wenn eine Eingabe gegen die Bedingungen verstößt</summary>
        public event EventHandler<InvalidInputEventArgs> InvalidInput;

        #endregion

		#region Public Properties

		///<summary>Gets or Sets what kind of input is allowed</summary>
		[Category("Behavior")]
		[DefaultValue(NumberInputType.Double)]
		[Description("Gibt an, welche Eingaben die TextBox zulässt")]
		public NumberInputType InputType
		{
			get { return inputType; }
			set { inputType = value; }
		}

        ///<summary>Gets or Sets if MinValue and MaxValue are active</summary>
        [Category("Behavior")]
		[DefaultValue(false)]
		[Description("Gibt an, ob die MinValue und MaxValue aktiv sind")]
		public bool MinMaxEnabled
		{
			get { return minMaxEnabled; }
			set { minMaxEnabled = value; }
		}

        ///<summary>Gets or Sets if empty string is allowed</summary>
        [Category("Behavior")]
        [DefaultValue(false)]
        [Description("Gibt an, ob string.Empty erlaubt sein soll")]
        public bool AllowEmpty
        {
            get { return allowEmpty; }
            set { allowEmpty = value; }
        }

		///<summary>Gets or Sets the minimum value allowed</summary>
		[Category("Behavior")]
		[DefaultValue(0.0)]
		[Description("Gibt an, was der erlaubte Minimalwert ist")]
		public double MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}

		///<summary>Gets or Sets the Maximum value allowed</summary>
		[Category("Behavior")]
		[DefaultValue(0.0)]
		[Description("Gibt an, was der erlaubte Maximalwert ist")]
		public double MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}

        /// <summary>Gets or sets the IFormatProvider used by the numberinputcontrol</summary>
        public IFormatProvider FormatProvider
        {
            get { return formatProvider; }
            set { formatProvider = value; }
        }

        #endregion

        #region Event-Handling

        /// <summary>Löst das InvalidInput Event aus</summary>
        /// <param name="input">der fehlerhafte Input</param>
        protected void OnInvalidInput(string input)
        {
            if (InvalidInput != null)
            {
                // Each subscriber is called on its own. A handler whose target is a control owned
                // by another thread is queued with BeginInvoke, and this call does not wait for
                // it. Static handlers have no target and run directly.
                foreach (EventHandler<InvalidInputEventArgs> outdatedHandler in InvalidInput.GetInvocationList())
                {
                    ISynchronizeInvoke syncer = outdatedHandler.Target as ISynchronizeInvoke;
                    if (syncer != null && syncer.InvokeRequired)
                    {
                        syncer.BeginInvoke(outdatedHandler, new Object[] { this, new InvalidInputEventArgs(input) });
                    }
                    else
                    {
                        outdatedHandler(this, new InvalidInputEventArgs(input));
                    }
                }
            }
        }

        #endregion

        #region Input verifizierung

        /// <summary>
        /// Always checks the whole prospective text, so each keystroke must leave a complete
        /// number. A lone "-" is refused, and with MinValue 10 the first "5" of "50" is refused.
        /// Every rejection also raises InvalidInput. AllowEmpty is not consulted here; only the
        /// Text setter uses it.
        /// </summary>
        private bool checkInput(string input)
		{
			switch (inputType)
			{
				case NumberInputType.Double:
					try
					{
						double value = Convert.ToDouble(input, formatProvider);
						if (!minMaxEnabled || (value >= minValue && value <= maxValue))
						    return true;
                        else {
                            OnInvalidInput(input);
						    return false;
                        }
					}
					catch
					{
                        OnInvalidInput(input);
						return false;
					}
				// Covers Int and any other enum value. A decimal point, an exponent or a value
				// beyond Int64 makes ToInt64 throw, and the catch treats that as invalid.
				case NumberInputType.Int:
				default:
					try
					{
						Int64 value = Convert.ToInt64(input, formatProvider);
						// The long is widened to double for the comparison with the double bounds.
						if (!minMaxEnabled || (value >= minValue && value <= maxValue))
                            return true;
                        else {
                            OnInvalidInput(input);
                            return false;
                        }
					}
					catch
					{
                        OnInvalidInput(input);
						return false;
					}
			}
		}

		#endregion

		#region Overrides

		///<summary>Bekommt oder setzt den Text der TextBox</summary>
		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
                // A rejected value is dropped silently and the old text stays. With AllowEmpty
                // off, "" fails the parse, while null reaches Convert, which returns 0, so null is
                // accepted whenever 0 is in range.
                if ((string.IsNullOrEmpty(value) && allowEmpty) || checkInput(value))
				    base.Text = value;
            }
		}

		///<summary>Überschreiben der OnKeyPress-Funktion, um Eingaben zu prüfen</summary>
		///<param name="e">KeyPressEventArgs</param>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
            // Prüfen ob der Nutzer eine Taste drückt, die das Verhalten des Textbox ändert
            // 8 = backspace -> Es muss vor und nach dem Luschen geprüft werden
            if (e.KeyChar == 8)
            {
                // Validates the text backspace would leave: the selection removed, else the
                // character before the caret, else the unchanged text when the caret is at the
                // start. Example: "123" with the caret at 2 gives "13".
                string backSpaceResult = string.Empty;
                if (SelectionLength > 0)
                {
                    backSpaceResult = Text.Substring(0, SelectionStart);
                    backSpaceResult += Text.Substring(SelectionStart + SelectionLength);
                }
                else if (SelectionStart > 0)
                {
                    backSpaceResult = Text.Substring(0, SelectionStart - 1);
                    backSpaceResult += Text.Substring(SelectionStart);
                }
                else
                {
                    backSpaceResult = Text;
                }
                if (!checkInput(backSpaceResult))
                {
                    e.Handled = true;
                }
            }

			// Prüfen ob es etwas ist, das siche ein Text machen soll
			if (!char.IsControl(e.KeyChar))
			{
                // Text zusammenbasteln
                string value = Text.Substring(0, SelectionStart) + e.KeyChar + Text.Substring(SelectionStart + SelectionLength);

                // Text prüfen
                if (!checkInput(value))
                {
                    // Bei Inkorrektheit abbrechen
                    e.Handled = true;
                }
			}
            // Handled is set before the base call, so KeyPress subscribers see the rejection and
            // the character is not inserted.
            base.OnKeyPress(e);
		}

        /// <summary>Prüft ob die "Delete" Taste valide ist</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Delete produces no character, so OnKeyPress never sees it. It is checked here on the
            // text it would leave: the selection removed, or the character after the caret.
            if (e.KeyCode == Keys.Delete)
            {
                string deleteResult = string.Empty;
                if (SelectionLength > 0)
                {
                    deleteResult = Text.Substring(0, SelectionStart);
                    deleteResult += Text.Substring(SelectionStart + SelectionLength);
                }
                else if (SelectionStart < Text.Length)
                {
                    deleteResult = Text.Substring(0, SelectionStart);
                    deleteResult += Text.Substring(SelectionStart + 1);
                }
                else
                {
                    deleteResult = Text;
                }
                if (!checkInput(deleteResult))
                {
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }		
		
		///<summary>Überschreiben der WndProc um CopyPaste zu managen</summary>
		///<param name="m">Message</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)] 
		protected override void WndProc(ref Message m)
		{
			int intMessage = m.Msg;
			// 770 is WM_PASTE, which covers Ctrl+V and the context menu's Paste. Only text
			// clipboard data is validated; other formats go to the base unchanged.
			if (intMessage == 770) //Paste
			{
				// Daten aus der Zwischenablage holen
				IDataObject iData = Clipboard.GetDataObject();

				if (iData.GetDataPresent(DataFormats.Text))
				{
					string strData = iData.GetData(DataFormats.Text).ToString();

					// Text des EditControls
					string editText = Text;

					// Markierten Block ersetzen
					if (SelectionLength > 0)
					{
						// Builds the text as it would be after the paste. Example: "1234" with
						// start 1, length 2 selected and "9" pasted gives "194".
						if (SelectionStart == 0)
							editText = strData + editText.Substring(SelectionLength, editText.Length - SelectionLength);
						else
							editText = editText.Substring(0, SelectionStart) + strData + editText.Substring(SelectionStart+SelectionLength, editText.Length - SelectionStart - SelectionLength);
					}
					else
					{
						editText = editText.Substring(0, SelectionStart) + strData + editText.Substring(SelectionStart, editText.Length - SelectionStart);
					}

					// Returning without calling base.WndProc drops the paste entirely, so nothing
					// is inserted.
					if (checkInput(editText))
						base.WndProc (ref m);
					else
						return;
				}
				else
					base.WndProc(ref m);
			}
			else
				base.WndProc (ref m);
		}

		#endregion
	}
}
