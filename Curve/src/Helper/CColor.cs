using System;
using System.ComponentModel;

namespace CurveData.Helper
{
    /// <summary>
    /// Platform-neutral colour of the curve model (alpha, red, green, blue). Styles keep one
    /// instance each and change it in place through Update, so the static colours below hand out
    /// a new instance on every access; == and != compare the colour values.
    /// </summary>
    public class CColor : INotifyPropertyChanged
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// html is a colour name ("Red") or "#RRGGBB", as System.Drawing.ColorTranslator reads it.
        /// </summary>
        public CColor(string html)
        {
            System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml(html);
            A = c.A; R = c.R; G = c.G; B = c.B;
        }

        private CColor(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b;
        }

        public static CColor Black { get { return new CColor(255, 0, 0, 0); } }
        public static CColor Red { get { return new CColor(255, 255, 0, 0); } }
        public static CColor Green { get { return new CColor(255, 0, 128, 0); } }
        public static CColor White { get { return new CColor(255, 255, 255, 255); } }
        public static CColor Orange { get { return new CColor(255, 255, 165, 0); } }

        /// <summary>
        /// Colours given to curves in order when none are set; black is left out because an
        /// all-black set counts as "no colours assigned".
        /// </summary>
        static readonly byte[,] defaults = new byte[,]
        {
            { 0, 0, 255 },      // Blue
            { 255, 0, 0 },      // Red
            { 0, 128, 0 },      // Green
            { 255, 140, 0 },    // DarkOrange
            { 139, 0, 139 },    // DarkMagenta
            { 0, 139, 139 },    // DarkCyan
            { 165, 42, 42 },    // Brown
            { 128, 128, 0 },    // Olive
            { 30, 144, 255 },   // DodgerBlue
            { 255, 20, 147 },   // DeepPink
            { 50, 205, 50 },    // LimeGreen
            { 112, 128, 144 },  // SlateGray
        };

        /// <summary>
        /// The palette repeats after its last entry.
        /// </summary>
        public static CColor DefaultColor(int i)
        {
            int n = Math.Abs(i) % defaults.GetLength(0);
            return new CColor(255, defaults[n, 0], defaults[n, 1], defaults[n, 2]);
        }

        /// <summary>
        /// The colour used while a curve is highlighted: dark colours are lightened and light ones
        /// darkened by half the distance, fully opaque.
        /// </summary>
        public CColor HighLight
        {
            get
            {
                bool dark = (R * 299 + G * 587 + B * 114) / 1000 < 128;
                Func<byte, byte> f = c => dark ? (byte)(c + (255 - c) / 2) : (byte)(c / 2);
                return new CColor(255, f(R), f(G), f(B));
            }
        }

        /// <summary>
        /// Takes over the colour of other and notifies only on a real change; null is ignored.
        /// </summary>
        public void Update(CColor other)
        {
            if (ReferenceEquals(other, null) || ReferenceEquals(other, this) || other == this)
                return;
            A = other.A; R = other.R; G = other.G; B = other.B;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Colour"));
        }

        public static bool operator ==(CColor a, CColor b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B;
        }

        public static bool operator !=(CColor a, CColor b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as CColor);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        /// <summary>
        /// Same form as System.Drawing.Color, which the property cache reads back.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Color [A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
        }
    }
}
