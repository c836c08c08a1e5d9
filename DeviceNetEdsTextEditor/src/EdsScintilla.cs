using ScintillaNET;

namespace DeviceNetEdsTextEditor
{
	/// <summary>
	/// The text view of the EDS text editor. It is coloured by IniLexer, which EditControl calls
	/// from StyleNeeded.
	/// </summary>
	public class EdsScintilla : Scintilla
	{
	}
}
