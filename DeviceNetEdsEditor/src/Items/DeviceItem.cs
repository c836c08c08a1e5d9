/*
 * Lets a property grid show and edit the device section, either its field values or the comments
 * attached to each field. The Properties bag picks a mode on each Refresh from the editor's
 * ShowComments flag. Reads answer directly from deviceSection by matching the property's display
 * name. Writes are wrapped in SetPropertyCmd or SetCommentCmd objects and sent to the command
 * processor, whose Do methods match the same display names and assign the field. Vendor and
 * product-type rows offer pick lists through nested converters; picking an entry sets both the
 * code and its name, then refreshes the editor so the paired row updates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using ControlsBase;
using Command;
using Eds.DeviceNet;
using static DeviceNetEdsEditor.EdsTree;
using BraveNex;

namespace DeviceNetEdsEditor.Items
{
	/// <summary>
	/// Tree item for the device section; all editing state lives in deviceSection, which the nested
	/// property bags read and the commands write.
	/// </summary>
	internal class DeviceItem : Item, IHaveProperties
	{
		/// <summary>
		/// Every edit from the grid goes through this processor as an ICommand rather than being
		/// assigned directly.
		/// </summary>
		ICommandProcessor cp;
		DeviceSection deviceSection;

		public DeviceItem(ICommandProcessor cp, DeviceSection deviceSection) : base("Device")
		{
			this.cp = cp;
			this.deviceSection = deviceSection;
		}

		#region IHaveProperties Members

		/// <summary>
		/// Builds a new bag on every access, so each read rebuilds the spec list in whichever mode
		/// the property editor is in at that moment.
		/// </summary>
		public CanPropertyBag Property { get { return new Properties(this); } }

		#endregion

		/// <summary>
		/// property is the localized display name from the spec; SetPropertyCmd dispatches on that
		/// same string, so both must come from the same RM.GetString keys.
		/// </summary>
		public void DoSetProperty(string property, object value)
		{
			cp.Do(new SetPropertyCmd(deviceSection, property, value));
		}

		/// <summary>
		/// Same routing as DoSetProperty, but the value is the comment text for the named field.
		/// </summary>
		public void DoSetComment(string property, string comment)
		{
			cp.Do(new SetCommentCmd(deviceSection, property, comment));
		}

		/// <summary>
		/// Comment mode of the grid: the same rows as value mode, minus the comment row, each
		/// edited as a plain string holding that field's comment.
		/// </summary>
		public class CommentProperties
		{
			private DeviceItem deviceItem;
			private Eds.DeviceNet.DeviceSection deviceSection;

			public CommentProperties(DeviceItem deviceItem)
			{
				this.deviceItem = deviceItem;
				deviceSection = deviceItem.deviceSection;
			}

			public void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				DeviceItem.Properties.AddParameters(Properties);
				// Drops the last spec, which relies on Properties.AddParameters adding the comment
				// row last; reordering that method would remove a different row here.
				Properties.RemoveAt(Properties.Count - 1);
				// Strips the typed editors and pick-list converters so every row, including the
				// ushort and byte ones, is free text; OnSetValue depends on this because it casts
				// the value to string.
				foreach (PropertySpec spec in Properties)
				{
					spec.TypeName = typeof(string).FullName;
					spec.EditorTypeName = null;
					spec.ConverterTypeName = null;
					spec.Converter = null;
				}
			}

			/// <summary>
			/// Names that match no row leave e.Value untouched.
			/// </summary>
			public void OnGetValue(PropertySpecEventArgs e)
			{
				string prop = e.Property.Name;
				if (prop == RM.GetString("properties.vendorCode"))
					e.Value = deviceSection.VendCodeComment;
				else if (prop == RM.GetString("properties.vendorName"))
					e.Value = deviceSection.VendNameComment;
				else if (prop == RM.GetString("properties.productType"))
					e.Value = deviceSection.ProdTypeComment;
				else if (prop == RM.GetString("properties.productTypeStr"))
					e.Value = deviceSection.ProdTypeStrComment;
				else if (prop == RM.GetString("properties.productCode"))
					e.Value = deviceSection.ProdCodeComment;
				else if (prop == RM.GetString("properties.majorRevision"))
					e.Value = deviceSection.MajRevComment;
				else if (prop == RM.GetString("properties.minorRevision"))
					e.Value = deviceSection.MinRevComment;
				else if (prop == RM.GetString("properties.productName"))
					e.Value = deviceSection.ProdNameComment;
				else if (prop == RM.GetString("properties.catalog"))
					e.Value = deviceSection.CatalogComment;
				else if (prop == RM.GetString("properties.excludeFromAdapterRackConnection"))
					e.Value = deviceSection.ExcludeFromAdapterRackConnectionComment;
				else if (prop == RM.GetString("properties.icon"))
					e.Value = deviceSection.IconComment;
			}

			public void OnSetValue(PropertySpecEventArgs e)
			{
				// The cast holds because AddParameters retyped every spec to string.
				deviceItem.DoSetComment(e.Property.Name, (string)e.Value);
			}
		}

		/// <summary>
		/// Value-mode bag, which delegates to a CommentProperties instance while the editor shows
		/// comments.
		/// </summary>
		private class Properties : CanPropertyBag
		{
			DeviceItem deviceItem;
			DeviceSection deviceSection;
			/// <summary>
			/// Non-null exactly when the last Refresh ran in comment mode; OnGetValue and
			/// OnSetValue use it to choose the mode.
			/// </summary>
			CommentProperties commentProperties;

			/// <summary>
			/// Order matters: the comment row must stay last for CommentProperties.AddParameters.
			/// The true/false converter arguments choose pick-list order, by ID for the code rows
			/// and by name for the name rows.
			/// </summary>
			public static void AddParameters(PropertyBag.PropertySpecCollection Properties)
			{
				Properties.Add(new PropertySpec(RM.GetString("properties.vendorCode"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.vendorCode2"), new VendorTypeConverter(true)));
				Properties.Add(new PropertySpec(RM.GetString("properties.vendorName"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.vendorName"), new VendorTypeConverter(false)));
				Properties.Add(new PropertySpec(RM.GetString("properties.productType"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.productType2"), new DeviceTypeTypeConverter(true)));
				Properties.Add(new PropertySpec(RM.GetString("properties.productTypeStr"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.productTypeStr"), new DeviceTypeTypeConverter(false)));
				// Typed as ushort and byte so the grid hands SetPropertyCmd boxed values of
				// exactly those types, which it unboxes directly.
				Properties.Add(new PropertySpec(RM.GetString("properties.productCode"), typeof(ushort), RM.GetString("properties.misc"), RM.GetString("properties.desc.productCode2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.majorRevision"), typeof(byte), RM.GetString("properties.misc"), RM.GetString("properties.desc.majorRevision2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.minorRevision"), typeof(byte), RM.GetString("properties.misc"), RM.GetString("properties.desc.minorRevision2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.productName"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.productName2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.catalog"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.catalog2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.excludeFromAdapterRackConnection"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.excludeFromAdapterRackConnection2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.icon"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.icon2")));
				Properties.Add(new PropertySpec(RM.GetString("properties.comment"), typeof(string), RM.GetString("properties.misc"), RM.GetString("properties.desc.comment4"), null, typeof(CommentEditor), typeof(CommentEditor.SingleLineStringConverter)));
			}

			public Properties(DeviceItem deviceItem)
			{
				this.deviceItem = deviceItem;
				deviceSection = deviceItem.deviceSection;

				ShowToolbar = ShowPropertyToolbar.True;
				// Fills the spec list at construction, using the shared property editor's current
				// mode.
				Refresh(CommonWindows.Instance.PropertyEditor);
			}

			public override void Refresh(IPropertyEditor propertyEditor)
			{
				base.Refresh (propertyEditor);

				// Cleared first so switching modes replaces the rows instead of appending a second
				// set.
				Properties.Clear();
				if (propertyEditor.ShowComments)
				{
					commentProperties = new CommentProperties(deviceItem);
					commentProperties.AddParameters(Properties);
				}
				else
				{
					commentProperties = null;
					AddParameters(Properties);
				}
			}

			protected override void OnGetValue(PropertySpecEventArgs e)
			{
				if (commentProperties != null)
					commentProperties.OnGetValue(e);
				else
				{
					string prop = e.Property.Name;
					// Matches the display name against each localized label in turn; an unknown
					// name falls through to the base bag.
					if (prop == RM.GetString("properties.vendorCode"))
						e.Value = deviceSection.VendCode;
					else if (prop == RM.GetString("properties.vendorName"))
						e.Value = deviceSection.VendName;
					else if (prop == RM.GetString("properties.productType"))
						e.Value = deviceSection.ProdType;
					else if (prop == RM.GetString("properties.productTypeStr"))
						e.Value = deviceSection.ProdTypeStr;
					else if (prop == RM.GetString("properties.productCode"))
						e.Value = deviceSection.ProdCode;
					else if (prop == RM.GetString("properties.majorRevision"))
						e.Value = deviceSection.MajRev;
					else if (prop == RM.GetString("properties.minorRevision"))
						e.Value = deviceSection.MinRev;
					else if (prop == RM.GetString("properties.productName"))
						e.Value = deviceSection.ProdName;
					else if (prop == RM.GetString("properties.catalog"))
						e.Value = deviceSection.Catalog;
					else if (prop == RM.GetString("properties.excludeFromAdapterRackConnection"))
						e.Value = deviceSection.ExcludeFromAdapterRackConnection;
					else if (prop == RM.GetString("properties.icon"))
						e.Value = deviceSection.Icon;
					else if (prop == RM.GetString("properties.comment"))
						e.Value = (deviceSection as AstHandle).Comment.Replace("\n", "\r\n");
					else
						base.OnGetValue(e);
				}
			}

			/// <summary>
			/// In comment mode the value is comment text for the row; otherwise it is the new field
			/// value, sent as a command.
			/// </summary>
			protected override void OnSetValue(PropertySpecEventArgs e)
			{
				if (commentProperties != null)
					commentProperties.OnSetValue(e);
				else
					deviceItem.DoSetProperty(e.Property.Name, e.Value);
			}

			
			/// <summary>
			/// String converter that offers the vendor list as a drop-down while still allowing
			/// typed text.
			/// </summary>
			public class VendorTypeConverter : StringConverter
			{
				/// <summary>
				/// Built lazily on the first GetStandardValues call and reused after that by this
				/// converter instance.
				/// </summary>
				private StandardValuesCollection stringsCollection;
				
				private bool sortByID;
				
				public VendorTypeConverter(bool sortByID)
				{
					this.sortByID = sortByID;
				}

				public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
				{
					if (stringsCollection == null)
					{
						// With sortByID the shared array is used in its existing order; only the
						// by-name case sorts.
						VendorID[] vendorIDs = VendorIDs.Instance.Vendors;
						if (!sortByID)
						{
							// Sorting a clone leaves the shared VendorIDs.Instance.Vendors array
							// in its original order for other users.
							vendorIDs = (VendorID[])vendorIDs.Clone();
							Array.Sort(vendorIDs, new VendorIDs.VendorNameComparer());
						}
						stringsCollection = new StandardValuesCollection(vendorIDs);
					}
					return stringsCollection;
				}
				
				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					return true;
				}
				
				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					// Not exclusive, so the user may type a value outside the list; SetPropertyCmd
					// handles that by parsing or storing the raw text.
					return false;
				}
			}

			/// <summary>
			/// Drop-down of known product types; each entry is shown and matched as "ID - Name".
			/// </summary>
			public class DeviceTypeTypeConverter : StringConverter
			{
				public struct DeviceType
				{
					public UInt16 ID;
					public String Name;
					public DeviceType(ushort id, String name)
					{
						ID = id;
						Name = name;
					}
				}
				
				/// <summary>
				/// One table for all instances, filled once by the static constructor; ConvertTo
				/// searches it in table order.
				/// </summary>
				static DeviceType[] deviceTypes;
				
				private StandardValuesCollection standardValuesCollection;
				
				private bool sortByID;

				public class DeviceTypeNameComparer : IComparer
				{
					#region IComparer Members

					public int Compare(object x, object y)
					{
						// Orders by name using String.Compare's default culture-sensitive
						// comparison.
						return String.Compare(((DeviceType)x).Name, ((DeviceType)y).Name);
					}

					#endregion
				}
				
				public class DeviceTypeIDComparer : IComparer
				{
					#region IComparer Members

					public int Compare(object x, object y)
					{
						// Orders by ascending numeric ID.
						if (((DeviceType)x).ID < ((DeviceType)y).ID)
							return -1;
						else if (((DeviceType)x).ID > ((DeviceType)y).ID)
							return 1;
						else
							return 0;
					}
					#endregion
				}
				
				static DeviceTypeTypeConverter()
				{
					// Entries are in no sorted order; GetStandardValues sorts a copy. Two entries
					// share the pneumaticValves key, so the by-name list shows that name twice,
					// told apart only by the ID in the displayed text.
					deviceTypes = new DeviceType[]
					{
						new DeviceType(0x02, RM.GetString("deviceType.acDrives")),
						new DeviceType(0x0C, RM.GetString("deviceType.communicationsAdapter")),
						new DeviceType(0x15, RM.GetString("deviceType.contactor")),
						new DeviceType(0x13, RM.GetString("deviceType.dcdrives")),
						new DeviceType(0x1F, RM.GetString("deviceType.dcPowerGenerator")),
						new DeviceType(0x07, RM.GetString("deviceType.generalPurposeDiscrete")),
						new DeviceType(0x00, RM.GetString("deviceType.genericDevice")),
						new DeviceType(0x18, RM.GetString("deviceType.humanMachineInterface")),
						new DeviceType(0x05, RM.GetString("deviceType.inductiveProximitySwitch")),
						new DeviceType(0x04, RM.GetString("deviceType.limitSwitch")),
						new DeviceType(0x1A, RM.GetString("deviceType.massFlowController")),
						new DeviceType(0x03, RM.GetString("deviceType.motorOverload")),
						new DeviceType(0x16, RM.GetString("deviceType.motorStarter")),
						new DeviceType(0x06, RM.GetString("deviceType.photoelectricSensor")),
						new DeviceType(0x1B, RM.GetString("deviceType.pneumaticValves")),
						new DeviceType(0x10, RM.GetString("deviceType.positionController")),
						new DeviceType(0x1D, RM.GetString("deviceType.positionControlValve")),
						new DeviceType(0x1E, RM.GetString("deviceType.residualGasAnalyzer")),
						new DeviceType(0x09, RM.GetString("deviceType.resolver")),
						new DeviceType(0x20, RM.GetString("deviceType.rfPowerGenerator")),
						new DeviceType(0x17, RM.GetString("deviceType.softStart")),
						new DeviceType(0x21, RM.GetString("deviceType.turbomolecularVacuumPump")),
						new DeviceType(0x1C, RM.GetString("deviceType.vacuumPressureGauge")),
						new DeviceType(0x01, RM.GetString("deviceType.controlStation")),
						new DeviceType(0x08, RM.GetString("deviceType.encoder")),
						new DeviceType(0x0A, RM.GetString("deviceType.generalPurposeAnalogIO")),
						new DeviceType(0x11, RM.GetString("deviceType.weighScale")),
						new DeviceType(0x12, RM.GetString("deviceType.messageDisplay")),
						new DeviceType(0x14, RM.GetString("deviceType.servoDrives")),
						new DeviceType(0x19, RM.GetString("deviceType.pneumaticValves")),
						new DeviceType(0x0D, RM.GetString("deviceType.barcodeScanner")),
						new DeviceType(0x23, RM.GetString("deviceType.safetyDiscreteIO")),
						new DeviceType(0x64, RM.GetString("deviceType.dodgeEZLink")),
						new DeviceType(0x65, RM.GetString("deviceType.scanPortAdapter")),
						new DeviceType(0x6D, RM.GetString("deviceType.specialtyIO")),
						new DeviceType(0x6F, RM.GetString("deviceType.deviceNetToScanPort")),
						new DeviceType(0x73, RM.GetString("deviceType.rockwellMisc")),
						new DeviceType(0x79, RM.GetString("deviceType.dpiToDeviceNet")),
						new DeviceType(0x7A, RM.GetString("deviceType.smartMcc")),
						new DeviceType(0x7E, RM.GetString("deviceType.dsiToDeviceNet")),
						new DeviceType(0x85, RM.GetString("deviceType.pointBusMotorStarter")),
						new DeviceType(0x89, RM.GetString("deviceType.deviceNetSafetyScanner")),
					};
				}
				
				public DeviceTypeTypeConverter(bool sortByID)
				{
					this.sortByID = sortByID;
				}

				public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
				{
					if (standardValuesCollection == null)
					{
						// Clone copies the struct values, so sorting never reorders the static
						// table that ConvertTo searches.
						DeviceType[] theDeviceTypes = (DeviceType[])deviceTypes.Clone();
						Array.Sort(theDeviceTypes,
							sortByID ? (IComparer)new DeviceTypeIDComparer() : (IComparer)new DeviceTypeNameComparer());
						standardValuesCollection = new StandardValuesCollection(theDeviceTypes);
					}
					return standardValuesCollection;
				}
				
				public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
				{
					return true;
				}
				
				public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
				{
					return false;
				}
				
				/// <summary>
				/// ID is formatted in decimal, so ID 0x0C shows as "12 - " plus its name. The
				/// reverse needs the whole string to match exactly; typing just "12" finds nothing.
				/// </summary>
				public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
				{
					if (value is DeviceType && destinationType == typeof(string))
						return String.Format("{0} - {1}", ((DeviceType)value).ID, ((DeviceType)value).Name);
					else if (value is string && destinationType == typeof(DeviceType))
					{
						// First exact match wins. On no match it returns null instead of falling
						// back to the base converter, and SetPropertyCmd relies on that null to
						// take its fallback path.
						foreach (DeviceType type in deviceTypes)
							if (String.Format("{0} - {1}", type.ID, type.Name) == (string)value)
								return type;
						return null;
					}
					else
						return base.ConvertTo (context, culture, value, destinationType);
				}
			}
		}
		
		/// <summary>
		/// Not reversible: Undo always returns false and keeps no old value.
		/// </summary>
		private class SetPropertyCmd : ICommand
		{
			DeviceSection deviceSection;
			string property;
			object value;

			public SetPropertyCmd(DeviceSection deviceSection, string property, object value)
			{
				this.deviceSection = deviceSection;
				this.property = property;
				this.value = value;
			}

			#region ICommand Members

			public bool Reversible { get { return false; } }

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// Label built from the RM.GetString format string with the property name and the
				// new value as its two arguments.
				get { return String.Format(RM.GetString("command.setPropertyTo"), property, value); }
			}

			public bool Do()
			{
				// Dispatches on the display name. Typed rows unbox directly, so productCode must
				// arrive as a boxed ushort and the revisions as boxed bytes. The comment row turns
				// CRLF into LF, undoing the LF-to-CRLF conversion applied in OnGetValue.
				string prop = property;
				if (prop == RM.GetString("properties.vendorCode"))
				{
					// If the text resolves to a VendorID, both code and name are set and the
					// editor refreshed so the name row updates too. Otherwise the text is parsed
					// as a decimal UInt16: "12" stores 12, while "abc" or "70000" throws from
					// UInt16.Parse.
					Properties.VendorTypeConverter converter = new Properties.VendorTypeConverter(true);
					object o;
					if ((o = converter.ConvertTo(null, null, (string)value, typeof(VendorID))) != null)
					{
						VendorID vendorID = (VendorID)o;
						deviceSection.VendCode = vendorID.ID;
						deviceSection.VendName = vendorID.Name;
						CommonWindows.Instance.PropertyEditor.Refresh();
					}
					else
						deviceSection.VendCode = UInt16.Parse((string)value);
				}
				else if (prop == RM.GetString("properties.vendorName"))
				{
					// Fallback stores the typed text as the name and leaves VendCode unchanged.
					Properties.VendorTypeConverter converter = new Properties.VendorTypeConverter(false);
					object o;
					if ((o = converter.ConvertTo(null, null, (string)value, typeof(VendorID))) != null)
					{
						VendorID vendorID = (VendorID)o;
						deviceSection.VendCode = vendorID.ID;
						deviceSection.VendName = vendorID.Name;
						CommonWindows.Instance.PropertyEditor.Refresh();
					}
					else
						deviceSection.VendName = (string)value;
				}
				else if (prop == RM.GetString("properties.productType"))
				{
					// Same pattern as the vendor code: a match sets ID and name, and otherwise the
					// text must parse as a UInt16.
					Properties.DeviceTypeTypeConverter converter = new Properties.DeviceTypeTypeConverter(true);
					object o;
					if ((o = converter.ConvertTo(null, null, (string)value, typeof(Properties.DeviceTypeTypeConverter.DeviceType))) != null)
					{
						Properties.DeviceTypeTypeConverter.DeviceType prodType = (Properties.DeviceTypeTypeConverter.DeviceType)o;
						deviceSection.ProdType = prodType.ID;
						deviceSection.ProdTypeStr = prodType.Name;
						CommonWindows.Instance.PropertyEditor.Refresh();
					}
					else
						deviceSection.ProdType = UInt16.Parse((string)value);
				}
				else if (prop == RM.GetString("properties.productTypeStr"))
				{
					// Passing true is harmless here; sortByID only affects list order, not how
					// ConvertTo matches strings.
					Properties.DeviceTypeTypeConverter converter = new Properties.DeviceTypeTypeConverter(true);
					object o;
					if ((o = converter.ConvertTo(null, null, (string)value, typeof(Properties.DeviceTypeTypeConverter.DeviceType))) != null)
					{
						Properties.DeviceTypeTypeConverter.DeviceType prodType = (Properties.DeviceTypeTypeConverter.DeviceType)o;
						deviceSection.ProdType = prodType.ID;
						deviceSection.ProdTypeStr = prodType.Name;
						CommonWindows.Instance.PropertyEditor.Refresh();
					}
					else
						deviceSection.ProdTypeStr = (string)value;
				}
				else if (prop == RM.GetString("properties.productCode"))
					deviceSection.ProdCode = (UInt16)value;
				else if (prop == RM.GetString("properties.majorRevision"))
					deviceSection.MajRev = (byte)value;
				else if (prop == RM.GetString("properties.minorRevision"))
					deviceSection.MinRev = (byte)value;
				else if (prop == RM.GetString("properties.productName"))
					deviceSection.ProdName = (string)value;
				else if (prop == RM.GetString("properties.catalog"))
					deviceSection.Catalog = (string)value;
				else if (prop == RM.GetString("properties.excludeFromAdapterRackConnection"))
					deviceSection.ExcludeFromAdapterRackConnection = (string)value;
				else if (prop == RM.GetString("properties.icon"))
					deviceSection.Icon = (string)value;
				else if (prop == RM.GetString("properties.comment"))
					((AstHandle)deviceSection).Comment = ((string)value).Replace("\r\n", "\n");
				else
					return false;

				// Reached for every recognised name; false means the name matched no row and
				// nothing changed.
				return true;
			}

			#endregion
		}

		/// <summary>
		/// Comment counterpart of SetPropertyCmd, also not reversible.
		/// </summary>
		private class SetCommentCmd : ICommand
		{
			DeviceSection deviceSection;
			string property;
			string comment;

			public SetCommentCmd(DeviceSection deviceSection, string property, string comment)
			{
				this.deviceSection = deviceSection;
				this.property = property;
				this.comment = comment;
			}

			#region ICommand Members

			public bool Reversible { get { return false; } }

			public bool Undo()
			{
				return false;
			}

			public string Name
			{
				// Label built from the RM.GetString format string with the property name and the
				// comment text.
				get { return String.Format(RM.GetString("command.setCommentOfPropertyTo"), property, comment); }
			}

			public bool Do()
			{
				string prop = property;
				// Covers the eleven field rows only; the comment row has no comment of its own, so
				// it and any unknown name return false.
				if (prop == RM.GetString("properties.vendorCode"))
					deviceSection.VendCodeComment = comment;
				else if (prop == RM.GetString("properties.vendorName"))
					deviceSection.VendNameComment = comment;
				else if (prop == RM.GetString("properties.productType"))
					deviceSection.ProdTypeComment = comment;
				else if (prop == RM.GetString("properties.productTypeStr"))
					deviceSection.ProdTypeStrComment = comment;
				else if (prop == RM.GetString("properties.productCode"))
					deviceSection.ProdCodeComment = comment;
				else if (prop == RM.GetString("properties.majorRevision"))
					deviceSection.MajRevComment = comment;
				else if (prop == RM.GetString("properties.minorRevision"))
					deviceSection.MinRevComment = comment;
				else if (prop == RM.GetString("properties.productName"))
					deviceSection.ProdNameComment = comment;
				else if (prop == RM.GetString("properties.catalog"))
					deviceSection.CatalogComment = comment;
				else if (prop == RM.GetString("properties.excludeFromAdapterRackConnection"))
					deviceSection.ExcludeFromAdapterRackConnectionComment = comment;
				else if (prop == RM.GetString("properties.icon"))
					deviceSection.IconComment = comment;
				else
					return false;

				return true;
			}
			#endregion
		}
	}
}
