/*
 * Declares the Win32 RECT layout and the user32 GetUpdateRect call, which reads a window's pending
 * repaint rectangle.
 */
using System;
using System.Runtime.InteropServices;

namespace ControlsBase
{
	class NativeMethods
	{
		[StructLayout(LayoutKind.Sequential)]
		internal struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public int Width { get { return Right - Left; } }
			public int Height { get { return Bottom - Top; } }
		}

		[DllImport("user32.dll")]
		internal static extern bool GetUpdateRect(IntPtr hWnd, ref RECT rect, bool bErase);
	}
}
