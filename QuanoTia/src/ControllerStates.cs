/*
 * CAN controller states 0–4; Running and BusOff are aliases of Run and Busoff.
 */
namespace QuanoTia
{
    //State of the controller
    public enum ControllerStates
    {
        None = 0,
        Run = 1,
        Warning = 2,
        Error = 3,
        Busoff = 4,
        Running = Run,
        BusOff = Busoff
    }
}
