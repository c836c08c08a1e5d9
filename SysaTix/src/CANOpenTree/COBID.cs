/*
 * Holds a CAN identifier as a base plus a node number. The node can be set to the auto marker so
 * that it follows the interface's current node number. Each setter raises its own event and then
 * the combined ID event, but only when the stored value actually changes. Serialization keeps only
 * the raw fields and leaves the interface reference unset.
 */
using System;
using System.Runtime.Serialization;
using CanOpenProtocol;

namespace SysaTix.CANOpenTree {
	[Serializable]
	public class COBID : ISerializable {
		IUseCanInterface useCanInterface;
		public const int NodeAuto = -1;

		public COBID(IUseCanInterface useCanInterface) {
			this.useCanInterface = useCanInterface;
		}

		int _base;
		public int Base {
			get { return _base; }
			set {
				int _old = _base;
				_base = value;
				if (_old != _base)
					RaiseBaseChanged(this);
			}
		}

		#region Node
		int node;
		public bool IsNodeAuto {
			get { return node == NodeAuto; }
		}
		public int Node {
			get {
				// In auto mode the node comes from the interface, or is 0 when there is no
				// interface, as after deserialization.
				if (IsNodeAuto)
					return useCanInterface == null ? 0 : useCanInterface.NodeNumber;
				else
					return node;
			}
			set {
				int _old = node;
				node = value;
				if (_old != node)
					RaiseNodeChanged(this);
			}
		}

		#endregion

		public int ID {
			get { return Base + Node; }
			set {
				// If the table returns 384 for the value 389, then the base becomes 384 and the
				// node becomes 5.
				Base = Table.GetBase(value);
				// Both setters can raise IDChanged, so one ID assignment may fire it twice.
				Node = value - _base;
			}
		}
		COBIDTable Table {
			get { return COBIDTable.Instance(); }
		}

		#region events
		public delegate void COBIDDelegate(COBID cobID);

		public event COBIDDelegate BaseChanged;
		public event COBIDDelegate NodeChanged;
		public event COBIDDelegate IDChanged;

		void RaiseBaseChanged(COBID cobID) {
			if (BaseChanged != null)
				BaseChanged(cobID);
			RaiseIDeChanged(cobID);
		}
		void RaiseNodeChanged(COBID cobID) {
			if (NodeChanged != null)
				NodeChanged(cobID);
			RaiseIDeChanged(cobID);
		}
		void RaiseIDeChanged(COBID cobID) {
			if (IDChanged != null)
				IDChanged(cobID);
		}
		#endregion

        #region Serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_base", _base);
            // Stores the raw node, so the auto marker -1 survives a round trip instead of the
            // resolved number.
            info.AddValue("node", node);
        }

        protected COBID(SerializationInfo info, StreamingContext context)
        {
            _base = info.GetInt32("_base");
            node = info.GetInt32("node");
        }
        #endregion
    }
}
