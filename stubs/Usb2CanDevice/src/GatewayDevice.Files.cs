// Part of the USB-to-CAN gateway device stand-in (see Program.cs): the gateway's storage (its
// "MMC" card, a folder given on the command line). File transfer telegrams (0x32) list, read,
// write (streamed after the first answer, acknowledged with the running byte count), delete and
// format it; the error codes are those the client knows (-1 file not found ... -14 format error).
// At start the gateway checks its recorder configuration /Recorder.csv and writes the result to
// /Recorder_Error.csv. ReadWriteValue index 0x10 sets its SDO client, 0x11 its storage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using QuanoTia;
using QuanoTia.V02;
using QuanoTia.V04;
using static QuanoTia.FileTransfer;

namespace Usb2CanDevice
{
    internal partial class GatewayDevice
    {
        private const ushort SdoClientIndex = 0x10;
        private const ushort StorageIndex = 0x11;
        private const int FileNotFound = -1, InvalidFilename = -2, FileOpenError = -3, FileReadError = -4,
            DirectoryNotFound = -5, WrongInternalState = -7, DeleteFileError = -9, DeleteDirectoryError = -10,
            StreamTimeout = -12, FileExists = -13;
        private const int WriteAnswerStep = 512;
        private const string RecorderConfig = "Recorder.csv";
        private const string RecorderErrors = "Recorder_Error.csv";
        private const string EmptyRecorderLine = ";;;;;;;;;;;";

        /// <summary>The storage root, null when the gateway has none.</summary>
        public string Folder;

        /// <summary>The SDO client of the gateway.</summary>
        public SdoMaster SdoMaster;

        private bool storageHandedToPc;
        private bool storageReadOnly;

        // a running file write
        private FileTransferRequestPacket writeRequest;
        private string writePath;
        private MemoryStream writeData;
        private long writeSize;
        private long lastAnswered;
        private Timer writeTimeout;
        private readonly object fileLocker = new object();

        private void CreateSdoMaster()
        {
            SdoMaster = new SdoMaster
            {
                Transmit = TransmitOwn,
                Drive = label => label.Equals("MMC", StringComparison.OrdinalIgnoreCase) && !storageHandedToPc ? Folder : null,
                Report = packet => link.Write(packet),
            };
            bus.Ticked += SdoMaster.Tick;
        }

        /// <summary>A frame of the gateway's own SDO client; false when its controller cannot send now.</summary>
        private bool TransmitOwn(CanFrame frame)
        {
            lock (locker)
            {
                if (state == ControllerStates.Busoff || detecting || Silent || bootloader)
                    return false;
                if (bitRate != bus.BitRate)
                {
                    ackErrors++;
                    transmitErrors += 8;
                    UpdateState();
                    return true;
                }
            }
            bus.Send(SdoMaster, frame, 0);
            return true;
        }

        private bool Settings(ReadWriteValuePacket request, ReadWriteValuePacket reply)
        {
            bool write = request.Action == ReadWriteValuePacket.ReadWriteActionEnum.WriteWritten;
            int value = request.Value;
            if (request.Index == SdoClientIndex)
            {
                switch (request.SubIndex)
                {
                    case 1:
                        if (write && (value < 1 || value > 127))
                            return false;
                        if (write)
                            SdoMaster.MasterNode = value;
                        reply.Value = SdoMaster.MasterNode;
                        return true;
                    case 2:
                        if (write && value < 1)
                            return false;
                        if (write)
                            SdoMaster.TimeoutMs = value;
                        reply.Value = SdoMaster.TimeoutMs;
                        return true;
                    case 3:
                        if (write && (value < 0 || value > 255))
                            return false;
                        if (write)
                            SdoMaster.Retries = value;
                        reply.Value = SdoMaster.Retries;
                        return true;
                    case 4:
                        if (write && (value < 0 || value > 255))
                            return false;
                        if (write)
                            SdoMaster.InhibitMs = value;
                        reply.Value = SdoMaster.InhibitMs;
                        return true;
                }
                return false;
            }
            // storage: sub 1 MMC card (the folder), sub 2 USB flash disk (none)
            if (request.SubIndex == 1 && Folder != null)
            {
                if (write)
                {
                    storageHandedToPc = (value & 1) != 0;
                    storageReadOnly = (value & 2) != 0;
                    reply.Value = value & 3;
                }
                else
                {
                    reply.Value = 1;
                }
                return true;
            }
            if (request.SubIndex == 1 || request.SubIndex == 2)
            {
                reply.Value = 0;
                return !write;
            }
            return false;
        }

        private void SdoControl(SdoRequestControlPacket request)
        {
            SdoMaster.Control(request);
        }

