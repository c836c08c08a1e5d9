namespace QuanoTia
{
    /// <summary>
    /// Numeric hardware identifiers. The values are not contiguous.
    /// </summary>
    public enum HardwareIdEnum
    {
        //USB2Can
        Usb2Can = 19,

        // SiD
        Sid = 21
    }
}
