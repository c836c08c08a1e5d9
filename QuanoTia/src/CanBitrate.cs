/*
 * Describes a CAN bitrate with a name and a scan order; the rate can be changed after construction
 * only for user-defined entries.
 */
using System;

namespace QuanoTia
{
  public class CanBitrate
  {
    private UInt32 rate;

    public UInt32 Rate
    {
      get { return rate; }
      set { 
        // For entries that are not user-defined, assignments are silently ignored, so the rate
        // given to the constructor stays fixed.
        if (IsUserDefined)
          rate = value; }
    }
    public string Name { get; private set; }
    public byte ScanOrder { get; private set; }
    public bool IsUserDefined { get; private set; }

    public CanBitrate(UInt32 rate, string name, byte scanOrder, bool isUserDefined = false)
    {
      this.rate = rate;
      Name = name;
      ScanOrder = scanOrder;
      IsUserDefined = isUserDefined;
    }
  }
}
