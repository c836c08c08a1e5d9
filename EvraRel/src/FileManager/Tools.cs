/*
 * Runs file operations on a remote device over a ControlChannelCommunicator and reports their
 * outcome through events. Each Start method arms a watchdog timer, stores its request in
 * currentRequest and sends it; replies arrive in Communicator_PacketReceived, which dispatches on
 * the packet kind. A FileTransferResponsePacket is kept as lastResponse and empties streamPackets;
 * the ObjectDataPackets that follow fill that collection, whose change handler reassembles
 * directory listings and read files once their byte counts match. ProgressPackets report progress
 * or completion. Since currentRequest, lastResponse and the timer are single shared fields, a new
 * Start call replaces whatever operation was being tracked.
 */
using ValbeVanCommunication;
using QuanoTia;
using QuanoTia.ControlCommunication;
using static QuanoTia.FileTransfer;
using SelveRel.Tools.EventHandling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Timers;
using Tools;

namespace EvraRel.FileManager
{
	public class Tools : IDisposable
	{
		#region fields
		/// <summary>
		/// Watchdog interval in milliseconds used by every Start method; a change affects only
		/// operations started afterwards, because restarts reuse the stored interval.
		/// </summary>
		public int ActionTimeout { get; set; } = 5000;

		private ControlChannelCommunicator communicator;

		/// <summary>
		/// Watchdog raised when no reply arrives in time; its interval is set in StartTimeout, not
		/// in the constructor.
		/// </summary>
		private System.Timers.Timer timeout;

		/// <summary>
		/// Guards Timeout_Elapsed so an Elapsed callback that runs after StopTimeout raises
		/// nothing.
		/// </summary>
		private bool timeoutEnabled;

		/// <summary>
		/// Message and interval of the operation in flight, kept so that every restart after a
		/// partial reply uses the same values.
		/// </summary>
		private string timeoutMessage;
		private int currentTimerInterval;

		/// <summary>
		/// Most recent response header; the stream handlers compare received bytes against its Size
		/// and switch on its RequestType.
		/// </summary>
		private FileTransferResponsePacket lastResponse;
		/// <summary>
		/// Data packets received since the last response header; each Add raises
		/// StreamPackets_CollectionChanged before returning.
		/// </summary>
		private ObservableCollection<ObjectDataPacket> streamPackets;
		/// <summary>
		/// Optional target handed to EventHelpers with every event; it may be null.
		/// </summary>
		private ISynchronizeInvoke eventReceiver;
		#endregion

		#region events
		public event EventHandler<TimeoutEventArgs> Timeout;
		public event EventHandler<global::Tools.ErrorEventArgs> Error;
		public event EventHandler<DirectoryEventArgs> DirectoryListingRead;
		public event EventHandler<ProgressEventArgs> Progress;
		public event EventHandler<StreamEventArgs> FileRead;
		public event EventHandler<FileEventArgs> FileWritten;
		public event EventHandler<FileEventArgs> FileReadToDestination;
		public event EventHandler<FileEventArgs> FilesizeRead;
		public event EventHandler<StringEventArgs> DirectoryWriteFinished;
		public event EventHandler<FileEventArgs> DeleteFinished;
		#endregion

		/// <summary>
		/// Maps device error codes to messages, e.g. -13 to "file already exists"; codes absent
		/// from it are reported as unknown. The positive key 1 can only match through the
		/// FileTransferErrorPacket lookup, since response codes are looked up only when negative.
		/// </summary>
		public static Dictionary<int, string> ErrorMessages { get; private set; }

		static Tools()
		{
			ErrorMessages = new Dictionary<int, string>
			{
				{ -1, "file not found" },
				{ -2, "invalid filename" },
				{ -3, "file open error" },
				{ -4, "file read error" },
				{ -5, "directory not found" },
				{ -6, "directory data transmission error" },
				{ -7, "wrong internal state" },
				{ -8, "remaining disc space too low" },
				{ -9, "error deleting file" },
				{ -10, "error deleting directory" },
				{ -11, "error creating MD5" },
				{ -12, "stream timeout" },
				{ -13, "file already exists" },
				{ -14, "format error" },
				{ 1, "stream timeout" },
			};
		}

