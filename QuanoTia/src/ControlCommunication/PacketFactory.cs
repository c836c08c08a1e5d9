/*
 * Turns a stream of pushed bytes into control packets. Callers push raw bytes into a shared
 * buffer, and a background thread started by the constructor wakes on each push or every 100 ms.
 * That thread calls TryToInterpretPacket, which looks for frames starting with 0xAF 0xFE and uses
 * the version and type bytes after them to pick a PacketInfo from the static table, giving the
 * frame length and the packet class to build. Built packets whose checksum matches are raised
 * through PacketReceived, and framing or checksum problems through ErrorHappened. Push and the
 * thread touch the buffer only under bufferLocker, and Dispose stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelveRel.Tools.EventHandling;

namespace QuanoTia.ControlCommunication {
	public class PacketFactory : IDisposable {
		/// <summary>
		/// Ties the generic PacketInfo to ControlPacket so CreatePacket yields a ControlPacket. The
		/// length is the byte count from the version byte to the end of the frame, leaving out the
		/// two start bytes.
		/// </summary>
		public class PacketInfo : Common.PacketInfo<ControlPacket> {
			public PacketInfo(int length, Type packetType) : base(length, packetType) {}
		}

		/// <summary>
		/// Returns the live static table, not a copy, so any change made through it alters parsing
		/// for every factory.
		/// </summary>
		public static Dictionary<byte, Dictionary<byte, PacketInfo>> PacketTypes {
			get { return packetTypes; }
		}

		/// <summary>
		/// No frame is examined until MinimumPacketSize + 2 = 7 bytes are buffered: the two start
		/// bytes, the version byte, the type byte and three more.
		/// </summary>
		private const int MinimumPacketSize = 5;

		/// <summary>
		/// The outer key is the type byte (fourth frame byte) and the inner key is the version byte
		/// (third frame byte). A type can change size by version: type 0x0C is 0x31 bytes for
		/// versions 1 and 2 but 0x32 for versions 3 to 6. Some types exist only from a given
		/// version, such as 0x32 only in version 6, and any pair missing here is rejected as
		/// unknown.
		/// </summary>
		private static Dictionary<byte, Dictionary<byte, PacketInfo>> packetTypes = new Dictionary<byte, Dictionary<byte, PacketInfo>> {
			{0x02, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x19, typeof(StatisticsPacket))},
				{0x02, new PacketInfo(0x19, typeof(StatisticsPacket))},
				{0x03, new PacketInfo(0x19, typeof(StatisticsPacket))},
				{0x04, new PacketInfo(0x19, typeof(StatisticsPacket))},
				{0x05, new PacketInfo(0x19, typeof(StatisticsPacket))},
				{0x06, new PacketInfo(0x19, typeof(StatisticsPacket))}
			}},

			{0x01, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(9, typeof(RequestStatisticsPacket))},
				{0x02, new PacketInfo(9, typeof(RequestStatisticsPacket))},
				{0x03, new PacketInfo(9, typeof(RequestStatisticsPacket))},
				{0x04, new PacketInfo(9, typeof(RequestStatisticsPacket))},
				{0x05, new PacketInfo(9, typeof(RequestStatisticsPacket))},
				{0x06, new PacketInfo(9, typeof(RequestStatisticsPacket))}
			}},

			{0x03, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(5, typeof(RequestGatewaysPacket))},
				{0x02, new PacketInfo(5, typeof(RequestGatewaysPacket))},
				{0x03, new PacketInfo(5, typeof(RequestGatewaysPacket))},
				{0x04, new PacketInfo(5, typeof(RequestGatewaysPacket))},
				{0x05, new PacketInfo(5, typeof(RequestGatewaysPacket))},
				{0x06, new PacketInfo(5, typeof(RequestGatewaysPacket))}
			}},

			{0x04, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x2A, typeof(GatewayInfoPacket))},
				{0x02, new PacketInfo(0x2A, typeof(GatewayInfoPacket))},
				{0x03, new PacketInfo(0x2A, typeof(GatewayInfoPacket))},
				{0x04, new PacketInfo(0x2A, typeof(GatewayInfoPacket))},
				{0x05, new PacketInfo(0x2A, typeof(GatewayInfoPacket))},
				{0x06, new PacketInfo(0x2A, typeof(GatewayInfoPacket))}
			}},

			{0x05, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))},
				{0x02, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))},
				{0x03, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))},
				{0x04, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))},
				{0x05, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))},
				{0x06, new PacketInfo(0x1F, typeof(ConfigureGatewayPacket))}
			}},

			{0x06, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(5, typeof(RequestBaudratesPacket))},
				{0x02, new PacketInfo(5, typeof(RequestBaudratesPacket))},
				{0x03, new PacketInfo(5, typeof(RequestBaudratesPacket))},
				{0x04, new PacketInfo(5, typeof(RequestBaudratesPacket))},
				{0x05, new PacketInfo(5, typeof(RequestBaudratesPacket))},
				{0x06, new PacketInfo(5, typeof(RequestBaudratesPacket))}
			}},

			{0x07, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x22, typeof(BaudrateInfoPacket))},
				{0x02, new PacketInfo(0x22, typeof(BaudrateInfoPacket))},
				{0x03, new PacketInfo(0x22, typeof(BaudrateInfoPacket))},
				{0x04, new PacketInfo(0x22, typeof(BaudrateInfoPacket))},
				{0x05, new PacketInfo(0x22, typeof(BaudrateInfoPacket))},
				{0x06, new PacketInfo(0x22, typeof(BaudrateInfoPacket))}
			}},

			{0x08, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x07, typeof(AcknowledgePacket))},
				{0x02, new PacketInfo(0x07, typeof(AcknowledgePacket))},
				{0x03, new PacketInfo(0x07, typeof(AcknowledgePacket))},
				{0x04, new PacketInfo(0x07, typeof(AcknowledgePacket))},
				{0x05, new PacketInfo(0x07, typeof(AcknowledgePacket))},
				{0x06, new PacketInfo(0x07, typeof(AcknowledgePacket))}
			}},

			{0x0A, new Dictionary<byte, PacketInfo> {
				{0x03, new PacketInfo(0x06, typeof(SysaTixStatePacket))},
				{0x04, new PacketInfo(0x06, typeof(SysaTixStatePacket))},
				{0x05, new PacketInfo(0x06, typeof(SysaTixStatePacket))},
				{0x06, new PacketInfo(0x06, typeof(SysaTixStatePacket))}
			}},

			{0x0B, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x0A, typeof(RequestBusStatePacket))},
				{0x02, new PacketInfo(0x0A, typeof(RequestBusStatePacket))},
				{0x03, new PacketInfo(0x0A, typeof(RequestBusStatePacket))},
				{0x04, new PacketInfo(0x0A, typeof(RequestBusStatePacket))},
				{0x05, new PacketInfo(0x0A, typeof(RequestBusStatePacket))},
				{0x06, new PacketInfo(0x0A, typeof(RequestBusStatePacket))}
			}},

			{0x0C, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x31, typeof(BusStatePacket))},
				{0x02, new PacketInfo(0x31, typeof(BusStatePacket))},
				{0x03, new PacketInfo(0x32, typeof(BusStatePacket))},
				{0x04, new PacketInfo(0x32, typeof(BusStatePacket))},
				{0x05, new PacketInfo(0x32, typeof(BusStatePacket))},
				{0x06, new PacketInfo(0x32, typeof(BusStatePacket))}
			}},

			{0x0D, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(15, typeof(ControlCanCouplerPacket))},
				{0x02, new PacketInfo(15, typeof(ControlCanCouplerPacket))},
				{0x03, new PacketInfo(15, typeof(ControlCanCouplerPacket))},
				{0x04, new PacketInfo(15, typeof(ControlCanCouplerPacket))},
				{0x05, new PacketInfo(15, typeof(ControlCanCouplerPacket))},
				{0x06, new PacketInfo(15, typeof(ControlCanCouplerPacket))}
			}},

			{0x0E, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(14, typeof(SetBaudratePacket))},
				{0x02, new PacketInfo(14, typeof(SetBaudratePacket))},
				{0x03, new PacketInfo(14, typeof(SetBaudratePacket))},
				{0x04, new PacketInfo(14, typeof(SetBaudratePacket))},
				{0x05, new PacketInfo(14, typeof(SetBaudratePacket))},
				{0x06, new PacketInfo(14, typeof(SetBaudratePacket))}
			}},

			{0x0F, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(14, typeof(ToggleModePacket))},
				{0x02, new PacketInfo(14, typeof(ToggleModePacket))},
				{0x03, new PacketInfo(14, typeof(ToggleModePacket))},
				{0x04, new PacketInfo(14, typeof(ToggleModePacket))},
				{0x05, new PacketInfo(14, typeof(ToggleModePacket))},
				{0x06, new PacketInfo(14, typeof(ToggleModePacket))}
			}},

			{0x10, new Dictionary<byte, PacketInfo> {
				{0x01, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))},
				{0x02, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))},
				{0x03, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))},
				{0x04, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))},
				{0x05, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))},
				{0x06, new PacketInfo(0x0B, typeof(ToggleTxEchoModePacket))}
			}},

			{0x11, new Dictionary<byte, PacketInfo> {
				{0x04, new PacketInfo(0x0A, typeof(SysaTixSidStatePacket))},
				{0x05, new PacketInfo(0x0A, typeof(SysaTixSidStatePacket))},
				{0x06, new PacketInfo(0x0A, typeof(SysaTixSidStatePacket))}
			}},

			{0x12, new Dictionary<byte, PacketInfo> {
				{0x05, new PacketInfo(0x105, typeof(RequestFirmwareUpdatePacket))},
				{0x06, new PacketInfo(0x105, typeof(RequestFirmwareUpdatePacket))}
			}},

			{0x13, new Dictionary<byte, PacketInfo> {
				{0x05, new PacketInfo(0x12, typeof(UpdateStatePacket))},
				{0x06, new PacketInfo(0x12, typeof(UpdateStatePacket))}
			}},

			{0x32, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(0x20A, typeof(FileTransferRequestPacket))}
			}},

			{0x33, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(0x0E, typeof(FileTransferResponsePacket))}
			}},

			{0x34, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(ObjectDataPacket.PacketSize, typeof(ObjectDataPacket))}
			}},

			{0x35, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(0x09, typeof(FileTransferErrorPacket))}
			}},


			{0x36, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(0x0D, typeof(ProgressPacket))}
			}},

			{0x37, new Dictionary<byte, PacketInfo> {
				{0x06, new PacketInfo(0x0D, typeof(ReadWriteValuePacket))}
			}}
		};

		/// <summary>
		/// Holds bytes received but not yet consumed, with the oldest byte at index 0. It is
		/// guarded by bufferLocker.
		/// </summary>
		private readonly List<byte> buffer;
		private readonly object bufferLocker = new object();
		/// <summary>
		/// Auto-reset, so several pushes between wakeups collapse into one signal; this is why
		/// InterpretProc drains the buffer in a loop.
		/// </summary>
		private readonly AutoResetEvent bufferFilledEvent = new AutoResetEvent(false);
		private readonly Thread interpretThread;
		/// <summary>
		/// Gates interpretation, while interpretThreadRunning keeps the loop alive. Dispose clears
		/// both.
		/// </summary>
		private bool interpretThreadEnabled;
		private bool interpretThreadRunning;

		/// <summary>
		/// Counts packets dropped because their checksum did not match.
		/// </summary>
		private int invalidPacketsReceived;

		// Events //

		public event EventHandler<ControlPacketEventArgs> PacketReceived;
		public event EventHandler<StringEventArgs> ErrorHappened;

		// Methods //

		public PacketFactory(string threadNameAdd) {
			// The initial capacity of 5000 bytes is only a starting size; the list grows as
			// needed.
			buffer = new List<byte>(5000);
			interpretThreadEnabled = true;
			interpretThreadRunning = true;
			var interpretThreadStart = new ThreadStart(InterpretProc);
			interpretThread = new Thread(interpretThreadStart);
			interpretThread.IsBackground = true;
			interpretThread.Name = "ValbeVanService.ControlCommunication InterpretThread " + threadNameAdd;
			interpretThread.Priority = ThreadPriority.Normal;
			// The thread runs from here on. Bytes arrive only through Push, so subscribing to the
			// events before the first Push means no packet is raised unseen.
			interpretThread.Start();
		}

		public void Push(byte data) {
			lock(bufferLocker) {
				buffer.Add(data);
			}

			// Signalled after the lock is released and the bytes are already in the buffer, so the
			// woken thread sees them.
			bufferFilledEvent.Set();
		}

		public void Push(IEnumerable<byte> bytes) {
			lock(bufferLocker) {
				buffer.AddRange(bytes);
			}

			bufferFilledEvent.Set();
		}

		private void InterpretProc() {
			bool dataRemaining = false;
			while(interpretThreadRunning) {
				try {
					// The 100 ms timeout lets the loop recheck interpretThreadRunning and retry
					// leftover bytes even when no new bytes are pushed.
					bufferFilledEvent.WaitOne(100);
					if(interpretThreadEnabled) {
						do {
							dataRemaining = false;
							ControlPacket p = null;
							lock(bufferLocker) {
								// The lock is held during interpretation, so Push blocks until it
								// finishes. With fewer than 7 bytes, break leaves the drain loop
								// to wait for more data.
								if(buffer.Count >= MinimumPacketSize + 2) {
									p = TryToInterpretPacket(this, buffer);
								} else {
									break;
								}
							}

							// A null result means either too few bytes for the frame or that a
							// byte was dropped. The loop then ends, and the leftover bytes are
							// retried on the next wake, at most 100 ms later.
							if(p != null) {
								var crc = p as IHaveCheckSum;
								if(crc != null) {
									// The CRC covers all raw bytes except the last two and is
									// compared with the packet's CheckSum. The frame has already
									// left the buffer, so a mismatching packet is discarded
									// unseen. The break stops draining until the next wake.
									if(Crc.CalcCrc16(p.RawData, p.RawData.Length - 2) != crc.CheckSum) {
										OnErrorHappened("PacketFactory: invalid checksum!");
										invalidPacketsReceived++;
										break;
									}
								}

								OnPacketReceived(p);
								// The buffer may already hold another complete frame, so another
								// attempt is made at once.
								dataRemaining = true;
							}
						} while(dataRemaining);
					}
				} catch(ThreadInterruptedException) {
					// eject
				} catch(ThreadAbortException) {
					// eject
				}
			}
		}

		// Static //

		public static ControlPacket TryToInterpretPacket(PacketFactory instance, List<byte> buffer) {
			// Discards bytes up to the next 0xAF. For example, a buffer of 00 12 AF FE … loses its
			// first two bytes.
			while(buffer.Count > 0 && buffer[0] != 0xAF) {
				buffer.RemoveAt(0);
			}

			// Resynchronising may have left too few bytes to read the header.
			if(buffer.Count < MinimumPacketSize + 2) {
				return null;
			}

			// Only the 0xAF is dropped, so the next call scans for the next 0xAF and a real frame
			// start inside the rejected bytes is not lost.
			if(buffer[1] != 0xFE) {
				instance.OnErrorHappened("PacketFactory: second char is not FE");
				buffer.RemoveAt(0);
				return null;
			}

			byte version = buffer[2];
			byte type = buffer[3];

			// The type is checked before the version, and each failure drops one lead byte the
			// same way.
			if(!packetTypes.ContainsKey(type)) {
				buffer.RemoveAt(0);
				instance.OnErrorHappened("PacketFactory: unknown packetType: " + type.ToString());
				return null;
			}

			if(!packetTypes[type].ContainsKey(version)) {
				buffer.RemoveAt(0);
				instance.OnErrorHappened("PacketFactory: unknown packetVersion: " + version.ToString());
				return null;
			}

			// For example, version 0x01 with type 0x08 has Length 7, so the frame is 9 bytes: AF
			// FE 01 08 and five more. Nothing is removed until all 9 bytes are buffered.
			PacketInfo packetInfo = packetTypes[type][version];
			if(buffer.Count < packetInfo.Length + 2) {
				return null;
			} else {
				ControlPacket p = packetInfo.CreatePacket();
				if(p != null) {
					// Fill gets Length bytes starting at the version byte. The whole frame,
					// including both start bytes, is then removed.
					p.Fill(buffer.GetRange(2, packetInfo.Length).ToArray());
					buffer.RemoveRange(0, packetInfo.Length + 2);
					return p;
				}

				// When the packet cannot be built, the lead byte is dropped as for the other
				// errors so the scan moves on.
				buffer.RemoveAt(0);
				instance.OnErrorHappened("PacketFactory: unable to build packet");
				return null;
			}
		}

		// IDisposable //

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				// Setting the event wakes the thread from WaitOne so it sees the cleared flags
				// without waiting out the 100 ms timeout. The thread gets 100 ms to finish and is
				// aborted if it is still alive.
				interpretThreadEnabled = false;
				interpretThreadRunning = false;
				bufferFilledEvent.Set();
				interpretThread.Join(100);
				if(interpretThread.IsAlive) {
					interpretThread.Abort();
				}

				bufferFilledEvent.Dispose();
			}
		}

		// Events //

		protected virtual void OnPacketReceived(ControlPacket packet) {
			// The event is passed to EventHelpers.SignalEventAsync with this factory as sender.
			EventHelpers<ControlPacketEventArgs>.SignalEventAsync(PacketReceived, this, new ControlPacketEventArgs(packet));
		}

		protected virtual void OnErrorHappened(string errorMessage) {
			EventHelpers<StringEventArgs>.SignalEventAsync(ErrorHappened, this, new StringEventArgs(errorMessage));
		}
	}
}
