/*
 * Action codes for a gateway configuration command; 0 is Invalid, and the real actions are 1
 * through 6.
 */
namespace QuanoTia.ControlCommunication
{
    public enum ConfigureGatewayAction
    {
        Invalid = 0,
        InsertGateway = 1,
        DeleteGateway = 2,
        ChangePorts = 3,
        SetCan0Passive = 4,
        SetCan1Passive = 5,
        ChangeActive = 6
    }
}