		/// <summary>
		/// Subscribes to the communicator's packets and to streamPackets' changes, so the instance
		/// stays reachable from the communicator until Dispose unsubscribes.
		/// </summary>
		public Tools(ControlChannelCommunicator communicator, ISynchronizeInvoke eventReceiver = null)
		{
			this.communicator = communicator;
			this.eventReceiver = eventReceiver;

			streamPackets = new ObservableCollection<ObjectDataPacket>();
			streamPackets.CollectionChanged += StreamPackets_CollectionChanged; ;

			communicator.PacketReceived += Communicator_PacketReceived;

			timeout = new System.Timers.Timer();
			timeout.Elapsed += Timeout_Elapsed;
		}

		/// <summary>
		/// Requests a recursive listing of the whole tree from "/"; the result arrives as
		/// DirectoryListingRead, with null when the device reports size 0.
		/// </summary>
		public void StartReadDirectoryTree()
		{
			StartTimeout("unable to read directory listing");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.ReadDirTree, Recursive = true, FileData = "/" };
			// Every Start method follows this order: arm the watchdog, store the request, set
			// DeviceIsGoneMissingTimeout to NaN, then send; the OnXXX methods set it back to 3000.
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Request being tracked; the packet handlers read its FileData and FileDataLocal to name
		/// results, and some completions reset it to null.
		/// </summary>
		FileTransferRequestPacket currentRequest;
		/// <summary>
		/// Copies a device file into an existing local directory under the same file name, e.g.
		/// "/logs/a.bin" into "out" becomes "out/a.bin" joined by Path.Combine; throws
		/// InvalidParameterException before anything is sent if the directory is missing.
		/// </summary>
		public void StartReadFileToDestination(string file, string destinationDirectory)
		{
			if (!System.IO.Directory.Exists(destinationDirectory))
			{
				throw new InvalidParameterException("directory " + destinationDirectory + " does not exist");
			}

			StartTimeout("unable to read file to destination");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.FileReadToDestination, FileData = file, FileDataLocal = Path.Combine(destinationDirectory, Path.GetFileName( file)) };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Uploads a local file; the device path is destinationDirectory itself when it already
		/// holds the file name, otherwise the source's file name is appended. Example: "data/" and
		/// "log.txt" give "data/log.txt", then the leading slash makes "/data/log.txt".
		/// </summary>
		public void StartWriteFileFromSource(string source, string destinationDirectory, bool destinationDirectoryContainsFilename = false, bool createMd5 = false, bool overwrite = false)
		{
			if (!System.IO.File.Exists(source))
			{
				throw new InvalidParameterException("file " + source + " does not exist");
			}
			string destination = destinationDirectoryContainsFilename ? destinationDirectory : destinationDirectory.TrimEnd('/') + "/" + Path.GetFileName(source);
			if (!destination.StartsWith("/")) destination = "/" + destination;

			StartTimeout("unable to write file from source");
			// createMd5 and overwrite choose one of four write request types; the local size goes
			// into _FunctionParameter as uint, and the response handler later compares the
			// received Size against the same file's current length.
			currentRequest = new FileTransferRequestPacket()
			{
				RequestType = createMd5 ? (overwrite ? RequestTypeEnum.FileWriteFromSourceWithMd5Overwrite : RequestTypeEnum.FileWriteFromSourceWithMd5) : (overwrite ? RequestTypeEnum.FileWriteFromSourceOverwrite : RequestTypeEnum.FileWriteFromSource),
				FileData = destination,
				FileDataLocal = source,
				_FunctionParameter = (uint)new FileInfo(source).Length
			};
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Asks for a device file's size, reported through FilesizeRead under the requested name; a
		/// null or empty name throws before sending.
		/// </summary>
		public void StartGetFileSize(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				throw new InvalidParameterException("no file given");
			}

			StartTimeout("unable to get file size");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.FileGetSize, FileData = file };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Sends a DirDelete request; recursive becomes 1 or 0 in _FunctionParameter, and
		/// DeleteFinished reports the directory name with size 0.
		/// </summary>
		public void StartDeleteDirectory(string directory, bool recursive = true)
		{
			StartTimeout("timeout while deleting directory");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.DirDelete, FileData = directory, _FunctionParameter = (uint)(recursive ? 1 : 0) };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Sends the same request as a recursive StartDeleteDirectory on "/", so completion arrives
		/// as DeleteFinished for "/".
		/// </summary>
		public void StartFormatMmc()
		{
			StartTimeout("timeout formatting MMC");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.DirDelete, FileData = "/", _FunctionParameter = 1 };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Deletes one device file; completion is reported through DeleteFinished.
		/// </summary>
		public void StartDeleteFile(string file)
		{
			StartTimeout("timeout while deleting file");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.FileDelete, FileData = file };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Creates a device directory; DirectoryWriteFinished reports the name with a trailing
		/// slash, and currentRequest is cleared afterwards.
		/// </summary>
		public void StartDirectoryWrite(string name)
		{
			StartTimeout("unable to create directory");
			currentRequest = new FileTransferRequestPacket() { RequestType = RequestTypeEnum.DirWrite, FileData = name };
			communicator.DeviceIsGoneMissingTimeout = double.NaN;
			communicator.Send(currentRequest, true);
		}

