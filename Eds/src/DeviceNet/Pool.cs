using System;
using System.Collections;

using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Eds.DeviceNet
{
	/// <summary>
	/// A class to manage an electronic data sheet file pool.
	/// </summary>
	public class Pool : IDisposable
	{
		/// <summary>
		/// Single shared pool. Instance creates it on first use and Reset drops it.
		/// </summary>
		private static Pool instance;

		/// <summary>
		/// Gets the instance of the eds pool. The first invocation loads the pool.
		/// </summary>
		/// <value>The eds pool.</value>
		public static Pool Instance
		{
			get
			{
				// The first access runs the constructor, which creates both pool folders and opens
				// or rebuilds the cache database.
				if (instance == null) instance = new Pool();
				return instance;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the instance of the eds pool has been created.
		/// </summary>
		public static bool InstanceExists
		{
			get => instance != null;
        }

		/// <summary>
		/// Resets the pool.
		/// </summary>
		/// <remarks>The next access to the Pool.Instance will reload the pool.
		/// This Should be called when a project is closed.</remarks>
		public static void Reset()
		{
			// The old instance is disposed so its cache is released before the next Instance
			// access builds a new pool.
			if (instance != null) instance.Dispose();
			instance = null;
		}

		#region EdsInfo

		/// <summary>
		/// Data about an eds file, including its Electronic key file, vendor name and product name.
		/// Can also be used to create a new eds file.
		/// </summary>
		public class EdsInfo
        {
            private DnEds eds;
			private readonly Pool pool;
			private ElectronicKey key;
			/// <summary>
			/// The key the file is currently stored under. Save compares it with Key to see whether
			/// the old file must be removed.
			/// </summary>
			internal ElectronicKey origKey;
			/// <summary>
			/// False only for an eds created in memory and not yet saved. The first Save then adds
			/// it to the cache instead of replacing an entry.
			/// </summary>
			internal bool origKeyValid;
			private string productName;
			private string vendorName;
            private readonly bool linear;

			/// <summary>
			/// The electronic key of the eds file.
			/// </summary>
			public ElectronicKey Key => key;

			/// <summary>
			/// The product name of the eds file.
			/// </summary>
			public string ProductName => productName;

			/// <summary>
			/// The vendor name of the eds file.
			/// </summary>
			public string VendorName => vendorName;

			/// <summary>
			/// The full path to the file in the pool.
			/// </summary>
			public string PoolFileName => linear ? pool.GetLinearFileName(key) : pool.GetFileName(key);

			/// <summary>
			/// True if the eds file is linear.
			/// </summary>
			public bool Linear => linear;

			internal EdsInfo(Pool pool, EdsCache.ICacheEds cacheEds, bool linear)
			{
				this.pool = pool;
				// Built from a cache entry. The file is not loaded yet and the stored key equals
				// the current key.
				key = origKey = cacheEds.Key;
				origKeyValid = true;
				productName = cacheEds.ProductName;
				vendorName = cacheEds.VendorName;
                this.linear = linear;
			}

			internal EdsInfo(Pool pool, bool linear)
			{
				eds = new DnEds();
				this.pool = pool;
				key = new ElectronicKey(eds);
				origKeyValid = false;
				productName = eds.DeviceSection.ProdName;
				vendorName = eds.DeviceSection.VendName;
                this.linear = linear;
				// The eds is already in memory, so the handler is attached now to keep Key and the
				// names up to date with edits.
				Attach();
			}

			internal EdsInfo(Pool pool, DnEds eds, bool linear)
			{
				this.pool = pool;
				this.linear = linear;
				SetEds(eds);
            }

			internal bool OrigKeyValid => origKeyValid;

			internal ElectronicKey OrigKey => origKey;

			internal bool EdsLoaded => eds != null;

			/// <summary>
			/// Loads the eds file.
			/// </summary>
			/// <remarks>The name of the loaded file will not be changed.</remarks>
			/// <returns>The electronic data sheet.</returns>
			public DnEds LoadEds()
			{
				if (linear) return LoadLinearEds();
				
				// An eds that is already loaded is returned as is, including unsaved edits.
				if (eds != null) return eds;
				try
				{
					// Load throws if the file is missing, unreadable or has no ModularSection. Any
					// failure returns null and leaves the eds unloaded.
					eds = pool.Load(key);
					Attach();
				}
				catch
				{
					return null;
				}

				return eds;
			}
            private DnEds LoadLinearEds()
            {
                if (eds != null) return eds;
                try
                {
                    eds = pool.LoadLinear(key);
                    Attach();
                }
                catch
                {
                    return null;
                }

                return eds;
            }

			/// <summary>
			/// Sets the data sheet.
			/// </summary>
			/// <param name="eds">electronic data sheet.</param>
			public void SetEds(DnEds eds)
			{
				// Detaching first stops the previous eds from changing this info.
				UnloadEds();
				this.eds = eds;
				// A file stored before stays under origKey until the next Save.
				key = new ElectronicKey(eds);
				productName = eds.DeviceSection.ProdName;
				vendorName = eds.DeviceSection.VendName;
				Attach();
			}

			/// <summary>
			/// Unloads the eds file.
			/// </summary>
			public void UnloadEds()
			{
				// Detach does nothing when no eds is loaded, so unloading twice is harmless.
				Detach();
				eds = null;
			}

			private void Attach()
			{
				// Callers must have set eds first, because this dereferences it.
				eds.DeviceSection.Modified += DeviceSection_Modified;
			}

			private void Detach()
			{
				if (!EdsLoaded) return;
				eds.DeviceSection.Modified -= DeviceSection_Modified;
            }

			/// <summary>
			/// The pool file name is built from Key, so editing any key field changes where the
			/// next Save writes.
			/// </summary>
			private void DeviceSection_Modified(object sender, DeviceSection.ModifiedArgs args)
			{
				switch (args.Modified)
				{
					case DeviceSection.ModifiedArgs.ModifiedEle.VendCode:
					case DeviceSection.ModifiedArgs.ModifiedEle.ProdCode:
					case DeviceSection.ModifiedArgs.ModifiedEle.ProdType:
					case DeviceSection.ModifiedArgs.ModifiedEle.MajRev:
					case DeviceSection.ModifiedArgs.ModifiedEle.MinRev:
						// Only Key is rebuilt. origKey keeps the old value so Save can still
						// remove the old file.
						key = new ElectronicKey(eds);
						break;
					case DeviceSection.ModifiedArgs.ModifiedEle.ProdName:
						productName = (string)eds.DeviceSection.prodName;
						break;
					case DeviceSection.ModifiedArgs.ModifiedEle.VendName:
						vendorName = (string)eds.DeviceSection.vendName;
						break;
				}
			}
		}

		#endregion

		private string poolPath;
        private string linearPath;
        private bool disposed;

		/// <summary>
		/// Resolved once, relative to the executable folder. Later changes to the setting are not
		/// picked up.
		/// </summary>
		private string PoolPath
		{
			get
			{
				if (poolPath != null) return poolPath;
				string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				return poolPath = Path.Combine(dir, ApplicationSettings.Settings.Instance.ModularEdsPoolLocation);
			}
		}

        private string LinearPath
        {
            get
            {
                if (linearPath != null) return linearPath;
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return linearPath = Path.Combine(dir, ApplicationSettings.Settings.Instance.LinearEdsPoolLocation);
            }
        }

		/// <summary>
		/// Release all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			if (!disposed)
			{
				disposed = true;
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (edsCache != null) edsCache.Dispose();
			}
		}

		private Pool()
		{
			var iMessageWindow = ControlsBase.CommonWindows.Instance.MessageWindow;

			// CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory(PoolPath);
			Directory.CreateDirectory(LinearPath);

			// Open cache or rebuild it
			if (File.Exists(EdsCache.DBName)) edsCache = new EdsCache();
			else RebuildCache();
		}

		/// <summary>
		/// Clears the in-memory lists, deletes the database and rescans only the modular pool
		/// folder.
		/// </summary>
		private void RebuildCache()
		{
			if (edsCache != null) edsCache.Dispose();
			edsCacheRacks = null;
			edsCacheModules = new Hashtable();

			try
			{
				// A failed delete is ignored and the cache is reopened.
				File.Delete(EdsCache.DBName);
			}
			catch { }

			edsCache = new EdsCache();
			var iMessageWindow = ControlsBase.CommonWindows.Instance.MessageWindow;
			string path = PoolPath;

			var dir = new DirectoryInfo(path);
			// A missing folder is created and leaves the cache empty.
			if (!dir.Exists)
			{
				dir.Create();
				return;
			}

			foreach (var file in dir.GetFiles("*.eds"))
			{
				try
				{
					var reader = new Reader.Reader();
					var eds = reader.Read(file.FullName, ControlsBase.CommonWindows.Instance.MessageWindow);

					// A file without a modular section fails at Racks below and is reported as not
					// loaded.
					if (IsRack(eds))
						edsCache.AddRack(new EdsCache.Rack(new ElectronicKey(eds), eds.DeviceSection.ProdName,
							eds.DeviceSection.VendName));
					else
					{
						var module = new EdsCache.Module(new ElectronicKey(eds), eds.DeviceSection.ProdName,
							eds.DeviceSection.VendName);
						edsCache.AddModule(module);
						AddModuleToRacks(module.Key, eds);
					}
				}
				catch (Exception)
				{
					// A bad file is reported and skipped, and the rebuild continues.
					iMessageWindow.Print(ControlsBase.MessageFileType.Eds, file.FullName, -1, -1, RM.GetString("msg.loadingFailed"));
				}
			}
		}

		private DnEds Load(ElectronicKey key)
		{
			var iMessageWindow = ControlsBase.CommonWindows.Instance.MessageWindow;
			string fileName = GetFileName(key);

			var eds = new Reader.Reader().Read(fileName, iMessageWindow);

			// Modular pool files must have a modular section. The exception makes EdsInfo.LoadEds
			// return null.
			if (eds.ModularSection == null)
			{
				iMessageWindow.Print(ControlsBase.MessageFileType.Eds, fileName, -1, -1, RM.GetString("err.ModularSectionNotFound"));
				throw new ApplicationException();
			}

			return eds;
        }

        private DnEds LoadLinear(ElectronicKey key)
        {
            return new Reader.Reader().Read(GetLinearFileName(key), ControlsBase.CommonWindows.Instance.MessageWindow);
        }

		/// <summary>
		/// Module lists per vendor ID. They are cleared whenever the pool content changes.
		/// </summary>
		private Hashtable edsCacheModules = new Hashtable();
		private readonly ArrayList edsInfoList = new ArrayList();

		/// <summary>
		/// Links the module to every rack named in its modular section.
		/// </summary>
		private void AddModuleToRacks(ElectronicKey moduleKey, DnEds eds)
		{
			var rackKeys = new ArrayList();
			foreach (RackFields rackInfo in eds.ModularSection.Racks)
			{
				rackKeys.Add(new ElectronicKey(rackInfo.VendorID, rackInfo.ProdType, rackInfo.ProdCode,
					rackInfo.MajorRev, rackInfo.MinorRev));
			}

			edsCache.AddModuleToRacks(moduleKey, (ElectronicKey[])rackKeys.ToArray(typeof(ElectronicKey)));
		}

		private void AddToCache(EdsInfo edsInfo)
		{
			// The cached lists would be stale after this add.
			edsCacheRacks = null;
			edsCacheModules = new Hashtable();

			// The info is listed even if loading fails below, so later lookups return this same
			// object.
			edsInfoList.Add(edsInfo);

			// Don't proceed of there is a problem loading the file.
			var eds = edsInfo.LoadEds();
			if (eds == null) return;

			// The second LoadEds returns the already loaded eds without reading it again.
			if (IsRack(edsInfo.LoadEds()))
				edsCache.AddRack(new EdsCache.Rack(edsInfo.Key, edsInfo.ProductName, edsInfo.VendorName));
			else
			{
				edsCache.AddModule(new EdsCache.Module(edsInfo.Key, edsInfo.ProductName, edsInfo.VendorName));
				AddModuleToRacks(edsInfo.Key, eds);
			}

			// The info is now stored under its current key, and later Saves compare against it.
			edsInfo.origKey = edsInfo.Key;
			edsInfo.origKeyValid = true;
		}

        private void AddLinearToCache(EdsInfo edsInfo)
        {
            edsInfoList.Add(edsInfo);

            // Don't proceed if there is a problem loading the file.
            var eds = edsInfo.LoadEds();
            if (eds == null) return;

            edsCache.AddLinear(new EdsCache.Linear(edsInfo.Key, edsInfo.ProductName, edsInfo.VendorName));

            edsInfo.origKey = edsInfo.Key;
            edsInfo.origKeyValid = true;
        }

		/// <summary>
		/// Create a new eds file.
		/// </summary>
		/// <param name="modular">Whether or not the new eds file is or will become a rack or module.
		/// True creates a eds file to become a rack or module eds file.
		/// False creates an eds file with no ModularSection section to become a linear eds file.</param>
		/// <returns>The new eds information.</returns>
		public EdsInfo CreateEds(bool modular)
        {
            // The linear flag is the inverse of modular.
            var edsInfo = new EdsInfo(this, !modular);
			// LoadEds returns the in-memory eds here, so the section is set on the new object.
			if (modular) edsInfo.LoadEds().modularSection = new ModularSection();
			return edsInfo;
		}

		/// <summary>
		/// Saves the eds file to the pool folder. Names it according to its key
		/// </summary>
		/// <param name="edsInfo"></param>
		public void Save(EdsInfo edsInfo)
		{
			// The file is written under the current key first. The file for the old key is removed
			// only after that.
			edsInfo.LoadEds().Save(GetFileName(edsInfo.Key));

			if (edsInfo.OrigKeyValid && edsInfo.Key != edsInfo.OrigKey)
			{
				// Remove deletes the old file and cache entry. AddToCache then registers the info
				// under its new key.
				Remove(edsInfo.OrigKey);
				AddToCache(edsInfo);
			}
			else if (!edsInfo.OrigKeyValid)
			{
				AddToCache(edsInfo);
			}
		}

        /// <summary>
        /// Saves the eds file to the pool folder. Names it according to its key
        /// </summary>
        /// <param name="edsInfo"></param>
        public void SaveLinear(EdsInfo edsInfo)
        {
            edsInfo.LoadEds().Save(GetLinearFileName(edsInfo.Key));

            if (edsInfo.OrigKeyValid && edsInfo.Key != edsInfo.OrigKey)
            {
                RemoveLinear(edsInfo.OrigKey);
                AddLinearToCache(edsInfo);
            }
            else if (!edsInfo.OrigKeyValid)
            {
                AddLinearToCache(edsInfo);
            }
        }

		/// <summary>
		/// Removes an eds file from the pool folder.
		/// </summary>
		/// <param name="edsInfo"></param>
		public void Remove(EdsInfo edsInfo)
		{
			Remove(edsInfo.Key);
		}

		private void Remove(ElectronicKey key)
		{
			// The cached lists would be stale after this removal.
			edsCacheRacks = null;
			edsCacheModules = new Hashtable();

			try
			{
				// Delete errors are ignored, so the cache entry is still dropped.
				File.Delete(GetFileName(key));
			}
			catch { }

			// A key is stored either as a rack or as a module.
			if (edsCache.GetRack(key) != null) edsCache.RemoveRack(key);
			else edsCache.RemoveModule(key);
		}

        /// <summary>
        /// Removes an eds file from the linear pool folder.
        /// </summary>
        /// <param name="edsInfo"></param>
        public void RemoveLinear(EdsInfo edsInfo)
        {
            RemoveLinear(edsInfo.Key);
        }

        private void RemoveLinear(ElectronicKey key)
        {
            try
            {
                File.Delete(GetLinearFileName(key));
            }
            catch { }

            edsCache.RemoveLinear(key);
        }

        /// <summary>
        /// Returns true if the eds file uses the rack structure.
        /// </summary>
        /// <param name="eds">electronic data sheet</param>
        /// <returns>rack eds file?</returns>
        public static bool IsRack(DnEds eds)
		{
            // Linear is checked first because a linear eds has no ModularSection to read
            // SlotsValid from.
            if (IsLinear(eds)) return false;
            return eds.ModularSection.SlotsValid;
        }

		/// <summary>
		/// Returns true if the eds file is linear.
		/// </summary>
		/// <param name="eds">electronic data sheet</param>
		/// <returns>linear eds file?</returns>
		public static bool IsLinear(DnEds eds)
		{
			return eds.ModularSection == null;
		}

		/// <summary>
		/// Matches on the key and both names, so every lookup shares one info object and its loaded
		/// eds.
		/// </summary>
		private EdsInfo FindEdsInfo(ElectronicKey key, string vendorName, string productName)
		{
			// Linear search is not terribly efficient, but should not be an issue with the number
			// of entries that will be searched.

			foreach (EdsInfo info in edsInfoList)
			{
				if (info.Key == key
					&& info.VendorName == vendorName
					&& info.ProductName == productName)
				{
					return info;
				}
			}

			// No info for the eds currently exists in the Pool
			return null;
		}

		private EdsInfo[] CacheRacksToPool(EdsCache.Rack[] racks)
		{
			var cacheEds = new EdsCache.ICacheEds[racks.Length];
			racks.CopyTo(cacheEds, 0);
			return CacheToPool(cacheEds, false);
		}

        private EdsInfo[] CacheRacksToPool(EdsCache.Module[] modules)
        {
            var cacheEds = new EdsCache.ICacheEds[modules.Length];
            modules.CopyTo(cacheEds, 0);
            return CacheToPool(cacheEds, false);
        }

        private EdsInfo[] CacheLinearToPool(EdsCache.Linear[] linear)
        {
            var cacheEds = new EdsCache.ICacheEds[linear.Length];
            linear.CopyTo(cacheEds, 0);
            return CacheToPool(cacheEds, true);
        }

        /// <summary>
        /// Existing infos are reused and new ones are registered, so repeated queries return the
        /// same objects. Empty input gives an empty array.
        /// </summary>
        private EdsInfo[] CacheToPool(EdsCache.ICacheEds[] cacheEds, bool linear)
		{
			var len = cacheEds.Length;
			var pool = new EdsInfo[len];

			for (var i = 0; i < len; i++)
			{
				pool[i] = FindEdsInfo(cacheEds[i].Key, cacheEds[i].VendorName, cacheEds[i].ProductName);
				if (pool[i] == null)
				{
					pool[i] = new EdsInfo(this, cacheEds[i], linear);
					edsInfoList.Add(pool[i]);
				}
			}

			return pool;
		}

		private EdsInfo[] edsCacheRacks;
        private EdsCache edsCache;

		/// <summary>
		/// Gets all rack eds files that exist in the pool folder.
		/// </summary>
		/// <returns>An array of rack eds files.</returns>
		public EdsInfo[] GetRacks()
		{
			// Reused until an add, a removal or a rebuild clears it.
			if (edsCacheRacks == null) edsCacheRacks = CacheRacksToPool(edsCache.GetAllRacks());
			return edsCacheRacks;
		}

		/// <summary>
		/// Gets all the racks that might accept the module.
		/// </summary>
		/// <param name="module">Key of the module.</param>
		/// <returns>An array of rack eds files.</returns>
		public EdsInfo[] GetRacks(ElectronicKey module)
		{
			// Not cached. Each call queries the database.
			return CacheRacksToPool(edsCache.Racks(module));
		}

		/// <summary>
		/// Gets all the racks from a vendor.
		/// </summary>
		/// <param name="vendorID">Vendor ID.</param>
		/// <returns>An array of rack eds files.</returns>
		public EdsInfo[] GetRacks(ushort vendorID)
		{
			return CacheRacksToPool(edsCache.GetRacksFromVendor(vendorID));
		}

		/// <summary>
		/// Gets rack with the given key.
		/// </summary>
		/// <param name="rack">Key of the rack.</param>
		/// <returns>A rack file.</returns>
		public EdsInfo GetRack(ElectronicKey rack)
		{
			// Null when no rack with this key is in the cache.
			var cache = edsCache.GetRack(rack);
			if (cache == null) return null;

			var info = FindEdsInfo(cache.Key, cache.VendorName, cache.ProductName);
			if (info == null)
			{
				info = new EdsInfo(this, cache, false);
				edsInfoList.Add(info);
			}
			return info;
		}

		private bool FitsInRack(ElectronicKey rackKey, ElectronicKey module)
		{
			foreach (var info in GetModules(rackKey))
				if (info.Key == module) return true;
			return false;
		}

		/// <summary>
		/// Gets all module eds files that can go in the rack.
		/// </summary>
		/// <param name="rack">Key of the rack.</param>
		/// <returns>An array of module eds files.</returns>
		public EdsInfo[] GetModules(ElectronicKey rack)
		{
			return CacheRacksToPool(edsCache.Modules(rack));
		}

		/// <summary>
		/// Gets all modules from a vendor.
		/// </summary>
		/// <param name="vendorID">Vendor ID.</param>
		/// <returns>An array of module eds files.</returns>
		public EdsInfo[] GetModules(ushort vendorID)
		{
			// The Hashtable returns null for a vendor that is not cached yet, which triggers the
			// database query.
			var mods = (EdsInfo[])edsCacheModules[vendorID];
			if (mods == null)
			{
				mods = CacheRacksToPool(edsCache.GetModulesFromVendor(vendorID));
				edsCacheModules[vendorID] = mods;
			}
			return mods;
		}

        /// <summary>
        /// Gets all linear eds files from a vendor.
        /// </summary>
        /// <param name="vendorID">Vendor ID.</param>
        /// <returns>An array of linear eds files.</returns>
        public EdsInfo[] GetLinear(ushort vendorID)
        {
            return CacheLinearToPool(edsCache.GetLinearFromVendor(vendorID));
        }

		/// <summary>
		/// Gets a list of vendor IDs that have module electronic data sheets.
		/// </summary>
		/// <returns>Array of vendor IDs.</returns>
		public ushort[] GetAllModuleVendors()
		{
			return edsCache.GetAllModuleVendors();
		}

		/// <summary>
		/// Gets a list of vendor IDs that have linear electronic data sheets.
		/// </summary>
		/// <returns>Array of vendor IDs.</returns>
		public ushort[] GetAllLinearVendors()
		{
			return edsCache.GetAllLinearVendors();
		}

		/// <summary>
		/// Gets the full path to an eds file. The key determines what the file name will be.
		/// </summary>
		/// <param name="key">Key of the eds file.</param>
		/// <returns>Full path to the eds file.</returns>
		public string GetFileName(ElectronicKey key)
		{
			// For example, VendCode 1, ProdType 12, ProdCode 42, MajRev 1 and MinRev 3 give
			// "0001000C002A0103.eds".
			string fileName = $"{key.VendCode:X4}{key.ProdType:X4}{key.ProdCode:X4}{key.MajRev:X2}{key.MinRev:X2}.eds";
			return Path.Combine(PoolPath, fileName);
		}

        /// <summary>
        /// Gets the full path to a linear eds file. The key determines what the file name will be.
        /// </summary>
        /// <param name="key">Key of the eds file.</param>
        /// <returns>Full path to the linear eds file.</returns>
        public string GetLinearFileName(ElectronicKey key)
        {
            // Same naming as modular files. The separate folder keeps the two kinds apart.
            string fileName = $"{key.VendCode:X4}{key.ProdType:X4}{key.ProdCode:X4}{key.MajRev:X2}{key.MinRev:X2}.eds";
            return Path.Combine(LinearPath, fileName);
        }

		/// <summary>
		/// Imports an Electronic data sheet, moving it to the pool folder.
		/// </summary>
		/// <param name="edsFile"></param>
		/// <returns>Information about the eds file immported. Null if import failed.</returns>
		public EdsInfo Import(string edsFile)
		{
			var iMessageWindow = ControlsBase.CommonWindows.Instance.MessageWindow;
			// If the counter records any message while reading, the import is rejected.
			var counter = new ControlsBase.MessageCounter(iMessageWindow);

			try
			{
				var reader = new Reader.Reader();
				DnEds eds = reader.Read(edsFile, counter);

				if (counter.Count > 0)
				{
					iMessageWindow.Print(ControlsBase.MessageFileType.Eds, edsFile, -1, -1, RM.GetString("msg.importFailed"));
					return null;
				}

				var deviceSection = eds.DeviceSection;
				if (!IsLinear(eds))
				{
					string fileName = GetFileName(new ElectronicKey(eds));

					// Asks before overwriting. Cancel returns null and changes nothing.
					if (File.Exists(fileName))
						if (MessageBox.Show(string.Format(RM.GetString("msg.edsAlreadyExists"), fileName), RM.GetString("msg.overwrite"),
								MessageBoxButtons.OKCancel) != DialogResult.OK)
							return null;

					// The source file is copied byte for byte, not re-saved from the parsed eds.
					File.Copy(edsFile, fileName, true);

					var info = new EdsInfo(this, eds, false);
					AddToCache(info);
					return info;
				}
				string linearFileName = GetLinearFileName(new ElectronicKey(eds));

				if (File.Exists(linearFileName))
					if (MessageBox.Show(string.Format(RM.GetString("msg.edsAlreadyExists"), linearFileName), RM.GetString("msg.overwrite"), MessageBoxButtons.OKCancel) != DialogResult.OK)
						return null;

				File.Copy(edsFile, linearFileName, true);

				var infoLinear = new EdsInfo(this, eds, true);
				AddLinearToCache(infoLinear);
				return infoLinear;
			}
			catch (Exception)
			{
				iMessageWindow.Print(ControlsBase.MessageFileType.Eds, edsFile, -1, -1, RM.GetString("msg.importFailed2"));
				return null;
			}
		}

	}
}
