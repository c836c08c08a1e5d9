/*
 * Validates an object directory by writing it to a temporary EDS file and running the external
 * CANchkEDS tool on it, with one -d argument for each CODB file of the profile. Each line the tool
 * prints goes to the message window under the display file name, with a line number when one can
 * be parsed. A resource text is printed when the tool prints nothing, and an exception's message
 * is printed in place of the output. The temporary file is deleted at the end.
 */
using System;

namespace SysaTix.ChkEDS
{
	public class ChkEDS
	{
		private ControlsBase.IMessageWindow messageWindow;

		public ChkEDS(ControlsBase.IMessageWindow messageWindow)
		{
			this.messageWindow = messageWindow;
		}

		public void Check( string dispFileName, Eds.ObjDir.ObjectDirectory objectDirectory, Eds.CODB.Codb codb )
		{
			string edsTmpFile = System.IO.Path.GetTempFileName();
			Eds.ObjDir.EdsWriter edsWriter = new Eds.ObjDir.EdsWriter();
			edsWriter.Write(edsTmpFile, objectDirectory, codb, true);
			try
			{
				// Run the validator
				string fileName = System.IO.Path.Combine(System.Windows.Forms.Application.UserAppDataPath, @"CANchkEDS\CANchkEDS.exe");
				string argument = "-e \"" + edsTmpFile + "\"";
					
				foreach( string s in codb.Profile.CODBs )
					argument += string.Format(" -d \"{0}\"", System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Eds.CODB.Codb).Assembly.Location), s));

				System.Diagnostics.Process checkEdsProcess = new System.Diagnostics.Process();
				checkEdsProcess.StartInfo.FileName = fileName;
				checkEdsProcess.StartInfo.Arguments = argument;
				checkEdsProcess.StartInfo.UseShellExecute = false;
				checkEdsProcess.StartInfo.RedirectStandardOutput = true;
				checkEdsProcess.StartInfo.CreateNoWindow = true;
				checkEdsProcess.StartInfo.WorkingDirectory = System.Windows.Forms.Application.UserAppDataPath;
				checkEdsProcess.Start();

				System.IO.StreamReader lineReader = checkEdsProcess.StandardOutput;
				bool doPrint = false;
					
				string s1;
				while(( s1 = lineReader.ReadLine() ) != null)
				{
					doPrint = true;
										
					s1 = s1.Replace(edsTmpFile, ""); // Filename may not be included in output.
					s1 = s1.TrimStart(new char[]{'('});
					
					int lineNum = -1;
					if( s1.IndexOf(')') != -1 )
					{
						// If the text before ')' is not a number, lineNum stays -1 and the line is
						// printed unchanged.
						try
						{
							lineNum = Convert.ToInt32(s1.Substring(0, s1.IndexOf(')')));
							s1 = s1.Substring(s1.IndexOf(')')+1).TrimStart(new char[]{' ', ':'});
						}
						catch(Exception)
						{}
					}

					messageWindow.Print(dispFileName, lineNum, -1, s1);
				}

				if( !doPrint )
					messageWindow.Print(dispFileName, -1, -1, RM.GetString("noerr"));
			}
			catch(Exception ex)
			{
				messageWindow.Print(dispFileName, -1, -1, ex.Message);
			}
			finally
			{
				System.IO.File.Delete(edsTmpFile);
			}
		}
	}
}
