/*
 * Hardware identifiers; the model names alias Usb2Can (19) and Sid (21), so each pair maps to one
 * number.
 */
namespace QuanoTia
{
    public enum HardwareIdEnum
    {
        //USB2Can
        Usb2Can = 19,
        LCM_300_USB2_1xCAN_1xLIN = Usb2Can,

        // SiD
        Sid = 21,
        LCM_301_USB3_1xCAN_1xLIN_Rev00 = Sid,

        // couplers
        SysaTixCoupler2 = 22,
        CouplerProfinet = 23,
        CouplerEtherCat = 24
    }
}
