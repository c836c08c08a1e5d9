/*
 * Supplies texts for 32-bit error codes, loaded once into a singleton from errcodes.xml beside the
 * assembly. It also extracts such a code from bytes 4 to 7 of a CAN frame and picks out SDO abort
 * replies. If loading fails, a message box reports it and lookups fall back to an unknown-ID text.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using CommBase;
using Can;
using CanComm;

namespace CanOpenProtocol
{
	/// <summary>
	/// Summary description for ErrorCodes.
	/// </summary>
	public class ErrorCodes
	{
		private class Code
		{
			public uint ID;
			public string Text;

			public Code(uint id, string text)
			{
				ID = id;
				Text = text;
			}
		}
		private ArrayList errorCodes = new ArrayList();

		public static ErrorCodes Instance
		{
			get { return instance; }
		}

		private static ErrorCodes instance = new ErrorCodes();
		private ErrorCodes()
		{
			try
			{
				Assembly assembly = Assembly.GetAssembly(typeof(ErrorCodes));
				string dir = Path.GetDirectoryName(assembly.CodeBase);
				this.Load(Path.Combine(dir, "errcodes.xml"));
			}
			catch(Exception e)
			{
				MessageBox.Show(string.Format(RM.GetString("mb.errorReadingErrcodes"), e.Message));
			}
		}

		private void Load(string fileName)
		{
			// A relative fileName is resolved against the application's startup folder. Each
			// element named error, in any letter case, adds one code whose id attribute is read as
			// hexadecimal. A malformed id throws and ends loading with the codes read so far.
			Uri url = new Uri(new Uri((System.Windows.Forms.Application.StartupPath+"\\")), fileName);
			XmlTextReader reader = new XmlTextReader(url.LocalPath);
			reader.WhitespaceHandling = WhitespaceHandling.None;
			reader.XmlResolver = null;
			reader.MoveToContent();
			while (reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						if (string.Compare(reader.Name, "error", true, CultureInfo.CurrentUICulture) == 0)
							this.errorCodes.Add(new Code(Convert.ToUInt32(reader["id"], 16), reader["text"]));
						break;
				}
			}
		}

		public string Text(uint id)
		{
			// Linear search, so when an ID is listed twice, the first entry wins.
			foreach(Code c in errorCodes)
			{
				if (c.ID == id)
					return c.Text;
			}
			return string.Format(RM.GetString("err.unknownErrorID"), id);
		
		}

		/// <summary>
		/// Extract Error Code From Package
		/// </summary>
		public uint ErrorCode(ICanIncoming package)
		{
			uint id = 0;
			// Little-endian: bytes 0x11, 0x22, 0x33, 0x44 at positions 4 to 7 give 0x44332211. The
			// frame needs at least 8 bytes.
			for (int i = 0; i < 4; i ++)
				id += (uint)(package.Data[4+i] << i*8);
			return id;
		}

		public string Text(ICanIncoming package)
		{
			return Text(ErrorCode(package));
		}

		public bool IsSdoError(ICanIncoming package)
		{
			// 0x80 in byte 0 is the CANopen SDO abort command specifier.
			return  package.COBID > 1408 &&
				package.COBID <= 1536 && //COBID between 0x580 and 0x600
				package.Data.Length == 8 &&
				package.Data[0] == 0x80;
		}
	}
}
