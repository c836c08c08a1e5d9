namespace QuanoTia
{
    /// <summary>
    /// Marks packets the receiver answers with an acknowledge; the sender repeats them until then.
    /// </summary>
    public interface INeedAcknowledge
    {
    }
}
