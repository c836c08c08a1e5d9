/*
 * Holds one axis limit of a curve, keeping both the parsed limit object and the text it came from,
 * and raises PropertyChanged so bound views refresh. Parsing, scaling and conversion to a number
 * go through the scale of the curve's axis, which is looked up on each use. The Value setter
 * stores a number and notifies Format and Scaled too, while the Format setter parses text.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Curve.Helper
{    
    public class CCLimit : INotifyPropertyChanged
    {
        object limit;
        string limitString;
        public event PropertyChangedEventHandler PropertyChanged;

        private CCValues curve;

        private CCScaleBase scale => curve.Axis.Scale;

        public bool IsNumeric
        {
            get { return !(curve.Axis.Scale is CCScaleTime); }
        }
        public bool IsTime
        {
            get
            {
                if (curve.Axis.Scale is CCScaleTime)
                {
                    // The minimum is read as ticks, and a time scale counts as IsTime only when
                    // that minimum's year is below 1000.
                    var firstYear = new DateTime((long)curve.Axis.Scale.MinValue.Value).Year;
                    return firstYear < 1000;
                }
                return false;
            }
        }
        
        public CCLimit(CCValues val)
        {
            curve = val;
        }
        public CCLimit(string value, CCValues val): this(val)
        {
            if (string.IsNullOrEmpty(value) == false)
            {
                limit = scale.Parse(value);
                limitString = value;
            }
        }

        public CCLimit(string value, CCLimit other): this(other.curve)
        {
            // A null value copies the other limit's object and text, while an empty string is
            // still handed to Parse.
            if(value == null)
            {
                limit = other.limit;
                limitString = other.limitString;
                return;
            }
            limit = scale.Parse(value);
            limitString = value;
        }
        public double? Scaled => scale.DoScale(limit);

        public double? Value
        {
            get{ return scale.GetInternal(limit);}
            // Stores the number, refreshes limitString and notifies listeners of the new value.
            set
            {
                // The number itself is stored as the limit, so GetInternal and DoScale later
                // receive a double rather than a parsed object.
                limit = value;
                limitString = value?.ToString();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Format));
                RaisePropertyChanged(nameof(Scaled));
            }
        }
        public string Format
        {
            get
            {
                if (limit == null)
                {
                    return string.Empty;
                }
                return limitString;
            }
            set
            {
                var result = string.IsNullOrEmpty(value)
                    ? null
                    : scale.Parse(value);
                // This compares object references, so clearing an already empty limit (null to
                // null) raises nothing.
                if (result != limit)
                {
                    limit = result;
                    limitString = value;
                    RaisePropertyChanged();
                }
            }
        }
        void RaisePropertyChanged([CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        internal void Update(CCLimit other)
        {
            // Going through the Format setter reparses the other limit's text with this curve's
            // scale and notifies only on change.
            Format = other.Format;
        }
    }
}
