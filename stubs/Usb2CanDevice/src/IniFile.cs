// Part of the USB-to-CAN gateway device stand-in (see Program.cs): a small reader for the INI
// format of CANopen EDS and DCF files (sections, key=value lines, ';' comments).
using System;
using System.Collections.Generic;
using System.IO;

namespace Usb2CanDevice
{
    /// <summary>
    /// Sections and keys as read from the file; names are compared without regard to case.
    /// </summary>
    internal class IniFile
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            Dictionary<string, string> current = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[')
                {
                    int end = line.IndexOf(']');
                    string name = (end > 0 ? line.Substring(1, end - 1) : line.Substring(1)).Trim();
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(name, current);
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0 || current == null)
                    continue;
                current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public IEnumerable<string> SectionNames
        {
            get { return sections.Keys; }
        }

        public bool HasSection(string section)
        {
            return sections.ContainsKey(section);
        }

        /// <summary>The value, or null when the section or key is missing.</summary>
        public string Get(string section, string key)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
