/*
 * Typed wrapper over the inherited List that holds bus devices. Add, Remove, Insert and Contains
 * each lock on the collection instance, so callers that also lock on it are serialized with these
 * changes.
 */
using System;
using Eds.DeviceNet.Collections;

namespace CanOpenProtocol.Collections {

  // ==================================================================
  public class DeviceCollection : CollectionWithEvents {

    // ------------------------------------------------------------------
    public int Add(BusInfo.Device value) {
      lock (this) {
        return List.Add(value);
      }
    }

    // ------------------------------------------------------------------
    public void Remove(BusInfo.Device value) {
      lock (this) {
        List.Remove(value);
      }
    }

    // ------------------------------------------------------------------
    public void Insert(int index, BusInfo.Device value) {
      lock (this) {
        List.Insert(index, value);
      }
    }

    // ------------------------------------------------------------------
    public bool Contains(BusInfo.Device value) {
      lock (this) {
        return List.Contains(value);
      }
    }

    // ------------------------------------------------------------------
    public BusInfo.Device this[int index] {
      get {
        // Because the cast uses as, an element that is not a BusInfo.Device reads back as null
        // instead of throwing.
        return List[index] as BusInfo.Device;
      }
    }
  }
}
