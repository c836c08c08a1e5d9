/*
 * Keeps a bounded in-memory queue of CAN frames, comments and bus-status changes and, unless
 * opened read-only, writes each logged entry as one tab-separated ASCII line to a file. The
 * constructor opens the writer first and then reads the same file back, turning each line into a
 * package by its first character, so a log opened with FileMode.Append is restored while the
 * default FileMode.Create truncates the file and starts empty. The Sent, Received and Comment
 * overloads all funnel into Log, which trims the queue, numbers the entry and writes its line. Get
 * pages through the queue for display, and the static DumpToFile methods copy any package sequence
 * into a new log file.
 */
using System;
using System.IO;
using log4net;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Can;
using ApplicationSettings;
using System.Windows.Forms;
using ControlsBase;


namespace CanComm
{
    /// <summary>
    /// CanLog keeps a limited logging of CAN bus events
    /// </summary>
    public class CanLog : ICanLog, IReadonlyCanLog, IDisposable 
    {
        /// <summary>
        /// Get the number of packages contained in the log
        /// </summary>
        public uint Count { get { return (uint)packages.Count; } }

        /// <summary>
        /// Both stay null for a read-only log; Log checks streamWriter to skip file output.
        /// </summary>
        private readonly Stream writeStream;
        private readonly StreamWriter streamWriter;

        /// <summary>
        /// Oldest entry first; Log removes from the front to stay near CanLogCount, and NextId
        /// reads the last entry.
        /// </summary>
        private readonly Queue<ICanPackage> packages;
        /// <summary>
        /// Create a CAN log in a file
        /// </summary>
        /// <param name="fileName">The name of the file</param>
        public CanLog(string fileName)
            : this(fileName, false, FileMode.Create)
        {
        }

