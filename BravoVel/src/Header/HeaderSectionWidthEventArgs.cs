using System;

namespace BravoVel.Header {
    /// <summary>
    /// Tells which section changed its width and the new width.
    /// </summary>
    public class HeaderSectionWidthEventArgs : EventArgs {
        private readonly HeaderSection item;
        private readonly int width;

        /// <summary>
        /// Both values are fixed here; handlers can only read them.
        /// </summary>
        public HeaderSectionWidthEventArgs(HeaderSection item, int width) {
            this.item = item;
            this.width = width;
        }

        public HeaderSection Item {
            get { return item; }
        }

        public int Width {
            get { return width; }
        }
    }

    /// <summary>
    /// ea carries the section and its new width.
    /// </summary>
    public delegate void HeaderSectionWidthEventHandler(object sender, HeaderSectionWidthEventArgs ea);
}
