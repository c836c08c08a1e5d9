using Can;
using CommBase;

namespace CanComm
{
	/// <summary>
	/// A package the interface failed to send, together with the error.
	/// </summary>
	public class CANOutgoingErr : CanOutgoing, ICanOutgoingErr
	{
		private readonly ICommException error;

		public CANOutgoingErr(ICanOutgoing package, ICommException error)
			: base(package)
		{
			this.error = error;
		}

		public ICommException Error => error;
	}
}
