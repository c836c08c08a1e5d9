using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SelveRel.Data.Log
{
    /// <summary>
    /// Writes the messages as lines "time TAB severity TAB message" to log.txt in a folder.
    /// Before log.txt would grow past half of maxBytes it becomes log.1.txt (replacing the older
    /// one) and a new log.txt begins, so both files together stay within maxBytes.
    /// </summary>
    public class VbLogClient : LogClient
    {
        public const string FileName = "log.txt";
        public const string OldFileName = "log.1.txt";

        private readonly string directory;
        private readonly long maxBytes;
        private StreamWriter writer;
        private long size;

        public VbLogClient(string directory, long maxBytes)
        {
            this.directory = directory;
            this.maxBytes = maxBytes;
            Directory.CreateDirectory(directory);
        }

        public override void Log(string message, LogMessageSeverity severity, DateTime regTime)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}",
                regTime, severity, message) + Environment.NewLine;
            string path = Path.Combine(directory, FileName);
            int lineBytes = Encoding.UTF8.GetByteCount(line);
            if (writer == null)
                Open(path);
            if (size > 0 && size + lineBytes > maxBytes / 2)
            {
                writer.Dispose();
                string oldPath = Path.Combine(directory, OldFileName);
                File.Delete(oldPath);
                File.Move(path, oldPath);
                Open(path);
            }
            size += lineBytes;
            writer.Write(line);
        }

        private void Open(string path)
        {
            writer = new StreamWriter(path, true, new UTF8Encoding(false));
            size = writer.BaseStream.Length;
        }

        protected override void Flush()
        {
            if (writer != null)
                writer.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && writer != null)
            {
                lock (this)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
