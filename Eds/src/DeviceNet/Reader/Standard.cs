/*
 * Loads the section rules from EdsSpec.xml beside the executing assembly and checks a parsed AST
 * against them. A failed load is shown in a message box and yields null, and then no check runs. A
 * successful load is kept in Instance, which section editing later reads.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;

namespace Eds.DeviceNet.Reader {
	public class Standard {
		public static Sections Instance;
		public static void CheckEds(antlr.collections.AST ast) {
			// Set first, because Sections.Check starts its walk from MyAST.Root.
			MyAST.Root = (MyAST)ast;
			Sections sections = GetStandardEdsSyntax();
			if (sections == null) return;
			// Only replaced on a successful load, so a failure keeps the previous rules.
			Instance = sections;
			sections.Check();
		}

		static Sections GetStandardEdsSyntax() {
			try {
				XmlTextReader reader;

				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				String spec = Path.Combine(path, ".\\EdsSpec.xml");
				Sections sections = new Sections();
				reader = new XmlTextReader(spec);
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.MoveToContent();
				reader.ReadStartElement("EdsDNSections");
				// Without a SectionCount element the count stays 0 and no sections are read.
				// Otherwise reading stops once that many sections have been added.
				int count = 0;
				if (reader.Name == "SectionCount") {
					count = Convert.ToInt32(reader["value"]);
					reader.Read();
				}
				while (count > 0 && !reader.EOF) {
					if (reader.NodeType != XmlNodeType.Element) {
						reader.Read();
						continue;
					}
					switch (reader.Name) {
					case "types":
						// Steps through the types block until the next node named types, building
						// a ValueList for each values element.
						do {
							reader.Read();
							if (reader.Name == "values") new ValueList(reader, true);
						} while (reader.Name != "types");
						break;
					case "section":
						sections.Add(reader);
						count--;
						break;
					default:
						reader.Read();
						break;
					}
				}

				reader.Close();
				return sections;
			} catch (Exception e) {
				MessageBox.Show(e.Message);
			}
			return null;
		}

		/// <summary>
		/// Each member after Bool takes the next integer, so Sint is 0xC2 and StringI is 0xDE.
		/// </summary>
		enum DataTypes {
			Bool=0xc1,  //193
			Sint,      //194
			Int,       //195
			Dint,      //196
			Lint,      //197
			Usint,     //0xc6
			Uint,      //199
			Udint,     //200
			Ulint,     //201
			Real,      //0xCA 202
			Lreal,     //0xCB 203
			Stime,     //204
			Date,      //205
			TimeOfDay, //206
			DateAndTime,//207
			String,    //0xD0 208
			Byte,      //0xD1 209
			Word,      //210
			Dword,     //211
			Lword,     //212
			String2,   //213
			Ftime,     //0xd6 //214
			Ltime,     //215
			Itime,     //216
			StringN,   //217
			ShortString,//218
			Time,      //219
			Epath,     //220
			EngUnit,   //221
			StringI,   //222
		}
		/// <summary>
		/// True for codes 0xC1 through 0xC9, Bool through Ulint. Codes up to 0x1D are first shifted
		/// by 0xC0, so 0x03 becomes 0xC3 and returns true. 0x0A becomes 0xCA and returns false.
		/// </summary>
		public static bool Enumerable(int type) {
			switch (type) {
			case 0xc1:
			case 0xc2:
			case 0xc3:
			case 0xc4:
			case 0xc5:
			case 0xc6:
			case 0xc7:
			case 0xc8:
			case 0xc9:
				{
					// bool .. ulint
					return true;
				}
			}
			if (type <= 0x1D) return Enumerable(type - 0x01 + 0xc1);
			return false;
		}
	}
}
