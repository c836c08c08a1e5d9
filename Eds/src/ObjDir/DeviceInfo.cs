/*
 * Holds one device's descriptive values: vendor, product, revision, order code, supported baud
 * rates, boot-up flags, granularity, channel and PDO counts, group messaging, LSS support and a
 * free comment. It notifies listeners through ChangedEvent whenever a setter really alters a
 * value. Each value has two write paths. The public property, or SetBaudRate, writes the field
 * directly and raises the event. The matching DoSet...Command method wraps the new value in a
 * private reversible command and passes it to CP.Do. Every command's Do saves the current value
 * before writing through the property, and Undo writes that saved value back the same way, so both
 * directions raise the event.
 */
using Command;
using System;
using System.Text;

namespace Eds.ObjDir
{
    public class DeviceInfo : ObjDirInfo, IUnknownKeyValues, ICloneable
    {
        /// <summary>
        /// Command processor given to the constructor and never reassigned. Clone hands the same
        /// instance to the copy, so commands issued on a clone go to this same processor.
        /// </summary>
        ICommandProcessor cp;
        /// <summary>
        /// Private accessor used by every DoSet...Command method. It returns the constructor
        /// argument unchanged, so a null passed there only surfaces when one of those methods is
        /// called. The plain property setters never touch it.
        /// </summary>
        ICommandProcessor CP
        {
            get { return this.cp; }
        }

        /// <summary>
        /// Only constructor. Every device value starts from the field initializers below: empty
        /// strings, zeros, false, all baud rates unsupported and an empty unknown-key array.
        /// </summary>
        public DeviceInfo(ICommandProcessor cp)
        {
            this.cp = cp;
        }

        /// <summary>
        /// Event payload that names the single value that changed. It carries neither the old nor
        /// the new value, so a handler must read the property back from the sender.
        /// </summary>
        public class DeviceInfoEventArgs : EventArgs
        {
            /// <summary>
            /// One member per change-raising setter. SupportedBaudRates covers all baud-rate flags
            /// at once, and OrderCode is raised by the OrderCode property.
            /// </summary>
            public enum ChangedEle
            {
                VendorName,
                VendorNumber,
                ProductName,
                ProductNumber,
                RevisionNumber,
                OrderCode,
                SupportedBaudRates,
                SimpleBootUpMaster,
                SimpleBootUpSlave,
                Granularity,
                DynamicChannelsSupported,
                GroupMessaging,
                NrOfRXPDO,
                NrOfTXPDO,
                LSS_Supported,
                Comment
            }

            /// <summary>
            /// Set once by the constructor and read by handlers to decide which property to
            /// re-read.
            /// </summary>
            public ChangedEle Changed;

            /// <summary>
            /// Each setter builds a new instance for every raised change, so handlers never share
            /// one args object between calls.
            /// </summary>
            public DeviceInfoEventArgs(ChangedEle changed)
            {
                this.Changed = changed;
            }
        }

        /// <summary>
        /// Handlers receive the concrete DeviceInfo as sender rather than object, so they can read
        /// the changed property without a cast.
        /// </summary>
        public delegate void DeviceInfoDelegate(DeviceInfo sender, DeviceInfoEventArgs args);
        public event DeviceInfoDelegate ChangedEvent;
        /// <summary>
        /// Called by each setter only after its field has been written, so handlers already see the
        /// new value. With no subscribers the call does nothing.
        /// </summary>
        private void RaiseChangedEvent(DeviceInfoEventArgs args)
        {
            if (this.ChangedEvent != null)
                this.ChangedEvent(this, args);
        }

