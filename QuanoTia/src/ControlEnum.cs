/*
 * Controller command codes 0–3; Init, ScanBaudrate, EnableDeviceMode and DisableDeviceMode are
 * aliases that carry the same numbers as the first four names.
 */
namespace QuanoTia
{
    public enum ControlEnum
    {
        ResetController = 0x00,
        DetectBaudrateBaudrateDetected = 0x01,
        ActivateDeviceMode = 0x02,
        DeactivateDeviceMode = 0x03,
        Init = ResetController,
        ScanBaudrate = DetectBaudrateBaudrateDetected,
        EnableDeviceMode = ActivateDeviceMode,
        DisableDeviceMode = DeactivateDeviceMode,
    }

}
