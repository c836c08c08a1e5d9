/*
 * Exception carrying a message and an optional inner exception, also usable wherever an
 * ICommException is expected.
 */
using System;
using CommBase;

namespace CanComm
{
	
	public class CANTxFailedException : Exception, ICommException
	{
		public CANTxFailedException(string message)
			: base(message)
		{
		}
		
		public CANTxFailedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}				
	}

}
