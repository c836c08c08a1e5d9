namespace ControlsBase
{
	/// <summary>
	/// Win32 window message numbers used by the controls.
	/// </summary>
	internal class Win32
	{
		internal class Msgs
		{
			public const int WM_PASTE = 0x0302;
		}
	}
}
