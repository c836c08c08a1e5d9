/*
 * Reads a DCF device configuration file by extending the EDS reader: each override swaps in a
 * DCF-specific reader or result type, and the nested readers pull extra DCF keys out of the
 * unknown key/value lists the base readers leave behind. ReadSection catches a
 * [DeviceComissioning] section, which the base classifies as unknown, parses it with
 * DeviceComissioningReader and keeps the result in a field. CreateObjectDirectory then combines
 * that result with the file, device, dummy-usage and object sections gathered by the base into a
 * DcfObjectDirectory. It relies on ReadSection having run first, and uses an empty record if it
 * has not.
 */
using System;
using System.Globalization;
using Command;
using Eds.ObjDir;

namespace Eds
{
	/// <summary>
	/// Summary description for DcfReader.
	/// </summary>
	public class DcfReader : EdsReader
	{
		/// <summary>
		/// Set by ReadSection when the commissioning section is read; stays null if the file lacks
		/// that section, which CreateObjectDirectory checks for.
		/// </summary>
		private DeviceComissioning deviceComissioning;

		/// <summary>
		/// Reads the file-info section through the base reader, then moves the LastEDS key out of
		/// the leftover unknown keys into DcfFileInfo.LastEds.
		/// </summary>
		private class DcfFileInfoReader : FileInfoReader
		{
            /// <summary>
            /// Kept here as well as in the base so CreateFileInfo and Read can reach the processor
            /// and line reader.
            /// </summary>
            private ICommandProcessor cp;
            private LineReader lr;

            public DcfFileInfoReader(ICommandProcessor cp, LineReader lr) : base(cp, lr)
            {
                this.cp = cp;
                this.lr = lr;
            }

			/// <summary>
			/// Factory hook that gives the base reader a DcfFileInfo instead of a plain FileInfo,
			/// so the cast in Read can succeed.
			/// </summary>
			protected override ObjDir.FileInfo CreateFileInfo()
			{
				return new DcfFileInfo(cp);
			}

			public override ObjDir.FileInfo Read()
			{
				int line;
                
				// The line is taken before base.Read consumes the section, so a missing-key
				// message points at where the section began.
				line = lr.Line;

				// The cast throws InvalidCastException unless base.Read returns a DcfFileInfo.
				DcfFileInfo fileInfo = (DcfFileInfo) base.Read();

                int i = KeyValue.ValueIndex(fileInfo.UnknownKeyValues, "LastEDS", 0, true);
                if (i != -1)
                {
                    fileInfo.LastEds = fileInfo.UnknownKeyValues[i].ValueString;
                    // Removing the key leaves UnknownKeyValues holding only keys no reader
                    // claimed, so LastEDS is not also kept as unknown.
                    fileInfo.UnknownKeyValues = KeyValue.RemoveAt(fileInfo.UnknownKeyValues, i);
                }
                else
                {
                    // LastEDS is required: when it is absent, the localized requiredKeyNotFound
                    // text is printed and LastEds is set to empty rather than left as is.
                    Print(line, RM.GetString("requiredKeyNotFound"));
                    fileInfo.LastEds = String.Empty;
                }
				
				return fileInfo;
			}
		}

		/// <summary>
		/// Parses the body of a [DeviceComissioning] section into a new DeviceComissioning, using
		/// keyValues as the list of known keys.
		/// </summary>
		protected class DeviceComissioningReader
		{ 
			private ICommandProcessor cp;

			/// <summary>
			/// Entry order must match the Key enum, since Read indexes this array by (int)Key; each
			/// entry pairs a key name with an initial value string.
			/// </summary>
			protected KeyValue[] keyValues = new KeyValue[] {
				new KeyValue("NodeID", "1"),
				new KeyValue("NodeName", String.Empty),
				new KeyValue("Baudrate", "0"),
                new KeyValue("NetNumber", "0"),
                new KeyValue("NetworkName", String.Empty),
                new KeyValue("CANopenManager", "0"),
                new KeyValue("LSS_SerialNumber", "0")
				
			};

			private LineReader lr = null;

			public DeviceComissioningReader(ICommandProcessor cp, LineReader lr)
			{
				this.cp = cp;
				this.lr = lr;

				CheckStart();
			}

