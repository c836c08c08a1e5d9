/*
 * Keeps an in-memory catalogue of vendors and their products, read from vendor.xml and
 * products.xml in a settable directory and reached through one lazily created instance. Load reads
 * the product file first and then attaches products to each vendor by vendor ID. Both indexers
 * return the matching entry or add an Unknown placeholder. A placeholder becomes known once it is
 * given a name, and RemoveUnknownVendors prunes the ones that stay unknown, reporting whether any
 * kept entry was edited. Product images are loaded on first access, shrunk to fit 70x60, and fall
 * back to a shared default picture.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows.Forms;

using BraveNex;

namespace CanOpenProtocol
{
	public class VendorDB : System.Collections.IEnumerable
	{
		#region Enumerator

		/// <summary>
		/// Walks the live Vendors collection by position; index starts at -1, so Current is valid
		/// only after MoveNext has returned true.
		/// </summary>
		private class Enumerator : System.Collections.IEnumerator
		{
			private VendorDB vendorDB;
			private int index = -1;

			public Enumerator(VendorDB vendorDB)
			{
				this.vendorDB = vendorDB;
			}

			#region IEnumerator Members

			public void Reset()
			{
				index = -1;
			}

			public object Current
			{
				get
				{
					return vendorDB.Vendors[index];
				}
			}

			public bool MoveNext()
			{
				// The count is read on every call, so vendors appended during enumeration are also
				// visited.
				if (index + 1 >= vendorDB.Vendors.Count) return false;

				index++;
				return true;
			}

			#endregion
		}

		#endregion Enumerator

		#region Vendor

		public class Vendor
		{
			#region Product

			public class Product
			{
				#region Data members

				/// <summary>
				/// Shared by every Product and kept once loaded.
				/// </summary>
				private static Image defaultImage;
				private const int MaxImageHeight = 60;
				private const int MaxImageWidth = 70;

				private string name = RM.GetString("unknownProduct");
				private string imageFile = String.Empty;
				private Image image = null;
				/// <summary>
				/// Set after a failed attempt so the disk is not probed again on every Image read;
				/// cleared when ImageFile changes.
				/// </summary>
				private bool loadImageFailed = false;
				private bool loadDefaultImageFailed = false;

				#endregion

				#region Public properties

				public uint ID { get; private set; }
				public uint VendorID { get; private set; }

				public string Name
				{
					get { return name; }
					set
					{
						name = value;
						// Naming a placeholder product turns it into a real entry, which
						// RemoveUnknownProducts then keeps.
						this.Unknown = false;
						this.Dirty = true;
					}
				}

				public bool Dirty { get; private set; }

				public bool Unknown { get; private set; }

				public uint StandardNodeId { get; private set; }

				public string EdsFile { get; private set; } = String.Empty;
				public string CcdFile { get; private set; } = String.Empty;

				public string ImageFile
				{
					get { return imageFile; }
					set
					{
						// Assigning the same path keeps the cached image and the failure flag and
						// does not mark the product dirty.
						if (imageFile == value) return;
						loadImageFailed = false;
						image = null;
						imageFile = value;

						this.Dirty = true;
					}
				}
				/// <summary>
				/// Tries the product's own file, then the shared default; returns null if both
				/// loads failed.
				/// </summary>
				public Image Image
				{
					get
					{
						LoadImage();

						if (image != null) return image;

						LoadDefaultImage();
						return defaultImage;
					}
				}

				#endregion

				#region Constructors

				/// <summary>
				/// Expects the reader on a product element, with hexadecimal ids, so id="1A" gives
				/// 26. The final Read moves past the element, which the callers' loops rely on to
				/// make progress.
				/// </summary>
				public Product(XmlReader reader)
				{
					this.VendorID = Convert.ToUInt32(reader["vendorID"], 16);
					this.ID = Convert.ToUInt32(reader["id"], 16);
					this.name = reader["name"];

					string value = null;

					if ((value = reader["image"]) != null) this.imageFile = value;
					if ((value = reader["eds"]) != null) this.EdsFile = value;
					if ((value = reader["ccd"]) != null) this.CcdFile = value;

					if ((value = reader["StandardNodeId"]) != null) this.StandardNodeId = Convert.ToUInt32(value, 16);

					reader.Read();
				}

				/// <summary>
				/// Placeholder for an id not found in the files, created by the vendor indexer.
				/// </summary>
				public Product(uint id, uint vendorID)
				{
					this.ID = id;
					this.VendorID = vendorID;
					this.Unknown = true;
				}

				#endregion

				#region Private helpers

				private void LoadDefaultImage()
				{
					if (loadDefaultImageFailed || defaultImage != null) return;

					if (!LoadImage(System.IO.Path.Combine(Application.StartupPath, "eds\\canopen\\default.png"), out defaultImage)) loadDefaultImageFailed = true;
				}

				private void LoadImage()
				{
					if (loadImageFailed || imageFile == String.Empty || image != null) return;

					// The path is taken relative to the application start directory, not to
					// PathName.
					if (!LoadImage(System.IO.Path.Combine(Application.StartupPath, imageFile), out image)) loadImageFailed = true;
				}

				private bool LoadImage(string fileName, out Image image)
				{
					image = null;

					try
					{
						if (!System.IO.File.Exists(fileName)) return false;

						using (var fullSize = new Bitmap(fileName))
						{
							// Guards the divisions below against a zero dimension.
							if (fullSize.Width == 0 || fullSize.Height == 0) return false;

							// Only shrinks: a 140x60 image gives min(0.5, 1) = 0.5 and becomes
							// 70x30, while a 35x30 image keeps scale 1.
							var scale = Math.Min(Math.Min(1d, (double)MaxImageWidth / fullSize.Width), Math.Min(1d, (double)MaxImageHeight / fullSize.Height));
							image = new Bitmap(fullSize, (int)(fullSize.Width * scale), (int)(fullSize.Height * scale));
						}
					}
					catch (Exception)
					{
						// Any read or decode error becomes false, so the Image getter records the
						// failure instead of throwing.
						return false;
					}

					return true;
				}

				#endregion
			}

			#endregion Product

      #region Data members

      private string name = RM.GetString("unknownVendor");
		  private string department = RM.GetString("unknownDepartment");

      private bool dirty = false;
			private bool unknown = false;

			#endregion

			#region Public properties

			public uint ID {get; private set;}

			public List<Product> Products {get; private set;} = new List<Product>();

			public string Name
			{
				get{ return name; }
				set
				{
					name = value;
					unknown = false;
					dirty = true;
				}
			}

			public string Department
			{
				get{ return department; }
				set
				{
					department = value;
					unknown = false;
					dirty = true;
				}
			}

			/// <summary>
			/// Never returns null: an id not in Products gets an Unknown placeholder appended, so a
			/// read through this indexer can grow the list.
			/// </summary>
			public Product this[uint productID]
			{
				get
				{
					foreach (var p in Products) if (p.ID == productID) return p;

					var newProduct = new Product(productID, ID);
					Products.Add(newProduct);
					return newProduct;
				}
			}

			public bool Dirty { get { return dirty; } }
			public bool Unknown { get { return unknown; } }

			#endregion Public properties

			#region Constructors

			/// <summary>
			/// Reads the hexadecimal id, the company and an optional department (empty when
			/// absent), then steps inside and consumes product elements for as long as the reader
			/// stays on one.
			/// </summary>
			public Vendor(XmlReader reader)
			{
				ID = Convert.ToUInt32(reader["id"], 16);
		  		name = reader["company"];
				department = reader["department"] ?? String.Empty;

				System.Collections.ArrayList products = new System.Collections.ArrayList();

				reader.Read();
				while (reader.Name == "product")
				{
					products.Add(new Product(reader));
				}
				unknown = false;
			}

			public Vendor(uint id)
			{
				this.ID = id;
				unknown = true;
			}

			#endregion Constructors

			#region Other public members

			/// <summary>
			/// Rebuilds Products with only known entries; returns true when the vendor itself or
			/// any kept product was changed.
			/// </summary>
			public bool RemoveUnknownProducts()
			{
				var tmp = new List<Product>();
				var anyDirty = dirty;

				foreach (var p in Products) if (!p.Unknown)
					{
						tmp.Add(p);
						if (p.Dirty) anyDirty = true;
					}

				this.Products = tmp;
				return anyDirty;
			}

			public override string ToString()
			{
				return this.Name;
			}

			#endregion Other public members
		}

		#endregion Vendor

		#region Data members

		/// <summary>
		/// Created by Instance on first access; its constructor runs Load straight away.
		/// </summary>
		private static VendorDB instance = null;

		/// <summary>
		/// PathName must be set before the first Instance access, since Load runs in the
		/// constructor and then never again.
		/// </summary>
		private static string pathName = Application.StartupPath;

		private bool loaded = false;

    #endregion

    #region Public properties

    /// <summary>
    /// Loads if needed, then returns the matching vendor or appends an Unknown placeholder, which
    /// also raises the collection's change event.
    /// </summary>
    public Vendor this[uint vendorID]
		{
			get
			{
				lock(this)
				{
					if (!loaded) Load();

					var vendor = Vendors.FirstOrDefault(v => v.ID == vendorID);
					if (vendor != null) return vendor;

					var newVendor = new Vendor(vendorID);
					Vendors.Add(newVendor);

					return newVendor;
				}
			}
		}

		public static VendorDB Instance
		{
			get
			{
				if (instance == null) instance = new VendorDB();
				return instance;
			}
		}

		public ObservableCollection<Vendor> Vendors { get; private set; } = new ObservableCollection<Vendor>();

		private string VendorFileName
		{
			get { return System.IO.Path.Combine(pathName, "vendor.xml"); }
		}

		private string ProductsFileName
		{
			get { return System.IO.Path.Combine(pathName, "products.xml"); }
		}

		public static string PathName
		{
			set { pathName = value; }
		}

		#endregion Public properties

		#region Constructors

		private VendorDB()
		{
		  Load();
		}

		#endregion Constructors

		/// <summary>
		/// Load entire Database from ProductsFileName and VendorFileName
		/// </summary>
		private void Load()
		{
      // loaded is set in the finally block even after an error, so a broken file is reported once
      // and not retried.
      if (loaded) return;

			XmlTextReader reader = null;
      var loadedProducts = new List<Vendor.Product>();

      try
      {
        // Products are read first so that each vendor can take its products by VendorID while
        // vendors are read; products whose VendorID matches no vendor are not kept.
        using (reader = new XmlTextReader(ProductsFileName))
        {
          reader.XmlResolver = null;
          reader.WhitespaceHandling = WhitespaceHandling.None;
          reader.MoveToContent();

          reader.ReadStartElement("products");
          // The Product constructor advances the reader itself, and any other node is skipped with
          // Read, so the loop reaches EOF.
          while (!reader.EOF)
          {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "product")
              loadedProducts.Add(new Vendor.Product(reader));
            else
              reader.Read();
          }
        }
      }
      catch (Exception ex)
      {
        // A failure here still lets the vendor file load, leaving vendors without products.
        MessageBox.Show(string.Format(RM.GetString("mb.loadingVendorFailed"), ex.Message));
      }

      try
      {
				reader = new XmlTextReader(VendorFileName);
				reader.XmlResolver = null;
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();

				reader.ReadStartElement("list");
				while (!reader.EOF)
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "vendor")
					{
            Vendor vendor = new Vendor(reader);
            // Filters the whole product list once per vendor.
            vendor.Products.AddRange(loadedProducts.Where(p => p.VendorID == vendor.ID));
            Vendors.Add(vendor);
          }
					else
						reader.Read();
				}
			}
			catch (Exception ex)
			{
        MessageBox.Show(string.Format(RM.GetString("mb.loadingVendorFailed"), ex.Message));
			}
			finally
			{
				if (reader != null) reader.Close();
        loaded = true;
      }
		}

		/// <summary>
		/// Collects the ids of known vendors while pruning their unknown products, then removes all
		/// other vendors in a second pass.
		/// </summary>
		private bool RemoveUnknownVendors()
		{
			lock(this)
      {
        var keepVendors = new List<uint>();
        var anyDirty = false;

        foreach (var v in Vendors) if (!v.Unknown)
					{
						keepVendors.Add(v.ID);
            if (v.RemoveUnknownProducts()) anyDirty = true;
					}

				// Iterates over a copy, because the ObservableCollection cannot be changed while
				// it is being enumerated.
				foreach (var v in Vendors.ToList().Where(v => !keepVendors.Contains(v.ID)))
				{
					Vendors.Remove(v);
				}

        return anyDirty;
			}
		}

    #region IEnumerable Members

    /// <summary>
    /// Each call returns a fresh enumerator over the current Vendors.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		#endregion IEnumerable Members

	}
}
