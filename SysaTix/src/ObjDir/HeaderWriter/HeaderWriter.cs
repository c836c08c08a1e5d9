/*
 * Renders the NVelocity template header.vm into a file and supplies the wrapper classes that
 * templates read. VelocityObjectDirectory, VelocityObjectInfo and VelocitySubindexInfo each hold
 * one directory object and expose its values as read-only properties, turning enum values into
 * their names and flags into an int, so templates only see strings, numbers and booleans. The
 * wrappers are built on demand: each read of Objects or Subindex creates a fresh array of new
 * wrappers over the current lists.
 */
using ControlsBase;
using Eds;
using Eds.CODB;
using Eds.ObjDir;
using NVelocity;
using NVelocity.App;
using NVelocity.Exception;
using System;
using System.IO;
using System.Windows.Forms;

namespace SysaTix.ObjDir.HeaderWriter
{
	public class HeaderWriter
	{
		private IMessageWindow messageWindow = null;

		public HeaderWriter(IMessageWindow messageWindow)
		{
			this.messageWindow = messageWindow;
		}

		/// <summary>
		/// Reports every problem to the message window and returns normally, so a caller cannot
		/// tell from the call alone whether the file was written.
		/// </summary>
		public void Write(string filename, ObjectDirectory objectDirectory, Codb codb)
		{
			string templateName = "header.vm";

			// Makes the relative name header.vm resolve from the application's base directory;
			// this changes the current directory of the whole process.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

			VelocityEngine ve = new VelocityEngine();
			ve.Init();

			VelocityContext vc = new VelocityContext();
			vc.Put("ObjectDirectory", new VelocityObjectDirectory(objectDirectory));
			vc.Put("Codb", codb);
			vc.Put("Utility", new VelocityUtility());

			NVelocity.Template template = null;
			try
			{
				template = ve.GetTemplate(templateName);
				if (template != null)
				{
					// The file is opened only after the template has loaded, and the using block
					// closes it even when merging throws.
					using (StreamWriter writer = new StreamWriter(filename))
					{
						template.Merge(vc, writer);
					}
				}
			}
			catch (ResourceNotFoundException)
			{
				messageWindow.Print(templateName, -1, -1, string.Format(RM.GetString("msg.noTemplate"), templateName));
			}
			catch (ParseErrorException e)
			{
				// Appending the exception itself adds its full text, not only its message.
				messageWindow.Print(templateName, -1, -1, RM.GetString("msg.syntaxerror") + e);
			}
			catch (Exception e)
			{
				messageWindow.Print(string.Empty, -1, -1, e.Message);
			}
		}
	}

	public class VelocityObjectDirectory
	{
		private ObjectDirectory objectDirectory;

		public VelocityObjectDirectory(ObjectDirectory objectDirectory)
		{
			this.objectDirectory = objectDirectory;
		}

		/// <summary>
		/// Builds a new array on every read, one wrapper per object in list order; an empty
		/// directory yields an empty array, not null.
		/// </summary>
		public VelocityObjectInfo[] Objects
		{
			get
			{
				int size = objectDirectory.Objects.Count;
				VelocityObjectInfo[] objs = new VelocityObjectInfo[size];
				for (int i = 0; i < size; i++)
					objs[i] = new VelocityObjectInfo(objectDirectory.Objects[i]);
				return objs;
			}
		}
	}

	public class VelocityObjectInfo
	{
		private ObjectInfo objectInfo;

		public VelocityObjectInfo(ObjectInfo objectInfo)
		{
			this.objectInfo = objectInfo;
		}

		public int ObjectID
		{
			get { return objectInfo.ObjectID; }
		}

		public string ParameterName
		{
			get { return objectInfo.ParameterName; }
		}

		/// <summary>
		/// Returns the enum name as text, for example ARRAY, so a template can compare it as a
		/// string.
		/// </summary>
		public string ObjectType
		{
			get { return objectInfo.ObjectType.ToString(); }
		}

		public int DataType
		{
			get { return objectInfo.DataType; }
		}

		public string LowLimit
		{
			get { return objectInfo.LowLimit; }
		}

		public string HighLimit
		{
			get { return objectInfo.HighLimit; }
		}

        public string AccessType
		{
			get { return objectInfo.AccessType.ToString(); }
		}

		public string DefaultValue
		{
			get { return objectInfo.DefaultValue; }
		}

		public bool PDOMapping
		{
			get { return objectInfo.PDOMapping; }
		}

		/// <summary>
		/// Cast to int so the template receives the flags as a plain number.
		/// </summary>
		public int ObjFlags
		{
			get { return (int) objectInfo.ObjFlags; }
		}

		public string Comment
		{
			get { return objectInfo.Comment; }
		}

		public string HeaderDataType
		{
			get { return objectInfo.HeaderDataType; }
		}

		public string HeaderVarName
		{
			get { return objectInfo.HeaderVarName; }
		}

		/// <summary>
		/// Wraps all items of the object in list order, creating new wrappers on each read.
		/// </summary>
		public VelocitySubindexInfo[] Subindex
		{
			get
			{
				int size = objectInfo.Items.Count;
				VelocitySubindexInfo[] subs = new VelocitySubindexInfo[size];
				for (int i = 0; i < size; i++)
					subs[i] = new VelocitySubindexInfo(objectInfo.Items[i]);
				return subs;
			}
		}
	}

	public class VelocitySubindexInfo
	{
		private SubindexInfo subindexInfo;

		public VelocitySubindexInfo(SubindexInfo subindexInfo)
		{
			this.subindexInfo = subindexInfo;
		}

		public string ParameterName
		{
			get { return subindexInfo.ParameterName; }
		}

		public string ObjectType
		{
			get { return subindexInfo.ObjectType.ToString(); }
		}

		public int DataType
		{
			get { return subindexInfo.DataType; }
		}

		public string LowLimit
		{
			get { return subindexInfo.LowLimit; }
		}

		public string HighLimit
		{
			get { return subindexInfo.HighLimit; }
		}

		public string AccessType
		{
			get { return subindexInfo.AccessType.ToString(); }
		}

		public string DefaultValue
		{
			get { return subindexInfo.DefaultValue; }
		}

		public bool PDOMapping
		{
			get { return subindexInfo.PDOMapping; }
		}

		public int ObjFlags
		{
			get { return (int) subindexInfo.ObjFlags; }
		}

		public string Comment
		{
			get { return subindexInfo.Comment; }
		}

		public string HeaderDataType
		{
			get { return subindexInfo.HeaderDataType; }
		}

		public string HeaderVarName
		{
			get { return subindexInfo.HeaderVarName; }
		}
	}
}