			/// <summary>
			/// Order matters: the comment and start line are captured before ReadKeys consumes the
			/// section lines, and conversion happens only after ReadKeys and ApplyDefaultValues
			/// have run on keyValues.
			/// </summary>
			public virtual DeviceComissioning Read()
			{
				CheckStart();
                // A fresh object has no ChangedEvent handlers attached, so the setters below raise
                // nothing visible while it is filled.
                DeviceComissioning deviceComissioning = new DeviceComissioning(cp);

				deviceComissioning.Comment = lr.Comment;
								
				int line = lr.Line;

				KeyValue[] unknownKeyValues;
				// Keys not named in keyValues come back in unknownKeyValues and are kept on the
				// result.
				ReadKeys(lr, keyValues, out unknownKeyValues);
				deviceComissioning.UnknownKeyValues = unknownKeyValues;

				ApplyDefaultValues(line, keyValues);
				ToValue conv = new ToValue(keyValues);
                // The ToUInt16 result is narrowed to byte, so only the low eight bits survive: 257
                // would become 1.
                deviceComissioning.NodeID = (byte)conv.ToUInt16((int)Key.NodeID);
                deviceComissioning.NodeName = keyValues[(int)Key.NodeName].ValueString;
                deviceComissioning.Baudrate = conv.ToUInt16((int)Key.Baudrate);
                deviceComissioning.NetNumber = conv.ToUInt32((int)Key.NetNumber);
                deviceComissioning.NetworkName = keyValues[(int)Key.NetworkName].ValueString;
                deviceComissioning.CanOpenManager = conv.ToBool((int)Key.CanOpenManager);
                deviceComissioning.LssSerialNumber = conv.ToUInt32((int)Key.LssSerialNumber);
				
				return deviceComissioning;
			}

			private void CheckStart()
			{
			}

	        /// <summary>
	        /// Indexes into keyValues; Count is not an entry but the number of entries, 7.
	        /// </summary>
	        protected enum Key
	        {
	            NodeID = 0,
	            NodeName,
	            Baudrate,
	            NetNumber,
	            NetworkName,
	            CanOpenManager,
	            LssSerialNumber,

	            Count
	        }
		}


		/// <summary>
		/// Carries the nested DcfObjectInfoReader, which DcfReader.CreateObjectInfoReader builds
		/// directly; the constructor only forwards to the base.
		/// </summary>
		private class DcfObjectSectionReader : ObjectSectionReader
		{
			internal class DcfObjectInfoReader : ObjectInfoReader
			{
                protected override ObjectInfo CreateObjectInfo(ICommandProcessor cp, ushort objectID)
				{
					return new DcfObjectInfo(cp, objectID);
				}

				protected override SubindexInfoReader CreateSubindexInfoReader(ICommandProcessor cp, LineReader lr)
				{
					return new DcfSubindexInfoReader(cp, lr);
				}

                public DcfObjectInfoReader(ICommandProcessor cp, LineReader lr)
					: base(cp, lr)
				{
				}

				/// <summary>
				/// Each of the four DCF keys, if present, is copied into its property and removed
				/// from UnknownKeyValues; each lookup runs on the array left by the previous
				/// removal, so no index goes stale. Absent keys leave the property null, which
				/// DcfObjectInfo's value getters treat as no parameter value.
				/// </summary>
				public override ObjectInfo Read()
				{
					DcfObjectInfo objectInfo = (DcfObjectInfo) base.Read();

					int i;

					if ((i = KeyValue.ValueIndex(objectInfo.UnknownKeyValues, "ParameterValue", 0, true)) != -1)
					{
						objectInfo.ParameterValue = objectInfo.UnknownKeyValues[i].ValueString;
						objectInfo.UnknownKeyValues = KeyValue.RemoveAt(objectInfo.UnknownKeyValues, i);
					}

					if ((i = KeyValue.ValueIndex(objectInfo.UnknownKeyValues, "UploadFile", 0, true)) != -1)
					{
						objectInfo.UploadFile = objectInfo.UnknownKeyValues[i].ValueString;
						objectInfo.UnknownKeyValues = KeyValue.RemoveAt(objectInfo.UnknownKeyValues, i);
					}

					if ((i = KeyValue.ValueIndex(objectInfo.UnknownKeyValues, "DownloadFile", 0, true)) != -1)
					{
						objectInfo.DownloadFile = objectInfo.UnknownKeyValues[i].ValueString;
						objectInfo.UnknownKeyValues = KeyValue.RemoveAt(objectInfo.UnknownKeyValues, i);
					}

					if ((i = KeyValue.ValueIndex(objectInfo.UnknownKeyValues, "Denotation", 0, true)) != -1)
					{
						objectInfo.Denotation = objectInfo.UnknownKeyValues[i].ValueString;
						objectInfo.UnknownKeyValues = KeyValue.RemoveAt(objectInfo.UnknownKeyValues, i);
					}

					return objectInfo;
				}

