/*
 * Scale for a duration axis whose values are TimeSpan, kept internally as tick counts in a
 * nullable double. Values are type-checked and converted with TimeSpan.MinValue read as missing.
 * They are then clamped to the TimeSpan tick range and formatted back. Axis labels use a custom
 * TimeSpan pattern that GetFormatString builds from nMinimumRange up to nDisplayRange, with a day
 * count prefixed when hasDays is set.
 */
using System;

namespace Curve
{
    public class CCScaleTimeSpan : CCScaleTime
    {
        public CCScaleTimeSpan(string name)
            : base(name, CCScaleTime.Type.Time)
        {
        }

        protected override double? ValTypeToIntern(object value)
        {
            TimeSpan? ts = (TimeSpan?)value;
            if (ts == TimeSpan.MinValue)
            {
                ts = null;
            }
            return Convert.ToIntern(ts);
        }

        protected override object ValTypeToExtern(double? value)
        {
            return Convert.ToTimeSpan(value);
        }

        protected override void CheckValueType(ICCAxValues values)
        {
            if (!(values is CCAxValueTimeSpan || values is CCAxValueNullableTimeSpan))
            {
                throw new CCInvalidTypeException("Falscher Datentyp der Werte für Dauer-Achse");
            }
        }

        /// <summary>
        /// Returns the longer of the formatted minimum scaled value and the eight-character pattern
        /// text.
        /// </summary>
        internal override string MaxRangeString
        {
            get
            {
                string formattedText = Format(MinValueScaled, false);
                string dateTimeMax = "hh:mm:ss";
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
            return new TimeSpan((long)time).ToString();
        }

        protected override string FormatDateTime(double time, string formatStr, bool bInline, ref double ms)
        {
            // Clamping to the TimeSpan limits comes before construction. When hasDays is set, the
            // integer quotient of time by Day is prepended, joined by a space inline or by a line
            // break otherwise.
            TimeSpan dt = time > TimeSpan.MaxValue.Ticks ? TimeSpan.MaxValue : (time < TimeSpan.MinValue.Ticks ? TimeSpan.MinValue : new TimeSpan((long)time));
            string text = dt.ToString(formatStr);
            if (hasDays)
            {
                text = ((int)(time / Day)).ToString() + (bInline ? " " : "\n") + text;
            }
            ms = dt.Milliseconds;
            return text;
        }

        private string FormatScaleRange => GetFormatString(nMinimumRange);

        /// <summary>
        /// Moves step upward from value and prepends one field per unit while step stays below
        /// nDisplayRange. It then drops the leading separator, escapes separators as TimeSpan
        /// custom formats require, and turns H into h. Example: value equal to Second with
        /// nDisplayRange above Hour and at most Day adds ":ss", ":mm" and " HH", stops once step
        /// reaches Day, and returns hh\:mm\:ss.
        /// </summary>
        private string GetFormatString(double value)
        {
            string sformat = string.Empty;
            double step = value;
            while (step < nDisplayRange)
            {
                // A step below Second adds no field and only raises step to Second.
                if (step < Second)
                {
                    sformat = "";
                    step = Second;
                    continue;
                }
                if (step <= Second)
                {
                    sformat = ":ss" + sformat;
                    step = Minute;
                    continue;
                }
                if (step <= Minute)
                {
                    sformat = ":mm" + sformat;
                    step = Hour;
                    continue;
                }
                if (step <= Hour)
                {
                    sformat = " HH" + sformat;
                    step = Day;
                    continue;
                }
                // Reaching Day ends the walk after adding dd, and a step above Day stops it
                // without adding anything.
                if (step <= Day)
                {
                    sformat = " dd" + sformat;
                    break;
                }
                break;
            }
            if (sformat.Length > 0)
            {
                if (sformat[0] == ':' || sformat[0] == ' ')
                    sformat = sformat.Substring(1);
            }
            return sformat.Replace(@".", @"\.")
                            .Replace(@":", @"\:")
                            .Replace(@" ", @"\ ")
                            .Replace(@"H", @"h");
        }

        protected override string ToString(double value)
        {
            // Values outside the TimeSpan tick range give an empty label rather than a clamped
            // one.
            if (value < TimeSpan.MinValue.Ticks || value > TimeSpan.MaxValue.Ticks) return string.Empty;
            return this.FormatDateTime(value, this.FormatScaleRange, false);
        }

        protected override double? CheckValueRange(double? value)
        {
            // Like the date scale, the value stays at least one tick below TimeSpan.MaxValue and
            // no lower than TimeSpan.MinValue, with null passing through.
            value = base.CheckValueRange(value);
            if (!value.HasValue) return null;

            if (value >= TimeSpan.MaxValue.Ticks - 1)
            {
                return TimeSpan.MaxValue.Ticks - 1;
            }
            if (value <= TimeSpan.MinValue.Ticks)
            {
                return TimeSpan.MinValue.Ticks;
            }
            return value;
        }

        internal override object Parse(string text)
        {
            try
            {
                // TimeSpan.TryParse runs first. Text it rejects but DateTime.TryParse accepts
                // contributes only its time of day, so a date with 13:45 yields 13:45:00. Empty
                // text, unparsable text or an exception gives null.
                if (string.IsNullOrEmpty(text)) return null;
                TimeSpan t;
                if (TimeSpan.TryParse(text, out t))
                {
                    return t;
                }
                DateTime dt;
                if (DateTime.TryParse(text, out dt))
                {
                    return dt.TimeOfDay;
                }
            }
            catch
            {
            }
            return null;
        }

        internal override int Mode => 2;
    }
}
