using System;
using System.IO;
using System.Globalization;
using System.Text;
using Eds.ObjDir;
using Eds.CODB;
using System.Windows.Forms;
using ControlsBase;

namespace Eds.ObjDir
{
	/// <summary>
	/// Writer class for writing EDS data to a file.
	/// </summary>
	public class EdsWriter
	{
		private static IMessageWindow messageWindow = null;
		private static string currentFile = String.Empty;
		
		public EdsWriter()
		{
			// Nothing to construct.
		}
		
		#region Main File Writing Method
		
		public bool Write(string filename, ObjectDirectory objectDirectory, Codb codb, bool eds)
		{
			StringBuilder w = new StringBuilder();
			w.Append("\r\n");
			// Write out the object sections.
			
			new FileInfoWriter(objectDirectory.FileInfo).Write(ref w, eds);
			w.Append("\r\n");
			new DeviceInfoWriter(objectDirectory.DeviceInfo).Write(ref w, eds);
			w.Append("\r\n");
			new DummyUsageWriter(objectDirectory.DummyUsageInfo).Write(ref w);
			w.Append("\r\n");
			
			// The Comments section is always written empty with Lines=0x0; user comments are
			// stored as ';' lines beside each section.
			w.Append("\r\n[Comments]\r\n");
			w.Append("Lines=0x0\r\n\r\n");
			
			// Objects are grouped by section in a fixed order: mandatory, optional, then
			// manufacturer. Each group lists its object indexes, and the object sections follow.
			new ObjectSectionWriter(objectDirectory.GetSection(ObjectSectionInfo.Section.Mandatory, codb)).Write(ref w, "MandatoryObjects", eds);
			w.Append("\r\n");
			new ObjectSectionWriter(objectDirectory.GetSection(ObjectSectionInfo.Section.Optional, codb)).Write(ref w, "OptionalObjects", eds);
			w.Append("\r\n");
			new ObjectSectionWriter(objectDirectory.GetSection(ObjectSectionInfo.Section.Manufacturer, codb)).Write(ref w, "ManufacturerObjects", eds);
			w.Append("\r\n");
			
			// Sections not recognised on reading are written back after the known ones, with their
			// keys kept as read.
			foreach(UnknownSectionInfo usi in objectDirectory.UnknownSections)
			{
				new UnknownSectionInfoWriter(usi).Write(ref w, eds);
				w.Append("\r\n");
			}
			
			try
			{
				// Now write the data to the file.
				using(StreamWriter sw = new StreamWriter(filename, false, EdsReader.GetEDSEncoding()))
				{
					sw.Write(w.ToString());
				}
			}
			catch(Exception x)
			{
				// Any I/O or access error is shown to the user and returned as false rather than
				// thrown.
				MessageBox.Show(x.Message);
				return false;
			}
			return true;
		}
		
		#endregion Main File Writing Method
		#region Utility methods
		
		private static void Print(int line, string message)
		{
			// Messages are dropped while no window is set; in the code shown, nothing assigns one.
			if(messageWindow==null)
				return;
			messageWindow.Print(currentFile, line, -1, message);
		}
		
		private static void WriteComment(ref StringBuilder w, string comment)
		{
			// Line breaks are made uniform as CRLF and each line after the first gets its own ';',
			// so "a\nb" becomes ";a\r\n;b". Trailing whitespace is trimmed, and a comment that
			// ends up empty writes nothing.
			string cString = comment.TrimEnd().Replace("\r","");
			cString = cString.Replace("\n", "\r\n;");

			if(cString.Length > 0)
				w.AppendFormat(";{0}\r\n", cString);
		}
		
		// Helper method.
		private static int bool2int(bool b)
		{
			return (b) ? 1 : 0; 
		}
		
		private static void WriteUnknownKeyValues(ref StringBuilder w, IUnknownKeyValues unknownKeyValues)
		{
			// Write out any unknown key values.
			foreach(KeyValue kv in unknownKeyValues.UnknownKeyValues)
				w.Append(kv.KeyName+"="+kv.ValueString+"\r\n");
		}
		
		#endregion Utility methods
		
		#region Nested Classes
		
		private class FileInfoWriter
		{
			private FileInfo fileInfo;
			
			public FileInfoWriter(FileInfo fileInfo)
			{
				this.fileInfo = fileInfo;
			}
		
