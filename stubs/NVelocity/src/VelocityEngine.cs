// Stand-in for the NVelocity template engine: the engine that finds and parses templates.
using System.IO;
using System.Text;
using NVelocity.Exception;

namespace NVelocity.App
{
	/// <summary>
	/// Loads templates by name from the file resource path, which is the current directory (the
	/// engine's default path ".").
	/// </summary>
	public class VelocityEngine
	{
		private string path;

		public void Init()
		{
			path = Directory.GetCurrentDirectory();
		}

		/// <summary>
		/// Reads and parses the template; ResourceNotFoundException when there is no such file,
		/// ParseErrorException when its text does not parse.
		/// </summary>
		public Template GetTemplate(string name)
		{
			string file = Path.Combine(path ?? Directory.GetCurrentDirectory(), name);
			if (!File.Exists(file))
				throw new ResourceNotFoundException("Unable to find resource '" + name + "'");
			return new Template(name, File.ReadAllText(file, Encoding.UTF8));
		}
	}
}
