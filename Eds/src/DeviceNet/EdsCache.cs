using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;


namespace Eds.DeviceNet
{
	#region EdsCache
	/// <summary>
	/// Stores and retrieves DeviceNetFiles used in the EdsPool
	/// </summary>
	public class EdsCache : IDisposable
	{
		const string DBVersion = "1.0";
		static string dbName;

		/// <summary>
		/// Path to which all the EDS files would be stored... Will be used along with the "ApplicationSettings.Settings.Instance.EdsPoolLocation" 
		/// which would be appended to create the final Connection string...
		/// In the absence of this path, the default path would correspond to that of the currently executing assembly...
		/// </summary>
		/// Developed this way there is scope for the EDS files to be loaded dynamically as per the need.... All there is need for the PathToDb to
		/// be set as per the need of the application...
		public static string PathToDb { get; set; }
		public static string DBName
		{
			get
			{
				// The path is worked out once and cached for the process, so PathToDb must be set
				// before the first access to take effect. Setting it afterwards changes nothing.
				if (dbName == null)
				{
					if (string.IsNullOrEmpty(PathToDb))
					{
						// Without PathToDb, the cache sits under the executing assembly's folder,
						// for example <assemblyDir>\<EdsPoolLocation>\eds.cache.
						dbName = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ApplicationSettings.Settings.Instance.EdsPoolLocation), "eds.cache");
					}
					else
					{
						dbName = Path.Combine(Path.Combine(PathToDb, ApplicationSettings.Settings.Instance.EdsPoolLocation), "eds.cache");
					}
				}
				return dbName;
			}
		}

		IDbConnection conn = new SQLiteConnection();
		bool disposed = false;

		#region ICacheEds
		/// <summary>
		/// Abstraction of an eds/rack in the cache.
		/// </summary>
		public interface ICacheEds
		{
			ElectronicKey Key { get; }
			string ProductName { get; }
			string VendorName { get; }
		} //ICacheEds
		#endregion

		#region Rack class
		/// <summary>
		/// Abstraction of a rack in the autoscan cache...
		/// </summary>
		public class Rack : ICacheEds
		{
			ElectronicKey key;
			string productName, vendorName;
			public ElectronicKey Key { get { return key; } }
			public string ProductName { get { return productName; } }
			public string VendorName { get { return vendorName; } }

			public Rack(ElectronicKey key, string productName, string vendorName)
			{
				this.key = key;
				this.productName = productName;
				this.vendorName = vendorName;
			}
		} //Rack class
		#endregion

		#region Module class
		/// <summary>
		/// Used to abstract information about a module in the autoscan cache
		/// </summary>
		public class Module : ICacheEds
		{
			ElectronicKey key;
			string productName, vendorName;
			public ElectronicKey Key { get { return key; } }
			public string ProductName { get { return productName; } }
			public string VendorName { get { return vendorName; } }

			public Module(ElectronicKey key, string productName, string vendorName)
			{
				this.key = key;
				this.productName = productName;
				this.vendorName = vendorName;
			}
		}//Module class
		#endregion

		/// <summary>
		/// Class used to abstract a linear motor object from the autoscan cache...
		/// </summary>
		public class Linear : ICacheEds
		{
			ElectronicKey key;
			string productName, vendorName;
			public ElectronicKey Key { get { return key; } }
			public string ProductName { get { return productName; } }
			public string VendorName { get { return vendorName; } }

			public Linear(ElectronicKey key, string productName, string vendorName)
			{
				this.key = key;
				this.productName = productName;
				this.vendorName = vendorName;
			}
		}//Linear class

		#region constructor, open
		/// <summary>
		/// Opens or creates an edscache and readies it for transactions.
		/// </summary>
		/// <exception cref="System.ApplicationException">In the event of an error.</exception>
		public EdsCache()
		{
			Open();
		} //EdsCache constructor

		/// <summary>
		/// Opens or creates an edscache and readies it for transactions.
		/// </summary>
		void Open()
		{
			// Decide before opening, because opening the connection creates the file, and the
			// check could no longer tell a new cache from an old one.
			bool create = !File.Exists(DBName);
			if (create)
				Directory.CreateDirectory(Path.GetDirectoryName(DBName));

			// New=True only when the file was absent before opening, so an existing cache is never
			// recreated; Synchronous=Off trades durability on power loss for faster writes.
			conn.ConnectionString = "Data Source=" + DBName + ";" +
				(create ? "New=True;" : "New=False;") +
				"Compress=True;UTF8Encoding=True;Synchronous=Off";
			conn.Open();
			if (conn.State != ConnectionState.Open)
				throw new ApplicationException(string.Format(RM.GetString("err.openingFailed"), DBName));

			// Tables are built only for a freshly created file. A file that exists but has no
			// tables gets none, and later queries against it fail.
			if (create)
				CreateTables();
		} //Open
		#endregion

		#region CreateTables
		/// <summary>
		/// Called when a new EDS cache database is created.  Populates the new database with the appropriate tables.
		/// </summary>
		void CreateTables()
		{
			// create a transaction
			using (IDbTransaction trans = conn.BeginTransaction())
			{
				IDbCommand command = conn.CreateCommand();

				#region properties table
				// The properties table holds the schema version. It is written once, when the
				// database is created.
				command.CommandText = @"CREATE TABLE properties (
name text primary key, 
value text)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				command.CommandText = @"INSERT INTO properties VALUES (
""version"",""" + DBVersion + @""")";
				command.ExecuteNonQuery();
				#endregion

				#region racks table
				command = conn.CreateCommand();
				// The column order here is relied on by the positional INSERT in AddRack and by
				// the ordinals read from SELECT * (id at 0, key at 1 to 5, names at 6 and 7, valid
				// at 8). Reordering the columns breaks all of these.
				command.CommandText = @"CREATE TABLE racks (
