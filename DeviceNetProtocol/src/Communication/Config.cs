/*
 * Runs blocking DeviceNet explicit-message exchanges over an active CAN interface, where each
 * operation does its whole exchange inside its constructor. Each one subscribes to CommEvent,
 * sends its request, then waits on ManualResetEvents that its handler sets when a matching reply,
 * fragment or error arrives, and it unsubscribes in a finally block. Config carries the interface,
 * the tool and destination nodes and the timeout that every wait uses. InvokeService builds a
 * service request, hands payloads over 8 bytes to TxExplMessageFragmented, and collects fragmented
 * replies while acknowledging them. Its Data property reassembles the reply, and
 * GetAttributeSingle and SetAttributeSingle wrap it. AllocateMscs allocates a connection when
 * constructed and releases it on Dispose, and failures surface as TimeoutException or
 * ErrorException.
 */
using System;
using System.Collections;
using CommBase;
using CommBase.Protocol;
using CanComm;

namespace DeviceNetProtocol.Communication
{
	public class Config : IConfig
	{
		ActiveCanInterface canInterface;
		int toolNode;
		int dstNode;

		/// <summary>
		/// Chains to the three-argument constructor first, then overwrites the default timeout with
		/// the given one.
		/// </summary>
		public Config(ActiveCanInterface canInterface, int toolNode, int dstNode, int timeout) : this (canInterface,toolNode,dstNode)
		{
			this.timeout = timeout;
		}
		/// <summary>
		/// Wait limit in milliseconds passed to every WaitAny. It stays 1000 unless the
		/// four-argument constructor or the settable Timeout property changes it.
		/// </summary>
		int timeout = 1000;

		public Config(ActiveCanInterface canInterface, int toolNode, int dstNode)
		{
			this.canInterface = canInterface;
			this.toolNode = toolNode;
			this.dstNode = dstNode;
		}

		/// <summary>
		/// The members are implemented explicitly, so they are reachable only through IConfig, and
		/// Timeout is the only one writable after construction.
		/// </summary>
		ActiveCanInterface IConfig.CanInterface { get { return canInterface; }}
		int IConfig.ToolNode { get { return toolNode; }}
		int IConfig.DstNode { get { return dstNode; }}
		int IConfig.Timeout { get { return timeout; } set { timeout = value; }}
	}

	/// <summary>
	/// This is a distinct type from System.TimeoutException, so callers must catch this one to see
	/// timed-out exchanges.
	/// </summary>
	public class TimeoutException : ApplicationException
	{
		public TimeoutException(string message) : base(message)
		{
		}
	}

	public class ErrorException : ApplicationException
	{
		private ICanPackage error;
		private string message = string.Empty;
		/// <summary>
		/// Casts error.DeviceNet to IDeviceNetPackage, so the package must be non-null and carry a
		/// DeviceNet decoding.
		/// </summary>
		public ErrorException(ICanPackage error) : base (((IDeviceNetPackage)error.DeviceNet).Service.Description)
		{
			this.error = error;
		}
		/// <summary>
		/// The service description is read only when errorMessage is null or empty, so a null error
		/// package is accepted as long as a message is given.
		/// </summary>
		public ErrorException(string errorMessage, ICanPackage error) : base (errorMessage != null && errorMessage.Length > 0 ? errorMessage : ((IDeviceNetPackage)error.DeviceNet).Service.Description)
		{
			this.error = error;
		}
	}

	/// <summary>
	/// Sends a payload too long for one CAN frame as a sequence of fragments, waiting for the
	/// acknowledgement of each fragment before building the next. The caller must pass at least 7
	/// bytes.
	/// </summary>
	internal class TxExplMessageFragmented
	{
		// store for configuration and error handling
		IConfig commConfig;
		ICanPackage errorPackage;
		string errorMessage;
		ICanPackage responsePackage;
		System.Threading.ManualResetEvent responseReceived = new System.Threading.ManualResetEvent(false);
		System.Threading.ManualResetEvent errorReceived = new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// Count of the fragment being sent, wrapped modulo 64 because it shares one byte with the
		/// 2-bit fragment type in bits 6–7.
		/// </summary>
		int fragmentCount = 0;

		public TxExplMessageFragmented(IConfig commConfig, string name, int cobID, byte[] data)
		{
			this.commConfig = commConfig;
			// connect to the event
			commConfig.CanInterface.CommEvent += new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);