			public void Write(ref StringBuilder w, bool eds)
			{
				// A fixed format gives the same date and time text whatever the user's culture,
				// for example "03-07-2024" and "02:15PM" with a 12-hour clock and no seconds.
				DateTimeFormatInfo dtfi = new DateTimeFormatInfo();
				dtfi.ShortDatePattern = "MM-dd-yyyy"; 
				dtfi.ShortTimePattern = "hh:mmtt";
				dtfi.AMDesignator = "AM";
				dtfi.PMDesignator = "PM";
				
				// Comments go before the section by default; the postfix setting moves them after
				// its keys. Each writer checks the setting twice so that only one of the two
				// places is used.
				if (!ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					// FileInfo comments are written in EDS output too, unlike those of the other
					// sections.
					WriteComment(ref w, fileInfo.Comment);
				}
				
				// Write the actual section.
				w.Append("[FileInfo]\r\n");
				w.AppendFormat("FileName={0}\r\n", fileInfo.FileName);
				w.AppendFormat("FileVersion={0}\r\n", fileInfo.FileVersion);
				w.AppendFormat("FileRevision={0}\r\n", fileInfo.FileRevision);
				w.AppendFormat("EDSVersion={0}\r\n", fileInfo.EDSVersion);
				w.AppendFormat("Description={0}\r\n", fileInfo.Description);
				w.AppendFormat("CreationTime={0}\r\n", fileInfo.CreationTime.ToString("hh:mmtt", dtfi));
				w.AppendFormat("CreationDate={0}\r\n", fileInfo.CreationTime.ToString("MM-dd-yyyy", dtfi));
				w.AppendFormat("CreatedBy={0}\r\n", fileInfo.CreatedBy);
				w.AppendFormat("ModificationTime={0}\r\n", fileInfo.ModificationTime.ToString("hh:mmtt", dtfi));
				w.AppendFormat("ModificationDate={0}\r\n", fileInfo.ModificationTime.ToString("MM-dd-yyyy", dtfi));
				w.AppendFormat("ModifiedBy={0}\r\n", fileInfo.ModifiedBy);
				
				// Write out any unknown key values.
				EdsWriter.WriteUnknownKeyValues(ref w, fileInfo);
				
				// In rare cases, some Eds users on the internet have needed comments to
				// post-fix the values.  This is dangerous and should NOT be a default setting
				// but if a serious problem is found with prefix, this will allow for copy-paste
				// of previous generations edsutils file.
				if(ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					WriteComment(ref w, fileInfo.Comment);
				}
			}
		}
		
		private class DeviceInfoWriter
		{
			private DeviceInfo deviceInfo;
			
			public DeviceInfoWriter(DeviceInfo deviceInfo)
			{
				this.deviceInfo = deviceInfo;
			}
			
