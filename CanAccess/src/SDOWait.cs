/*
 * Waits for one SDO reply from a CAN node. Each waiter subscribes to the interface's unfiltered
 * receive event when it is constructed, so create it before sending the request: packages received
 * earlier are never seen. CanIncoming scans each received batch. The first package that is an
 * abort for the watched object, or that the subclass's Expect accepts, is stored in Package, and
 * the event is signalled. Wait blocks on that event up to the timeout, returns the outcome and
 * unsubscribes. A waiter therefore serves one exchange, and each subclass differs only in how
 * Expect matches the reply.
 */
using System;
using System.Threading;
using ControlsBase;
using Can;
using CanComm;
using CanOpenProtocol;

namespace CanAccess
{
	abstract class SDOWait
	{
		ICanInterface canInterface = null;

		public enum ErrorCode
		{
			Success,
			Timeout,
			SdoError
		}

		/// <summary>
		/// Set to SdoError by CanIncoming before it signals, so Wait reads a value that is already
		/// final once WaitOne returns true.
		/// </summary>
		ErrorCode error = ErrorCode.Success;

		protected int nodeNumber;
		protected UInt16 objectIndex;
		protected byte subindex;

		bool attached = false;

		/// <summary>
		/// Null until a match arrives; afterwards it holds either the reply or the abort frame, so
		/// check Wait's result before reading it.
		/// </summary>
		public ICanIncoming Package = null;

		/// <summary>
		/// Created unsignalled, so Wait blocks until CanIncoming calls Set.
		/// </summary>
		AutoResetEvent mutex = new AutoResetEvent(false);

		bool waitCalled = false;

		public SDOWait(ICanInterface canInterface, int nodeNumber, UInt16 objectIndex, byte subindex)
		{
			this.canInterface = canInterface;
			this.nodeNumber = nodeNumber;
			this.objectIndex = objectIndex;
			this.subindex = subindex;

			Attach();
		}

		/// <summary>
		/// Runs only if Wait never ran, since Wait already detaches.
		/// </summary>
		~SDOWait()
		{
			if (attached)
				Detach();
		}

		/// <summary>
		/// Returns true for the reply the subclass waits for. It may also record fields from that
		/// frame, as SDOWaitInitUplResponse does.
		/// </summary>
		protected abstract bool Expect(ICanIncoming package);

		private void Attach()
		{
			canInterface.PackageReceivedUnfiltered +=
				new Can.Delegates.CanIncoming(CanIncoming);
			attached = true;
		}

		private void Detach()
		{
			// A new delegate built from the same target and method compares equal to the one that
			// was added, so this removes the handler.
			canInterface.PackageReceivedUnfiltered -=
				new Can.Delegates.CanIncoming(CanIncoming);
			attached = false;
		}

		/// <summary>
		/// Gives Timeout when the event is not set within the timeout, otherwise the error recorded
		/// by CanIncoming. It detaches in both cases.
		/// </summary>
		public ErrorCode Wait(int timeout)
		{
			waitCalled = true;
			ErrorCode result = ErrorCode.Success;

			if (!mutex.WaitOne(timeout, false))
				result = ErrorCode.Timeout;
            else if (error != ErrorCode.Success)
				result = error;

			Detach();

			return result;
		}

		/// <summary>
		/// Prints a timeout or error message under the given name and returns true only on Success.
		/// </summary>
		public bool Wait(int timeout, string name, IMessageWindow messageWindow)
		{
			switch (Wait(timeout))
			{
				case ErrorCode.Success :
					return true;
				case ErrorCode.Timeout :
					messageWindow.Print(name, -1, -1, RM.GetString("msg.timedOut"));
					return false;
				case ErrorCode.SdoError :
					messageWindow.Print(name, -1, -1, RM.GetString("msg.errorReturned"));
					return false;
			}
			return false;
		}

		/// <summary>
		/// The abort test runs before Expect. A frame that both tests would match, such as
		/// SDOWaitInitDnlResponse's any-command match on the same index, is therefore reported as
		/// an error. Frames after the first hit in a batch are ignored.
		/// </summary>
		private void CanIncoming(ICanIncoming[] incoming)
		{
			foreach (ICanIncoming package in incoming)
			{
				if (ErrorPackage(package))
				{
					error = ErrorCode.SdoError;
					Package = package;
					mutex.Set();
					break;
				}

				if (Expect(package))
				{
					Package = package;
					mutex.Set();
					break;
				}
			}
		}

		/// <summary>
		/// An abort is an 8-byte frame on COB-ID 0x580 plus the node number whose top three command
		/// bits are 4 and whose index and subindex match. For node 5, a frame on 0x585 with byte 0
		/// = 0x80 gives 0x80 &gt;&gt; 5 = 4.
		/// </summary>
		protected virtual bool ErrorPackage(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			if ((package.Data[0] >> 5 & 0x7) != 4)
				return false;

			// Index is little-endian: Data[1] = 0x18 and Data[2] = 0x10 give 0x1018.
			UInt16 objectIndex   = (UInt16) (package.Data[1] | package.Data[2] << 8);
			byte subindex    =         package.Data[3];

			if (objectIndex != this.objectIndex ||
				subindex != this.subindex)
				return false;

			return true;
		}
	}

