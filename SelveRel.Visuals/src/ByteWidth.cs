namespace SelveRel.Visuals
{
    /// <summary>
    /// Integer type whose range an OnlyNumberFormatter checks.
    /// </summary>
    public enum ByteWidth
    {
        Int16,
        Int32,
        Int64,
        UInt16,
        UInt32,
        UInt64
    }
}
