using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Eds.DeviceNet
{
	/// <summary>
	/// Class to get a list of vendor ids and names.
	/// </summary>
	public class VendorIDs
	{
		/// <summary>
		/// Loaded once from DNVendor.xml in the assembly folder.
		/// </summary>
		private static VendorIDs instance;

		/// <summary>
		/// Gets an instance of the list of vendor IDs.
		/// </summary>
		public static VendorIDs Instance
		{
			get
			{
				if (instance == null) instance = new VendorIDs();
				return instance;
			}
		}

		/// <summary>
		/// A list of vendors.
		/// </summary>
		public VendorID[] Vendors;

		#region IComparers

		private class VendorIDComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				if (((VendorID)x).ID < ((VendorID)y).ID) return -1;
				if (((VendorID)x).ID > ((VendorID)y).ID) return 1;
				return 0;
			}
		}

		/// <summary>
		/// Comparer to sorts the list by vendor name.
		/// </summary>
		public class VendorNameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((VendorID)x).Name, ((VendorID)y).Name);
            }
        }
        #endregion

        /// <summary>
        /// If the file is missing or cannot be read, Vendors stays null.
        /// </summary>
        private VendorIDs()
		{
			var ids = new ArrayList();

			try
			{
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				using (Stream file = File.OpenRead(Path.Combine(path, "DNVendor.xml")))
				{
					var tReader = new XmlTextReader(file);
					// External entities are not resolved.
					tReader.XmlResolver = null;
					tReader.WhitespaceHandling = WhitespaceHandling.None;

					while (tReader.Read())
					{
						switch (tReader.NodeType)
						{
							case XmlNodeType.Element:
								// The root element is skipped. Only vendor elements produce
								// entries.
								if (tReader.Name == "vendors")
								{
									break;
								}

								if (tReader.Name != "vendor")
								{
									break;
								}

								try
								{
									// A missing or invalid id throws, and that vendor is skipped.
									var id = new VendorID(XmlConvert.ToUInt16(tReader["id"]), tReader["name"]);
									ids.Add(id);
								}
								catch (Exception)
								{
								}

								break;
						}

					}
				}

				Vendors = (VendorID[])ids.ToArray(typeof(VendorID));
				// Sorted by ID because GetVendor binary-searches with the same comparer.
				Array.Sort(Vendors, new VendorIDComparer());
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Get a vendor by ID.
		/// </summary>
		/// <param name="id">ID of the vendor.</param>
		/// <param name="vendor">Returned vendor name.</param>
		/// <returns>True if found.</returns>
		public bool GetVendor(int id, out VendorID vendor)
		{
			// id is cast to ushort, so values outside 0..65535 wrap. For example, 65537 searches
			// for 1.
			int ix = Array.BinarySearch(Vendors, new VendorID((ushort)id, string.Empty), new VendorIDComparer());
			if (ix < 0) // not found
			{
				// When not found, the vendor has ID 0 and an empty name.
				vendor = new VendorID(0, string.Empty);
				return false;
			}

			vendor = Vendors[ix];
			return true;
		}
	}
}
