namespace SelveRel.Visuals
{
    /// <summary>
    /// Kind of number a NumberTextBox accepts.
    /// </summary>
    public enum NumberInputType
    {
        Double,
        Int,
        Integer = Int
    }
}