        /// <summary>
        /// String fields start as empty strings rather than null, so a new instance returns empty
        /// text from its getters.
        /// </summary>
        private string vendorName = "";
        /// <summary>
        /// Numeric and bool fields start at 0 or false. Setting a property to that same default
        /// raises no event.
        /// </summary>
        private UInt32 vendorNumber = 0;
        private string productName = "";
        private UInt32 productNumber = 0;
        private UInt32 revisionNumber = 0;
        /// <summary>
        /// Backing field of the OrderCode property despite its name. SimpleBootUpSlave uses the
        /// separate bool field simpleBootUpSlave, whose name differs only in letter case.
        /// </summary>
        private string simpleBootupSlave = "";
        /// <summary>
        /// k10 through k1000 take the values 0 to 7 in declaration order. Count follows them and so
        /// equals 8, which sizes supportedBaudRates.
        /// </summary>
        public enum BaudRate
        {
            k10 = 0,
            k20,
            k50,
            k125,
            k250,
            k500,
            k800,
            k1000,
            Count,
            /// <summary>
            /// The aliases come after Count and each is set explicitly to its k-member, so they add
            /// no new values and leave Count at 8. For example, Baud125 equals k125, which is 3.
            /// </summary>
            Baud10 = k10, Baud20 = k20, Baud50 = k50, Baud125 = k125, Baud250 = k250, Baud500 = k500, Baud800 = k800, Baud1000 = k1000
        }
        /// <summary>
        /// One flag per baud rate, indexed by the enum's numeric value, with all flags false at
        /// first. An argument outside 0 to 7, such as Count itself (8), makes GetBaudRate and
        /// SetBaudRate throw IndexOutOfRangeException.
        /// </summary>
        private bool[] supportedBaudRates = new bool[(int)BaudRate.Count];
        private bool simpleBootUpMaster = false;
        private bool simpleBootUpSlave = false;
        private UInt16 granularity = 0;
        private UInt32 dynamicChannelsSupported = 0;
        private bool groupMessaging = false;
        private UInt16 nrOfRXPDO = 0;
        private UInt16 nrOfTXPDO = 0;
        /// <summary>
        /// Like the other flags, this only becomes true through its property or the command that
        /// calls it.
        /// </summary>
        private bool lSS_Supported = false;
        private string comment = "";

        /// <summary>
        /// Starts as an empty array rather than null, so Clone can call Clone on it for a fresh
        /// instance.
        /// </summary>
        private KeyValue[] unknownKeyValues = new KeyValue[0];

