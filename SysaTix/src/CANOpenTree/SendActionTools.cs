using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SysaTix.CANOpenTree
{
	/// <summary>
	/// Splits the stored text of a send action into its parts: the "using X;" lines, the
	/// referenced assemblies (lines #r "X.dll") and the code that goes into the SendAction class.
	/// </summary>
	public static class SendActionTools
	{
		private static readonly Regex UsingLine = new Regex(@"^\s*using\s+[\w\.\s=]+;\s*$");
		private static readonly Regex ReferenceLine = new Regex("^\\s*#r\\s+\"(?<name>[^\"]+)\"\\s*$");

		private static IEnumerable<string> Lines(string text)
		{
			return (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
		}

		/// <summary>
		/// The code without the using and reference lines; these become empty lines, so the line
		/// numbers of the compiler's messages stay those of the stored text.
		/// </summary>
		public static string DeserializeCode(string text)
		{
			return string.Join("\n", Lines(text).Select(l => UsingLine.IsMatch(l) || ReferenceLine.IsMatch(l) ? string.Empty : l));
		}

		public static IEnumerable<string> DeserializeUsingsAsEnumerable(string text)
		{
			return Lines(text).Where(l => UsingLine.IsMatch(l)).Select(l => l.Trim());
		}

		/// <summary>
		/// The assemblies named by #r lines; a name without a path is looked for beside the exe.
		/// </summary>
		public static IEnumerable<string> DeserializeReferencesAsEnumerable(string text)
		{
			return Lines(text).Select(l => ReferenceLine.Match(l)).Where(m => m.Success).Select(m => m.Groups["name"].Value);
		}
	}
}