	class SDOWaitInitUplResponse : SDOWait
	{
		public bool e, s;

		public SDOWaitInitUplResponse(ICanInterface canInterface,
		                              int nodeNumber,
		                              UInt16 objectIndex,
		                              byte subindex)
			: base(canInterface, nodeNumber, objectIndex, subindex)
		{
		}

		/// <summary>
		/// Accepts any command byte from the node as long as the index and subindex match.
		/// </summary>
		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			UInt16 objectIndex   = (UInt16) (package.Data[1] | package.Data[2] << 8);
			byte subindex    =         package.Data[3];

			if (objectIndex != this.objectIndex || subindex != this.subindex)
				return false;

			// e is true when bit 1 is set; s when bit 0 is set.
			this.e = (package.Data[0] & 0x2) ==  0x2;
			this.s = (package.Data[0] & 0x1) ==  0x1;

			return true;
		}
	}

	class SDOWaitInitBlockUploadResponse : SDOWait
	{
		public SDOWaitInitBlockUploadResponse(ICanInterface canInterface,
		                              int nodeNumber,
		                              UInt16 objectIndex,
		                              byte subindex)
			: base(canInterface, nodeNumber, objectIndex, subindex)
		{
		}

		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			UInt16 objectIndex   = (UInt16) (package.Data[1] | package.Data[2] << 8);
			byte subindex    =         package.Data[3];

			if (objectIndex != this.objectIndex || subindex != this.subindex)
				return false;

			// Beyond the index and subindex match, the frame must also pass the block-upload
			// response check.
			if (!SdoUpload.InitiateBlockUploadResponse.Check(package))
            {
                return false;
            }

			return true;
		}
	}

	class SDOWaitBlockUploadFinishedResponse : SDOWait
	{
		/// <summary>
		/// The base gets index 0 and subindex 0, so ErrorPackage only treats aborts naming object
		/// 0x0000 sub 0 as errors. Expect itself ignores the index.
		/// </summary>
		public SDOWaitBlockUploadFinishedResponse(ICanInterface canInterface, int nodeNumber)
			: base(canInterface, nodeNumber, 0x0000, 0x00)
		{
		}

		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			// Data is a byte, so the shift alone yields 0 to 7 without a mask. Byte 0 = 0xC1 gives
			// 6 with bit 0 set and matches.
			if (package.Data[0] >> 5 != 6)
            {
				return false;
            }
            
			if ((package.Data[0] & 0x1) != 1)
            {
				return false;
            }
            
			return true;
		}
	}

	/// <summary>
	/// Matches any frame from the node naming the same index and subindex, whatever its command
	/// byte.
	/// </summary>
	class SDOWaitInitDnlResponse : SDOWait
	{
		public SDOWaitInitDnlResponse(ICanInterface canInterface,
		                              int nodeNumber,
		                              UInt16 objectIndex,
		                              byte subindex)
			: base(canInterface, nodeNumber, objectIndex, subindex)
		{
		}

		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			UInt16 objectIndex   = (UInt16) (package.Data[1] | package.Data[2] << 8);
			byte subindex    =         package.Data[3];

			if (objectIndex != this.objectIndex || subindex != this.subindex)
				return false;

			return true;
		}
	}
    
	class SDOWaitDnlResponse : SDOWait
	{
		/// <summary>
		/// Expected toggle: the reply's bit 4 (0x10) must equal it.
		/// </summary>
		private bool t;

		public SDOWaitDnlResponse(ICanInterface canInterface,
		                          int nodeNumber,
		                          UInt16 objectIndex,
		                          byte subindex, bool t)
			: base(canInterface, nodeNumber, objectIndex, subindex)
		{
			this.t = t;
		}

		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			// Command bits must be 1, bit 4 must equal t, and the low three bits must be 0. So t =
			// false accepts 0x20, and t = true accepts 0x30.
			if ((package.Data[0] >> 5 & 0x7) != 1)
				return false;

			if (((package.Data[0] & 0x10) == 0x10) != t)
				return false;

			if ((package.Data[0] & 0x7) != 0)
				return false;

			return true;
		}
	}

	class SDOWaitBlockDnlResponse : SDOWait
	{
		private int ss;

		public SDOWaitBlockDnlResponse(ICanInterface canInterface,
		                              int nodeNumber,
		                              UInt16 objectIndex,
		                              byte subindex, int ss = 2)
			: base(canInterface, nodeNumber, objectIndex, subindex)
		{
			this.ss = ss;
		}

		protected override bool Expect(ICanIncoming package)
		{
			if (package.COBID != 0x580 + nodeNumber)
				return false;

			if (package.Data.Length != 8)
				return false;

			// Byte 0 = 0xA2 gives command bits 5 and low bits 2, which matches the default ss.
			if ((package.Data[0] >> 5 & 0x7) != 5)
				return false;

			// Low two bits must be 2 for a block's reply, 1 for the end's; bits 2 to 4 are ignored.
			if ((package.Data[0] & 0x3) != ss)
				return false;

			return true;
		}
	}
}
