/*
 * Holds process-wide settings in a single instance that is created on first use. Its constructor
 * reads the product name, company name and product version of the running executable. From these
 * it builds two configuration directory paths, one under the common application data folder and
 * one under the current user's application data folder, each ending in company, product and
 * version. A log4net XML configuration is filled from a template and rebuilt whenever the log size
 * limit or the log count limit changes. A static helper creates a directory along with any missing
 * parent directories.
 */
using System;
using System.IO;
using System.Globalization;

namespace SelveRel.ApplicationSettings
{
	/// <summary>
	/// Diese Klasse dient zur Ablage von gemeinsam benutzten Daten aus der Anwendung
	/// mit dem Entwurfsmuster Singleton
	/// </summary>
	public sealed class Settings 
	{
		#region Sonstige Felder

		/// <summary>
		/// Created on the first read of Instance and returned by every later read.
		/// </summary>
		private static Settings instance;
		
		private string appName;
		private string companyName;
		/// <summary>
		/// Formatted log4net XML, refreshed by CreateLog4NetString after construction and after
		/// each change to LogFileSize or LogFileCount.
		/// </summary>
		private string log4net;
		private string configDirAllUsers;
		private string configDirCurrentUser;

		#endregion Sonstige Felder

		#region SampleConfigs :
		/// <summary>
		/// Composite format template: {0} receives the log file path, {1} the maximum file size and
		/// {2} the number of rolled backups; any literal brace added here must be doubled or
		/// string.Format will fail.
		/// </summary>
		private static string log4NetStandard = 
        "  <" + "log4net" + @">
					<appender name=""Console"" type=""log4net.Appender.ConsoleAppender"">
					  <layout type=""log4net.Layout.PatternLayout"">
						<!-- F..nur File, L..nur Zeile, l..File+Zeile,t..Thread,d..DateTime,c..Logger,p..Level,m..Message,n..newline -->
						<conversionPattern value=""%d %p [%t,%c] %l - %m%n"" />
						<!--original: conversionPattern value=%5level [%thread] (%file:%line) - %message%newline /-->
					  </layout>
					</appender>
					<appender name=""RollingFile"" type=""log4net.Appender.RollingFileAppender"">
			   		  <file value=""{0}"" />
					  <appendToFile value=""true"" />
					  <maximumFileSize value=""{1}"" />
					  <maxSizeRollBackups value=""{2}"" />
					  <rollingStyle value=""Size"" />
					  <layout type=""log4net.Layout.PatternLayout"">
						<!-- orig conversionPattern value=""%level %thread %logger - %message%newline"" /-->
						<conversionPattern value=""%d %p [%t,%c]%n %l - %m%n"" />
					  </layout>
					</appender>
					<root>
					  <!-- mit diesem Level werden alle Meldungen ausgegeben -->
					  <level value=""DEBUG"" />
					  <!-- über diese beiden Kanäle werden die Daten hinausgeschrieben -->
					  <appender-ref ref=""Console"" />
					  <appender-ref ref=""RollingFile"" />
					</root>
				  </" + "log4net" + ">";
		#endregion


		#region Constructor 
		/// <summary>
		/// Erstellt die Instanz Settings - implementiert den
		/// Singleton
		/// </summary>
		public static Settings Instance
		{
			get
			{
				if( instance == null )
				{
					instance = new Settings ();
				}
				return instance;
			}
		}
		/// <summary>
		/// Der private Konstruktor, da er von "außen" nicht zugänglich sein
		/// sollte.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.AllFlags)]
		private Settings ()
		{
			System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess( );
			this.appName = currentProcess.MainModule.FileVersionInfo.ProductName;
			this.companyName = currentProcess.MainModule.FileVersionInfo.CompanyName;
			// For company "C", product "P" and version "1.0" this yields
			// CommonApplicationData\C\P\1.0; the path is only computed here, not created.
			this.configDirAllUsers = Path.Combine( Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ) ,this.companyName), this.appName), currentProcess.MainModule.FileVersionInfo.ProductVersion );
			this.configDirCurrentUser = Path.Combine( Path.Combine( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ) ,this.companyName), this.appName), currentProcess.MainModule.FileVersionInfo.ProductVersion );
			// Must follow the directory assignments, because the log file path is built from
			// configDirAllUsers.
			CreateLog4NetString();
		}
		#endregion

		#region Eigenschaften Internal

		/// <summary>
		/// Inserted verbatim into maximumFileSize and maxSizeRollBackups, so the values are kept as
		/// strings in log4net's own notation.
		/// </summary>
		private string logFileSize = "100KB";
		private string logFileCount = "100";

		public string LogFileSize
		{
			// Rebuilding immediately keeps the stored XML in step with the current limit.
			set{this.logFileSize = value; CreateLog4NetString();}
			get{return this.logFileSize;}
		}

		public string LogFileCount
		{
			set {this.logFileCount = value;	CreateLog4NetString();}
			get {return this.logFileCount;}
		}

		public string ConfigDirAllUsers
		{
			get {return this.configDirAllUsers;}
		}

		public string ConfigDirCurrentUser
		{
			get {return this.configDirCurrentUser;}
		}

		private void CreateLog4NetString()
		{
			// The log file sits in the all-users directory and is named after the product with no
			// extension, for example ...\C\P\1.0\P.
			string[] arguments = {Path.Combine(this.ConfigDirAllUsers,this.appName),this.logFileSize,this.logFileCount};
			this.log4net = string.Format(
			CultureInfo.InvariantCulture,
                            log4NetStandard,arguments);
		}
		#endregion Eigenschaften Internal

		#region Create required settings

		/// <summary>
		/// Erzeugt Verzeichnisse 
		/// </summary>
		/// <param name="directory">Pfad zum Verzeichnis</param>
		public static void CreateDirectory(string directory)
		{
			CreateDirectoryRecursive(directory);
		}
		/// <summary>
		/// Erzeugt rekursiv das Verzeichnis
		/// </summary>
		/// <param name="directory">Pfad zum Verzeichnis</param>
		private static void CreateDirectoryRecursive(string directory)
		{
			// determine parent directory
			if (!Directory.Exists(directory))
			{
				// Walks upward until it reaches an existing ancestor, then creates each level on
				// the way back down.
				CreateDirectoryRecursive(Directory.GetParent(directory).FullName);
			}
			// Also runs when the directory already exists, where Directory.CreateDirectory does
			// nothing.
			Directory.CreateDirectory(directory);
		}
		#endregion
	}
}
