using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;
using ControlsBase;

namespace Eds.CODB
{
	/// <summary>
	/// Object database read from the profile's database files.
	/// </summary>
	public class Codb
	{
		// Name of the file being read
		static string fileName = String.Empty;

		// Message window
		static IMessageWindow messageWindow = null;

		private ObjectTable objectTable = new ObjectTable();
		public ObjectTable ObjectTable
		{
			get { return objectTable; }
		}

		private DeviceProfile profile = null;
		public DeviceProfile Profile
		{
			get { return profile; }
			set { profile = value; }
		}

		private static void Print(int line, string message)
		{
			if (messageWindow != null)
				messageWindow.Print(fileName, line, -1, message);
		}

		public Codb(IMessageWindow messageWindow, DeviceProfile deviceProfile)
		{
			Codb.messageWindow = messageWindow;
			Profile = deviceProfile;

			// Files are read in order, so a reference line can point to an object loaded from an
			// earlier file.
			foreach (string filename in deviceProfile.CODBs)
				Read(filename);
		}

		private void Read(string p_filename)
		{
			// Path relative to the assembly directory
			string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			p_filename = Path.Combine(path, p_filename);
			// Print always reports against this static name, so it must be set before any line is
			// read; a later Codb instance overwrites it.
			fileName = p_filename;
			try
			{

				using(StreamReader reader = new StreamReader(File.OpenRead(p_filename), System.Text.Encoding.ASCII))
				{
					// Line number
					int index = 0;

					// The line number counts every line read, including blank and comment lines,
					// so reported numbers match the file.
					string line = string.Empty;
	
					// Each line
					while ((line = reader.ReadLine()) != null)
					{
						// Increase line number 
						index++;

						// Remove white space
						line = line.Trim();

						// Line empty or comment
						if (line == String.Empty || line.StartsWith("#"))
							continue;
				
						// Split line
						string[] split = line.Split(':');

						// Delete unnecessary space
						for (int i=0;i<split.Length;i++)
							split[i] = split[i].Trim();
			
						// New CODBEntry
						ObjectEntry entry = null;

						// Obejct or Subobject line
						if (split.Length == 24 || split.Length == 23 || split.Length == 22)
						{
							try
							{
								// An empty second field marks an object line. Otherwise it is a
								// subobject, which needs its object read on an earlier line.
								if (split[1] == String.Empty)
									// Create new object entry
									entry = new ObjectEntry(split);
								else
								{
									// Create new subobject entry
									SubindexEntry subEntry = new SubindexEntry(split);
									// Look for object entry with object ID
									entry = objectTable[subEntry.Data.ObjectID];
									// Not found, continue
									if (entry == null)
									{
										// Print message
										Print(index, String.Format(RM.GetString("msg.objectNotFound"), subEntry.Data.ObjectID));
										// An orphaned subobject is dropped, not added to the
										// table.
										continue;
									}
								
									// Add subentry
									entry.Entry.Subindex.Add(subEntry);

									// continue
									continue;
								}
							} 
							catch(EntryData.EntryDataException de)
							{
								// Only the faulty line is skipped; reading continues.
								Print(index, de.Message);
								continue;
							}
						}
						else
						{
							// Refered entry line
							string[] refered = line.Split('=');

							// Refered line
							if (refered.Length == 2 && refered[0].StartsWith("$"))
							{
								try
								{
									// Remove "$" from string
									refered[0] = refered[0].Substring(1);

									// Get object ID and referedID
									ushort objectID = Convert.ToUInt16(refered[0],16);
									// Both sides are hex, so "$1A00=1600" makes object 0x1A00 from
									// the already loaded object 0x1600.
									ObjectEntry target = objectTable[Convert.ToUInt16(refered[1],16)];

									// Refered target object not found
									if (target == null)
									{
										// Print error
										Print(index, RM.GetString("msg.referedObjectNotFound"));
										continue;
									}
															
									entry = new ObjectEntry(objectID, target);
								}
								catch (Exception)
								{
									// Print error
									Print(index, RM.GetString("msg.invalidObjectIndex"));
									// Non-hex text or values above 0xFFFF end up here.
									continue;
								} 
							}
							else
							{
								Print(index, RM.GetString("msg.invalidLine"));
								continue;
							}
						}
						
						// Add to table
						objectTable.Add(entry.ObjectID, entry);
					}
				}
			}
			catch (Exception e)
			{
				// A failure here stops the rest of this file; the next file is still read.
				Print(-1, string.Format(RM.GetString("msg.errorOpening"), p_filename, e.Message));
			}
		}

		public ObjectEntry this [ushort objectID]
		{
			get{ return objectTable[objectID]; }
		}

		/// <summary>
		/// Gets all mandatory objects
		/// </summary>
		/// <returns></returns>
		public ObjectEntry[] GetAllMandatory()
		{
			// Returns an empty array when no object is mandatory.
			ArrayList list = new ArrayList();
			
			// Look up all mandatory objects
			foreach (ObjectEntry entry in objectTable.Values)
				if (entry.Entry.Data.Required == EntryData.Require.Mandatory)
					list.Add(entry);

			// Create array
			return (ObjectEntry[])list.ToArray(typeof(ObjectEntry));
		}
	}
}