        private void FileTransferRequest(FileTransferRequestPacket request)
        {
            string path;
            int error = Resolve(request.FileData, out path);
            if (error != 0)
            {
                Answer(request.RequestType, 0, error);
                return;
            }
            switch (request.RequestType)
            {
                case RequestTypeEnum.DirRead:
                    if (!Directory.Exists(path))
                    {
                        Answer(request.RequestType, 0, DirectoryNotFound);
                        return;
                    }
                    var listing = new StringBuilder();
                    List(path, request.Recursive, listing);
                    AnswerWithStream(request.RequestType, Encoding.ASCII.GetBytes(listing.ToString()));
                    break;
                case RequestTypeEnum.FileRead:
                {
                    if (!File.Exists(path))
                    {
                        Answer(request.RequestType, 0, FileNotFound);
                        return;
                    }
                    byte[] content;
                    try
                    {
                        content = File.ReadAllBytes(path);
                    }
                    catch (IOException)
                    {
                        Answer(request.RequestType, 0, FileReadError);
                        return;
                    }
                    AnswerWithStream(request.RequestType, content);
                    break;
                }
                case RequestTypeEnum.GetFileSize:
                    if (!File.Exists(path))
                        Answer(request.RequestType, 0, FileNotFound);
                    else
                        Answer(request.RequestType, (uint)new FileInfo(path).Length, 0);
                    break;
                case RequestTypeEnum.FileDelete:
                    if (!File.Exists(path))
                    {
                        Answer(request.RequestType, 0, FileNotFound);
                        return;
                    }
                    try
                    {
                        File.Delete(path);
                        Answer(request.RequestType, 0, 0);
                    }
                    catch (Exception)
                    {
                        Answer(request.RequestType, 0, DeleteFileError);
                    }
                    break;
                case RequestTypeEnum.DirWrite:
                    try
                    {
                        Directory.CreateDirectory(path);
                        Answer(request.RequestType, 0, 0);
                    }
                    catch (Exception)
                    {
                        Answer(request.RequestType, 0, InvalidFilename);
                    }
                    break;
                case RequestTypeEnum.DirDelete:
                    DeleteDirectory(request, path);
                    break;
                case RequestTypeEnum.FileWrite:
                case RequestTypeEnum.FileWriteOverwrite:
                case RequestTypeEnum.FileWriteWithMD5:
                case RequestTypeEnum.FileWriteOverwriteWithMD5:
                    StartFileWrite(request, path);
                    break;
                default:
                    Answer(request.RequestType, 0, WrongInternalState);
                    break;
            }
        }

        /// <summary>The storage path of a device path ("/a/b.txt"); 0 or an error code.</summary>
        private int Resolve(string devicePath, out string path)
        {
            path = null;
            if (Folder == null || storageHandedToPc)
                return WrongInternalState;
            string relative = (devicePath ?? string.Empty).Replace('\\', '/').Trim('/');
            string full = Path.GetFullPath(Path.Combine(Folder, relative));
            string root = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar);
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                return InvalidFilename;
            path = full;
            return 0;
        }

