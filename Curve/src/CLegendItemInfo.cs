/*
 * Represents one legend row for a curve's values. The row holds a list of text columns, optional
 * column widths, a colour and a header flag, and it reads visibility, highlight, colour and
 * opacity live from the CCValues it wraps. It subscribes to the values' PropertyChanged and, when
 * "Style" changes, raises an event for each derived property so bound views refresh. Equality is
 * decided by CompareTo, which compares the row's own fields rather than the wrapped values. Update
 * copies another item into this one and re-raises the derived notifications.
 */
using CurveData.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Curve
{
    public class CLegendItemInfo : IComparable, INotifyPropertyChanged
    {
        #region private

        private CColor color;
        private bool header;
        CCValues values;

        /// <summary>
        /// Lets a binding target the whole item; SetText raises "This" to refresh it.
        /// </summary>
        public CLegendItemInfo This { get { return this; } }


        public CCValues Values
        {
            get { return values; }
            private set
            {
                // Unhooks the old values before hooking the new ones, so only the current values
                // can trigger change events here.
                if (values != null)
                    values.PropertyChanged -= Values_PropertyChanged;

                values = value;

                if (values != null)
                    values.PropertyChanged += Values_PropertyChanged;
            }
        }

        /// <summary>
        /// Prefers the first text column when it exists and is non-null, otherwise the values' own
        /// display name.
        /// </summary>
        public string DisplayName { get { return Text.Any() && Text.FirstOrDefault() != null ? Text.FirstOrDefault() : Values.DisplayName; } }

        public Visibility Visibility
        {
            get
            {
                return Values.Visible == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool HighLight { get { return Values.Style.HighLight; } }

        public CColor CurrentColour
        {
            get
            {
                // An explicitly set colour wins; null falls back to the style's current colour.
                return Colour != null ? Colour : Values.Style.CurrentColour;
            }
        }

        public double Opacity
        {
            get
            {
                LineStyle ls = Values.Style.Line;

                // Dashed line styles use the style's transparency on a 0–255 scale, so 128 gives
                // about 0.502; other styles are half opaque with dot icons and fully opaque
                // without.
                switch (ls)
                {
                    case LineStyle.DashDash:
                    case LineStyle.DashDot:
                    case LineStyle.DashDotDot:
                        return Values.Style.Transparent / 255.0;

                
                    default:                        
                        return Values.Style.DotIcons != null ? 0.5 : 1;
                }
            }
        }

        public double GetWidth(int t)
        {
            // A missing width list, an index past its end, or a stored int.MaxValue all give NaN;
            // with widths [40, 60] and t = 2 the result is NaN.
            int height = Width != null && t < Width.Count ? Width[t] : int.MaxValue;

            if (height >= int.MaxValue)
                return double.NaN;

            return height;
        }

        #endregion

        #region public

        public CColor Colour
        {
            get { return color; }
            set
            {
                if (color == value)
                    return;

                color = value;
                OnChanged();
            }
        }
        public List<string> Text { get; private set; }
        public List<int> Width { get; private set; }
        public bool Header
        {
            get { return header; }
            set
            {
                if (header == value)
                    return;

                header = value;
                OnChanged();
            }
        }

        #endregion


        #region INotifyPropertyCharged

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void OnChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public void SetText(int column)
        {
            // Columns past the end of Text are ignored rather than appended.
            if (column >= Text.Count)
                return;

            // The text comes from the values' formatter and is the same for any column; "This"
            // fires only when the column's text actually changes.
            String s = Values.FormatLegendItem();

            if (s != Text[column])
            {
                Text[column] = s;
                OnChanged("This");
            }
        }


        #endregion

        public CLegendItemInfo(CCValues v, CColor c, string text) : this(v)
        {
            Colour = c;
            Text.Add(text);
        }


        public CLegendItemInfo(CCValues v)
        {
            // Text starts empty and Width stays null; the other constructors fill them.
            Values = v;

            Text = new List<string>();
        }

        private void Values_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a "Style" change is forwarded; other property changes on the values are
            // ignored.
            switch (e.PropertyName)
            {
                case "Style":
                    ValuePropertiesChanged();
                    break;
            }
        }

        private void ValuePropertiesChanged()
        {
            // Each property below is computed from Values or its style, so each one is announced
            // separately.
            OnChanged("CurrentColour");
            OnChanged("HighLight");
            OnChanged("Visibility");
            OnChanged("DisplayName");
            OnChanged("Opacity");
            OnChanged("Values");
        }

        public CLegendItemInfo(CCValues v, CColor c, string[] text, int[] width = null) 
            : this(v, c, text[0])
        {            
            // text[0] goes through the single-text constructor and the remaining entries are
            // appended in order; Width stays null unless widths are given.
            Text.AddRange(text.Skip(1));

            if (width != null)
                Width = width.ToList<int>();
        }

        /// <summary>
        /// Equality ignores Values itself: items over different values are equal when visibility,
        /// colour, header, texts and widths all match.
        /// </summary>
        public override bool Equals(object oOther)
        {

            return CompareTo(oOther) == 0;
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Returns 0 only when visibility, colour, header, every text entry and every width match.
        /// Any difference gives -1. A null Text on either side, or a null Width on only one side,
        /// counts as different.
        /// </summary>
        public int CompareTo(object obj)
        {
            CLegendItemInfo other = obj as CLegendItemInfo;

            if (other == null)
                return -1;

            if (Visibility != other.Visibility)
                return -1;

            if (this.Colour != other.Colour)
                return -1;

            if (this.Header != other.Header)
                return -1;

            if (this.Text == null || other.Text == null)
                return -1;

            if (this.Text.Count != other.Text.Count)
                return -1;

            for(int t = 0; t<this.Text.Count; t++)
                if (this.Text[t] != other.Text[t])
                    return -1;

            if (this.Width == null || other.Width == null)
                return this.Width == other.Width ? 0 : -1;

            if (this.Width.Count != other.Width.Count)
                return -1;

            for (int t = 0; t < this.Width.Count; t++)
                if (this.Width[t] != other.Width[t])
                    return -1;


            return 0;
        }


        public void Update(CLegendItemInfo other)
        {
            // Colour and Header raise events only if they differ; Text and Width take other's list
            // references, so both items then share the same lists.
            this.Colour = other.Colour;            
            this.Header = other.Header;
            this.Text = other.Text;
            this.Width = other.Width;
            // Reassigning Values moves the Style subscription to other's values before the derived
            // events are raised.
            this.Values = other.Values;
            ValuePropertiesChanged();
        }   
    }
}
