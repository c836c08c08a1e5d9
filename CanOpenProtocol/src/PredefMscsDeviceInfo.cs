/*
 * Describes a device from its node number alone, using the CANopen predefined connection set. One
 * SDO channel pair, four receive and four transmit PDOs, and the emergency COB-ID are fixed
 * offsets plus the node. It supplies no PDO mappings and reports SDO block transfer as unused,
 * ignoring any writes. Its object directory is loaded lazily from a profile database file under
 * the user's application data folder; the database is opened at most once per process and shared
 * by every instance.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CanOpenProtocol
{
	/// <summary>
	/// Summary for PredefinedDeviceInfo.
	/// </summary>
	public class PredefMscsDeviceInfo : IDeviceInfo, ICloneable
	{
		private int node;

		public PredefMscsDeviceInfo(int node)
		{
			this.node = node;
		}

		#region IDeviceInfo Members

		public int Node
		{
			get
			{
				return node;
			}
		}

		public bool Silent;
		
		public bool UseSdoBlockTransfer
		{
			get { return false; }
			set { }
		}

		public int SdoBlockTransferSize
		{
			get { return 0; }
			set { }
		}

		public bool UseSdoBlockTransferFallback
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// Example for node 5: 0x605 resolves to SDO 0, and any other COB-ID to -1.
		/// </summary>
		public int GetRSdoFromCobID(int cobID)
		{
			if (cobID == 0x600 + node) return 0;
			return -1;
		}

		public int GetTSdoFromCobID(int cobID)
		{
			if (cobID == 0x580 + node) return 0;
			return -1;
		}

		/// <summary>
		/// PDO numbers are 0-based; for node 5, 0x205 gives 0 and 0x505 gives 3.
		/// </summary>
		public int GetRPdoFromCobID(int cobID)
		{
			if (cobID == 0x200 + node) return 0;
			if (cobID == 0x300 + node) return 1;
			if (cobID == 0x400 + node) return 2;
			if (cobID == 0x500 + node) return 3;
			return -1;
		}

		public int GetTPdoFromCobID(int cobID)
		{
			if (cobID == 0x180 + node) return 0;
			if (cobID == 0x280 + node) return 1;
			if (cobID == 0x380 + node) return 2;
			if (cobID == 0x480 + node) return 3;
			return -1;
		}

		/// <summary>
		/// Only SDO number 0 exists. These GetCobIDFor methods are the inverses of the matching
		/// FromCobID lookups.
		/// </summary>
		public int GetCobIDForRSdo(int sdoNumber)
		{
			switch (sdoNumber)
			{
				case 0: return 0x600+node;
			}
			return -1;
		}

		public int GetCobIDForTSdo(int sdoNumber)
		{
			switch (sdoNumber)
			{
				case 0: return 0x580+node;
			}
			return -1;
		}

		public int GetCobIDForRPdo(int pdoNumber)
		{
			switch (pdoNumber)
			{
				case 0: return 0x200 + node;
				case 1: return 0x300 + node;
				case 2: return 0x400 + node;
				case 3: return 0x500 + node;
			}
			return -1;
		}

		public int GetCobIDForTPdo(int pdoNumber)
		{
			switch (pdoNumber)
			{
				case 0: return 0x180 + node;
				case 1: return 0x280 + node;
				case 2: return 0x380 + node;
				case 3: return 0x480 + node;
			}
			return -1;
		}

		public int Emcy
		{
			get { return node+0x80; }
		}

		public int Sync
		{
			get { return unchecked((int)0x80000080); }
		}

		public int Time
		{
			get { return unchecked((int)0x80000100); }
		}

		/// <summary>
		/// Null mappings make Pdo skip its length checks and show no mapping properties.
		/// </summary>
		public IMapping[] GetRPdoMapping()
		{
			return null;
		}

		public IMapping[] GetTPdoMapping()
		{
			return null;
		}

		/// <summary>
		/// Shared by the whole process: once set, the profile file is never looked for again, even
		/// if it was missing.
		/// </summary>
		private static bool setcodbProfile301 = false;

		private static Eds.CODB.Codb codbProfile301;

		private bool setObjDir = false;
		private IObjectDirectory theObjDir = null;

		public IObjectDirectory ObjectDirectory
		{
			get 
			{
				return GetObjDir();
			}
		}

		/// <summary>
		/// The first call on an instance fixes the result, and later calls return the cached
		/// directory, which may be null. If the shared profile failed to load before, null is
		/// returned at once. Otherwise the first instance to ask builds the shared database from
		/// the file, and a missing file leaves it null for every instance.
		/// </summary>
		private IObjectDirectory GetObjDir()
		{
			if (setObjDir)
				return theObjDir;

			setObjDir = true;
			if (setcodbProfile301)
			{
				if (codbProfile301 == null)
					return null;
			}
			else
			{
				setcodbProfile301 = true;

				string appd = Application.UserAppDataPath;
				string codbStandard301 = Path.Combine(appd, "CANChkEDS\\V301.Codb");
				if ((new FileInfo(codbStandard301)).Exists == false)
					return null;

				Eds.CODB.DeviceProfile p = new Eds.CODB.DeviceProfile();
				p.Number = 301;
				p.Name = "Profil 301";
				p.CODBs = new string[] {codbStandard301};

				codbProfile301 = new Eds.CODB.Codb (null, p);
			}
			return theObjDir = new CodbObjectDir(codbProfile301, node);
		}

		#endregion

		#region ICloneable Member

		/// <summary>
		/// Only the node is copied. Silent and the loaded directory are not, and the directory is
		/// rebuilt on first use.
		/// </summary>
		public object Clone()
		{
			return new PredefMscsDeviceInfo(node);
		}

		#endregion
	}
}