        private string DevicePath(string path)
        {
            string root = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar);
            return "/" + path.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>One line per entry: "/dir/" for directories, "/dir/file" for files.</summary>
        private void List(string directory, bool recursive, StringBuilder listing)
        {
            foreach (string sub in Directory.GetDirectories(directory).OrderBy(d => d, StringComparer.Ordinal))
            {
                listing.Append(DevicePath(sub)).Append("/\n");
                if (recursive)
                    List(sub, true, listing);
            }
            foreach (string file in Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal))
                listing.Append(DevicePath(file)).Append('\n');
        }

        private void DeleteDirectory(FileTransferRequestPacket request, string path)
        {
            if (!Directory.Exists(path))
            {
                Answer(request.RequestType, 0, DirectoryNotFound);
                return;
            }
            bool recursive = request.Recursive;
            bool isRoot = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) == Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar);
            try
            {
                if (isRoot)
                {
                    // the root itself stays: deleting "/" empties (formats) the storage
                    if (!recursive && Directory.EnumerateFileSystemEntries(path).Any())
                    {
                        Answer(request.RequestType, 0, DeleteDirectoryError);
                        return;
                    }
                    foreach (string sub in Directory.GetDirectories(path))
                        Directory.Delete(sub, true);
                    foreach (string file in Directory.GetFiles(path))
                        File.Delete(file);
                }
                else
                {
                    Directory.Delete(path, recursive);
                }
                Answer(request.RequestType, 0, 0);
            }
            catch (Exception)
            {
                Answer(request.RequestType, 0, DeleteDirectoryError);
            }
        }

        private void StartFileWrite(FileTransferRequestPacket request, string path)
        {
            bool overwrite = request.RequestType == RequestTypeEnum.FileWriteOverwrite || request.RequestType == RequestTypeEnum.FileWriteOverwriteWithMD5;
            if (storageReadOnly)
            {
                Answer(request.RequestType, 0, FileOpenError);
                return;
            }
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Answer(request.RequestType, 0, DirectoryNotFound);
                return;
            }
            if (File.Exists(path) && !overwrite)
            {
                Answer(request.RequestType, 0, FileExists);
                return;
            }
            writeRequest = request;
            writePath = path;
            writeData = new MemoryStream();
            writeSize = request._FunctionParameter;
            lastAnswered = 0;
            if (writeSize == 0)
            {
                FinishFileWrite();
                return;
            }
            // from the answer on, the service streams the file's bytes
            rawSink = FileWriteBytes;
            writeTimeout = new Timer(_ => Guard(FileWriteStalled), null, 2000, Timeout.Infinite);
            Answer(request.RequestType, 0, 0);
        }

        private void FileWriteBytes(byte[] data)
        {
            lock (fileLocker)
            {
                if (writeRequest == null)
                    return;
                int take = (int)Math.Min(data.Length, writeSize - writeData.Length);
                writeData.Write(data, 0, take);
                writeTimeout.Change(2000, Timeout.Infinite);
                if (writeData.Length >= writeSize)
                {
                    FinishFileWrite();
                    if (take < data.Length)
                        factory.Push(data.Skip(take));
                    return;
                }
                if (writeData.Length - lastAnswered >= WriteAnswerStep)
                {
                    lastAnswered = writeData.Length;
                    Answer(writeRequest.RequestType, (uint)writeData.Length, 0);
                }
            }
        }

        private void FinishFileWrite()
        {
            writeTimeout?.Dispose();
            writeTimeout = null;
            rawSink = null;
            FileTransferRequestPacket request = writeRequest;
            writeRequest = null;
            try
            {
                byte[] content = writeData.ToArray();
                File.WriteAllBytes(writePath, content);
                if (request.RequestType == RequestTypeEnum.FileWriteWithMD5 || request.RequestType == RequestTypeEnum.FileWriteOverwriteWithMD5)
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        string hash = string.Concat(md5.ComputeHash(content).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
                        File.WriteAllText(writePath + ".md5", hash + "  " + Path.GetFileName(writePath) + "\n");
                    }
                }
            }
            catch (Exception)
            {
                Answer(request.RequestType, (uint)writeData.Length, FileOpenError);
                return;
            }
            Answer(request.RequestType, (uint)writeSize, 0);
        }

        private void FileWriteStalled()
        {
            lock (fileLocker)
            {
                if (writeRequest == null)
                    return;
                FileTransferRequestPacket request = writeRequest;
                writeRequest = null;
                writeTimeout?.Dispose();
                writeTimeout = null;
                rawSink = null;
                Answer(request.RequestType, (uint)writeData.Length, StreamTimeout);
            }
        }

        private void Answer(RequestTypeEnum type, uint size, int result)
        {
            var answer = new FileTransferResponsePacket { RequestType = type, Size = size, _ReturnValue1 = result };
            link.Write(answer);
        }

        /// <summary>The answer with the size, directly followed by the data as a raw stream.</summary>
        private void AnswerWithStream(RequestTypeEnum type, byte[] data)
        {
            var answer = new FileTransferResponsePacket { RequestType = type, Size = (uint)data.Length, _ReturnValue1 = 0 };
            link.Write(answer, data);
        }

        /// <summary>
        /// Checks /Recorder.csv as the gateway does when it starts: two empty header lines, then
        /// lines "C;controller;bit rate;start condition;file size;number of files;year;month;day;
        /// hour;minute;". /Recorder_Error.csv gets the two header lines and one line per bad line.
        /// </summary>
        public void CheckRecorderConfiguration()
        {
            if (Folder == null)
                return;
            string config = Path.Combine(Folder, RecorderConfig);
            if (!File.Exists(config))
                return;
            var errors = new List<string> { EmptyRecorderLine, EmptyRecorderLine };
            string[] lines = File.ReadAllLines(config);
            for (int i = 0; i < lines.Length; i++)
            {
                if (i < 2 && lines[i] == EmptyRecorderLine)
                    continue;
                string problem = RecorderLineProblem(lines[i]);
                if (problem != null)
                    errors.Add((i + 1).ToString(CultureInfo.InvariantCulture) + ";" + problem + ";" + lines[i]);
            }
            File.WriteAllLines(Path.Combine(Folder, RecorderErrors), errors);
        }

        private string RecorderLineProblem(string line)
        {
            string[] f = line.Split(';');
            long n;
            if (f.Length < 11)
                return "too few fields";
            if (f[0] != "C")
                return "unknown type";
            if (f[1] != "0")
                return "no such CAN controller";
            if (!long.TryParse(f[2], out n) || n < 1000 || n > 1000000)
                return "invalid bit rate";
            if (!long.TryParse(f[3], out n) || n < 1 || n > 3)
                return "invalid start condition";
            if (!long.TryParse(f[4], out n) || n < 1 || n >= 100000000)
                return "invalid file size";
            if (!long.TryParse(f[5], out n) || n < 1 || n >= 65535)
                return "invalid number of files";
            int year, month, day, hour, minute;
            if (!int.TryParse(f[6], out year) || !int.TryParse(f[7], out month) || !int.TryParse(f[8], out day) ||
                !int.TryParse(f[9], out hour) || !int.TryParse(f[10], out minute) ||
                year < 2000 || year > 2099 || month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(year, month) ||
                hour > 23 || minute > 59 || hour < 0 || minute < 0)
                return "invalid date";
            return null;
        }
    }
}
