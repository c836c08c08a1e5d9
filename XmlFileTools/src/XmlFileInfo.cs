using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlFileTools
{
    /// <summary>
    /// The "fileinfo" element of an XML document file: the format version it was written in and
    /// the history of its saves (one "fileinfohistory" child per save).
    /// </summary>
    public class XmlFileInfo
    {
        public const string ElementName = "fileinfo";

        public XmlFileInfo()
        {
            Version = string.Empty;
            History = new List<XmlHistoryItem>();
        }

        /// <summary>
        /// Reads the attributes of the "fileinfo" element the reader stands on and leaves the
        /// reader there; the caller adds the history children.
        /// </summary>
        public XmlFileInfo(XmlReader reader)
            : this()
        {
            Version = reader["version"] ?? string.Empty;
        }

        /// <summary>
        /// Format version the file was last written in.
        /// </summary>
        public string Version { get; private set; }

        public List<XmlHistoryItem> History { get; private set; }

        /// <summary>
        /// Throws if the file was written in a newer format version than the given one, which
        /// the program cannot read.
        /// </summary>
        public void CheckVersion(string currentVersion)
        {
            System.Version fileVersion, supportedVersion;
            if (System.Version.TryParse(Version, out fileVersion) && System.Version.TryParse(currentVersion, out supportedVersion)
                && fileVersion > supportedVersion)
            {
                throw new FormatException(string.Format("The file has format version {0}; this program reads up to version {1}.", Version, currentVersion));
            }
        }

        /// <summary>
        /// Records this save (now, current user, given format version) in the history and writes
        /// the element.
        /// </summary>
        public void Write(XmlWriter writer, string formatVersion)
        {
            Version = formatVersion;
            History.Add(new XmlHistoryItem(DateTime.Now, Environment.UserName, formatVersion));

            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("version", Version);
            foreach (XmlHistoryItem item in History)
            {
                item.Write(writer);
            }
            writer.WriteEndElement();
        }
    }
}
