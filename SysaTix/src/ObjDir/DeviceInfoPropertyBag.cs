/*
 * Presents one DeviceInfo as a set of named, typed entries for a property-style editor built on
 * CanPropertyBag. The constructor registers each entry, then calls SetCurrentValuesAsDefault.
 * Names come from resource lookups, except the baud rates, which use fixed texts. OnGetValue and
 * OnSetValue later receive a PropertySpecEventArgs and find the entry by comparing its name
 * against those same strings. Reads copy fields from the wrapped DeviceInfo into e.Value, while
 * writes become DeviceInfo Do...Command calls, with text converted back to numbers where the
 * command needs them. Both handlers pass the event on to the base class after their own work.
 */
using System;
using System.Text;

using ControlsBase;

using Eds.ObjDir;

namespace SysaTix.ObjDir
{
    public class DeviceInfoPropertyBag : CanPropertyBag
    {
        /// <summary>
        /// The object every get and set in this bag reads from or writes to; it is assigned once in
        /// the constructor and never replaced.
        /// </summary>
        private DeviceInfo deviceInfo;

        /// <summary>
        /// Each PropertySpec gets four arguments: the name that OnGetValue and OnSetValue compare
        /// against, the value type the handlers must supply and accept, a group string shared by
        /// several entries, and a description.
        /// </summary>
        public DeviceInfoPropertyBag(DeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;

            // Names come from RM.GetString here and again in both handlers, so each key must yield
            // the same text on every call. If two keys ever yielded equal text, both handlers
            // would act only on the earlier branch of their if chain.
            Properties.Add(new PropertySpec(RM.GetString("properties.comment"),
                typeof(string),
                RM.GetString("properties.misc"),
                RM.GetString("properties.desc.comment")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.vendorName"),
                typeof(string),
                RM.GetString("properties.vendor"),
                RM.GetString("properties.desc.vendorName")
            ));
            // Declared as string although DoSetVendorNumberCommand takes a UInt32. OnGetValue
            // hands the number out via ToString, and OnSetValue parses it back with
            // Convert.ToUInt32.
            Properties.Add(new PropertySpec(RM.GetString("properties.vendorNumber"),
                typeof(string),
                RM.GetString("properties.vendor"),
                RM.GetString("properties.desc.vendorNumber")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.productName"),
                typeof(string),
                RM.GetString("properties.product"),
                RM.GetString("properties.desc.productName")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.productNumber"),
                typeof(string),
                RM.GetString("properties.product"),
                RM.GetString("properties.desc.productNumber")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.productRevision"),
                typeof(string),
                RM.GetString("properties.product"),
                RM.GetString("properties.desc.productRevision")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.ordnerCode"),
                typeof(string),
                RM.GetString("properties.product"),
                RM.GetString("properties.desc.ordnerCode")
            ));
            // The eight baud-rate entries are bool flags, one per rate, each tied to one
            // DeviceInfo.BaudRate member. They use fixed, unlocalized names such as "125k" that
            // both handlers match literally.
            Properties.Add(new PropertySpec("10k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud10")
            ));
            Properties.Add(new PropertySpec("20k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud20")
            ));
            Properties.Add(new PropertySpec("50k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud50")
            ));
            Properties.Add(new PropertySpec("125k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud125")
            ));
            Properties.Add(new PropertySpec("250k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud250")
            ));
            Properties.Add(new PropertySpec("500k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud500")
            ));
            Properties.Add(new PropertySpec("800k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud800")
            ));
            Properties.Add(new PropertySpec("1000k",
                typeof(bool),
                RM.GetString("properties.baudrates"),
                RM.GetString("properties.desc.baud1000")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.simpleBootUpMaster"),
                typeof(bool),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.simpleBootUpMaster")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.simpleBootUpSlave"),
                typeof(bool),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.simpleBootUpSlave")
            ));
            // Granularity, dynamic channels and the two PDO counts are also shown as text.
            // OnSetValue parses granularity and the PDO counts as UInt16, and dynamic channels as
            // UInt32.
            Properties.Add(new PropertySpec(RM.GetString("properties.granularity"),
                typeof(string),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.granularity")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.dynamicChannelsSupported"),
                typeof(string),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.dynamicChannelsSupported")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.groupMessaging"),
                typeof(bool),
                RM.GetString("properties.device"),
                ""
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.rxpdoNo"),
                typeof(string),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.rxpdoNo")
            ));
            Properties.Add(new PropertySpec(RM.GetString("properties.txpdoNo"),
                typeof(string),
                RM.GetString("properties.device"),
                RM.GetString("properties.desc.txpdoNo")
            ));
			Properties.Add(new PropertySpec(RM.GetString("properties.lssSupported"),
				typeof(bool),
				RM.GetString("properties.device"),
				RM.GetString("properties.desc.lssSupported")
			));
			// Runs after the last Properties.Add, so every entry registered above is already in
			// Properties when it is called.
			SetCurrentValuesAsDefault();
        }

        /// <summary>
        /// Fills e.Value for the entry named by e.Property.Name by walking the if chain from top to
        /// bottom, and a name that matches no branch leaves e.Value as it arrived. For example, a
        /// request for "500k" fails every comparison above its branch, matches the literal, and
        /// receives DeviceInfo.GetBaudRate(Baud500).
        /// </summary>
        protected override void OnGetValue(PropertySpecEventArgs e)
        {
            string propertyName = e.Property.Name;

            if (propertyName == RM.GetString("properties.comment")) e.Value=deviceInfo.Comment;
            else if (propertyName == RM.GetString("properties.vendorName"))
            {
                e.Value = deviceInfo.VendorName;
            }
            else if (propertyName == RM.GetString("properties.vendorNumber"))
            {
                // Converted to text so the value matches the string type declared for this entry
                // in the constructor.
                e.Value = deviceInfo.VendorNumber.ToString();
            }
            else if (propertyName == RM.GetString("properties.productName"))
            {
                e.Value = deviceInfo.ProductName;
            }
            else if (propertyName == RM.GetString("properties.productNumber"))
            {
                e.Value = deviceInfo.ProductNumber;
            }
            else if (propertyName == RM.GetString("properties.productRevision"))
            {
                e.Value = deviceInfo.RevisionNumber;
            }
            else if (propertyName == RM.GetString("properties.ordnerCode"))
            {
                e.Value = deviceInfo.OrderCode;
            }
            else if (propertyName == "10k")
            {
                // GetBaudRate receives the matching rate member, and its result becomes the value
                // of the bool entry declared for that rate.
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud10);
            }
            else if (propertyName == "20k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud20);
            }
            else if (propertyName == "50k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud50);
            }
            else if (propertyName == "125k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud125);
            }
            else if (propertyName == "250k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud250);
            }
            else if (propertyName == "500k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud500);
            }
            else if (propertyName == "800k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud800);
            }
            else if (propertyName == "1000k")
            {
                e.Value = deviceInfo.GetBaudRate(DeviceInfo.BaudRate.Baud1000);
            }
            else if (propertyName == RM.GetString("properties.simpleBootUpMaster"))
            {
                e.Value = deviceInfo.SimpleBootUpMaster;
            }
            else if (propertyName == RM.GetString("properties.simpleBootUpSlave"))
            {
                e.Value = deviceInfo.SimpleBootUpSlave;
            }
            else if (propertyName == RM.GetString("properties.granularity"))
            {
                e.Value = deviceInfo.Granularity;
            }
            else if (propertyName == RM.GetString("properties.dynamicChannelsSupported"))
            {
                e.Value = deviceInfo.DynamicChannelsSupported;
            }
            else if (propertyName == RM.GetString("properties.groupMessaging"))
            {
                e.Value = deviceInfo.GroupMessaging;
            }
            else if (propertyName == RM.GetString("properties.rxpdoNo"))
            {
                e.Value = deviceInfo.NrOfRXPDO;
            }
            else if (propertyName == RM.GetString("properties.txpdoNo"))
            {
                e.Value = deviceInfo.NrOfTXPDO;
            }
			else if (propertyName == RM.GetString("properties.lssSupported"))
			{
				e.Value = deviceInfo.LSS_Supported;
			}
			// Called whether or not a branch matched, after e.Value has been set.
			base.OnGetValue(e);
        }

        /// <summary>
        /// Routes an edited value to the matching DeviceInfo command method instead of assigning
        /// fields directly. The casts run first: (string) or (bool) on a value of another type
        /// throws InvalidCastException, and (bool) on null throws NullReferenceException. In each
        /// case the exception comes before the command is issued and before base.OnSetValue runs.
        /// </summary>
        protected override void OnSetValue(PropertySpecEventArgs e)
        {
            string propertyName = e.Property.Name;

            if (propertyName == RM.GetString("properties.comment"))
            {
                deviceInfo.DoSetCommentCommand((string)e.Value);
            }
            else if (propertyName == RM.GetString("properties.vendorName"))
            {
                deviceInfo.DoSetVendorNameCommand((string)e.Value);
            }
            else if (propertyName == RM.GetString("properties.vendorNumber"))
            {
                // Convert.ToUInt32 accepts decimal text in the range 0 to 4294967295. Text such as
                // "abc" throws FormatException, and "-1" or "5000000000" throws OverflowException,
                // so DeviceInfo is left unchanged.
                deviceInfo.DoSetVendorNumberCommand(Convert.ToUInt32((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.productName"))
            {
                deviceInfo.DoSetProductNameCommand((string)e.Value);
            }
            else if (propertyName == RM.GetString("properties.productNumber"))
            {
                deviceInfo.DoSetProductNumberCommand(Convert.ToUInt32((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.productRevision"))
            {
                deviceInfo.DoSetRevisionNumberCommand(Convert.ToUInt32((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.ordnerCode"))
            {
                deviceInfo.DoSetOrderCodeCommand((string)e.Value);
            }
            else if (propertyName == "10k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud10, (bool)e.Value);
            }
            else if (propertyName == "20k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud20, (bool)e.Value);
            }
            else if (propertyName == "50k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud50, (bool)e.Value);
            }
            else if (propertyName == "125k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud125, (bool)e.Value);
            }
            else if (propertyName == "250k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud250, (bool)e.Value);
            }
            else if (propertyName == "500k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud500, (bool)e.Value);
            }
            else if (propertyName == "800k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud800, (bool)e.Value);
            }
            else if (propertyName == "1000k")
            {
                deviceInfo.DoSetBaudRateCommand(DeviceInfo.BaudRate.Baud1000, (bool)e.Value);
            }
            else if (propertyName == RM.GetString("properties.simpleBootUpMaster"))
            {
                deviceInfo.DoSetSimpleBootUpMasterCommand((bool)e.Value);
            }
            else if (propertyName == RM.GetString("properties.simpleBootUpSlave"))
            {
                deviceInfo.DoSetSimpleBootUpSlaveCommand((bool)e.Value);
            }
            else if (propertyName == RM.GetString("properties.granularity"))
            {
                // Granularity is parsed as UInt16, so the accepted range is 0 to 65535. For
                // example, "8" sends 8 to DoSetGranularityCommand, while "70000" throws
                // OverflowException before the command is called.
                deviceInfo.DoSetGranularityCommand(Convert.ToUInt16((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.dynamicChannelsSupported"))
            {
                deviceInfo.DoSetDynamicChannelsCommand(Convert.ToUInt32((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.groupMessaging"))
            {
                deviceInfo.DoSetGroupMessagingCommand((bool)e.Value);
            }
            else if (propertyName == RM.GetString("properties.rxpdoNo"))
            {
                // The PDO counts share the UInt16 range of 0 to 65535, narrower than the UInt32
                // range used for dynamic channels just above.
                deviceInfo.DoSetNrOfRxPDOCommand(Convert.ToUInt16((string)e.Value));
            }
            else if (propertyName == RM.GetString("properties.txpdoNo"))
            {
                deviceInfo.DoSetNrOfTxPDOCommand(Convert.ToUInt16((string)e.Value));
            }
			else if (propertyName == RM.GetString("properties.lssSupported"))
			{
				deviceInfo.DoSetLSSSupportedCommand((bool)e.Value);
			}

			// Reached only when the cast and conversion in the matched branch succeed; an
			// exception there skips it.
			base.OnSetValue(e);
        }

		/// <summary>
		/// Overridden with an empty body, so a column edit sent to this bag changes nothing and the
		/// base implementation is not run.
		/// </summary>
		public override void SetColumnValue(int column, string text)
		{
		}
	}
}