        public string Comment
        {
            get{ return this.comment; }
            set
            {
                // Every setter follows this pattern: assigning the value already held returns
                // early, and no event is raised. For example, setting Comment to "" on a new
                // instance changes nothing.
                if (this.comment == value)
                    return;

                this.comment = value;

                // Raised after the write, never before, so a handler reading Comment gets the new
                // text.
                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.Comment));
            }
        }

        public string VendorName
        {
            get { return this.vendorName; }
            set
            {
                // string == compares contents, so assigning an equal but separate string object
                // counts as no change.
                if (this.vendorName == value) 
                    return;

                this.vendorName = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.VendorName));
            }
        }

        public UInt32 VendorNumber
        {
            get { return this.vendorNumber; }
            set
            {
                // UInt32 comparison. The range 0 to 4294967295 is enforced only by the type, not
                // by any check here.
                if (this.vendorNumber == value)
                    return;

                this.vendorNumber = value;

                // A real change, for example 0 to 5, stores the number first and then raises
                // ChangedEle.VendorNumber once.
                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.VendorNumber));
            }
        }

        public string ProductName
        {
            get { return this.productName; }
            set
            {
                if (this.productName == value)
                    return;

                this.productName = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.ProductName));
            }
        }

        public UInt32 ProductNumber
        {
            get { return this.productNumber; }
            set
            {
                if (this.productNumber == value)
                    return;

                this.productNumber = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.ProductNumber));
            }
        }

        public UInt32 RevisionNumber
        {
            get { return this.revisionNumber; }
            set
            {
                if (this.revisionNumber == value)
                    return;

                this.revisionNumber = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.RevisionNumber));
            }
        }

        /// <summary>
        /// Reads and writes the simpleBootupSlave field. Its change is reported as
        /// ChangedEle.OrderCode.
        /// </summary>
        public string OrderCode
        {
            get { return this.simpleBootupSlave; }
            set
            {
                if (this.simpleBootupSlave == value)
                    return;

                this.simpleBootupSlave = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.OrderCode));
            }
        }

        /// <summary>
        /// Turns one rate on or off. The event says only SupportedBaudRates, so a handler that
        /// needs to know which rate changed has to read each flag through GetBaudRate.
        /// </summary>
        public void SetBaudRate(BaudRate baudRate, bool bSet)
        {
            // Returns early when the flag already holds bSet. For example,
            // SetBaudRate(BaudRate.k500, false) on a new instance leaves index 5 false and raises
            // nothing.
            if (this.supportedBaudRates[(int)baudRate] == bSet)
                return;

            this.supportedBaudRates[(int)baudRate] = bSet;

            this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.SupportedBaudRates));
        }

        /// <summary>
        /// Plain array read with the same index rule as SetBaudRate: no event, no range check
        /// beyond the array's own.
        /// </summary>
        public bool GetBaudRate(BaudRate baudRate)
        {
            return this.supportedBaudRates[(int)baudRate];
        }

        public bool SimpleBootUpMaster
        {
            get { return this.simpleBootUpMaster; }
            set
            {
                if (this.simpleBootUpMaster == value)
                    return;

                this.simpleBootUpMaster = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.SimpleBootUpMaster));
            }
        }

        public bool SimpleBootUpSlave
        {
            get { return this.simpleBootUpSlave; }
            set
            {
                if (this.simpleBootUpSlave == value)
                    return;

                this.simpleBootUpSlave = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.SimpleBootUpSlave));
            }
        }

        /// <summary>
        /// UInt16 limits granularity to 0 through 65535, and no further range check is made.
        /// </summary>
        public UInt16 Granularity
        {
            get {return this.granularity; }
            set
            {
                if (this.granularity == value)
                    return;

                this.granularity = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.Granularity));
            }
        }

        public UInt32 DynamicChannelsSupported
        {
            get { return this.dynamicChannelsSupported; }
            set
            {
                if (this.dynamicChannelsSupported == value)
                    return;

                this.dynamicChannelsSupported = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.DynamicChannelsSupported));
            }
        }

        public bool GroupMessaging
        {
            get { return this.groupMessaging; }
            set
            {
                if (this.groupMessaging == value)
                    return;

                this.groupMessaging = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.GroupMessaging));
            }
        }

        /// <summary>
        /// Counts are UInt16, so values from 0 to 65535 are accepted without any other limit.
        /// </summary>
        public UInt16 NrOfRXPDO
        {
            get { return this.nrOfRXPDO; }
            set
            {
                if (this.nrOfRXPDO == value)
                    return;

                this.nrOfRXPDO = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.NrOfRXPDO));
            }
        }

        public UInt16 NrOfTXPDO
        {
            get { return this.nrOfTXPDO; } 
            set
            {
                if (this.nrOfTXPDO == value)
                    return;

                this.nrOfTXPDO = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.NrOfTXPDO));
            }
        }

        public bool LSS_Supported
        {
            get { return this.lSS_Supported; }
            set
            {
                if (this.lSS_Supported == value)
                    return;

                this.lSS_Supported = value;

                this.RaiseChangedEvent(new DeviceInfoEventArgs(DeviceInfoEventArgs.ChangedEle.LSS_Supported));
            }
        }

        /// <summary>
        /// Unlike every other property, the setter stores the given array reference as is, with no
        /// equality check and no ChangedEvent. Later changes to that array by the caller show up in
        /// this instance.
        /// </summary>
        public KeyValue[] UnknownKeyValues
        {
            get { return this.unknownKeyValues; }
            set { this.unknownKeyValues = value; }
        }


        /// <summary>
        /// Reversible command for VendorName. The same shape repeats below for every value: the
        /// constructor stores the target and the new value, Do saves the current value and then
        /// writes, and Undo writes the saved value back.
        /// </summary>
        private class SetVendorNameCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private string oldVendorName;
            private string VendorName;

            /// <summary>
            /// The constructor does not read the current name. The old value is captured only when
            /// Do runs, so Undo restores whatever was present at that moment.
            /// </summary>
            public SetVendorNameCommand(DeviceInfo deviceInfo, string vendorName)
            {
                this.deviceInfo = deviceInfo;
                this.VendorName = vendorName;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                // The display name comes from RM.GetString with the key cmd.setVendorName. Each
                // command below passes its own cmd.set... key.
                get { return RM.GetString("cmd.setVendorName"); }
            }
            /// <summary>
            /// Order matters. Reading the old value after the write would save the new value and
            /// turn Undo into a no-op. Do always returns true, and the property write raises
            /// ChangedEvent only if the name differs.
            /// </summary>
            public bool Do()
            {
                this.oldVendorName = this.deviceInfo.VendorName;
                this.deviceInfo.VendorName = this.VendorName;
                return true;
            }

            /// <summary>
            /// Before any Do call, oldVendorName is still null, so an Undo at that point would set
            /// VendorName to null.
            /// </summary>
            public bool Undo()
            {
                this.deviceInfo.VendorName = oldVendorName;
                return true;
            }

            /// <summary>
            /// No ObjectInfoBase is tied to this command. SelectItem reports
            /// CommandSelect.DeviceInfo instead, and every command in this class does the same.
            /// </summary>
            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        /// <summary>
        /// Sends the change through CP.Do instead of assigning VendorName. Assigning the property
        /// directly is the path that skips the command processor.
        /// </summary>
        public void DoSetVendorNameCommand(string vendorName)
        {
            this.CP.Do(new SetVendorNameCommand(this, vendorName));
        }

        /// <summary>
        /// Same pattern as SetVendorNameCommand, applied to the UInt32 VendorNumber.
        /// </summary>
        private class SetVendorNumberCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt32 oldVendorNumber;
            private UInt32 VendorNumber;

            public SetVendorNumberCommand(DeviceInfo deviceInfo, UInt32 vendorNumber)
            {
                this.deviceInfo = deviceInfo;
                this.VendorNumber = vendorNumber;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setVendorNumber"); }
            }
            public bool Do()
            {
                // For example, with VendorNumber 10 and a command built with 20: Do saves 10 and
                // writes 20, raising VendorNumber. Undo then writes 10, raising it again.
                this.oldVendorNumber = this.deviceInfo.VendorNumber;
                this.deviceInfo.VendorNumber = this.VendorNumber;
                return true;
            }

            public bool Undo()
            {
                // An Undo before any Do writes 0, the default of oldVendorNumber.
                this.deviceInfo.VendorNumber = oldVendorNumber;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetVendorNumberCommand(UInt32 vendorNumber)
        {
            // The value is captured in the command now. The device is read and written only when
            // the command's Do runs.
            this.CP.Do(new SetVendorNumberCommand(this, vendorNumber));
        }

        /// <summary>
        /// Same pattern for the ProductName string. Equal old and new names make both Do and Undo
        /// silent.
        /// </summary>
        private class SetProductNameCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private string oldProductName;
            private string ProductName;

            public SetProductNameCommand(DeviceInfo deviceInfo, string productName)
            {
                this.deviceInfo = deviceInfo;
                this.ProductName = productName;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setProductName"); }
            }
            public bool Do()
            {
                this.oldProductName = this.deviceInfo.ProductName;
                this.deviceInfo.ProductName = this.ProductName;
                return true;
            }

            public bool Undo()
            {
                // Before any Do, oldProductName is null, so Undo would store null as the product
                // name.
                this.deviceInfo.ProductName = oldProductName;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetProductNameCommand(string productName)
        {
            this.CP.Do(new SetProductNameCommand(this, productName));
        }

        /// <summary>
        /// Same pattern for the UInt32 ProductNumber.
        /// </summary>
        private class SetProductNumberCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt32 oldProductNumber;
            private UInt32 ProductNumber;

            public SetProductNumberCommand(DeviceInfo deviceInfo, UInt32 productNumber)
            {
                this.deviceInfo = deviceInfo;
                this.ProductNumber = productNumber;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setProductNumber"); }
            }
            public bool Do()
            {
                this.oldProductNumber = this.deviceInfo.ProductNumber;
                this.deviceInfo.ProductNumber = this.ProductNumber;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.ProductNumber = oldProductNumber;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetProductNumberCommand(UInt32 productNumber)
        {
            this.CP.Do(new SetProductNumberCommand(this, productNumber));
        }

        /// <summary>
        /// Same pattern for the UInt32 RevisionNumber.
        /// </summary>
        private class SetRevisionNumberCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt32 oldRevisionNumber;
            private UInt32 RevisionNumber;

            public SetRevisionNumberCommand(DeviceInfo deviceInfo, UInt32 revisionNumber)
            {
                this.deviceInfo = deviceInfo;
                this.RevisionNumber = revisionNumber;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setRevisionNumber"); }
            }
            public bool Do()
            {
                // For example, with RevisionNumber 3 and a command built with 4: Do saves 3 and
                // writes 4. Undo writes 3 back, and each write raises ChangedEle.RevisionNumber.
                this.oldRevisionNumber = this.deviceInfo.RevisionNumber;
                this.deviceInfo.RevisionNumber = this.RevisionNumber;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.RevisionNumber = oldRevisionNumber;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetRevisionNumberCommand(UInt32 revisionNumber)
        {
            this.CP.Do(new SetRevisionNumberCommand(this, revisionNumber));
        }

        /// <summary>
        /// Order code command. Its constructor parameter is named simpleBootupSlave but carries the
        /// new order code, which is kept in the OrderCode field.
        /// </summary>
        private class SetOrderCodeCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private string oldOrderCode;
            private string OrderCode;

            public SetOrderCodeCommand(DeviceInfo deviceInfo, string simpleBootupSlave)
            {
                this.deviceInfo = deviceInfo;
                this.OrderCode = simpleBootupSlave;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setOrderCode"); }
            }
            public bool Do()
            {
                // Goes through the OrderCode property, which reads and writes DeviceInfo's
                // simpleBootupSlave string, not the bool SimpleBootUpSlave.
                this.oldOrderCode = this.deviceInfo.OrderCode;
                this.deviceInfo.OrderCode = this.OrderCode;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.OrderCode = oldOrderCode; ;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetOrderCodeCommand(string orderCode)
        {
            this.CP.Do(new SetOrderCodeCommand(this, orderCode));
        }

        /// <summary>
        /// Changes one baud-rate flag. baudRate selects the index and newBaudRate the on/off state,
        /// so Undo restores only that rate and leaves the other flags as they are.
        /// </summary>
        private class SetBaudRateCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private BaudRate baudRate;
            private bool oldBaudRate;
            private bool newBaudRate;

            /// <summary>
            /// The same enum index rule as SetBaudRate applies here, but an invalid value fails
            /// only when Do runs, not at construction.
            /// </summary>
            public SetBaudRateCommand(DeviceInfo deviceInfo, BaudRate baudRate, bool bSet)
            {
                this.deviceInfo = deviceInfo;
                this.baudRate = baudRate;
                this.newBaudRate = bSet;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setBaudRate"); }
            }
            public bool Do()
            {
                // For example, with k250 unsupported and a command built with bSet true: Do saves
                // false and sets index 4 true. Undo sets it back to false, and each step raises
                // SupportedBaudRates.
                this.oldBaudRate = this.deviceInfo.GetBaudRate(this.baudRate);
                this.deviceInfo.SetBaudRate(this.baudRate, this.newBaudRate);
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.SetBaudRate(this.baudRate, this.oldBaudRate);
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        /// <summary>
        /// bSet true marks the rate as supported, and false removes it.
        /// </summary>
        public void DoSetBaudRateCommand(BaudRate baudRate, bool bSet)
        {
            this.CP.Do(new SetBaudRateCommand(this, baudRate, bSet));
        }

        /// <summary>
        /// Same pattern for the bool SimpleBootUpMaster.
        /// </summary>
        private class SetSimpleBootUpMasterCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private bool oldSimpleBootupMaster;
            private bool SimpleBootupMaster;

            public SetSimpleBootUpMasterCommand(DeviceInfo deviceInfo, bool simpleBootupMaster)
            {
                this.deviceInfo = deviceInfo;
                this.SimpleBootupMaster = simpleBootupMaster;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setSimpleBootupMaster"); }
            }
            public bool Do()
            {
                // When the flag already equals the requested value, Do still saves it and returns
                // true, but no event is raised.
                this.oldSimpleBootupMaster = this.deviceInfo.SimpleBootUpMaster;
                this.deviceInfo.SimpleBootUpMaster = this.SimpleBootupMaster;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.SimpleBootUpMaster = this.oldSimpleBootupMaster;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetSimpleBootUpMasterCommand(bool simpleBootUpMaster)
        {
            this.CP.Do(new SetSimpleBootUpMasterCommand(this, simpleBootUpMaster));
        }

        /// <summary>
        /// Same pattern for the bool SimpleBootUpSlave property, which is separate from OrderCode.
        /// </summary>
        private class SetSimpleBootUpSlaveCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private bool oldSimpleBootupSlave;
            private bool SimpleBootupSlave;

            public SetSimpleBootUpSlaveCommand(DeviceInfo deviceInfo, bool simpleBootupSlave)
            {
                this.deviceInfo = deviceInfo;
                this.SimpleBootupSlave = simpleBootupSlave;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setSimpleBootupSlave"); }
            }
            public bool Do()
            {
                this.oldSimpleBootupSlave = this.deviceInfo.SimpleBootUpSlave;
                this.deviceInfo.SimpleBootUpSlave = this.SimpleBootupSlave;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.SimpleBootUpSlave = this.oldSimpleBootupSlave;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetSimpleBootUpSlaveCommand(bool simpleBootUpSlave)
        {
            this.CP.Do(new SetSimpleBootUpSlaveCommand(this, simpleBootUpSlave));
        }

        /// <summary>
        /// Same pattern for the UInt16 Granularity.
        /// </summary>
        private class SetGranularityCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt16 oldGranularity;
            private UInt16 Granularity;

            public SetGranularityCommand(DeviceInfo deviceInfo, UInt16 granularity)
            {
                this.deviceInfo = deviceInfo;
                this.Granularity = granularity;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setGranularity"); }
            }
            public bool Do()
            {
                this.oldGranularity = this.deviceInfo.Granularity;
                this.deviceInfo.Granularity = this.Granularity;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.Granularity = this.oldGranularity;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetGranularityCommand(UInt16 granularity)
        {
            this.CP.Do(new SetGranularityCommand(this, granularity));
        }

        /// <summary>
        /// The property, field and command all use the name DynamicChannelsSupported, but the
        /// public entry point below is DoSetDynamicChannelsCommand.
        /// </summary>
        private class SetDynamicChannelsSupportedCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt32 oldDynamicChannelsSupported;
            private UInt32 DynamicChannelsSupported;

            public SetDynamicChannelsSupportedCommand(DeviceInfo deviceInfo, UInt32 dynamicChannelsSupported)
            {
                this.deviceInfo = deviceInfo;
                this.DynamicChannelsSupported = dynamicChannelsSupported;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setDynamicChannelsSupported"); }
            }
            public bool Do()
            {
                this.oldDynamicChannelsSupported = this.deviceInfo.DynamicChannelsSupported;
                this.deviceInfo.DynamicChannelsSupported = this.DynamicChannelsSupported;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.DynamicChannelsSupported = this.oldDynamicChannelsSupported;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        /// <summary>
        /// Wraps the value in SetDynamicChannelsSupportedCommand and hands it to CP.Do like the
        /// other entry points.
        /// </summary>
        public void DoSetDynamicChannelsCommand(UInt32 dynamicChannels)
        {
            this.CP.Do(new SetDynamicChannelsSupportedCommand(this, dynamicChannels));
        }

        /// <summary>
        /// Same pattern for the bool GroupMessaging.
        /// </summary>
        private class SetGroupMessagingCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private bool oldGroupMessaging;
            private bool GroupMessaging;

            public SetGroupMessagingCommand(DeviceInfo deviceInfo, bool groupMessaging)
            {
                this.deviceInfo = deviceInfo;
                this.GroupMessaging = groupMessaging;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setGroupMessaging"); }
            }
            public bool Do()
            {
                this.oldGroupMessaging = this.deviceInfo.GroupMessaging;
                this.deviceInfo.GroupMessaging = this.GroupMessaging;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.GroupMessaging = this.oldGroupMessaging;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetGroupMessagingCommand(bool groupMessaging)
        {
            this.CP.Do(new SetGroupMessagingCommand(this, groupMessaging));
        }

        /// <summary>
        /// Targets the NrOfRXPDO property. The command and its fields spell it NrOfRxPDO.
        /// </summary>
        private class SetNrOfRxPDOCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt16 oldNrOfRxPDO;
            private UInt16 NrOfRxPDO;

            public SetNrOfRxPDOCommand(DeviceInfo deviceInfo, UInt16 nrOfRxPDO)
            {
                this.deviceInfo = deviceInfo;
                this.NrOfRxPDO = nrOfRxPDO;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setNrOfRxPDO"); }
            }
            public bool Do()
            {
                // For example, with NrOfRXPDO 4 and a command built with 8: Do saves 4 and writes
                // 8. Undo writes 4 back.
                this.oldNrOfRxPDO = this.deviceInfo.NrOfRXPDO;
                this.deviceInfo.NrOfRXPDO = this.NrOfRxPDO;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.NrOfRXPDO = this.oldNrOfRxPDO;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetNrOfRxPDOCommand(UInt16 nrOfRxPDO)
        {
            this.CP.Do(new SetNrOfRxPDOCommand(this, nrOfRxPDO));
        }

        /// <summary>
        /// Same pattern for NrOfTXPDO, spelled NrOfTxPDO inside the command.
        /// </summary>
        private class SetNrOfTxPDOCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private UInt16 oldNrOfTxPDO;
            private UInt16 NrOfTxPDO;

            public SetNrOfTxPDOCommand(DeviceInfo deviceInfo, UInt16 nrOfTxPDO)
            {
                this.deviceInfo = deviceInfo;
                this.NrOfTxPDO = nrOfTxPDO;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setNrOfTxPDO"); }
            }
            public bool Do()
            {
                this.oldNrOfTxPDO = this.deviceInfo.NrOfTXPDO;
                this.deviceInfo.NrOfTXPDO = this.NrOfTxPDO;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.NrOfTXPDO = this.oldNrOfTxPDO;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetNrOfTxPDOCommand(UInt16 nrOfTxPDO)
        {
            this.CP.Do(new SetNrOfTxPDOCommand(this, nrOfTxPDO));
        }

        /// <summary>
        /// Same pattern for the bool LSS_Supported. Its public entry point is
        /// DoSetLSSSupportedCommand.
        /// </summary>
        private class SetLSS_SupportedCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private bool oldLSS_Supported;
            private bool LSS_Supported;

            public SetLSS_SupportedCommand(DeviceInfo deviceInfo, bool lss_supported)
            {
                this.deviceInfo = deviceInfo;
                this.LSS_Supported = lss_supported;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setLSS_Supported"); }
            }
            public bool Do()
            {
                this.oldLSS_Supported = this.deviceInfo.LSS_Supported;
                this.deviceInfo.LSS_Supported = this.LSS_Supported;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.LSS_Supported = this.oldLSS_Supported;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        public void DoSetLSSSupportedCommand(bool lssSupported)
        {
            this.CP.Do(new SetLSS_SupportedCommand(this, lssSupported));
        }

        /// <summary>
        /// Same pattern for the Comment string.
        /// </summary>
        private class SetCommentCommand : Command.ICommand, IObjDirCommand
        {
            private DeviceInfo deviceInfo;
            private string oldComment;
            private string Comment;

            public SetCommentCommand(DeviceInfo deviceInfo, string comment)
            {
                this.deviceInfo = deviceInfo;
                this.Comment = comment;
            }

            public bool Reversible
            {
                get { return true; }
            }

            string Command.ICommand.Name
            {
                get { return RM.GetString("cmd.setComment"); }
            }
            public bool Do()
            {
                // The old text is taken from the property at the moment Do runs, so Undo restores
                // the comment exactly as it stood then.
                this.oldComment = this.deviceInfo.Comment;
                this.deviceInfo.Comment = this.Comment;
                return true;
            }

            public bool Undo()
            {
                this.deviceInfo.Comment = this.oldComment;
                return true;
            }

            public ObjectInfoBase SelectObject
            {
                get { return null; }
            }

            public CommandSelect SelectItem
            {
                get { return CommandSelect.DeviceInfo; }
            }
        }

        /// <summary>
        /// Goes through CP.Do like every other DoSet...Command method. Assigning Comment directly
        /// raises the same event but bypasses the processor.
        /// </summary>
        public void DoSetCommentCommand(string comment)
        {
            this.CP.Do(new SetCommentCommand(this, comment));
        }

        /// <summary>
        /// Builds an independent copy of all device values. Only the command processor is shared,
        /// and ChangedEvent subscribers are not carried over.
        /// </summary>
        public object Clone()
        {
            // The copy shares this instance's command processor, so commands issued on it go to
            // the same CP. Its ChangedEvent starts with no handlers.
            DeviceInfo result = new DeviceInfo(this.cp);

            // Fields are assigned directly instead of through the properties, so building the copy
            // raises no events on either instance.
            result.vendorName = this.vendorName;
            result.vendorNumber = this.vendorNumber;
            result.productName = this.productName;
            result.productNumber = this.productNumber;
            result.revisionNumber = this.revisionNumber;
            // Copies the order code, which lives in simpleBootupSlave.
            result.simpleBootupSlave = this.simpleBootupSlave;
            // Array.Clone gives the copy its own flag array, so later SetBaudRate calls on one
            // instance do not change the other.
            result.supportedBaudRates = (bool[])this.supportedBaudRates.Clone();
            result.simpleBootUpMaster = this.simpleBootUpMaster;
            result.simpleBootUpSlave = this.simpleBootUpSlave;
            result.granularity = this.granularity;
            result.dynamicChannelsSupported = this.dynamicChannelsSupported;
            result.groupMessaging = this.groupMessaging;
            result.nrOfRXPDO = this.nrOfRXPDO;
            result.nrOfTXPDO = this.nrOfTXPDO;
            result.lSS_Supported = this.lSS_Supported;
            result.comment = this.comment;
            // Array.Clone is shallow. The copy gets a new array, but if KeyValue is a reference
            // type both arrays point to the same element objects. This line also requires
            // UnknownKeyValues to be non-null.
            result.unknownKeyValues = (KeyValue[])this.unknownKeyValues.Clone();
            
            return result;
        }
    }
}
