/*
 * Writable CAN log for sent packages, received batches and text comments.
 */
namespace CanComm
{
  public interface ICanLog : IReadonlyCanLog {
    void Sent(Can.ICanOutgoing package);
    void Received(Can.ICanIncoming[] packages);
    void Comment(TextCommentPacket package);
  }
}
