/*
 * Lists the available CAN interfaces and holds the active one and the CAN log.
 */
namespace CanComm
{
  public interface ICanInterfaceManager : System.IDisposable {
    ICanInterface[] Interfaces {get;}
		ICanInterface Active {get;}

    ICanLog CanLog {get; set;}
    void SetCanInterface(ICanInterface canInterface);
    void ClearBuffers();
    ActiveCanInterface GetActiveCanInterface();
  }
}
