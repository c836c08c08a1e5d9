/*
 * Writes the objects whose ObjectID lies between indexStart and indexEnd, both included, as text
 * lines of brace-enclosed rows. Rows are first collected as Property values, then the first five
 * columns are padded to their widest value so they line up, and only then are the lines written.
 * GetObjectAccess and GetObjectDatatype turn an entry's access and data type into the attribute
 * and type text of a row. Failures go to the message window, and the file is closed in every case.
 */
using ControlsBase;
using Eds;
using Eds.CODB;
using Eds.ObjDir;
using NVelocity;
using NVelocity.App;
using System;
using System.IO;
using System.Windows.Forms;

namespace SysaTix.ObjDir.SelveRelODConverter
{
	class Writer
	{
		private IMessageWindow messageWindow;

		public Writer(IMessageWindow messageWindow)
		{
			this.messageWindow = messageWindow;
		}

		public void Write(string filename, ObjectDirectory objectDirectory, Codb codb, int indexStart, int indexEnd)
		{
			StreamWriter writer = null;
			// Reassigned in each branch before use, so attribute flags appended for one row do not
			// carry into the next.
			string obj_access = string.Empty;
			string[] obj_datatype = new string[3] { " ", " ", " " };
			int[] widths = new int[5] { 0, 0, 0, 0, 0 };
			System.Collections.Generic.List<Property> properties = new System.Collections.Generic.List<Property>();
			try
			{
				// The file is created before any row is built, so a failure while collecting rows
				// leaves it empty.
				writer = File.CreateText(filename);
				foreach (ObjectInfo objectInfo in objectDirectory.Objects)
				{
					if ((objectInfo.ObjectID < indexStart) || (objectInfo.ObjectID > indexEnd))
					{
						continue;
					}
					// An array with at least two items yields two rows, for item 0 and for item 1
					// marked as array; later items appear only through the upper subindex bound.
					// Arrays with fewer items take the single-row branch.
					if ((objectInfo.ObjectType == ObjectInfoBase.Type.ARRAY) && (objectInfo.Items.Count > 1))
					{
						for (int j = 0; j < 2; j++)
						{
							SubindexInfo subindexInfo = objectInfo.Items[j];
							obj_access = GetObjectAccess((ObjectInfoBase)subindexInfo);
							obj_datatype = GetObjectDatatype((ObjectInfoBase)subindexInfo);
							// A "1" in the second entry gets the numeric-value attribute; only
							// array rows receive it.
							if (obj_datatype[1] == "1")
							{
								obj_access = obj_access.Insert(obj_access.Length, "|CO_OBD_ATTR_NUM_VAL");
							}
							if (j == 0)
							{
								properties.Add(new Property("{0x" + objectInfo.ObjectID.ToString("X4"), ",	0x" + objectInfo.ObjectID.ToString("X4"), ",	0x00", ",	0x00", ",	" + obj_access, ",	" + obj_datatype[2], " ,	" + subindexInfo.VarName + ",", "	(pfObdCallback_t)0 ", ",	" + obj_datatype[0] + "},"));
							}
							else
							{
								obj_access = obj_access.Insert(obj_access.Length, "|CO_OBD_ATTR_ARRAY");
								// The upper subindex bound is the item count minus one, for
								// example 5 items give 0x04.
								properties.Add(new Property("{0x" + objectInfo.ObjectID.ToString("X4"), ",	0x" + objectInfo.ObjectID.ToString("X4"), ",	0x" + subindexInfo.Subindex.ToString("X2"), ",	0x" + (objectInfo.Items.Count - 1).ToString("X2"), ",	" + obj_access, ",	" + obj_datatype[2], " ,	" + subindexInfo.VarName + ", ", "	(pfObdCallback_t)0 ", ",	" + obj_datatype[0] + "},"));
							}
						}
					}
					else
					{
						obj_access = GetObjectAccess((ObjectInfoBase)objectInfo);
						obj_datatype = GetObjectDatatype((ObjectInfoBase)objectInfo);
						// Single row with subindex 0 and NULL where array rows name the item's
						// variable.
						properties.Add(new Property("{0x" + objectInfo.ObjectID.ToString("X4"), ",	0x" + objectInfo.ObjectID.ToString("X4"), ",	0x00", ",	0x00", ",	" + obj_access, ",	" + obj_datatype[2], " ,	NULL ", ",	(pfObdCallback_t)0 ", ",	" + obj_datatype[0] + "},"));
					}
				}
				// For example, a comma, a tab and CO_OBD_ATTR_RD make 16 characters, while with
				// |CO_OBD_ATTR_NUM_VAL appended they make 36, so the shorter attribute gets 20
				// spaces.
				foreach (Property p0 in properties)
				{
					if (widths[0] < p0.IdxStart.Length)
						widths[0] = p0.IdxStart.Length;
					if (widths[1] < p0.IdxEnd.Length)
						widths[1] = p0.IdxEnd.Length;
					if (widths[2] < p0.SidxStart.Length)
						widths[2] = p0.SidxStart.Length;
					if (widths[3] < p0.SidxEnd.Length)
						widths[3] = p0.SidxEnd.Length;
					if (widths[4] < p0.Attribut.Length)
						widths[4] = p0.Attribut.Length;
				}
				foreach (Property p0 in properties)
				{
					while (p0.IdxStart.Length < widths[0])
						p0.IdxStart += " ";
					while (p0.IdxEnd.Length < widths[1])
						p0.IdxEnd += " ";
					while (p0.SidxStart.Length < widths[2])
						p0.SidxStart += " ";
					while (p0.SidxEnd.Length < widths[3])
						p0.SidxEnd += " ";
					while (p0.Attribut.Length < widths[4])
						p0.Attribut += " ";
				}
				// Columns after the attribute are written unpadded, joined without separators
				// beyond those inside the texts.
				foreach (Property p0 in properties)
				{
					writer.WriteLine(p0.IdxStart + p0.IdxEnd + p0.SidxStart + p0.SidxEnd + p0.Attribut + p0.Length + p0.Pvdata + p0.PfCallback + p0.Datatype);
				}
			}
			catch (IOException)
			{
				messageWindow.Print(filename, -1, -1, string.Format(RM.GetString("msg.writeError"), filename));
			}
			catch (Exception e)
			{
				messageWindow.Print("", -1, -1, e.Message);
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Maps the five handled access types to attribute names; any other value gives an empty
		/// string, leaving only the comma and tab in that column.
		/// </summary>
		private static string GetObjectAccess(ObjectInfoBase info)
		{
			string access = string.Empty;
			switch (info.AccessType)
			{
				case ObjectInfoBase.Access.RO:
					access = "CO_OBD_ATTR_RD";
					break;
				case ObjectInfoBase.Access.WO:
					access = "CO_OBD_ATTR_WR";
					break;
				case ObjectInfoBase.Access.RW:
					access = "CO_OBD_ATTR_RW";
					break;
				case ObjectInfoBase.Access.RWR:
					access = "CO_OBD_ATTR_PDO_RWR";
					break;
				case ObjectInfoBase.Access.RWW:
					access = "CO_OBD_ATTR_PDO_RWW";
					break;
			}
			return access;
		}

		/// <summary>
		/// Returns the type name, "1" for the bool, integer and real types or "0" otherwise, and
		/// the size text written after the attribute column. String, domain, octet and unknown
		/// types keep the initial single space as size.
		/// </summary>
		private static string[] GetObjectDatatype(ObjectInfoBase info)
		{
			string[] datatype = new string[3] { " ", " ", " " };
			switch (info.DataType)
			{
				case 1:
					datatype[0] = "CO_OBD_TYPE_BOOL";
					datatype[1] = "1";
					datatype[2] = "1";
					break;
				case 2:
					datatype[0] = "CO_OBD_TYPE_INT8";
					datatype[1] = "1";
					datatype[2] = "1";
					break;
				case 3:
					datatype[0] = "CO_OBD_TYPE_INT16";
					datatype[1] = "1";
					datatype[2] = "2";
					break;
				case 4:
					datatype[0] = "CO_OBD_TYPE_INT32";
					datatype[1] = "1";
					datatype[2] = "4";
					break;
				case 21:
					datatype[0] = "CO_OBD_TYPE_INT64";
					datatype[1] = "1";
					datatype[2] = "8";
					break;
				case 5:
					datatype[0] = "CO_OBD_TYPE_UINT8";
					datatype[1] = "1";
					datatype[2] = "1";
					break;
				case 6:
					datatype[0] = "CO_OBD_TYPE_UINT16";
					datatype[1] = "1";
					datatype[2] = "2";
					break;
				case 7:
					datatype[0] = "CO_OBD_TYPE_UINT32";
					datatype[1] = "1";
					datatype[2] = "4";
					break;
				case 27:
					datatype[0] = "CO_OBD_TYPE_UINT64";
					datatype[1] = "1";
					datatype[2] = "8";
					break;
				case 8:
					datatype[0] = "CO_OBD_TYPE_REAL32";
					datatype[1] = "1";
					datatype[2] = "4";
					break;
				case 9:
				case 11:
				case 14:
					datatype[0] = "CO_OBD_TYPE_STRING";
					datatype[1] = "0";
					break;
				case 15:
					datatype[0] = "CO_OBD_TYPE_DOMAIN";
					datatype[1] = "0";
					break;
				case 10:
					datatype[0] = "CO_OBD_TYPE_OCTET";
					datatype[1] = "0";
					break;
				default:
					datatype[0] = "CO_OBD_TYPE_UNKNOWN";
					datatype[1] = "0";
					break;
			}
			return datatype;
		}
	}
}
