/*
 * Declares a serializable exception type that adds no state of its own; each constructor just
 * passes its message, inner exception or serialization data on to Exception.
 */
using System;

namespace Curve.Export {

  [Serializable()]
  public class DataExportException : Exception {

    public DataExportException() : base() {
    }

    public DataExportException(string message) : base(message) {
    }

    public DataExportException(string message, Exception innerException) : base(message, innerException) {
    }

    /// <summary>
    /// Deserialization calls this constructor to rebuild the base Exception state from the stored
    /// data.
    /// </summary>
    protected DataExportException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
    }

 }

}
