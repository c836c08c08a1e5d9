/*
 * Logs nothing: it only numbers packages as they pass through, and Get always returns null.
 */
using System;

namespace CanComm
{
	public class NulCanLog: ICanLog
	{
		/// <summary>
		/// One counter numbers both sent and received packages, so their IDs form a single
		/// sequence.
		/// </summary>
		uint count = 0;

		public uint Count => count;

		public ICanPackage[] Get(uint start, int count)
		{
			return null;
		}

		public void Sent(Can.ICanOutgoing package)
		{
			package.ID = count++;
		}

		public void Received(Can.ICanIncoming[] packages)
		{
			foreach (Can.ICanIncoming package in packages)
				package.ID = count++;
		}

		public void Comment(TextCommentPacket package)
		{
		}

		#region " IDisposable Support "

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
			}
		}
		#endregion
	}
}
