/*
 * One selectable CAN bit rate, with its bits per second and scan order.
 */
namespace CanComm
{
  public interface IBaudRate {
    string Name {get;}
    int Bps {get; set;}
    uint ScanOrder {get;}
    bool IsUserDefined { get; }

    void Select();
    void Change();
 }
}
