namespace SelveRel.Data.Log
{
    /// <summary>
    /// Lets through only the messages of one severity.
    /// </summary>
    public class Filter
    {
        private readonly LogMessageSeverity severity;

        public Filter(LogMessageSeverity severity)
        {
            this.severity = severity;
        }

        public bool Passes(LogMessageSeverity messageSeverity)
        {
            return messageSeverity == severity;
        }
    }
}
