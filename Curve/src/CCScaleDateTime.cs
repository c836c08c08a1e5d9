/*
 * Scale for a time axis whose values are DateTime, held internally as tick counts in a nullable
 * double. The overrides type-check incoming value collections and convert to and from the internal
 * form, with DateTime.MinValue read as missing. They also clamp values to the DateTime tick range
 * and turn ticks into label text. Parse turns user text back into a DateTime.
 */
using System;

namespace Curve
{
    public class CCScaleDateTime : CCScaleTime
    {
        public CCScaleDateTime(string name)
            : base(name, CCScaleTime.Type.Date)
        {
        }

        /// <summary>
        /// DateTime.MinValue counts as a missing value and becomes null before conversion. A boxed
        /// value of any other type makes the nullable cast throw InvalidCastException.
        /// </summary>
        protected override double? ValTypeToIntern(object value)
        {
            DateTime? dt = (DateTime?)value;
            if (dt == DateTime.MinValue)
            {
                dt = null;
            }
            return Convert.ToIntern(dt);
        }

        protected override object ValTypeToExtern(double? value)
        {
            return Convert.ToDateTime(value);
        }

        protected override void CheckValueType(ICCAxValues values)
        {
            if (!(values is CCAxValueDateTime || values is CCAxValueNullableDateTime))
            {
                throw new CCInvalidTypeException("Falscher Datentyp der Werte für Zeit-Achse");
            }
        }

        /// <summary>
        /// Returns the longer of the formatted minimum scaled value and the literal pattern text,
        /// so the result is never shorter than ten characters.
        /// </summary>
        internal override string MaxRangeString
        {
            get
            {
                string formattedText = Format(MinValueScaled, false);
                string dateTimeMax = "dd.MM.yyyy";
                if (formattedText.Length > dateTimeMax.Length)
                {
                    return formattedText;
                }
                return dateTimeMax;
            }
        }

        protected override string Format(double? time, bool round)
        {
            string formattedText;
            if (FormatExtern(time, out formattedText))
            {
                return formattedText;
            }
            return FormatDateTime(time.Value, formatStr, true);
        }

        protected override string FormatStandard(double time, bool round)
        {
            // Negative tick counts are mirrored so the DateTime constructor accepts them. For
            // example, -36000000000 ticks lands in year 1, passes the year-1000 test and is shown
            // as the TimeSpan "-01:00:00".
            bool neg = time < 0;
            if (neg) time *= -1;
            DateTime t = new DateTime((long)time);
            if (t.Year < 1000)
            {
                return new TimeSpan((long)time * (neg ? -1 : 1)).ToString();
            }
            return t.ToString();
        }

        protected override string FormatDateTime(double time, string formatStr, bool bInline, ref double ms)
        {
            // The double is clamped to the DateTime limits first, because new DateTime(long)
            // throws outside that range. ms receives the millisecond part of the clamped value.
            DateTime dt = time > DateTime.MaxValue.Ticks ? DateTime.MaxValue : (time < DateTime.MinValue.Ticks ? DateTime.MinValue : new DateTime((long)time));
            ms = dt.Millisecond;
            return dt.ToString(formatStr);
        }

        private string FormatScaleRange => @"dd.MM.yyyy" + "\n" + @"HH:mm:ss";

        protected override string ToString(double value)
        {
            if (value < (long)TimeSpan.MinValue.Ticks || value > (long)TimeSpan.MaxValue.Ticks) return string.Empty;
            return this.FormatDateTime(value, this.FormatScaleRange, false);
        }
        
        protected override double? CheckValueRange(double? value)
        {
            // The base result is held at least one tick below DateTime.MaxValue and no lower than
            // DateTime.MinValue, and null from the base passes through.
            value = base.CheckValueRange(value);
            if (!value.HasValue) return null;

            if (value >= DateTime.MaxValue.Ticks - 1)  // Denn die Skalierung geht sonst bis max und dann kommt hinter dt.Max.Ticks eine Exception
            {
                return DateTime.MaxValue.Ticks - 1;
            }
            if (value <= DateTime.MinValue.Ticks)
            {
                return DateTime.MinValue.Ticks;
            }
            return value;
        }

        internal override object Parse(string text)
        {
            try
            {
                // Empty text, text that DateTime.TryParse rejects under the current culture, and
                // any exception all yield null.
                if (string.IsNullOrEmpty(text)) return null;
                DateTime t;
                if (DateTime.TryParse(text, out t))
                {
                    return t;
                }
            }
            catch
            {
            }
            return null;
        }

        internal override int Mode => 1;
    }
}