id integer primary key, 
vendor_id integer, 
product_type integer, 
product_code integer, 
major_rev integer, 
minor_rev integer, 
product_name text, 
vendor_name text,
valid boolean)";
				command.ExecuteNonQuery();
				#endregion

				#region modules table
				command = conn.CreateCommand();
				// Modules have no valid column. A module is either present or deleted outright.
				command.CommandText = @"CREATE TABLE modules (
id integer primary key, 
vendor_id integer, 
product_type integer, 
product_code integer, 
major_rev integer, 
minor_rev integer, 
product_name text, 
vendor_name text)";
				command.ExecuteNonQuery();
				#endregion

				#region fits
				command = conn.CreateCommand();
				// fits links racks.id to modules.id. Those ids must stay stable across updates, so
				// AddRack and AddModule update rows in place rather than reinserting them.
				command.CommandText = @"CREATE TABLE fits (
rack_id integer, 
module_id integer)";
				command.ExecuteNonQuery();
				#endregion

				#region linear motors table
				command = conn.CreateCommand();
				command.CommandText = @"CREATE TABLE linear (
id integer primary key, 
vendor_id integer, 
product_type integer, 
product_code integer, 
major_rev integer, 
minor_rev integer, 
product_name text, 
vendor_name text)";
				command.ExecuteNonQuery();
				#endregion

				#region Indices
				command = conn.CreateCommand();
				// The unique five-part key index means at most one row matches a full key. That is
				// why the ID lookups read only the first row.
				command.CommandText = @"CREATE UNIQUE INDEX rack_index ON racks (
vendor_id, product_type, product_code, major_rev, minor_rev)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				command.CommandText = @"CREATE UNIQUE INDEX module_index ON modules (
vendor_id, product_type, product_code, major_rev, minor_rev)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				// This unique pair index is what lets the INSERT OR IGNORE in AddModuleToRacks
				// skip a fit that already exists.
				command.CommandText = @"CREATE UNIQUE INDEX fits_index ON fits (rack_id, module_id)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				command.CommandText = "CREATE INDEX fits_rack_index ON fits (rack_id)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				command.CommandText = "CREATE INDEX fits_module_index ON fits (module_id)";
				command.ExecuteNonQuery();

				command = conn.CreateCommand();
				command.CommandText = @"CREATE UNIQUE INDEX linear_index ON linear (