			try {
				// The first fragment is always 8 bytes: the header byte with its high bit set, a
				// fragment byte with type 0 and count 0, and data bytes 1 to 6.
				byte [] para = new byte[8];
				para[0] = (byte)(data[0]|0x80); // first bit is allways 1 (temporary prepared for more than 64 bytes)
				para[1] = (byte)fragmentCount;  // fragment count
				Array.Copy(data,1,para,2,6);    // data (max. 6 bytes)
				// Seven bytes are consumed so far: the header byte plus six payload bytes.
				int dataSent = 7;
				while (true) {
					// Both events are re-armed before every send so the previous fragment's ack
					// cannot satisfy this wait. The handler also ignores packages while either
					// event is set.
					errorReceived.Reset();
					responseReceived.Reset();

					string partName = string.Format(RM.GetString("packageName"),name,fragmentCount); 
					commConfig.CanInterface.Active.Send(new CanOutgoing(partName,cobID,para));
					// WaitAny returns index 0 for errorReceived and index 1 for responseReceived.
					int number = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] {
							errorReceived,
							responseReceived
						}, commConfig.Timeout, false);
					if (number == System.Threading.WaitHandle.WaitTimeout) throw new TimeoutException(string.Format(RM.GetString("error.FragTimedOut"),name,fragmentCount));
					if (number == 0) throw new ErrorException(errorMessage, errorPackage);
					// everything goes right, we can send next part
				
					if (dataSent >= data.Length) return;
					fragmentCount ++;
					fragmentCount %= 64;
			
