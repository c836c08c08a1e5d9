using System;
using System.Windows.Forms;
using System.Security.Permissions;
using System.ComponentModel;
using System.Globalization;

namespace ControlsBase
{
	public class NumberTextBox : TextBox
	{
		/// <summary>
		/// Legt die Art der akzeptablen Eingaben fest
		/// </summary>
        [Category("Behavior"),
        Description("Gibt an, welche Eingaben die TextBox zulässt"),
        DefaultValue(NumberInputType.Double)]
        public NumberInputType InputType
        {
            get { return inputType; }
            set { inputType = value; }
        }
        /// <summary>
        /// Starts as Double, which matches the DefaultValue given on the property.
        /// </summary>
        private NumberInputType inputType = NumberInputType.Double;

        /// <summary>
        /// When null, Convert and NumberFormatInfo.GetInstance fall back to the current culture.
        /// </summary>
        private IFormatProvider formatProvider;
		public IFormatProvider FormatProvider
		{
			get { return formatProvider; }
			set { formatProvider = value; }
		}

        /// <summary>
        /// Dies Ereignis tritt auf, wenn die Eingabe nicht akzeptiert wird
        /// </summary>
        public event EventHandler<InvalidInputEventArgs> InvalidInput;
        /// <summary>
        /// Löst das InvalidInput-Ereignis aus
        /// </summary>
        protected void OnInvalidInput(string input)
        {
            // Without subscribers the event is null, so nothing is raised.
            if (InvalidInput != null)
            {
                foreach (EventHandler<InvalidInputEventArgs> ev in
                    InvalidInput.GetInvocationList())
                {
                    // A handler whose target is an ISynchronizeInvoke needing a thread switch is
                    // queued asynchronously through BeginInvoke; every other handler runs
                    // synchronously here, and each call gets its own args object.
                    ISynchronizeInvoke s=ev.Target as ISynchronizeInvoke;
                    if (s!=null && s.InvokeRequired)
                        s.BeginInvoke(ev,new object[]{this, new InvalidInputEventArgs(input)});
                    else
                        ev(this, new InvalidInputEventArgs(input));
                }
            }
        }

        /// <summary>
        /// Prüft, ob eine gegebene Eingabe zugelässig ist
        /// </summary>
        /// <param name="input">Die zu prüfende Eingabe</param>
        /// <returns>Flag, ob die Eingabe zugelässig ist</returns>
        private bool checkInput(string input)
        {
            // Any value other than Double, Integer included, is checked as a 64-bit integer, so
            // "3.5" passes under Double but fails under Integer.
            switch (inputType)
            {
                case NumberInputType.Double:
                    try
                    {
                        // The converted number is discarded; only whether conversion throws
                        // matters, and the catch takes any exception, so "99999999999999999999"
                        // fails Integer through overflow.
                        Convert.ToDouble(input, formatProvider);
                        return true;
                    }
                    catch
                    {
                        OnInvalidInput(input);
                        return false;
                    }
                case NumberInputType.Integer:
                default:
                    try
                    {
                        Convert.ToInt64(input, formatProvider);
                        return true;
                    }
                    catch
                    {
                        OnInvalidInput(input);
                        return false;
                    }
            }
        }
 
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // An invalid value is silently ignored and the current text stays; checkInput has
                // already raised InvalidInput.
                if (checkInput(value))
                    base.Text = value;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {

            // Control characters such as Backspace are not checked.
            if (!char.IsControl(e.KeyChar))
            {
                // The typed character replaces the selection: with text "12", caret at 1 and no
                // selection, '5' gives "152".
                string new_word = Text.Substring(0,
                    SelectionStart) + e.KeyChar.ToString() + Text.Substring(
                    SelectionStart+SelectionLength);

                // A lone negative sign is let through so a negative number can be typed.
                if (new_word != NumberFormatInfo.GetInstance(formatProvider).NegativeSign && !checkInput(new_word))
                    e.Handled = true;
            }

            // The base handler still runs; a true Handled stops the character from being inserted.
            base.OnKeyPress(e);
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			const int WM_PASTE = 0x302;

			switch (m.Msg)
			{
				case WM_PASTE:

                    // Only pastes of text are checked; any other clipboard content goes straight
                    // to the base procedure.
                    IDataObject iData = Clipboard.GetDataObject();
                    if (iData.GetDataPresent(DataFormats.Text))
                    {
                        string newInput = iData.GetData(DataFormats.Text).ToString();

                        string new_word = Text;
                        // The pasted text replaces the selection: with text "100", selection start
                        // 1, length 1, pasting "23" gives "1" + "23" + "0" = "1230".
                        if (SelectionLength > 0)
                        {
                            if (SelectionStart == 0)
                                new_word = newInput + new_word.Substring(SelectionLength, new_word.Length - SelectionLength);
                            else
                                new_word = new_word.Substring(0, SelectionStart) + newInput + new_word.Substring(SelectionStart + SelectionLength, new_word.Length - SelectionStart - SelectionLength);
                        }
                        else
                            new_word = new_word.Substring(0, SelectionStart) + newInput + new_word.Substring(SelectionStart, new_word.Length - SelectionStart);

                        // If the result fails, the message is not forwarded, so nothing is pasted.
                        if (checkInput(new_word))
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
	}

}
