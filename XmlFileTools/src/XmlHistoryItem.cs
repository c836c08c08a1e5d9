using System;
using System.Globalization;
using System.Xml;

namespace XmlFileTools
{
    /// <summary>
    /// One save of a file: when, by whom and in which format version. Stored as the attributes of
    /// an empty "fileinfohistory" element.
    /// </summary>
    public class XmlHistoryItem
    {
        public const string ElementName = "fileinfohistory";

        internal XmlHistoryItem(DateTime date, string user, string version)
        {
            Date = date;
            User = user;
            Version = version;
        }

        /// <summary>
        /// Reads the attributes of the element the reader stands on and leaves the reader there.
        /// </summary>
        public XmlHistoryItem(XmlReader reader)
        {
            DateTime date;
            if (DateTime.TryParse(reader["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                Date = date;
            User = reader["user"] ?? string.Empty;
            Version = reader["version"] ?? string.Empty;
        }

        public DateTime Date { get; private set; }

        public string User { get; private set; }

        public string Version { get; private set; }

        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            writer.WriteAttributeString("date", Date.ToString("o", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("user", User);
            writer.WriteAttributeString("version", Version);
            writer.WriteEndElement();
        }
    }
}