vendor_id, product_type, product_code, major_rev, minor_rev)";
				command.ExecuteNonQuery();
				#endregion

				// commit the transaction
				trans.Commit();
			} //using transaction
		} //CreateTables
		#endregion

		#region AddParam
		/// <summary>
		/// Adds a named string parameter to a SQL command object
		/// </summary>
		/// <param name="cmd">The command</param>
		/// <param name="name">The parameter name in the command (eg: @foo)</param>
		/// <param name="value">The value of the parameter</param>
		void AddParam(IDbCommand cmd, string name, string value)
		{
			// Every value is bound as text, including the numeric key parts, which are passed
			// through ToString() first.
			SQLiteParameter param = new SQLiteParameter(name, DbType.String);
			param.Value = value;
			cmd.Parameters.Add(param);
		} //AddParam
		#endregion

		#region Modules
		/// <summary>
		/// Returns the list of modules that fit a rack.
		/// </summary>
		/// <param name="rack">
		/// The electronic key to the rack we want to check for fitting modules.  May be wildcarded though typically only ProductCode will be wildcarded.
		/// </param>
		/// <returns>An array of ElectronicKeys to compatible modules.</returns>
		public Module[] Modules(ElectronicKey rack)
		{
			// get the ID
			int rackID = RackID(rack);
			if (rackID == -1)
				return new Module[0];
			else
			{
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = @"SELECT modules.vendor_id, modules.product_type, modules.product_code, modules.major_rev, modules.minor_rev, modules.product_name, modules.vendor_name FROM fits, modules WHERE ";
					command.CommandText += "fits.rack_id=\"" + rackID.ToString() + "\" AND ";
					command.CommandText += "fits.module_id=modules.id";
					List<Module> modList = new List<Module>();
					using (IDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Column ordinals follow the SELECT list above: the key parts are at 0
							// to 4 and the names at 5 and 6.
							modList.Add(new Module(
                                new ElectronicKey((ushort)reader.GetInt16(0), (ushort)reader.GetInt16(1), (ushort)reader.GetInt16(2), reader.GetByte(3), reader.GetByte(4)),
								reader.GetString(5), reader.GetString(6)));
						}
					}
					return modList.ToArray();
				}
			}
		} //Modules
		#endregion

		#region Racks
		/// <summary>
		/// Returns the list of racks that a module fits in.
		/// </summary>
		/// <param name="module">
		/// The electronic key to the module we want to check for fitting racks.  May be wildcarded though typically only ProductCode will be wildcarded.
		/// </param>
		/// <returns>An array of ElectronicKeys to compatible racks.</returns>
		public Rack[] Racks(ElectronicKey module)
		{
			// get the ID
			int moduleID = ModuleID(module);
			if (moduleID == -1)
				return new Rack[0];
			else
			{
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = @"SELECT racks.vendor_id, racks.product_type, racks.product_code, racks.major_rev, racks.minor_rev, racks.product_name, racks.vendor_name FROM fits, racks WHERE ";
					command.CommandText += "fits.module_id=\"" + moduleID.ToString() + "\" AND ";
					command.CommandText += "fits.rack_id=racks.id AND ";
					// This compares against the same "True" text that AddRack stores.
					command.CommandText += "racks.valid=\"" + true.ToString() + "\"";

					List<Rack> rackList = new List<Rack>();
					using (IDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							rackList.Add(new Rack(
                                new ElectronicKey((ushort)reader.GetInt16(0), (ushort)reader.GetInt16(1), (ushort)reader.GetInt16(2), reader.GetByte(3), reader.GetByte(4)),
								reader.GetString(5), reader.GetString(6)));
						}
					}
					return rackList.ToArray();
				}
			}
		} //Racks
		#endregion

		#region RackID
		/// <summary>
		/// Helper function to get the ID of a rack from its key.
		/// </summary>
		/// <param name="rack">The electronic key of the rack for which to search</param>
		/// <returns>The ID, or -1 if not found</returns>
		private int RackID(ElectronicKey rack)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT id FROM racks";
				WhereRack(command, rack);

				using (IDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return -1;
					return reader.GetInt32(0);
				}
			}
		} //RackID
		#endregion

		#region WhereRack
		/// <summary>
		/// Helper function to add a parameterized WHERE clause, optimized for racks, to the command.
		/// </summary>
		/// <param name="cmd">The command to use.</param>
		/// <param name="rack">The rack electronic key which we want to check.</param>
		private void WhereRack(IDbCommand cmd, ElectronicKey rack)
		{
			// All five key parts must match exactly; nothing here treats any part as a wildcard.
			cmd.CommandText += " WHERE vendor_id=@VendCode AND product_type=@ProdType AND product_code=@ProdCode AND major_rev=@MajRev AND minor_rev=@MinRev";
			AddParam(cmd, "@VendCode", rack.VendCode.ToString());
			AddParam(cmd, "@ProdType", rack.ProdType.ToString());
			AddParam(cmd, "@ProdCode", rack.ProdCode.ToString());
			AddParam(cmd, "@MajRev", rack.MajRev.ToString());
			AddParam(cmd, "@MinRev", rack.MinRev.ToString());
		} //WhereRack

		/// <summary>
		/// This overload matches on the row id. Callers use it once they already hold an id from
		/// RackID.
		/// </summary>
		private void WhereRack(IDbCommand cmd, int rackID)
		{
			cmd.CommandText += " WHERE id=\"" + rackID.ToString() + "\"";
		} //WhereRack
		#endregion

		#region ModuleID
		/// <summary>
		/// Helper function to get the ID of a module from its key.
		/// </summary>
		/// <param name="module">The electronic key of the module for which to search</param>
		/// <returns>The ID, or -1 if not found</returns>
		private int ModuleID(ElectronicKey module)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT id FROM modules";
				WhereModule(command, module);
				using (IDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return -1;
					return reader.GetInt32(0);
				}
			}
		} //ModuleID
		#endregion

		#region WhereModule
		/// <summary>
		/// Helper function to add a parameterized WHERE clause, optimized for modules, to the command.
		/// </summary>
		/// <param name="cmd">The command to use.</param>
		/// <param name="module">The module electronic key which we want to check.</param>
		private void WhereModule(IDbCommand cmd, ElectronicKey module)
		{
			cmd.CommandText += " WHERE vendor_id=@VendCode AND product_type=@ProdType AND product_code=@ProdCode AND major_rev=@MajRev AND minor_rev=@MinRev";
			AddParam(cmd, "@VendCode", module.VendCode.ToString());
			AddParam(cmd, "@ProdType", module.ProdType.ToString());
			AddParam(cmd, "@ProdCode", module.ProdCode.ToString());
			AddParam(cmd, "@MajRev", module.MajRev.ToString());
			AddParam(cmd, "@MinRev", module.MinRev.ToString());
		} //WhereModule

		private void WhereModule(IDbCommand cmd, int moduleID)
		{
			cmd.CommandText += " WHERE id=\"" + moduleID.ToString() + "\"";
		} //WhereModule
		#endregion

		#region AddRack
		/// <summary>
		/// Public entry point to add a rack which does not already exist in the cache.
		/// All racks added via this function are considered valid--i.e. added via eds file.
		/// </summary>
		/// <param name="rack">The rack to add...</param>
		public void AddRack(Rack rack)
		{
			// Public adds always store the rack as valid. Only AddModuleToRacks registers racks as
			// invalid.
			AddRack(rack, true);
		} //AddRack
		#endregion

		#region AddRack
		/// <summary>
		/// Internal function that adds a rack to the database.
		/// </summary>
		/// <param name="rack">The rack to be added</param>
		/// <param name="valid">
		/// Specifies whether the rack is a valid rack.  Racks added via autoscan are considered valid.
		/// Racks that are valid have associated EDS files.
		/// Rack data that can be parsed, but does not have an EDS file associated with it should be registered to the cache with this flag set to false.
		/// </param>
		private void AddRack(Rack rack, bool valid)
		{
			int rackID = RackID(rack.Key);
			if (rackID == -1)
			{
				// new, just insert into DB
				using (IDbCommand command = conn.CreateCommand())
				{
					// The positional parameters must follow the racks column order; NULL lets
					// SQLite assign the id.
					command.CommandText = "INSERT INTO racks VALUES (NULL, ?, ?, ?, ?, ?, ?, ?, ?)";
					SQLiteParameter param;
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.Key.VendCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.Key.ProdType.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.Key.ProdCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.Key.MajRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.Key.MinRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.ProductName;
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = rack.VendorName;
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					// Stored as "True" or "False" text, matching the valid filters in the queries.
					param.Value = valid.ToString();
					command.Parameters.Add(param);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				// exists, just update, no need for new IDs
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = @"UPDATE racks " +
						" SET product_name=@NewProductName, vendor_name=@NewVendorName, valid=\"" + valid.ToString() + "\"";
					AddParam(command, "@NewProductName", rack.ProductName);
					AddParam(command, "@NewVendorName", rack.VendorName);
					// The WHERE clause by id is appended after the SET clause, so it limits the
					// update to this one row.
					WhereRack(command, rackID);
					command.ExecuteNonQuery();
				}
			}
		} //AddRack
		#endregion

		#region AddModule
		/// <summary>
		/// Adds a module to the EDS cache
		/// </summary>
		/// <param name="module">The module to be added</param>
		public void AddModule(Module module)
		{
			int moduleID = ModuleID(module.Key);
			if (moduleID == -1)
			{
				// new, just insert into DB
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = "INSERT INTO modules VALUES (NULL, ?, ?, ?, ?, ?, ?, ?)";
					SQLiteParameter param;
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.Key.VendCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.Key.ProdType.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.Key.ProdCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.Key.MajRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.Key.MinRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.ProductName;
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = module.VendorName;
					command.Parameters.Add(param);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				// exists, just update, no need for new IDs
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = @"UPDATE modules " +
						" SET product_name=@NewProductName, vendor_name=@NewVendorName";
					AddParam(command, "@NewProductName", module.ProductName);
					AddParam(command, "@NewVendorName", module.VendorName);
					WhereModule(command, moduleID);
					command.ExecuteNonQuery();
				}
			}
		} //AddModule
		#endregion

		#region RemoveRack
		/// <summary>
		/// Removes a rack from the cache by marking it as invalid.
		/// </summary>
		/// <param name="rack">The rack to be removed from the cache.</param>
		public void RemoveRack(ElectronicKey rack)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = @"UPDATE racks SET valid=""" + false.ToString() + @"""";
				WhereRack(command, rack);
				command.ExecuteNonQuery();
			}
		} //RemoveRack
		#endregion

		#region RemoveModule
		/// <summary>
		/// Removes a module from the cache for ALL racks it fits in.
		/// </summary>
		/// <param name="module">The module to be removed</param>
		public void RemoveModule(ElectronicKey module)
		{
			// get the ID
			int moduleID = ModuleID(module);
			if (moduleID == -1)
				return;

			// remove fit relationships
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "DELETE FROM fits WHERE module_id=\"" + moduleID.ToString() + "\"";
				command.ExecuteNonQuery();
			}

			// remove the module's entry
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "DELETE FROM modules";
				WhereModule(command, moduleID);
				command.ExecuteNonQuery();
			}
		} //RemoveModule
		#endregion

		#region RemoveModuleFromRacks
		/// <summary>
		/// Removes a module from the cache for specified racks, but retains other relationships
		/// </summary>
		/// <param name="module">The module to be removed for the racks</param>
		/// <param name="racks">The list of racks from which to remove the module</param>
		public void RemoveModuleFromRacks(ElectronicKey module, ElectronicKey[] racks)
		{
			// get the ID
			int moduleID = ModuleID(module);
			if (moduleID == -1)
				return;

			foreach (ElectronicKey rack in racks)
			{
				int rackID = RackID(rack);
				if (rackID == -1)
				{
					continue;
				}

				// remove fit relationships
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = "DELETE FROM fits WHERE rack_id=\"" + rackID.ToString() + "\" AND module_id=\"" + moduleID.ToString() + "\"";
					command.ExecuteNonQuery();
				}
			}
		} //RemoveModuleFromRacks
		#endregion

		#region GetRack
		/// <summary>
		/// Returns information on the specified rack
		/// </summary>
		/// <param name="rack">The rack in question</param>
		/// <returns>
		/// The rack or null if not found.
		/// </returns>
		public Rack GetRack(ElectronicKey rack)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				// restrict matches to valid racks...
				command.CommandText = "SELECT product_name, vendor_name FROM racks";
				WhereRack(command, rack);
				// The validity test is appended after the key clause, so it adds to that WHERE
				// rather than replacing it.
				command.CommandText += " AND valid=" + @"""" + true.ToString() + @"""";

				using (IDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					return new Rack(rack, reader.GetString(0), reader.GetString(1));
				}
			}
		} //GetRack
		#endregion

		#region GetModule
		/// <summary>
		/// Returns information on the specified module
		/// </summary>
		/// <param name="module">The module in question</param>
		/// <returns>
		/// The module or null if not found.
		/// </returns>
		public Module GetModule(ElectronicKey module)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT product_name, vendor_name FROM modules";
				WhereModule(command, module);
				using (IDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return null;
					return new Module(module, reader.GetString(0), reader.GetString(1));
				}
			}
		} //GetModule
		#endregion

		#region GetModulesFromVendor
		/// <summary>
		/// Gets a list of modules from an individual vendor
		/// </summary>
		/// <param name="vendorID">The vendor from which to pull all the modules for the vendor</param>
		/// <returns>The array of modules</returns>
		public Module[] GetModulesFromVendor(ushort vendorID)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				// SELECT * puts id at ordinal 0, so the reads below start at 1.
				command.CommandText = "SELECT * FROM modules WHERE vendor_id=\"" + vendorID.ToString() + "\"";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<Module> modules = new List<Module>();
					while (reader.Read())
					{
						modules.Add(new Module(
                            new ElectronicKey((ushort)reader.GetInt16(1), (ushort)reader.GetInt16(2), (ushort)reader.GetInt16(3), reader.GetByte(4), reader.GetByte(5)),
							reader.GetString(6),
							reader.GetString(7)));
					}
					return modules.ToArray();
				}
			}
		} //GetModulesFromVendor
		#endregion

		#region GetAllModuleVendors
		/// <summary>
		/// Returns each vendor that has at least one module, once only, in ascending order.
		/// </summary>
		public ushort[] GetAllModuleVendors()
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT vendor_id FROM modules GROUP BY vendor_id ORDER BY vendor_id";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<ushort> vendorIDs = new List<ushort>();
					while (reader.Read())
						vendorIDs.Add((ushort)reader.GetInt16(0));

					return vendorIDs.ToArray();
				}
			}
		} //GetAllModuleVendors
		#endregion

		#region GetAllRacks
		/// <summary>
		/// Returns only racks marked valid, with ordinals matching the racks column order.
		/// </summary>
		public Rack[] GetAllRacks()
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				// restrict matches to valid racks...
				command.CommandText = @"SELECT * FROM racks WHERE valid=""" + true.ToString() + @"""";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<Rack> racks = new List<Rack>();
					while (reader.Read())
					{
						racks.Add(new Rack(
							new ElectronicKey((ushort)reader.GetInt16(1),
							(ushort)reader.GetInt16(2), (ushort)reader.GetInt16(3), reader.GetByte(4), reader.GetByte(5)),
							reader.GetString(6),
							reader.GetString(7)));
					}
					return racks.ToArray();
				}
			}

		} //GetAllRacks
		#endregion

		#region GetRacksFromVendor
		/// <summary>
		/// Gets the rack certain vendor from the EDS cache
		/// </summary>
		/// <param name="vendorID">The vendor from which we are interested in pulling the racks</param>
		/// <returns>The array of racks</returns>
		public Rack[] GetRacksFromVendor(ushort vendorID)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				// restrict matches to valid racks...
				command.CommandText = @"SELECT * FROM racks WHERE vendor_id=""" + vendorID.ToString() + @""" AND valid=""" + true.ToString() + @"""";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<Rack> racks = new List<Rack>();
					while (reader.Read())
					{
						racks.Add(new Rack(
							new ElectronicKey((ushort)reader.GetInt16(1),
							(ushort)reader.GetInt16(2), (ushort)reader.GetInt16(3), reader.GetByte(4), reader.GetByte(5)),
							reader.GetString(6),
							reader.GetString(7)));
					}
					return racks.ToArray();
				}
			}
		} //GetRacksFromVendor
		#endregion

		#region AddModuleToRacks
		/// <summary>
		/// Adds a module to all the racks specified
		/// </summary>
		/// <param name="module">The module to be added to all the racks</param>
		/// <param name="racks">The list of rack electronic keys to be updated with the modules</param>
		public void AddModuleToRacks(ElectronicKey module, ElectronicKey[] racks)
		{
			// get the ID
			int moduleID = ModuleID(module);
			if (moduleID == -1)
				return;

			foreach (ElectronicKey rack in racks)
			{
				using (IDbCommand command = conn.CreateCommand())
				{
					// The unique fits_index makes adding an existing pair a silent no-op, so
					// calling this again with the same racks is harmless.
					command.CommandText = @"INSERT OR IGNORE INTO fits VALUES (?, ?)";
					SQLiteParameter param;
					param = ((SQLiteCommand)command).CreateParameter();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					command.Parameters.Add(param);
					int rackID = RackID(rack);
					if (rackID == -1)
					{
						// add rack, don't mark it as valid since we don't have the EDS that went with it...
						Rack rackInfo = new Rack(rack, "", "");
						AddRack(rackInfo, false);
						// If the placeholder still cannot be found, the loop stops, so this rack
						// and all racks after it are left unlinked.
						if ((rackID = RackID(rack)) == -1)
							break;
						((IDataParameter)command.Parameters[0]).Value = rackID.ToString();
					}
					else
						((IDataParameter)command.Parameters[0]).Value = rackID.ToString();
					((IDataParameter)command.Parameters[1]).Value = moduleID.ToString();
					command.ExecuteNonQuery();
				}
			}
		} //AddModuleToRacks
		#endregion

		#region GetAllLinearVendors
		/// <summary>
		/// Gets the vendors for which there exist linear motors in the cache
		/// </summary>
		/// <returns>An array of ushort vendor ids of which there exist linear motors in the EDS cache</returns>
		public ushort[] GetAllLinearVendors()
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT vendor_id FROM linear GROUP BY vendor_id ORDER BY vendor_id";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<ushort> vendorIDs = new List<ushort>();
					while (reader.Read())
						vendorIDs.Add((ushort)reader.GetInt16(0));

					return vendorIDs.ToArray();
				}
			}
		} //GetAllLinearVendors
		#endregion

		#region GetLinearFromVendor
		/// <summary>
		/// Linear motors have no valid flag, so every row of the vendor is returned.
		/// </summary>
		public Linear[] GetLinearFromVendor(ushort vendorID)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT * FROM linear WHERE vendor_id=\"" + vendorID.ToString() + "\"";
				using (IDataReader reader = command.ExecuteReader())
				{
					List<Linear> linears = new List<Linear>();
					while (reader.Read())
					{
						linears.Add(new Linear(
                            new ElectronicKey((ushort)reader.GetInt16(1), (ushort)reader.GetInt16(2), (ushort)reader.GetInt16(3), reader.GetByte(4), reader.GetByte(5)),
							reader.GetString(6),
							reader.GetString(7)));
					}
					return linears.ToArray();
				}
			}
		} //GetLinearFromVendor
		#endregion

		#region AddLinear
		public void AddLinear(Linear linear)
		{
			int linearID = LinearID(linear.Key);
			if (linearID == -1)
			{
				// new, just insert into DB
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = "INSERT INTO linear VALUES (NULL, ?, ?, ?, ?, ?, ?, ?)";
					SQLiteParameter param;
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.Key.VendCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.Key.ProdType.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.Key.ProdCode.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.Key.MajRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.Key.MinRev.ToString();
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.ProductName;
					command.Parameters.Add(param);
					param = ((SQLiteCommand)command).CreateParameter();
					param.Value = linear.VendorName;
					command.Parameters.Add(param);
					command.ExecuteNonQuery();
				}
			}
			else
			{
				// exists, just update, no need for new IDs
				using (IDbCommand command = conn.CreateCommand())
				{
					command.CommandText = @"UPDATE linear " +
						" SET product_name=@NewProductName, vendor_name=@NewVendorName";
					AddParam(command, "@NewProductName", linear.ProductName);
					AddParam(command, "@NewVendorName", linear.VendorName);
					WhereLinear(command, linearID);
					command.ExecuteNonQuery();
				}
			}
		} //AddLinear
		#endregion

		#region RemoveLinear
		/// <summary>
		/// Deletes the row outright. Nothing else in the shown schema references linear ids.
		/// </summary>
		public void RemoveLinear(ElectronicKey linear)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = @"DELETE FROM linear";
				WhereLinear(command, linear);
				command.ExecuteNonQuery();
			}
		} //RemoveLinear
		#endregion

		#region LinearID, WhereLinear
		private int LinearID(ElectronicKey linear)
		{
			using (IDbCommand command = conn.CreateCommand())
			{
				command.CommandText = "SELECT id FROM linear";
				WhereLinear(command, linear);
				using (IDataReader reader = command.ExecuteReader())
				{
					if (!reader.Read())
						return -1;
					return reader.GetInt32(0);
				}
			}
		} //LinearID

		private void WhereLinear(IDbCommand cmd, ElectronicKey linear)
		{
			cmd.CommandText += " WHERE vendor_id=@VendCode AND product_type=@ProdType AND product_code=@ProdCode AND major_rev=@MajRev AND minor_rev=@MinRev";
			AddParam(cmd, "@VendCode", linear.VendCode.ToString());
			AddParam(cmd, "@ProdType", linear.ProdType.ToString());
			AddParam(cmd, "@ProdCode", linear.ProdCode.ToString());
			AddParam(cmd, "@MajRev", linear.MajRev.ToString());
			AddParam(cmd, "@MinRev", linear.MinRev.ToString());
		} //WhereLinear

		private void WhereLinear(IDbCommand cmd, int linearID)
		{
			cmd.CommandText += " WHERE id=\"" + linearID.ToString() + "\"";
		} //WhereLinear
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Releases resources used by this EdsCache.  Pending transactions are aborted.
		/// </summary>
		public void Dispose()
		{
			// The flag makes repeated Dispose calls harmless: the connection is closed once.
			if (disposed) return;
			disposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		} //Dispose

		/// <summary>
		/// Closes the database connection
		/// </summary>
		/// <param name="disposing">True if called explicitly, false if called from destructor.</param>
		protected virtual void Dispose(bool disposing)
		{
			// When disposing is false, nothing is touched, because the connection may already have
			// been finalized.
			if (disposing)
			{
				// get rid of managed resources
				conn.Close();
			}
		} //Dispose
		#endregion
	} //EdsCache class
	#endregion

}