		/// <summary>
		/// Arms the watchdog; a null interval takes ActionTimeout, and the chosen value is stored
		/// so later restarts keep it.
		/// </summary>
		private void StartTimeout(string message, int? interval = null)
		{
			timeoutMessage = message;
			currentTimerInterval = interval ?? ActionTimeout;
			timeout.Interval = interval ?? ActionTimeout;
			timeoutEnabled = true;
			timeout.Start();
		}

		/// <summary>
		/// Stops the timer, then clears the flag, so an Elapsed callback already queued returns
		/// without raising Timeout.
		/// </summary>
		private void StopTimeout()
		{
			timeout.Stop();
			timeoutEnabled = false;
		}

		/// <summary>
		/// Fires once per arming: it stops the timer before raising Timeout, so the auto-resetting
		/// timer does not repeat.
		/// </summary>
		private void Timeout_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!timeoutEnabled) return;

			StopTimeout();
			OnTimeout(timeoutMessage);
		}

		/// <summary>
		/// Dispatches each incoming packet by kind; a packet matching none of the four kinds is
		/// ignored.
		/// </summary>
		private void Communicator_PacketReceived(object sender, ControlPacketEventArgs e)
		{
			if (e.Packet is FileTransferResponsePacket)
			{
				var packet = e.Packet as FileTransferResponsePacket;

				// lastResponse is set before Clear because Clear raises CollectionChanged, whose
				// handler switches on lastResponse and returns early on the now empty collection.
				lastResponse = packet;
				streamPackets.Clear();

				// A negative return value ends the operation: it stops the watchdog, raises Error
				// with the mapped message (e.g. -20 gives "unknown error: -20") and skips the type
				// dispatch below.
				if (packet._ReturnValue1 < 0)
				{
					StopTimeout();
					OnError(ErrorMessages.ContainsKey(packet._ReturnValue1) ? ErrorMessages[packet._ReturnValue1] : string.Format("unknown error: {0}", packet._ReturnValue1), errorCode: packet._ReturnValue1);
					return;
				}

				// A zero-size listing has no data packets to wait for, so it is reported right
				// away as a null directory.
				if (packet.RequestType == RequestTypeEnum.ReadDirTree && packet.Size == 0)
				{
					StopTimeout();
					InterpretDirListing(null);
				}

				if (packet.RequestType == RequestTypeEnum.FileGetSize)
				{
					StopTimeout();
					OnFilesizeRead(currentRequest.FileData, (int)packet.Size);
				}

				if (packet.RequestType == RequestTypeEnum.DirWrite)
				{
					StopTimeout();
					OnDirectoryWriteFinished(currentRequest.FileData);
					currentRequest = null;
				}

				if (packet.RequestType == RequestTypeEnum.FileWriteFromSource ||
					packet.RequestType == RequestTypeEnum.FileWriteFromSourceOverwrite ||
					packet.RequestType == RequestTypeEnum.FileWriteFromSourceWithMd5Overwrite ||
					packet.RequestType == RequestTypeEnum.FileWriteFromSourceWithMd5)
				{
					StopTimeout();
					var size = (int)new FileInfo(currentRequest.FileDataLocal).Length;
					// Write acknowledgements carry the bytes stored so far: with a 10000-byte
					// local file, Size 4096 raises Progress(4096, 10000) and rearms the watchdog,
					// while Size 10000 or more raises FileWritten.
					if (packet.Size < size)
					{
						OnProgress((int)packet.Size, size);
						StartTimeout(timeoutMessage, currentTimerInterval);
					}
					else
					{
						OnFileWritten(currentRequest.FileDataLocal, size);
					}
				}

				// Directory and file deletions both report completion through DeleteFinished with
				// the requested path.
				if (packet.RequestType == RequestTypeEnum.DirDelete)
				{
					StopTimeout();
					OnDeleteFinished(currentRequest.FileData);
				}

				if (packet.RequestType == RequestTypeEnum.FileDelete)
				{
					StopTimeout();
					OnDeleteFinished(currentRequest.FileData);
				}
			}
			// Add runs StreamPackets_CollectionChanged before the check below; the check rearms
			// the watchdog until the summed ByteCountInPacket equals both the header's Size and
			// the first packet's ByteCountTotal, e.g. 512 plus 488 for a 1000-byte header.
			if (e.Packet is ObjectDataPacket)
			{
				var packet = e.Packet as ObjectDataPacket;
				streamPackets.Add(packet);
				if (lastResponse.Size == streamPackets.Sum(s => s.ByteCountInPacket) && lastResponse.Size == streamPackets.First().ByteCountTotal)
				{
					StopTimeout();
				}
				else
				{
					StopTimeout();
					StartTimeout(timeoutMessage, currentTimerInterval);
				}
			}
			// Error packets stop the watchdog and raise Error with the mapped message or the
			// packet's own Error text; no error code is passed on.
			if (e.Packet is FileTransferErrorPacket)
			{
				StopTimeout();
				var packet = e.Packet as FileTransferErrorPacket;
				OnError(ErrorMessages.ContainsKey(packet._ErrorCode) ? ErrorMessages[packet._ErrorCode] : string.Format("FileTransferError: {0}", packet.Error));
			}
			// The watchdog is stopped first; when Actual reaches Maximum, completion is raised for
			// a read to destination or a write, and for any other request type nothing is raised
			// and the watchdog stays off. Otherwise Progress is raised and the watchdog rearmed.
			if (e.Packet is ProgressPacket)
			{
				StopTimeout();
				var packet = e.Packet as ProgressPacket;
				if (packet.Actual >= packet.Maximum)
				{
					if (currentRequest.RequestType == RequestTypeEnum.FileReadToDestination || currentRequest.RequestType == RequestTypeEnum.FileReadToDestination)
					{
						OnFileReadToDestination(currentRequest.FileDataLocal, (int)packet.Maximum);
					}
					else if (currentRequest.RequestType == RequestTypeEnum.FileWriteFromSource ||
							 currentRequest.RequestType == RequestTypeEnum.FileWriteFromSourceOverwrite ||
							 currentRequest.RequestType == RequestTypeEnum.FileWriteFromSourceWithMd5Overwrite ||
							 currentRequest.RequestType == RequestTypeEnum.FileWriteFromSourceWithMd5)
					{
						OnFileWritten(currentRequest.FileDataLocal, (int)packet.Maximum);
					}
				}
				else
				{
					OnProgress((int)packet.Actual, (int)packet.Maximum);
					StartTimeout(timeoutMessage, currentTimerInterval);
				}
			}
		}

		/// <summary>
		/// Runs on every change of streamPackets, including the reset from Clear, which the Any
		/// checks skip. Only listing and read-to-destination headers are handled; for other types
		/// the data packets are only counted by the caller.
		/// </summary>
		private void StreamPackets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (lastResponse.RequestType)
			{
				case RequestTypeEnum.ReadDirTree:
					if (!streamPackets.Any()) return;
					// A listing is complete only when the summed packet byte counts match both the
					// header's Size and the total announced by the first packet; each packet's
					// whole ObjectData is then joined and parsed.
					if (lastResponse.Size == streamPackets.Sum(s => s.ByteCountInPacket) && lastResponse.Size == streamPackets.First().ByteCountTotal)
					{
						List<byte> data = new List<byte>((int)lastResponse.Size);
						foreach (var packet in streamPackets)
						{
							data.AddRange(packet.ObjectData);
						}
						InterpretDirListing(data);
						StopTimeout();
						currentRequest = null;
					}
					break;
				case RequestTypeEnum.FileReadToDestination:
					if (!streamPackets.Any()) return;
					// Progress is raised for every data packet of a read, counting
					// ByteCountInPacket across all packets so far.
					var progress = streamPackets.Sum(s => s.ByteCountInPacket);
					OnProgress(progress, (int)lastResponse.Size);
					if (lastResponse.Size == progress && lastResponse.Size == streamPackets.First().ByteCountTotal)
					{
						List<byte> data = new List<byte>((int)lastResponse.Size);
						foreach (var packet in streamPackets)
						{
							// Take keeps only the first ByteCountInPacket bytes of each packet, so
							// bytes beyond that count in ObjectData are left out of the result.
							data.AddRange(packet.ObjectData.Take(packet.ByteCountInPacket));
						}
						if (currentRequest?.RequestType == RequestTypeEnum.FileReadToDestination)
						{
							StopTimeout();
							// The stream is read-only over the joined bytes and is named with the
							// device path from the request, not the local destination.
							OnFileRead(new MemoryStream(data.ToArray(), false), currentRequest?.FileData);
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Builds a Directory tree from a newline-separated path list; a null input reports a null
		/// listing. Any exception while parsing becomes an Error event instead of escaping to the
		/// packet handler.
		/// </summary>
		private void InterpretDirListing(IEnumerable<byte> data)
		{
			try
			{
				if (data == null)
				{
					OnDirectoryListingRead(null);
					return;
				}

				Directory root = new Directory("/");
				var s = Encoding.ASCII.GetString(data.ToArray());
				// The text is cut at the first NUL when one follows at least one character.
				var nullIndex = s.IndexOf('\0');
				if (nullIndex > 0)
				{
					s = s.Substring(0, nullIndex);
				}
				var lines = s.Split('\n');
				var current = 0;
				// Progress counts toward all lines, empty ones included, but only non-empty lines
				// advance the value.
				var count = lines.Count();
				OnProgress(0, count);
				foreach (var line in lines)
				{
					if (!string.IsNullOrEmpty(line))
					{
						// A line like "/a/b/c.txt" splits into "", "a", "b", "c.txt"; access is 4
						// - 2 = 2, so "a" and "b" are found or created below the current node and
						// "c.txt" is added as a file. "/a/b/" creates the directories but adds no
						// file, since its last part is empty.
						var folders = line.Split('/');
						Directory cur = root;
						var access = folders.Count() - 2;
						if (access > 0)
						{
							foreach (var folder in folders.Skip(1).Take(access))
							{
								Directory second = null;
								// Reuses an existing child Directory of the same name, so repeated
								// prefixes share one node.
								foreach (var i in cur.Nodes)
								{
									var d = i as Directory;
									if (d != null && d.Name == folder)
									{
										second = d;
										cur = d;
										break;
									}
								}
								if (second == null)
								{
									Directory temp = new Directory(folder);
									cur.Nodes.Add(temp);
									cur = temp;
								}
							}
						}
						if (!string.IsNullOrEmpty(folders.Last()))
						{
							cur.Files.Add(new File(folders.Last()));
						}
						current++;
						OnProgress(current, count);
					}
				}
				OnDirectoryListingRead(root);
			}
			catch (Exception ex)
			{
				OnError("error interpreting dir-listing", ex);
			}
		}
		#region OnXXX

		/// <summary>
		/// Every OnXXX method except OnProgress sets DeviceIsGoneMissingTimeout back to 3000,
		/// undoing the NaN set when a request was sent.
		/// </summary>
		protected virtual void OnTimeout(string info)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<TimeoutEventArgs>.SignalEventAsync(Timeout, this, new TimeoutEventArgs(info), eventReceiver);
		}

		protected virtual void OnDirectoryListingRead(Directory directory)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<DirectoryEventArgs>.SignalEventAsync(DirectoryListingRead, this, new DirectoryEventArgs(directory), eventReceiver);
		}

		protected virtual void OnProgress(int value, int maximum)
		{
			EventHelpers<ProgressEventArgs>.SignalEventAsync(Progress, this, new ProgressEventArgs(value, maximum), eventReceiver);
		}

		protected virtual void OnError(string info, Exception exception = null, int errorCode = 0)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<global::Tools.ErrorEventArgs>.SignalEventAsync(Error, this, new global::Tools.ErrorEventArgs(info, exception, errorCode), eventReceiver);
		}

		protected virtual void OnFileRead(Stream stream, string originalFileName)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<StreamEventArgs>.SignalEventAsync(FileRead, this, new StreamEventArgs(stream, originalFileName), eventReceiver);
		}

		protected virtual void OnFileWritten(string name, int size)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<FileEventArgs>.SignalEventAsync(FileWritten, this, new FileEventArgs(name, size), eventReceiver);
		}

		protected virtual void OnFileReadToDestination(string fileName, int size)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<FileEventArgs>.SignalEventAsync(FileReadToDestination, this, new FileEventArgs(fileName, size), eventReceiver);
		}

		protected virtual void OnFilesizeRead(string filename, int size)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			EventHelpers<FileEventArgs>.SignalEventAsync(FilesizeRead, this, new FileEventArgs(filename, size), eventReceiver);
		}

		protected virtual void OnDirectoryWriteFinished(string directory)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			// A trailing slash is added when missing, so "data" is reported as "data/".
			EventHelpers<StringEventArgs>.SignalEventAsync(DirectoryWriteFinished, this, new StringEventArgs(directory.EndsWith("/") ? directory : directory + "/"), eventReceiver);
		}

		protected virtual void OnDeleteFinished(string filename)
		{
			communicator.DeviceIsGoneMissingTimeout = 3000;
			// Deletion results always carry size 0.
			EventHelpers<FileEventArgs>.SignalEventAsync(DeleteFinished, this, new FileEventArgs(filename, 0), eventReceiver);
		}
		#endregion

		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path does work: it disposes the watchdog and detaches from the
		/// communicator, so packets arriving afterwards are no longer handled.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing) return;

			timeout.Dispose();
			communicator.PacketReceived -= Communicator_PacketReceived;
		}
		#endregion
	}
}