			public void Write(ref StringBuilder w, bool eds)
			{
				if(!ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					if(!eds)
						WriteComment(ref w, deviceInfo.Comment);
				}
				
				w.Append("[DeviceInfo]\r\n");
				w.AppendFormat("VendorName={0}\r\n", deviceInfo.VendorName);
				w.AppendFormat("VendorNumber={0}\r\n", deviceInfo.VendorNumber);
				w.AppendFormat("ProductName={0}\r\n", deviceInfo.ProductName);
				w.AppendFormat("ProductNumber={0}\r\n", deviceInfo.ProductNumber);
				w.AppendFormat("RevisionNumber={0}\r\n", deviceInfo.RevisionNumber);
				w.AppendFormat("OrderCode={0}\r\n", deviceInfo.OrderCode);
				w.AppendFormat("BaudRate_10={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k10)));
				w.AppendFormat("BaudRate_20={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k20)));
				w.AppendFormat("BaudRate_50={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k50)));
				w.AppendFormat("BaudRate_125={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k125)));
				w.AppendFormat("BaudRate_250={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k250)));
				w.AppendFormat("BaudRate_500={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k500)));
				w.AppendFormat("BaudRate_800={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k800)));
				w.AppendFormat("BaudRate_1000={0}\r\n", EdsWriter.bool2int(deviceInfo.GetBaudRate(DeviceInfo.BaudRate.k1000)));
				w.AppendFormat("SimpleBootUpSlave={0}\r\n", EdsWriter.bool2int(deviceInfo.SimpleBootUpSlave));
				w.AppendFormat("SimpleBootUpMaster={0}\r\n", EdsWriter.bool2int(deviceInfo.SimpleBootUpMaster));
				w.AppendFormat("Granularity={0}\r\n", deviceInfo.Granularity);
				w.AppendFormat("DynamicChannelsSupported={0}\r\n", deviceInfo.DynamicChannelsSupported);
				w.AppendFormat("GroupMessaging={0}\r\n", EdsWriter.bool2int(deviceInfo.GroupMessaging));
				w.AppendFormat("NrOfRXPDO={0}\r\n", deviceInfo.NrOfRXPDO);
				w.AppendFormat("NrOfTXPDO={0}\r\n", deviceInfo.NrOfTXPDO);
				w.AppendFormat("LSS_Supported={0}\r\n", EdsWriter.bool2int(deviceInfo.LSS_Supported));
				
				// Write out any unknown key values.
				EdsWriter.WriteUnknownKeyValues(ref w, deviceInfo);
				
				// In rare cases, some Eds users on the internet have needed comments to
				// post-fix the values.  This is dangerous and should NOT be a default setting
				// but if a serious problem is found with prefix, this will allow for copy-paste
				// of previous generations edsutils file.
				if(ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					// Do not export comments here in EDS files.
					if(!eds) WriteComment(ref w, deviceInfo.Comment);
				}
			}
		}
		
		private class UnknownSectionInfoWriter
		{
			private UnknownSectionInfo unknownSectionInfo;
			
			public UnknownSectionInfoWriter(UnknownSectionInfo unknownSectionInfo)
			{
				this.unknownSectionInfo = unknownSectionInfo;
			}
			
			public void Write(ref StringBuilder w, bool eds)
			{
				if(!ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					if(!eds) WriteComment(ref w, unknownSectionInfo.Comment);
				}
				
				// Write the actual section.
				w.AppendFormat("[{0}]\r\n", unknownSectionInfo.Name);
				
				// Write out any unknown key values.
				EdsWriter.WriteUnknownKeyValues(ref w, unknownSectionInfo);
				
				// In rare cases, some Eds users on the internet have needed comments to
				// post-fix the values.  This is dangerous and should NOT be a default setting
				// but if a serious problem is found with prefix, this will allow for copy-paste
				// of previous generations edsutils file.
				if(ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					// Do not export comments here in EDS files.
					if(!eds) WriteComment(ref w, unknownSectionInfo.Comment);
				}
				
				// Finish with a new line and return.
				w.Append("\r\n");
			}
		}
		
		private class ObjectSectionWriter
		{
			private ObjectSectionInfo objectSection;
			
			public ObjectSectionWriter(ObjectSectionInfo objectSection)
			{
				this.objectSection = objectSection;
			}
			
			public void Write(ref StringBuilder w, string sectionName, bool eds)
			{
				if(!ApplicationSettings.Settings.Instance.PostfixEdsComments)
				{
					// Do not export comments here in EDS files.
					if(!eds) WriteComment(ref w, objectSection.Comment);
				}
				
				// Write the actual section.
				w.AppendFormat("[{0}]\r\n", sectionName);
				
				int itemCount = objectSection.Objects.Count;
				w.AppendFormat("SupportedObjects={0}\r\n", itemCount);
				
				// In rare cases, some Eds users on the internet have needed comments to
				// post-fix the values.  This is dangerous and should NOT be a default setting
				// but if a serious problem is found with prefix, this will allow for copy-paste
				// of previous generations edsutils file.
				if(ApplicationSettings.Settings.Instance.PostfixEdsComments )
				{
					// Do not export comments here in EDS files.
					if(!eds) WriteComment(ref w, objectSection.Comment);
				}
				
				for(int i=0; i<itemCount; i++)
				{
					// Entries are numbered from 1, and each index is bare hex, for example
					// "1=0x1000".
					w.AppendFormat("{0}=0x{1}\r\n", (i+1), objectSection.Objects[i].ObjectID.ToString("X"));	
				}
				w.Append("\r\n");
				
				for(int i=0; i<itemCount; i++)
				{
					new ObjectInfoWriter(objectSection.Objects[i]).Write(ref w, eds);
					w.Append("\r\n");
				}
			}
			
			private class ObjectInfoWriterHelper
			{
				private ObjectInfoBase objectInfo;
				
				public ObjectInfoWriterHelper(ObjectInfoBase objectInfo)
				{
					this.objectInfo = objectInfo;
				}
				
				public void Write(ref StringBuilder w, bool eds, bool compactSubObj)
				{
					w.AppendFormat("ParameterName={0}\r\n", objectInfo.ParameterName);
					w.AppendFormat("ObjectType=0x{0:X1}\r\n", (int)objectInfo.ObjectType);
					bool wroteDataType = false;
					
					// Must all be common items here.
					switch (objectInfo.ObjectType)
					{
						case ObjectInfoBase.Type.DEFTYPE:
						case ObjectInfoBase.Type.VAR:
							w.AppendFormat("DataType=0x{0:X4}\r\n", objectInfo.DataType);
							wroteDataType = true;
							if (objectInfo.LowLimit != String.Empty)
								w.AppendFormat("LowLimit={0}\r\n", objectInfo.LowLimit);
							if (objectInfo.HighLimit != String.Empty)
								w.AppendFormat("HighLimit={0}\r\n", objectInfo.HighLimit);
							if (objectInfo.DefaultValue != String.Empty)
								w.AppendFormat("DefaultValue={0}\r\n", objectInfo.DefaultValue);
							w.AppendFormat("AccessType={0}\r\n", objectInfo.AccessType.ToString().ToLower());
							// PDOMapping is written when it is set, or as 0 when export is forced;
							// otherwise the key is left out.
							if (objectInfo.PDOMapping || objectInfo.ForceExportPDOMapping)
								w.Append("PDOMapping=" + ((objectInfo.PDOMapping) ? "1" : "0") + "\r\n");
							if (objectInfo.ObjFlags != 0)
								w.AppendFormat("ObjFlags=0x{0:X8}\r\n", objectInfo.ObjFlags);
							if (objectInfo.VarName != String.Empty)
								w.AppendFormat("VarName={0}\r\n", objectInfo.VarName);
							break;

						case ObjectInfoBase.Type.DEFSTRUCT:
						case ObjectInfoBase.Type.ARRAY:
						case ObjectInfoBase.Type.RECORD:
							// With CompactSubObj set, the subentries are not written as their own
							// sections, so the parent takes the full VAR-style keys (DataType,
							// limits, AccessType) in their place.
							if (compactSubObj)
								goto case ObjectInfoBase.Type.DEFTYPE;
							// Only nonzero flags are written, as bare hex without padding; a value
							// of 0x1A is written as "ObjFlags=0x1A", while VAR entries pad to
							// eight digits as "ObjFlags=0x0000001A".
							if (objectInfo.ObjFlags != 0)									// If absent and exported as 0, the device may not accept the EDS.
								w.AppendFormat("ObjFlags=0x{0}\r\n", objectInfo.ObjFlags.ToString("X"));
							break;

						case ObjectInfoBase.Type.DOMAIN:
							// Legal in ObjDict, just not being used by VisualCAN.
							if (objectInfo.AccessType != ObjectInfoBase.Access.RW)				// Appears to be the default in the EDS spec.
								w.AppendFormat("AccessType={0}\r\n", objectInfo.AccessType.ToString().ToLower());
							if (objectInfo.DefaultValue != String.Empty)
								w.AppendFormat("DefaultValue={0}\r\n", objectInfo.DefaultValue);
							if (objectInfo.ObjFlags != 0)									// If absent and exported as 0, the device may not accept the EDS.
								w.AppendFormat("ObjFlags=0x{0}\r\n", objectInfo.ObjFlags.ToString("X"));
							break;

						case ObjectInfoBase.Type.NULL:
						default:
							// An unknown or NULL type is reported and then written like a VAR, so
							// the section still gets a DataType and AccessType.
							EdsWriter.Print(-1, String.Format(RM.GetString("msg.unknownObjectTypeInObject"), objectInfo.ParameterName));
							goto case ObjectInfoBase.Type.DEFTYPE;
					}
					// In non-EDS output DataType is always written, even for types whose case
					// above left it out; wroteDataType keeps a VAR or DEFTYPE from writing it
					// twice.
					if (!eds)
					{
						if (!wroteDataType)
							w.AppendFormat("DataType=0x{0:X4}\r\n", objectInfo.DataType);
						if (!wroteDataType && objectInfo.VarName != String.Empty)
							w.AppendFormat("VarName={0}\r\n", objectInfo.VarName);
						if (objectInfo.HeaderVarName != String.Empty)
							w.AppendFormat("HeaderVarName={0}\r\n", objectInfo.HeaderVarName);
						if (objectInfo.HeaderDataType != String.Empty)
							w.AppendFormat("HeaderDataType={0}\r\n", objectInfo.HeaderDataType);
						if (!wroteDataType && (objectInfo.ObjectType == ObjectInfoBase.Type.DEFSTRUCT ||
							objectInfo.ObjectType == ObjectInfoBase.Type.ARRAY ||
							objectInfo.ObjectType == ObjectInfoBase.Type.RECORD ))
						{
							if (objectInfo.LowLimit != String.Empty)
								w.AppendFormat("LowLimit={0}\r\n", objectInfo.LowLimit);
							if (objectInfo.HighLimit != String.Empty)
								w.AppendFormat("HighLimit={0}\r\n", objectInfo.HighLimit);
						}
					}
				}
			}

			private class ObjectInfoWriter
			{
				private ObjectInfo objectInfo;
				
				public ObjectInfoWriter(ObjectInfo objectInfo)
				{
					this.objectInfo = objectInfo;
				}
				
				public void Write(ref StringBuilder w, bool eds)
				{
					if(!ApplicationSettings.Settings.Instance.PostfixEdsComments)
					{
						if(!eds) WriteComment(ref w, objectInfo.Comment);
					}

					// The section name is the index in uppercase hex with no padding or prefix,
					// for example [1000].
					w.AppendFormat("[{0}]\r\n", objectInfo.ObjectID.ToString("X"));
					// Any nonzero CompactSubObj value switches to the compact form; this flag also
					// decides whether the subindex sections are written further down.
					bool compactSubObj = (objectInfo.CompactSubObj != 0);
					switch (objectInfo.ObjectType)
					{
						case ObjectInfoBase.Type.DEFSTRUCT:			// I think they intended to make these extinct.  The debate rages on.
						case ObjectInfoBase.Type.ARRAY:
						case ObjectInfoBase.Type.RECORD:
							if(compactSubObj)
							{
								w.AppendFormat("CompactSubObj={0}\r\n", objectInfo.CompactSubObj);
								break;
							}
							else
								w.AppendFormat("SubNumber={0}\r\n", objectInfo.Items.Count);
							break;
					}
					new ObjectInfoWriterHelper(objectInfo).Write(ref w, eds, compactSubObj);
				
					// Write out any unknown key values.
					EdsWriter.WriteUnknownKeyValues(ref w, objectInfo);
				
					if(ApplicationSettings.Settings.Instance.PostfixEdsComments)
					{
						// Do not export comments here in EDS files.
						if(!eds) WriteComment(ref w, objectInfo.Comment);
					}

					// In compact form the subentries are summed up by CompactSubObj alone, so no
					// [xxxxsubN] sections follow.
					if (!compactSubObj)
					{
						foreach (SubindexInfo ssi in objectInfo.Items)
						{
							w.Append("\r\n");
							new SubindexInfoWriter(objectInfo.ObjectID, ssi).Write(ref w, eds);
						}
					}
				}
				
				private class SubindexInfoWriter
				{
					private SubindexInfo subindexInfo;
					private ushort objectID;
					
					public SubindexInfoWriter(ushort objectID, SubindexInfo subindexInfo)
					{
						this.subindexInfo = subindexInfo;
						this.objectID = objectID;
					}
				
					public void Write(ref StringBuilder w, bool eds)
					{
						if(!ApplicationSettings.Settings.Instance.PostfixEdsComments)
						{
							if(!eds) WriteComment(ref w, subindexInfo.Comment);
						}
						
						// Write the actual section.
						w.AppendFormat("[{0:X4}sub{1:X1}]\r\n", objectID, subindexInfo.Subindex);
						// Subentries are always written through the helper with eds set to false,
						// so DataType and the other extra keys appear for them even in an EDS
						// export; compactSubObj is false because subentries carry no compact form
						// of their own.
						new ObjectInfoWriterHelper(subindexInfo).Write(ref w, false, false);
						
						// Write out any unknown key values.
						EdsWriter.WriteUnknownKeyValues(ref w, subindexInfo);
						
						if(ApplicationSettings.Settings.Instance.PostfixEdsComments)
						{
							// Do not export comments here in EDS files.
							if(!eds) WriteComment(ref w, subindexInfo.Comment);
						}
					}
				}
			}
		}
		
		private class DummyUsageWriter
		{
			private DummyUsageInfo dummyUsage;
			
			public DummyUsageWriter(DummyUsageInfo dummyUsage)
			{
				this.dummyUsage = dummyUsage;
			}
			
			public void Write(ref StringBuilder w)
			{
				w.Append("[DummyUsage]\r\n");
				// Dummy1 to Dummy7 map onto enum values 0 to 6, and the key uses four hex digits,
				// so i=5 gives "Dummy0005".
				for(ushort i = 1; i <= 7; i++)
					w.AppendFormat("Dummy{0:X4}={1}\r\n", i, EdsWriter.bool2int(dummyUsage.GetDummyUsage((DummyUsageInfo.Dummy)(i - 1))));
			
				// Write out any unknown key values.
				EdsWriter.WriteUnknownKeyValues(ref w, dummyUsage);
			}
		}
		#endregion Nested Classes
	}
}
