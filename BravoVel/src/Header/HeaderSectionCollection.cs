using System.Collections;

namespace BravoVel.Header {
    /// <summary>
    /// The sections of a Header, from left to right.
    /// </summary>
    public class HeaderSectionCollection : IEnumerable {
        private readonly ArrayList list = new ArrayList();
        private readonly Header header;

        internal HeaderSectionCollection(Header header) {
            this.header = header;
        }

        public int Count {
            get { return list.Count; }
        }

        public HeaderSection this[int index] {
            get { return (HeaderSection) list[index]; }
        }

        /// <summary>
        /// The header control showing these sections.
        /// </summary>
        public Header Header {
            get { return header; }
        }

        public void Add(HeaderSection section) {
            section.header = header;
            list.Add(section);
            header.Invalidate();
        }

        public IEnumerator GetEnumerator() {
            return list.GetEnumerator();
        }
    }
}
