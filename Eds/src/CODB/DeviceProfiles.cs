/*
 * Loads the device profile list from profiles.xml in the directory of the executing assembly when
 * constructed, looks profiles up by number, and writes the list back to that file. Save and the
 * private Load share one XML layout: a Profiles root with a version attribute, DeviceProfile
 * elements carrying number and name attributes, and CODB children whose file attribute holds one
 * entry of the profile's CODBs array. Errors in either direction are shown in a message box
 * instead of being thrown. After a failed load, profiles keeps its previous value, which is null
 * when the constructor's load fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections;

namespace Eds.CODB
{
	public class DeviceProfiles
	{
		/// <summary>
		/// Set only by Load; Find and Save iterate it directly.
		/// </summary>
		public DeviceProfile[] profiles = null;

		public DeviceProfiles()
		{
			Load();
		}

		/// <summary>
		/// Linear search that returns the first profile with a matching Number, or null; later
		/// duplicates are never reached.
		/// </summary>
		public DeviceProfile Find(ushort profileNumber)
		{
			foreach (DeviceProfile dp in profiles)
        		if (dp.Number==profileNumber)
					return dp;

			return null;
		}

		public void Save()
		{
			XmlTextWriter writer=null;
			try
			{
				string filename=Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);

				// Combining ".\profiles.xml" with the assembly directory still names a file in
				// that same directory, so Save and Load use one path.
				writer=new XmlTextWriter(Path.Combine(filename, @".\profiles.xml"),null);
				writer.Formatting=Formatting.Indented;
				writer.WriteStartElement("Profiles");
				writer.WriteAttributeString("version", "1.0");

				foreach (DeviceProfile dp in profiles)
				{
					writer.WriteStartElement("DeviceProfile");
					writer.WriteAttributeString("number", dp.Number.ToString());
					writer.WriteAttributeString("name", dp.Name);

					foreach (string codb in dp.CODBs)
					{
						writer.WriteStartElement("CODB");
						writer.WriteAttributeString("file", codb);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				// Closes the Profiles root; the Close in the finally block flushes and releases
				// the file.
				writer.WriteEndElement();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
			finally
			{
				if (writer!=null)
					writer.Close();
			}
		}

		public void Load()
		{
			try
			{
				string filename=Path.GetDirectoryName(
					Assembly.GetExecutingAssembly().Location);

				profiles=Load(Path.Combine(filename, @".\profiles.xml"));
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
            }
			finally
			{
			}
		}

		/// <summary>
		/// The reader is forward-only. A DeviceProfile start element opens a new profile and CODB
		/// list, each CODB start element adds its file attribute, and the DeviceProfile end element
		/// stores the list and commits the profile.
		/// </summary>
		private DeviceProfile[] Load(string fileName)
		{
			ArrayList profiles=new ArrayList();
			DeviceProfile profile = null;
			ArrayList codbs=null;

			XmlTextReader reader=new XmlTextReader(fileName);
			try
			{
			reader.WhitespaceHandling=WhitespaceHandling.None;
			// A null resolver keeps the reader from resolving external DTDs or entities.
			reader.XmlResolver=null;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element :
						switch (reader.Name)
						{
							case "Profiles":
								break;

							case "DeviceProfile":
								profile=new DeviceProfile();
								codbs=new ArrayList();
								// ushort.Parse throws when the number attribute is missing or
								// outside 0 to 65535, and that aborts the whole load.
								profile.Number=ushort.Parse(reader["number"]);
								profile.Name=reader["name"];
								break;

							case "CODB":
								// A CODB element that appears outside any DeviceProfile is
								// ignored, because profile is null there.
								if (profile!=null && codbs!=null)
                        			codbs.Add(reader["file"]);
								break;
						}
						break;

					case XmlNodeType.EndElement :
						switch (reader.Name)
						{
							case "DeviceProfile":
								if (profile!=null && codbs!=null)
								{
									profile.CODBs=(string[])codbs.ToArray(typeof(string));
									profiles.Add(profile);
									// Resetting both to null means a stray DeviceProfile end tag
									// adds nothing.
									profile=null;
									codbs=null;
								}
								break;
						}
						break;
				}
			}

			}
			finally
			{
				reader.Close();
			}

			return (DeviceProfile[])profiles.ToArray(typeof(DeviceProfile));
		}
	}
}