				/// <summary>
				/// Does for each subindex what DcfObjectInfoReader.Read does for an object: the
				/// same four keys move from UnknownKeyValues into DcfSubindexInfo properties.
				/// </summary>
				private class DcfSubindexInfoReader : SubindexInfoReader
				{
                    protected override SubindexInfo CreateSubindexInfo(ICommandProcessor cp, byte subindex)
					{
						return new DcfSubindexInfo(cp, subindex);
					}

                    public DcfSubindexInfoReader(ICommandProcessor cp, LineReader lr)
						: base(cp, lr)
					{
					}

					public override SubindexInfo Read()
					{
						DcfSubindexInfo subindexInfo = (DcfSubindexInfo) base.Read();

						int i;

						if ((i = KeyValue.ValueIndex(subindexInfo.UnknownKeyValues, "ParameterValue", 0, true)) != -1)
						{
							subindexInfo.ParameterValue = subindexInfo.UnknownKeyValues[i].ValueString;
							subindexInfo.UnknownKeyValues = KeyValue.RemoveAt(subindexInfo.UnknownKeyValues, i);
						}

						if ((i = KeyValue.ValueIndex(subindexInfo.UnknownKeyValues, "UploadFile", 0, true)) != -1)
						{
							subindexInfo.UploadFile = subindexInfo.UnknownKeyValues[i].ValueString;
							subindexInfo.UnknownKeyValues = KeyValue.RemoveAt(subindexInfo.UnknownKeyValues, i);
						}

						if ((i = KeyValue.ValueIndex(subindexInfo.UnknownKeyValues, "DownloadFile", 0, true)) != -1)
						{
							subindexInfo.DownloadFile = subindexInfo.UnknownKeyValues[i].ValueString;
							subindexInfo.UnknownKeyValues = KeyValue.RemoveAt(subindexInfo.UnknownKeyValues, i);
						}

						if ((i = KeyValue.ValueIndex(subindexInfo.UnknownKeyValues, "Denotation", 0, true)) != -1)
						{
							subindexInfo.Denotation = subindexInfo.UnknownKeyValues[i].ValueString;
							subindexInfo.UnknownKeyValues = KeyValue.RemoveAt(subindexInfo.UnknownKeyValues, i);
						}

						return subindexInfo;
					}
				}
			}

            public DcfObjectSectionReader(ICommandProcessor cp, LineReader lr)
				: base(cp, lr)
			{
			}
		}

        /// <summary>
        /// A section line the base classifies as Unknown is compared, after trimming whitespace and
        /// ignoring case, with [DeviceComissioning]; everything else goes to base.ReadSection.
        /// </summary>
        protected override void ReadSection(ICommandProcessor cp, LineReader lr)
        {
            Section section;

            if (IsSection(lr, out section) &&
                (section == Section.Unknown) &&
                (String.Compare(lr.CurrentLine.Trim(), "[DeviceComissioning]", true, CultureInfo.CurrentUICulture) == 0))
            {
                if (deviceComissioning != null)
                {
                    // A repeated section only prints a warning; the second one is still read and
                    // replaces the first.
                    Print(lr.Line, "Section \"[DeviceCommisioning]\" found twice");
                }
                deviceComissioning = new DeviceComissioningReader(cp, lr).Read();
            }
            else
            {
                base.ReadSection(cp, lr);
            }
        }

		protected override ObjectDirectory CreateObjectDirectory(ICommandProcessor cp)
		{
            DcfObjectDirectory objectDirectory;

            if (deviceComissioning == null)
            {
                // An empty DeviceComissioning is used instead, so the directory always receives a
                // non-null record.
                Print(-1, "[DeviceComissioning] section not found");
                deviceComissioning = new DeviceComissioning(cp);
            }
			// Mandatory, optional and manufacturer object sections are merged into one collection
			// by ConcatSections before the directory is built.
			objectDirectory = new DcfObjectDirectory(deviceComissioning, fileInfo, deviceInfo, dummyUsage, ConcatSections(mandatoryObjects, optionalObjects, manufacturerObjects), unknownSections);

			return objectDirectory;
		}

		protected override FileInfoReader CreateFileInfoReader(ICommandProcessor cp, LineReader lr)
		{
			return new DcfFileInfoReader(cp, lr);
		}

		protected override ObjectSectionReader CreateObjectSectionReader(ICommandProcessor cp, LineReader lr)
		{
			return new DcfObjectSectionReader(cp, lr);
		}

		/// <summary>
		/// Builds the DCF object-info reader straight from the nested class, so object info read
		/// through this path also picks up the DCF keys.
		/// </summary>
		internal override ObjectInfoReader CreateObjectInfoReader(ICommandProcessor cp, LineReader lr)
		{
			return new DcfObjectSectionReader.DcfObjectInfoReader(cp, lr);
		}

		public DcfReader(ICommandProcessor cp) : base(cp)
		{
		}
	}
}