					para = new byte[2+Math.Min(data.Length-dataSent,6)];
					para[0] = (byte)(data[0]|0x80); // first bit is allways 1 (temporary prepared for more than 64 bytes)
					// Type 2 (last) goes in bits 6–7 when this fragment reaches the end, and type
					// 1 (middle) otherwise, with the count in bits 0–5. For a 10-byte payload, the
					// second fragment carries bytes 7 to 9, so this byte is (2<<6)|1 = 0x81 and
					// para has 5 bytes.
					para[1] = (byte)(((dataSent+6>=data.Length) ? 2 : 1)<<6 | fragmentCount);  // fragment count
					Array.Copy(data,dataSent,para,2,Math.Min(data.Length-dataSent,6));    // data
					// On the last fragment this can pass data.Length, and the >= check above still
					// ends the loop.
					dataSent += 6;
				}
			}			
			finally {
				// disconnect from the event
				commConfig.CanInterface.CommEvent -= new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);
			}
		}

		/// <summary>
		/// Runs on the interface's event thread. It accepts only group 2, message ID 3 frames from
		/// DstNode whose header addresses ToolNode in its low 6 bits, and signals success only for
		/// a successful Ack whose count equals fragmentCount.
		/// </summary>
		private void CanInterface_CommEvent(ICanPackage[] packages)
		{
			if (errorReceived.WaitOne(0,false) // if the result is already set to the singaled state
				|| responseReceived.WaitOne(0,false)) return;

			// examine all incoming packages
			foreach (ICanPackage package in packages) {
				IDeviceNetPackage can = (IDeviceNetPackage)package.DeviceNet;

				// check whether it is the response to this package
				if (can.Group != 2 || can.ID != 3 || can.Node != commConfig.DstNode) {
					continue;
				}
				if (can.Service is ErrorResponse) {
					errorPackage = package;
					errorReceived.Set();
					break;
				} else {
					if (package.Data.Length < 3) {
						continue;
					}
					if ((package.Data[0] & 0x3F) != commConfig.ToolNode) {
						continue;
					}
					ISubProtocol sub = can.SubProtocol;
					// Walks the SubProtocol chain until a FragmentationProtocol layer is found;
					// frames without one are skipped.
					while (sub != null && !(sub is FragmentationProtocol)) {
						sub = sub.SubProtocol;
					}
					if (sub == null) {
						continue;
					}
					FragmentationProtocol fragmented = (FragmentationProtocol)sub;
					if (fragmented.Type != FragmentationProtocol.Fragment.Ack) {
						continue;
					}
					if (fragmented.AckStatus != FragmentationProtocol.Ack.Success) {
						errorPackage = package;
						errorReceived.Set();
						break;
					}
					// A count mismatch sets only errorMessage, not errorPackage, so ErrorException
					// takes its text from the message.
					if (fragmented.Count != fragmentCount) {
						errorMessage = string.Format(RM.GetString("error.fragNoExpected"),fragmented.Count, fragmentCount);
						errorReceived.Set();
						break;
					}
					responsePackage = package;
					responseReceived.Set();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Sends one explicit service request to DstNode and blocks until the complete reply, an error
	/// response or a timeout.
	/// </summary>
	public class InvokeService
	{
		// store for configuration and error handling
		IConfig commConfig;
		Service service;
		ICanPackage errorPackage;
		string errorMessage;
		ICanPackage responsePackage;
		/// <summary>
		/// Valid only after the constructor returned normally, because responsePackage is the
		/// accepted reply. The leading byte of the first reply's data bits is skipped, then the
		/// data of each Middle and Last fragment from the reply stream is appended in stream order.
		/// </summary>
		public byte[] Data { get {
				IDeviceNetPackage can = (IDeviceNetPackage)responsePackage.DeviceNet;
				byte [] trimmed = Bitmask.GetData(can.CommPackage.Data,can.InnerProtocol.DataBitmask);
				byte [] response = new byte[trimmed.Length-1];
				Array.Copy(trimmed,1,response,0,response.Length);
				
				ArrayList responses = new ArrayList();
				int length = 0;
				responses.Add(response);
				length += response.Length;

				if (((IDeviceNetPackage)responsePackage.DeviceNet).InnerProtocol is FragmentationProtocol) {
					// For a fragmented reply, responsePackage.DeviceNet must also implement
					// IStream.
					foreach (IDeviceNetPackage devnet in ((IStream)responsePackage.DeviceNet).GetPackages()) {
						if (!(devnet.InnerProtocol is FragmentationProtocol)) continue;
						FragmentationProtocol innFrag = (FragmentationProtocol)devnet.InnerProtocol;
						// The First fragment's data is already in responses, and other packages
						// such as acks carry no reply data.
						if (innFrag.Type != FragmentationProtocol.Fragment.Middle && innFrag.Type != FragmentationProtocol.Fragment.Last) continue;
						byte [] trimmedLoop = Bitmask.GetData(devnet.CommPackage.Data,innFrag.DataBitmask);
						responses.Add(trimmedLoop);
						length += trimmedLoop.Length;
					}
				}
			
				byte [] completeResponse = new byte [length];
				int pos = 0;
				foreach (byte [] resp in responses) {
					resp.CopyTo(completeResponse,pos);
					pos += resp.Length;
				}
			
				return completeResponse;
			}
		}

		/// <summary>
		/// successService marks a complete reply. resetTimeout is set for each accepted
		/// intermediate fragment so the constructor restarts its wait.
		/// </summary>
		System.Threading.ManualResetEvent successService = new System.Threading.ManualResetEvent(false);
		System.Threading.ManualResetEvent errorReceived = new System.Threading.ManualResetEvent(false);
		System.Threading.ManualResetEvent resetTimeout = new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// fragmented turns true when the reply carries a fragmentation layer, and fragmentCount is
		/// the count expected on the next incoming fragment.
		/// </summary>
		bool fragmented = false;
		int fragmentCount = 0;

		public InvokeService(IConfig commConfig, Service service, byte[] para)
		{
			this.commConfig = commConfig;
			this.service = service;
			// Puts 4 in bits 0–2 and the destination node in bits 3–8, with 0x400 setting bit 10.
			// For DstNode 5 the result is 0x404 | 0x28 = 0x42C.
			int cobID = 0x404 | commConfig.DstNode << 3;
			// The request is laid out as header (tool node), service code, class, instance, then
			// the optional parameters. Class and instance are truncated to one byte each.
			byte [] data = new byte[4 + (para != null ? para.Length : 0)];
			data[0] = (byte)commConfig.ToolNode;
			data[1] = (byte)service.ID;
			data[2] = (byte)service.Class;
			data[3] = (byte)service.Instance;
			if (para != null) Array.Copy(para,0,data,4,para.Length);

			// connect to the event
			commConfig.CanInterface.CommEvent += new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);

			try {
				// The subscription above is made before sending, so a reply that arrives right
				// after the last fragment's ack is still caught. The fragmenter's constructor
				// blocks until every fragment has been acked.
				if (data.Length > 8) new TxExplMessageFragmented(commConfig,string.Format(RM.GetString("invoke"),service.Name),cobID,data);
				else commConfig.CanInterface.Active.Send(new CanOutgoing(string.Format(RM.GetString("invoke"),service.Name),cobID,data));
				resetTimeout.Reset();
				int number;
				// Index 0 means a reply fragment arrived, so the wait starts again with a full
				// timeout. The total time may exceed Timeout while fragments keep coming.
				while ((number = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] {
							   resetTimeout,
							   errorReceived,
							   successService
						   }, commConfig.Timeout, false)) == 0) {
					resetTimeout.Reset();
				}
				if (number == System.Threading.WaitHandle.WaitTimeout) throw new TimeoutException(string.Format(RM.GetString("error.TimedOut"),service.Name));
				if (number == 1) throw new ErrorException(errorMessage, errorPackage);
				// everything goes right, we can send next part
			}			
			finally {
				// disconnect from the event
				commConfig.CanInterface.CommEvent -= new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);
			}
		}

		private void CanInterface_CommEvent(ICanPackage[] packages)
		{
			if (errorReceived.WaitOne(0,false) // if the result is already set to the singaled state
				|| successService.WaitOne(0,false)) return;

			// examine all incoming packages
			foreach (ICanPackage package in packages) {
				IDeviceNetPackage can = (IDeviceNetPackage)package.DeviceNet;

				// check whether it is the response to this package
				if (can.Group != 2 || can.ID != 3 || can.Node != commConfig.DstNode) {
					continue;
				}
				if (can.Service is ErrorResponse) {
					errorPackage = package;
					errorReceived.Set();
					break;
				} else if (!fragmented) {
					if (package.Data.Length < 2) {
						continue;
					}
					if ((package.Data[0] & 0x3F) != commConfig.ToolNode) {
						continue;
					}
					byte [] trimmed;
					int offset = Bitmask.FirstByte(can.InnerProtocol.DataBitmask);
					trimmed = new byte[package.Data.Length-offset];
					Array.Copy(package.Data,offset,trimmed,0,trimmed.Length);
					// The reply must echo the request's service code with bit 7 set. For example,
					// Get Attribute Single 0x0E expects 0x8E.
					if (trimmed.Length < 1 || trimmed[0] != (0x80 | service.ID)) {
						continue;
					}
					responsePackage = package;
					ISubProtocol sub = can.SubProtocol;
					while (sub != null && !(sub is FragmentationProtocol)) {
						sub = sub.SubProtocol;
					}
					// This is not an else-if, so a fragmented first reply falls into the block
					// below in the same pass and is checked as the fragment with count 0.
					if (sub != null) fragmented = true;
					else {
						successService.Set();
						break;
					}
				}
				if (fragmented) {
					// only in the case of fragmented, there is possible another service Get Attribute Single on this port
					ISubProtocol sub = can.SubProtocol;
					while (sub != null && !(sub is FragmentationProtocol)) {
						sub = sub.SubProtocol;
					}
					if (sub == null) continue;
					FragmentationProtocol fragment = (FragmentationProtocol)sub;
					// Each First or Middle fragment must carry the expected count. It then
					// restarts the constructor's timeout, is acknowledged, and advances the count
					// modulo 64.
					if (fragment.Type == FragmentationProtocol.Fragment.First || fragment.Type == FragmentationProtocol.Fragment.Middle) {
						// reset timeout to the previous service, now waiting for another fragment
						if (fragment.Count != fragmentCount) {
							errorPackage = package;
							errorMessage = string.Format(RM.GetString("error.otherFragmentNoExpected"),fragmentCount,fragment.Count);
							errorReceived.Set();
							break;
						}
						resetTimeout.Set();
						SendAck(fragmentCount);
						fragmentCount ++;
						fragmentCount %= 64;
					} else if (fragment.Type == FragmentationProtocol.Fragment.Last) {
						// we sent an Ack also to the last fragment
						if (fragment.Count != fragmentCount) {
							errorPackage = package;
							errorMessage = string.Format(RM.GetString("error.otherFragmentNoExpected"),fragmentCount,fragment.Count);
							errorReceived.Set();
							break;
						}
						// The Last fragment is acknowledged too before success is signalled, and
						// its count is checked the same way.
						SendAck(fragmentCount);
						successService.Set();
						break;
					}
				}
			}
		}

		/// <summary>
		/// The ack goes on the request COB-ID. Its header has the high bit set, its fragment byte
		/// carries type 3 in bits 6–7 with the count, and a third byte is 0. For count 2 the
		/// fragment byte is 0xC2.
		/// </summary>
		private void SendAck(int count) {
			int cobID = 0x404 | commConfig.DstNode << 3;
			byte [] data = new byte[] {
				(byte)((0x80) | commConfig.ToolNode),
				(byte)((3 << 6) | count),
				(byte)0x00
			};
			commConfig.CanInterface.Active.Send(new CanOutgoing(RM.GetString("fragAck"),cobID,data));
		}
	}

	/// <summary>
	/// Reads one attribute with service code 0x0E and one attribute byte. Construction blocks for
	/// the whole exchange, and Data returns the reply without its service code.
	/// </summary>
	public class GetAttributeSingle
	{
		InvokeService invokeService;
		public byte[] Data { get { return invokeService.Data; } }

		public GetAttributeSingle(IConfig commConfig, int classID, int instance, int attribute)
		{
			invokeService = new InvokeService(commConfig,new Service(classID,instance,0x0E,RM.GetString("getAttributeSingle")),
				new byte[] {
					(byte)attribute
				});
		}
	}

	public class SetAttributeSingle
	{
		InvokeService invokeService;
		public byte[] Data { get { return invokeService.Data; } }

		/// <summary>
		/// Sends service 0x10 with the attribute byte followed by the value bytes; data must be
		/// non-null.
		/// </summary>
		public SetAttributeSingle(IConfig commConfig, int classID, int instance, int attribute, byte [] data)
		{
			byte[] para = new byte[data.Length+1];
			para[0] = (byte)attribute;
			data.CopyTo(para,1);
			invokeService = new InvokeService(commConfig,new Service(classID,instance,0x10,RM.GetString("setAttributeSingle")),para);
		}
	}

	public class AllocateMscs : IDisposable
	{
		/// <summary>
		/// Values combine bitwise and are sent as one byte. The aliases share the values of the
		/// members they name.
		/// </summary>
		[Flags]
		public enum AllocationChoice {
			Explicit   = 0x01,
			Polled     = 0x02,
			BitStrobed = 0x04,
			MulticastPoll = 0x08,
			ChangeOfState = 0x10,
			Cyclic     = 0x20,
			AckSuppress= 0x40,
			ExplicitMessaging = Explicit, ExplicitMessage = Explicit,
			PollMessaging = Polled, CyclicIo = Cyclic, NoAck = AckSuppress
		}

		IConfig commConfig;
		AllocationChoice allocationChoice;
		ICanPackage errorPackage;
		bool disposed = false;
		System.Threading.ManualResetEvent successOpen = new System.Threading.ManualResetEvent(false);
		System.Threading.ManualResetEvent successClose = new System.Threading.ManualResetEvent(false);
		bool connectionEstablished = false;
		bool connectionClosed = false;
		System.Threading.ManualResetEvent errorReceived = new System.Threading.ManualResetEvent(false);

		public AllocateMscs(IConfig commConfig, AllocationChoice allocationChoice)
		{
			// Any failure marks the object disposed so that Dispose will not try to release an
			// unallocated connection, and the exception is rethrown unchanged.
			try {
				this.commConfig = commConfig;
				this.allocationChoice = allocationChoice;
				// Puts 6 in bits 0–2 with the destination node in bits 3–8. For DstNode 5 the
				// result is 0x42E.
				int cobID = 0x406 | commConfig.DstNode << 3;
				byte [] data = new byte[6];
				data[0] = (byte)commConfig.ToolNode;
				// Service 0x4B; the handler accepts only a reply code of 0xCB, which is 0x4B with
				// bit 7 set.
				data[1] = 0x4B;
				data[2] = 0x03;
				data[3] = 0x01; // length of path
				data[4] = (byte)allocationChoice;
				data[5] = (byte)commConfig.ToolNode; // class 2 path

				// connect to the event
				commConfig.CanInterface.CommEvent += new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);

				try {
					commConfig.CanInterface.Active.Send(new CanOutgoing(RM.GetString("allocateMSCS"),cobID,data));
					int number = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] {
								   errorReceived,
								   successOpen
							   }, commConfig.Timeout, false);
					if (number == System.Threading.WaitHandle.WaitTimeout) throw new TimeoutException(RM.GetString("error.allocateMSCSTimedOut"));
					if (number == 0) throw new ErrorException(errorPackage);
					// everything goes right, we can send next part
				}			
				finally {
					// disconnect from the event
					commConfig.CanInterface.CommEvent -= new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent);
				}
			} catch {
				disposed = true;
				throw;
			}
		}

		public AllocateMscs(IConfig commConfig) : this(commConfig,AllocationChoice.Explicit)
		{
		}

		public void Dispose()
		{
			// A second call, or a call after a failed construction, does nothing.
			if (disposed) return;
			Dispose(true);
			// Take yourself off of the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposed is set even if CloseConnection throws. Release errors returned through its out
		/// parameter are discarded here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup working on the object itself (finalized and unfinalized).
			if (disposing) {
				successOpen.Close();
				try {
					Exception ex;
					CloseConnection(out ex);
				} finally {
					disposed = true;
				}
			}
		}

		/// <summary>
		/// Returns true without sending when no connection was established. Otherwise it sends
		/// release service 0x4C, expects 0xCC, and reports timeout or error through ex with a false
		/// result.
		/// </summary>
		private bool CloseConnection(out Exception ex)
		{
			ex = null;
			// connectionEstablished is written on the event thread, so it is read under the same
			// lock.
			lock(this) {
				if (!connectionEstablished) return true;
			}
			int cobID = 0x406 | commConfig.DstNode << 3;
			byte [] data = new byte[5];
			data[0] = (byte)commConfig.ToolNode;
			data[1] = 0x4C;
			data[2] = 0x03;
			data[3] = 0x01; // length of path
			data[4] = (byte)allocationChoice;

			// connect to the event
			commConfig.CanInterface.CommEvent += new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent_Close);
			try {
				// Both events are reset so that a stale signal cannot end this wait at once.
				errorReceived.Reset();
				successClose.Reset();

				commConfig.CanInterface.Active.Send(new CanOutgoing(RM.GetString("releaseMSCS"),cobID,data));
				int number = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] {
							   errorReceived,
							   successClose
						   }, commConfig.Timeout, false);
				if (number == System.Threading.WaitHandle.WaitTimeout) {
					ex = new TimeoutException(RM.GetString("error.releaseMSCSTimedOut"));
					return false;
				}
				if (number == 0) {
					ex = new ErrorException(errorPackage);
					return false;
				}
				errorReceived.Close();
				successClose.Close();
			}			
			finally {
				// disconnect from the event
				commConfig.CanInterface.CommEvent -= new ActiveCanInterface.CommEventDelegate(CanInterface_CommEvent_Close);
			}
			return true;
		}

		private void CanInterface_CommEvent(ICanPackage[] packages)
		{
			lock(this) {
				// Ignores traffic after disposal, after the connection is up or closed, and once
				// an error is signalled.
				if (disposed || connectionEstablished || connectionClosed || errorReceived.WaitOne(0,false)) return;
			}

			// examine all incoming packages
			foreach (ICanPackage package in packages) {
				IDeviceNetPackage can = (IDeviceNetPackage)package.DeviceNet;

				// check whether it is the response to this package
				if (can == null || can.Group != 2 || can.ID != 3 || can.Node != commConfig.DstNode) {
					continue;
				}
				if (can.Service is ErrorResponse) {
					errorPackage = package;
					errorReceived.Set();
					break;
				} else {
					if (package.Data.Length < 3) {
						continue;
					}
					// The whole header byte must equal ToolNode, unlike InvokeService's 0x3F mask,
					// so a header with its high bits set is skipped.
					if (package.Data[0] != commConfig.ToolNode) {
						continue;
					}
					if (package.Data[1] != 0xCB) {
						continue;
					}
					int answer = package.Data[2] & 0x0F;

					connectionEstablished = true;
					successOpen.Set();
					break;
				}
			}
		}

		private void CanInterface_CommEvent_Close(ICanPackage[] packages)
		{
			lock(this) {
				if (disposed || !connectionEstablished || connectionClosed || errorReceived.WaitOne(0,false)) return;
			}

			// examine all incoming packages
			foreach (ICanPackage package in packages) {
				IDeviceNetPackage can = (IDeviceNetPackage)package.DeviceNet;

				// check whether it is the response to this package
				if (can == null || can.Group != 2 || can.ID != 3 || can.Node != commConfig.DstNode) {
					continue;
				}
				if (can.Service is ErrorResponse) {
					errorPackage = package;
					errorReceived.Set();
					break;
				} else {
					if (package.Data.Length < 2) {
						continue;
					}
					if (package.Data[0] != commConfig.ToolNode) {
						continue;
					}
					if (package.Data[1] != 0xCC) {
						continue;
					}

					// Both flags change together under the lock so that the guards in either
					// handler see a consistent state.
					lock(this) {
						connectionEstablished = false;
						connectionClosed = true;
					}
					successClose.Set();
					break;
				}
			}
		}
	}
}
