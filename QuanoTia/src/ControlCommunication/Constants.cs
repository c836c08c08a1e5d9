/*
 * Keeps the protocol version that each new control packet writes into its header and uses to look
 * up its packet length.
 */
namespace QuanoTia.ControlCommunication
{
    public static class Constants
    {
        private static byte currentProtocolVersion = 6;
        private const byte maxProtocolVersion = 6;

        public static byte CurrentProtocolVersion
        {
            get { return currentProtocolVersion; }
            set
            {
                // Values above 6 are dropped without error, so the previous version stays.
                if (value <= maxProtocolVersion)
                    currentProtocolVersion = value;
            }
        }
    }
}
