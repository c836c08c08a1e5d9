namespace BravoVel.Header {
    /// <summary>
    /// One column of a Header: its caption and width in pixels.
    /// </summary>
    public class HeaderSection {
        private string text;
        private int width;
        internal Header header;

        public HeaderSection(string text, int width) {
            this.text = text;
            this.width = width;
        }

        public string Text {
            get { return text; }
            set {
                text = value;
                if (header != null) header.Invalidate();
            }
        }

        public int Width {
            get { return width; }
            set {
                width = value;
                if (header != null) header.Invalidate();
            }
        }

        /// <summary>
        /// The header control the section was added to; null before that.
        /// </summary>
        public Header Header {
            get { return header; }
        }
    }
}
