/*
 * Holds one on/off flag for each of seven data types (Boolean through Unsigned32), plus a comment
 * and a list of unrecognised key-value pairs. A flag can be set directly with SetDummyUsage, which
 * raises ChangedEvent, or through DoSetDummyUsageCommand, which wraps the change in a reversible
 * command handed to the command processor. Clone produces an independent copy that shares the
 * processor.
 */
using System;
using Command;

namespace Eds.ObjDir
{
    public class DummyUsageInfo : ObjDirInfo, IUnknownKeyValues, ICloneable
    {
        private ICommandProcessor cp;
        private ICommandProcessor CP { get { return cp; } }
        /// <summary>
        /// Count equals 7, one past Unsigned32, and sizes the flag array; the d-prefixed members
        /// are aliases with the same integers, so dInt16 and Integer16 read and write the same
        /// slot.
        /// </summary>
        public enum Dummy
        {
            Boolean, Integer8, Integer16, Integer32, Unsigned8, Unsigned16, Unsigned32,
            Count,
            dBool = Boolean, dInt8 = Integer8, dInt16 = Integer16, dInt32 = Integer32, dUInt8 = Unsigned8, dUInt16 = Unsigned16, dUInt32 = Unsigned32
        }

        public class DummyUsageInfoEventArgs : EventArgs
        {
            public enum ChangedEle { DummyUsage, Comment };
            public ChangedEle Changed;
            public DummyUsageInfoEventArgs(ChangedEle changed)
            {
                Changed = changed;
            }
        }
        public delegate void DummyUsageInfoDelegate(DummyUsageInfo sender, DummyUsageInfoEventArgs args);
        public event DummyUsageInfoDelegate ChangedEvent;

        private void RaiseChangedEvent(DummyUsageInfoEventArgs args)
        {
            if (ChangedEvent != null) ChangedEvent(this, args);
        }

        public string Comment = String.Empty;

        /// <summary>
        /// Indexed by the enum's integer value and all false at first; passing Count or any value
        /// outside 0 to 6 throws IndexOutOfRangeException.
        /// </summary>
        private bool[] Dummys = new bool[(int)Dummy.Count];

        /// <summary>
        /// Raises the event on every call, even when the flag already had this value, and records
        /// nothing for undo.
        /// </summary>
        public void SetDummyUsage(Dummy dummy, bool bSet)
        {
            Dummys[(int)dummy] = bSet;
            RaiseChangedEvent(new DummyUsageInfoEventArgs(DummyUsageInfoEventArgs.ChangedEle.DummyUsage));
        }

        public bool GetDummyUsage(Dummy dummy) { return Dummys[(int)dummy]; }

        private KeyValue[] unknownKeyValues = new KeyValue[0];

        public DummyUsageInfo(ICommandProcessor cp)
        {
            this.cp = cp;
        }

        public KeyValue[] UnknownKeyValues
        {
            get { return unknownKeyValues; }
            set { unknownKeyValues = value; }
        }

        private class SetDummyUsageCommand : ICommand, IObjDirCommand
        {
            private DummyUsageInfo dummyUsageInfo;
            private Dummy dummy;
            private bool oldDummyUsage, newDummyUsage;

            public SetDummyUsageCommand(DummyUsageInfo dummyUsageInfo, Dummy dummy, bool bSet)
            {
                this.dummyUsageInfo = dummyUsageInfo;
                this.dummy = dummy;
                this.newDummyUsage = bSet;
            }
            public bool Reversible
            {
                get { return true; }
            }
            string ICommand.Name
            {
                get { return "Set DummyUsage"; }
            }
            public bool Do()
            {
                // The old value is read when the command runs, not when it is built, so Undo
                // restores the state just before this Do.
                oldDummyUsage = dummyUsageInfo.GetDummyUsage(dummy);
                dummyUsageInfo.SetDummyUsage(dummy, newDummyUsage);
                return true;
            }
            public bool Undo()
            {
                // Goes through SetDummyUsage, so undoing also notifies ChangedEvent listeners.
                dummyUsageInfo.SetDummyUsage(dummy, oldDummyUsage);
                return true;
            }

            public ObjectInfoBase SelectObject{ get{ return null; }}

            public CommandSelect SelectItem { get { return CommandSelect.DummyUsage; } }
        }
        public void DoSetDummyUsageCommand(Dummy dummy, bool bSet)
        {
            CP.Do(new SetDummyUsageCommand(this, dummy, bSet));
        }
        /// <summary>
        /// The copy gets its own flag and key-value arrays but no ChangedEvent subscribers;
        /// Array.Clone copies the key-value elements shallowly.
        /// </summary>
        public Object Clone()
        {
            DummyUsageInfo dst = new DummyUsageInfo(cp);

            dst.Comment = Comment;
            dst.Dummys = (bool[])Dummys.Clone();
            dst.unknownKeyValues = (KeyValue[])unknownKeyValues.Clone();

            return dst;
        }
    }
}
