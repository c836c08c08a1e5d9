using System;

namespace Eds.CODB
{
    public class DeviceProfile
    {
		/// <summary>
		/// Profile number
		/// </summary>
		public ushort Number = 0;

		/// <summary>
		/// Profile Name
		/// </summary>
		private string name = String.Empty;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

		/// <summary>
		/// Object database files of the profile
		/// </summary>
		public string[] CODBs = null;

		/// <summary>
		/// Default profile
		/// </summary>
		public DeviceProfile()
		{
			Number = 301;

			Name = "Profil 301";

			// Codb resolves these names relative to the assembly directory and reads them in this
			// order.
			CODBs = new string[] { "v301.codb"};
		}
    }
}
