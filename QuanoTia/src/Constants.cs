/*
 * Holds the process-wide protocol version that every new packet writes into its header; it starts
 * at 4, and values above 4 are ignored.
 */
namespace QuanoTia
{
  public static class Constants
  {
    private const byte maxProtocolVersion = 4;
    private static byte currentProtocolVersion = maxProtocolVersion;

    public static byte CurrentProtocolVersion
    {
      get { return currentProtocolVersion; }
      set
      {
        if (value > maxProtocolVersion)
          return;
        currentProtocolVersion = value;
      }
    }

  }
}
