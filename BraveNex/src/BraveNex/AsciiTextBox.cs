namespace BraveNex
{
	/// <summary>
	/// Masked box for ASCII bytes: a NUL byte shows as InputChar and an InputChar reads back as
	/// NUL, so empty mask positions are zero bytes.
	/// </summary>
	public class AsciiTextBox : ControlsBase.MaskedEdit
	{
		public override string Text
		{
			get { return base.Text.Replace(InputChar, '\0'); }
			set { base.Text = value == null ? null : value.Replace('\0', InputChar); }
		}
	}
}
