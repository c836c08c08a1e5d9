// Stand-in for the NVelocity template engine: the named values a template sees.
using System.Collections.Generic;

namespace NVelocity
{
	/// <summary>
	/// The values a template reaches as $name (names compare without case).
	/// </summary>
	public class VelocityContext
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Puts a value under the name and returns the value it replaces (null if none).
		/// </summary>
		public object Put(string key, object value)
		{
			object old;
			Values.TryGetValue(key, out old);
			Values[key] = value;
			return old;
		}
	}
}