        /// <summary>
        /// Lines end with a bare line feed on every platform; ReadLine accepts it when the file is
        /// read back.
        /// </summary>
        private readonly string newline = "\n";
        /// <summary>
        /// Create a CAN log in a file
        /// </summary>
        /// <param name="fileName">The name of the file</param>
        /// <param name="readOnly">if true log cannot be written to</param>
        public CanLog(string fileName, bool readOnly, FileMode writeMode = FileMode.Create)
        {
            if (!readOnly)
            {
                // FileShare.ReadWrite lets the read-back stream below open the same file while
                // this writer holds it.
                writeStream = new FileStream(fileName, writeMode, FileAccess.Write, FileShare.ReadWrite);
                streamWriter = new StreamWriter(writeStream, Encoding.ASCII);
            }
            packages = new Queue<ICanPackage>();
            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader readStream = new StreamReader(fileStream))
                {
                    while (!readStream.EndOfStream)
                    {
                        string line = readStream.ReadLine();
                        if (string.IsNullOrEmpty(line)) continue;
                        string time = string.Empty;
                        string cobidS = string.Empty;
                        string dataS = string.Empty;
                        // Log writes prefix, time (possibly empty), three-digit hex COB-ID and
                        // data, which gives four fields; comment and status lines omit the COB-ID
                        // and give three, with data in s[2]. For example, a line ">", time, "123",
                        // "0102" yields COB-ID 0x123 and data "0102".
                        string[] s = line.Split('\t');
                        if (s.Length >= 3)
                        {
                            time = s[1];
                            cobidS = s.Length == 4 ? s[2] : "";
                            dataS = s[s.Length == 4 ? 3 : 2];

                            time = time.Trim();
                        }
                        else
                        {
                            // backwards compatibility
                            dataS = s.Last();
                        }
                        
                        ICanPackage package = null;
                        // Taken before the package is queued, so it is one more than the previous
                        // entry's id, or 0 for the first line.
                        uint newid = NextId;
                        // The first character picks the kind: '>' and '<' are received and sent
                        // data frames, 'R' and 'T' remote frames whose data field is the DLC in
                        // decimal, '^' a bus-status change, and anything else, '_' included, a
                        // text comment; empty lines were skipped above, so line[0] exists.
                        switch (line[0])
                        {
                            case '>':
                                package = new CanIncoming(Convert.ToInt32(cobidS, 16), StringToBinary.ToBinary(dataS), StringToTime(time));
                                packages.Enqueue(package);
                                break;

                            case 'R':
                                package = new CanIncoming(Convert.ToInt32(cobidS, 16), byte.Parse(dataS), StringToTime(time));
                                packages.Enqueue(package);
                                break;

                            case '<':
                                package = new CanOutgoing(string.Empty, Convert.ToInt32(cobidS, 16), StringToBinary.ToBinary(dataS));
                                // Outgoing packages keep their own time unless the line carried
                                // one.
                                if (time.Length > 0)
                                {
                                    package.Time = StringToTime(time);
                                }
                                packages.Enqueue(package);
                                break;

                            case 'T':
                                package = new CanOutgoing(string.Empty, Convert.ToInt32(cobidS, 16), byte.Parse(dataS));
                                if (time.Length > 0)
                                {
                                    package.Time = StringToTime(time);
                                }
                                packages.Enqueue(package);
                                break;
                                
                             case '^':
                                package = new BusStatusChangePacket() { Message = dataS };
                                // Status and comment lines with an empty time field get
                                // DateTime.MinValue.
                                if (!string.IsNullOrEmpty(time))
                                    package.Time = StringToTime(time);
                                else
                                    package.Time = DateTime.MinValue;
                                packages.Enqueue(package);
                                break;

                            case '_':
                            default:
                                package = new TextCommentPacket() { Message = dataS };
                                if (!string.IsNullOrEmpty(time))
                                    package.Time = StringToTime(time);
                                else
                                    package.Time = DateTime.MinValue;
                                packages.Enqueue(package);
                                break;
                        }
                        package.ID = newid;
                    }
                }
            }


        }

        /// <summary>
        /// One more than the last queued id, or 0 when empty; since trimming removes from the
        /// front, ids keep rising after old entries drop out.
        /// </summary>
        private uint NextId
        {
            get { return Count > 0 ? ( (uint)packages.Last().ID + 1) : 0; }
        }

        /// <summary>
        /// Log a sent CAN package
        /// </summary>
        /// <param name="package">The sent package</param>
        public void Sent(ICanOutgoing package)
        {
            // Remote frames are logged under 'T' so that reading back parses the data field as a
            // DLC; received frames use 'R' and '>' the same way.
            Log(package.RTR ? 'T' : '<', package);
        }

        /// <summary>
        /// Log a sent CAN package in response from a recieved one
        /// </summary>
        /// <param name="package">The sent package with ID from recieved package</param>
        public void Sent(ICanOutgoing package, bool preserveId)
        {
            Log(package.RTR ? 'T' : '<', package, preserveId);
        }

        /// <summary>
        /// Log a recieved CAN package
        /// </summary>
        /// <param name="package">The recieved package</param>
        public void Received(ICanIncoming package)
        {
            Log(package.RTR ? 'R' : '>', package);
        }

        /// <summary>
        /// Log a comment
        /// </summary>
        /// <param name="package">the comment</param>
        public void Comment(TextCommentPacket package)
        {
            // With the setting off, comments and bus-status changes are neither queued nor
            // written; a BusStatusChangePacket is a TextCommentPacket tagged '^'.
            if (!Settings.Instance.ShowCommentsInCanLog) return;

            Log((package is BusStatusChangePacket) ? '^' : '_', package);
        }
        
        /// <summary>
        /// Log a recieved CAN package in response from a recieved one
        /// </summary>
        /// <param name="package">The recieved package with ID from recieved package</param>
        public void Received(ICanIncoming package, bool preserveId)
        {
            // preserveId keeps the id the caller already set, such as that of the package being
            // answered, instead of assigning NextId.
            Log(package.RTR ? 'R' : '>', package, preserveId);
        }

        /// <summary>
        /// Add a log of multiple recieved Packages
        /// </summary>
        /// <param name="packages">An array of packages recieved together</param>
        public void Received(ICanIncoming[] packages)
        {
            foreach (ICanIncoming package in packages)
            { 
                Log(package.RTR ? 'R' : '>', package);
            }

        }
        private void Log(char prefix, ICanPackage package)
        {
            Log(prefix, package, false);
        }
        private void Log(char prefix, ICanPackage package, bool preserveId)
        {
            lock (this)
            {
                // Trimming happens before the enqueue, so after the call the queue holds up to
                // CanLogCount + 1: with a limit of 100 and 101 queued, one is dropped to 100, then
                // the new entry makes 101.
                while (Count > Settings.Instance.CanLogCount)
                {
                    packages.Dequeue();
                }

                if (!preserveId)
                {
                    package.ID = NextId;
                }
                packages.Enqueue(package);
            }

            // A read-only log keeps entries only in memory.
            if (streamWriter == null)
                return;
            lock (this)
            {
                try
                {
                    bool isText = false;
                    string dataS = "";
                    // The data field is the DLC in decimal for remote frames, the comment text
                    // decoded as ASCII, or otherwise the bytes in hex with the spaces removed.
                    if (package.RTR)
                        dataS = package.DLC.ToString();
                    else
                    {
                        if (package is TextCommentPacket)
                        {
                            isText = true;
                            dataS = Encoding.ASCII.GetString(package.Data);
                        }
                        else
                        {
                            dataS = StringToBinary.ToString(package.Data).Replace(" ", "");
                        }
                    }

                    string line = string.Format("{0}\t", prefix);
                    // The four fractional digits are read back by StringToTime as units of 100
                    // microseconds; an invalid time leaves the field empty, and comments get no
                    // COB-ID field.
                    line += package.TimeValid ? string.Format("{0:yyyy-MM-dd HH:mm:ss,ffff}\t", package.Time) : "\t";
                    line += !isText ? string.Format("{0:X3}\t", package.COBID) : "";

                    line += dataS + newline;

                    streamWriter.Write(line);
                }
                catch (Exception ex)
                {
                    // A failed write is logged and dropped; the entry stays in the queue.
                    LogManager.GetLogger("CAN Log-File").Error(ex);
                }
            }
        }

        /// <summary>
        /// Get one or more packages from a specified index in the log
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public ICanPackage[] Get(uint start, int count)
        {
            // Example with Count 50: start 45, count 10 is moved back to start 40 and returns
            // entries 40 to 49; start 49, count 10 meets all three tests and returns null.
            lock (this)
            {
                try
                {
                    // A page from the last entry on, as paging down at the end asks for, gives null so
                    // the view stays put; the last entry alone, or a page from 0, is returned.
                    if (start >= Count - 1 && start + count > Count && start > 0)
                    {
                        return null;
                    }

                    if (start + count > Count)
                    {
                        start = Count - (uint)count;
                    }

                    return packages.Skip((int)start).Take(count).ToArray();
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("CAN Log-File").Error(ex);
                }
            }
            // Reached only when the lookup above threw.
            return null;
        }

        private DateTime StringToTime(string str)
        {
            // Starts at midnight, 1 January of year 1, so adding a year field of N and subtracting
            // one gives year N, and likewise for month and day. "12:34:56,0123" adds 12 h, 34 min,
            // 56 s and 123 * 1000 ticks, that is 12.3 ms; a parse error returns whatever had been
            // added so far.
            DateTime res = new DateTime();
            try
            {
                string[] sl = str.Split(',');
                string[] tl = sl[0].Split(' ');
                int index = 0;
                // A date is read only when a space splits the text into two parts.
                if (tl.Length == 2)
                {
                    res = res.AddYears(int.Parse(tl[0].Substring(0, 4))).AddYears(-1);
                    res = res.AddMonths(int.Parse(tl[0].Substring(5, 2))).AddMonths(-1);
                    res = res.AddDays(int.Parse(tl[0].Substring(8, 2))).AddDays(-1);
                    index = 1;
                }
                res = res.AddHours(int.Parse(tl[index].Substring(0, 2)));
                res = res.AddMinutes(int.Parse(tl[index].Substring(3, 2)));
                res = res.AddSeconds(int.Parse(tl[index].Substring(6, 2)));
                res = res.AddTicks(int.Parse(sl[1]) * 1000);
            }
            catch {

            }
            return res;
        }

        /// <summary>
        /// Dump the log to a file. Ask user for Filename.
        /// </summary>
        /// <param name="logs">The log</param>
        /// <returns>True if successful</returns>
        public static bool DumpToFile(IEnumerable<ICanPackage> logs)
        {
            // Holds the lock on Settings.Instance while the name is built and checked, so both
            // steps run under the lock other callers take on that object.
            string filename = string.Empty;
            lock (Settings.Instance)
            {
                filename = Settings.Instance.LogDumpFilename(DateTime.Now);
                
                if (string.IsNullOrEmpty(filename))
                {
                    return false;
                }

                FileInfo info = new FileInfo(filename);
                int n = 0;
                // An underscore goes before the last four characters, i.e. before a three-letter
                // extension: "dump.log" becomes "dump_.log", then "dump__.log"; if the name is
                // still taken after 10 tries, false is returned.
                while (info.Exists && n < 10)
			    {
                    filename = filename.Insert(filename.Length - 4, "_");
                    info = new System.IO.FileInfo(filename);
                    n++;
			    }
                if (info.Exists)
                {
                    return false;
                }
            }
            return DumpToFile(logs, filename);
        }

        /// <summary>
        /// Dump the log to a file
        /// </summary>
        /// <param name="logs">The log</param>
        /// <param name="fileName">The name of the file</param>
        /// <returns>True if successful</returns>
        public static bool DumpToFile(IEnumerable<ICanPackage> logs, string fileName)
        {
            // FileMode.Create truncates the target, so the log starts with an empty queue.
            using (CanLog log = new CanLog(fileName))
            {
                // One array is reused to pass each incoming package through
                // Received(ICanIncoming[]).
                ICanIncoming[] can = new ICanIncoming[1];
                // Each item is cloned because Log overwrites the package ID, so the copies are
                // numbered from 0 and the source packages keep their ids; an item that is not
                // ICloneable makes the cast throw InvalidCastException.
                foreach (ICanPackage item in from l in logs select ((ICloneable)l).Clone())
                {
                    var outgoing = item as ICanOutgoing;
                    if (outgoing != null)
                    {
                        log.Sent(outgoing);
                    }
                    else
                    {
                        var incoming = item as ICanIncoming;
                        if (incoming != null)
                        {
                            can[0] = incoming;
                            log.Received(can);
                        }
                        else
                        {
                            var text = item as TextCommentPacket;
                            if (text != null)
                            {
                                // Comments go through Comment, so with ShowCommentsInCanLog off
                                // they are left out of the dump; items of none of the three kinds
                                // are skipped.
                                log.Comment(text);
                            }
                        }
                    }
                }
            }
            // Also true when nothing was written.
            return true;
        }

        public void Dispose()
        {
            // Later calls do nothing.
            if (disposed)
                return;
            disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closes the writer and then the stream under it; both are null for a read-only
                // log.
                if (streamWriter != null)
                    streamWriter.Close();
                if (writeStream != null)
                    writeStream.Close();
            }
        }
    }
}
