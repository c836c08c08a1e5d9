using System;
using System.Collections.Generic;

namespace Curve
{
    /// <summary>
    /// Carries a data item's ID and optional index. Handlers fill in Info, and Location is free for
    /// the caller.
    /// </summary>
    public class AdditionalInfoEventArgs : EventArgs
    {
        private int idx;
        private object id;
        private string info;
        public object Location;

        public object ID
        {
            get { return id; }
        }

        public int Index
        {
            // Stays 0 when the single-argument constructor was used, so 0 can mean "no index" as
            // well as the first element.
            get { return idx; }
        }

        public string Info
        {
            get { return info; }
            set { info = value; }
        }

        public AdditionalInfoEventArgs(object id)
        {
            this.id = id;
        }

        public AdditionalInfoEventArgs(int idx, object id) : this(id)
        {
            this.idx = idx;
        }
    }

    public class TooltipEventArgs : EventArgs
    {
        /// <summary>
        /// Zu erstellendes Tooltip-Element, kann überschrieben werden um ein Standard-Tooltip zu ersetzen.
        /// </summary>
        public object Tooltip;
        /// <summary>
        /// Der Index der x-Position im Datenset.
        /// </summary>
        public readonly int Index;
        /// <summary>
        /// Die Position des Tooltips auf der X-Axe.
        /// </summary>
        public readonly double Position;
        /// <summary>
        /// Die Namen der einzelnen Werte an der aktuellen Position.
        /// </summary>
        public readonly string[] Names;
        /// <summary>
        /// Die von CC Curve erstellten Strings für die einzelnen Punkte.
        /// </summary>
        public readonly string[] Formatted;
        /// <summary>
        /// Die von CC Curve als Y-Wert gefundenen Positionen. Kann in der aktuellen Skalierung außerhalb liegen.
        /// </summary>
        public readonly double?[] Values;
        /// <summary>
        /// Der Index des x-Punktes im dem übergebenen Daten-Array.
        /// </summary>
        public readonly int DataIndex;

        /// <summary>
        /// The arrays are stored as given, not copied. A handler that changes them changes the
        /// caller's data.
        /// </summary>
        public TooltipEventArgs(double position, int idx, string[] names, double?[] values, string[] formatted, int point)
            : base()
        {
            this.Position = position;
            this.Index = idx;
            this.Names = names;
            this.Values = values;
            this.Formatted = formatted;
            this.DataIndex = point;
        }
    }

    public class IconEventArgs : EventArgs
    {
        /// <summary>
        /// Zu verwendendes Icon, bei SWF ein Icons{[BitmapImage]}, optional zu überschreiben, um eigenen Inhalt dazustellen.
        /// </summary>
        public object Icons;
        /// <summary>
        /// Der Index der x-Position im Daten-Array.
        /// </summary>
        public readonly int DataIndex;

        /// <summary>
        /// v and v.Style must be non-null, or this throws NullReferenceException. The handler may
        /// replace Icons, and the style's default icons are the starting value.
        /// </summary>
        public IconEventArgs(CCValues v, int idx)
        {
            this.Icons = v.Style.DotIcons;
            this.DataIndex = idx;
        }
    }

    public class BarColourEventArgs : EventArgs
    {
        public enum RangeT
        {
            /// <summary>
            /// Untere Achsengrenze (Low)
            /// </summary>
            Low,
            /// <summary>
            /// Normalbereich
            /// </summary>
            Normal,
            /// <summary>
            /// Obere Achsengrenze (High)
            /// </summary>
            High
        }

        /// <summary>
        /// ID is the bar's identifier as supplied by the caller. Range tells whether the value
        /// falls below, inside or above the normal band.
        /// </summary>
        public readonly int ID;
        /// <summary>
        /// Ist der aktuelle Wert im unteren, oberen oder normalen Bereich? Standard ist in unterem oder oberen Bereich anders zu färben.
        /// </summary>
        public readonly RangeT Range;
        /// <summary>
        /// Der zu verwendende Füller-Color/Brush (ssf) oder SolidBrush (winforms).
        /// </summary>
        public object Brush;
        /// <summary>
        /// True, wenn der Färber den Brush freigibt (z.B. SolidBrush.Dispose()). Nur setzen, wenn ein neuer Brush erstellt wurde.
        /// </summary>
        public bool DoDispose;

        /// <summary>
        /// Brush starts as the default. DoDispose stays false, so the default brush is never freed
        /// unless a handler sets it.
        /// </summary>
        public BarColourEventArgs(int id, RangeT r, object defBrush)
        {
            this.ID = id;
            this.Range = r;
            this.Brush = defBrush;
        }
    }

    public class AddLegendEventArgs : EventArgs
    {
        /// <summary>
        /// The list reference is readonly, but handlers add their legend entries to it. It starts
        /// empty.
        /// </summary>
        public readonly List<CLegendItemInfo> Infos;

        public AddLegendEventArgs() : base()
        {
            Infos = new List<CLegendItemInfo>();
        }
    }
}
