/*
 * SDO channel numbers 1–4; None is an alias for Invalid (0).
 */
namespace QuanoTia
{
    public enum SdoChannelEnum
    {
        Invalid = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
        None = Invalid
    }
}
