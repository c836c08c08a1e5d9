/*
 * Chooses how time values on a chart axis are labelled and how its tick steps are sized. SetFormat
 * reads the scale's largest value and range and stores a format string, a fraction-digit setting
 * and the smallest and largest units the labels may show. Format, FormatDateTime and Unit then
 * read that stored state, so SetFormat has to run before them. Once the span passes ten seconds,
 * GetOrder and GetNextOrder snap tick steps to a fixed table of time spans instead of the base
 * rule. Turning a time into text with a pattern is left to the overridable FormatDateTime and
 * ToString.
 */
using System;

namespace Curve {

    /// <summary>
    /// Skalierung von Zeiten
    /// </summary>
    public abstract class CCScaleTime : CCScaleBase
    {
        protected string formatStr;
        /// <summary>
        /// Fraction digit count given as string length: three, two or one characters append
        /// milliseconds, hundredths or tenths to each label, and an empty string appends none.
        /// </summary>
        string hasMilliSecs;
        protected bool hasDays;

        /// <summary>
        /// Anzeigebereich für gültige Werte
        /// </summary>
        protected double nDisplayRange;

        /// <summary>
        /// Kleinste Zeit, um eine Achse mit nValues als Integerwerten anzuzeigen
        /// </summary>
        protected double nMinimumRange;

        /// <summary>
        /// Begrenzung der Skalen-Beschriftung
        /// </summary>
        double nRulerRange;

        /// <summary>
        /// Date or Time kind, fixed at construction. Time shows whole days as a number and escapes
        /// format separators, while Date uses a day.month.year pattern for large values.
        /// </summary>
        readonly Type dt;

        /// <summary>
        /// Bekannter Bereich zur Ausgabe der Zeitwerte
        /// </summary>
        double[] ranges = new double[]{
					100000000,
					150000000,
					300000000,
					600000000,
					6000000000,
					9000000000,
					18000000000,
					36000000000,
					108000000000,
					216000000000,
					432000000000,
					864000000000,
					8640000000000,
					25920000000000,
					86400000000000
				};

        protected enum Type
        {
            Date,
            Time
        }

        #region Konstanten

        /// <summary>
        /// Times count in ten-thousandths of a millisecond: Second is 10,000,000, Minute
        /// 600,000,000, Hour 36,000,000,000 and Day 864,000,000,000. C# lets these constants refer
        /// to ones declared after them.
        /// </summary>
        protected const double Hour = 60 * Minute,
            Day = Hour * 24,
            Minute = 60 * Second,
            Second = 1000 * milliSecs;

        /// <summary>
        /// hndSecs and tnthSecs equal 10 ms and 100 ms in these units and split the sub-second
        /// cases of SetFormat.
        /// </summary>
        const double milliSecs = 10000, hndSecs = 100000, tnthSecs = 1000000;

        #endregion

        protected CCScaleTime(string name, Type t) : base(name)
        {
            dt = t;
        }

        /// <summary>
        /// Picks the layout from BigValue and Range. Example: BigValue 500,000,000 (50 s) with
        /// Range 1,200,000,000 (2 min) lands in the below-a-minute branch with a range over a
        /// minute. That gives "mm:ss", seconds as the smallest unit and Hour as the threshold, and
        /// for the Time kind the format becomes mm\:ss.
        /// </summary>
        protected override void SetFormat()
        {
            hasMilliSecs = string.Empty;
            hasDays = false;
            double dMaxValueTime = this.BigValue;
            double? diffValue = this.Range;
            formatStr = @"ss";

            nMinimumRange = Second;
            nDisplayRange = Second;

            // Without a scaled maximum, the seconds defaults set above stay in place.
            if (MaxValueScaled == null)
                return;

            // Sub-second maxima only add fraction digits. Below 10 ms with a span under one
            // second, the whole-second part is dropped as well.
            if (dMaxValueTime < hndSecs)
            {
                hasMilliSecs = "DDD";
                if (diffValue < Second) { formatStr = string.Empty; nMinimumRange = milliSecs; }
            }
            else if (dMaxValueTime < tnthSecs)
                hasMilliSecs = "DD";
            else if (dMaxValueTime < Second)
                hasMilliSecs = "D";
            else if (dMaxValueTime < Minute)
            {
                if (diffValue > Minute)
                {
                    formatStr = @"mm:ss"; nMinimumRange = Second; nDisplayRange = Hour;
                }
                else
                {
                    formatStr = @"Fs"; nMinimumRange = Second; nDisplayRange = Minute;
                }
            }
            else if (dMaxValueTime < Hour)
            {
                if (diffValue > Hour)
                {
                    if ((dMaxValueTime % Minute) != 0) { formatStr = @"HH:mm:ss"; nMinimumRange = Second; }
                    else { formatStr = @"HH:mm"; nMinimumRange = Minute; }
                    nDisplayRange = Hour;
                }
                else
                {
                    if ((dMaxValueTime % Minute) != 0) { formatStr = @"mm:ss"; nMinimumRange = Second; }
                    else { formatStr = @"mm"; nMinimumRange = Minute; }
                    nDisplayRange = Minute;
                }
            }
            else if (dMaxValueTime < Day)
            {
                if (diffValue > Day)
                {
                    if (dt == Type.Time)
                    {
                        hasDays = true;
                        formatStr = ".HH"; nMinimumRange = Hour; nDisplayRange = Day;
                    }
                    else
                    {
                        formatStr = @"dd, HH"; nMinimumRange = Hour; nDisplayRange = Hour * 24 * 30;
                    }
                }
                else if ((diffValue / Minute) % 60 != 0)
                { formatStr = @"HH:mm"; nMinimumRange = Minute; nDisplayRange = Hour; }
                else
                { formatStr = @"HH"; nMinimumRange = Hour; nDisplayRange = Hour; }
            }
            else
            {
                if (dt == Type.Date) { formatStr = @"dd.MM.yyyy"; nMinimumRange = double.MaxValue; }
                else { formatStr = string.Empty; hasDays = true; nMinimumRange = Day; }
                nDisplayRange = double.MaxValue;
            }

            // The thresholds chosen above matter only here. No MaxRange, or for the Time kind a
            // MaxRange within the threshold, leaves no display range, and RangeStart and RangeEnd
            // then return empty strings. Otherwise MaxRange itself becomes the display range.
            if ((dt == Type.Time && MaxRange <= nDisplayRange) || MaxRange == null) nDisplayRange = double.MaxValue;
            else nDisplayRange = MaxRange.Value;

            nRulerRange = (dMaxValueTime > Second) ? dMaxValueTime / 1000 : milliSecs;

            if (dt == Type.Time)
                formatStr = formatStr.Replace(".", "\\.").Replace(":", "\\:").Replace(" ", "\\ ").Replace("H", "h");
        }

        protected override string Format(double? time, bool round)
        {
            // An external formatter that handles the value takes precedence over the stored
            // format.
            if (FormatExtern(time, out string ret))
                return ret;

            return FormatDateTime(time.Value, formatStr, true);
        }

        /// <summary>
        /// Overrides render the value with formatStr and report the millisecond part through ms,
        /// which the three-argument overload turns into fraction digits.
        /// </summary>
        protected virtual string FormatDateTime(double time, string formatStr, bool bInline, ref double ms)
        {
            ms = 0;
            return null;
        }

        /// <summary>
        /// An empty format gives an empty label unless milliseconds or days are to be shown, as in
        /// the millisecond and multi-day cases of SetFormat.
        /// </summary>
        protected string FormatDateTime(double time, string formatStr, bool bInline)
        {
            if (string.IsNullOrEmpty(formatStr) && hasMilliSecs.Length == 0 && !hasDays)
                return string.Empty;

            double ms = 0;
            string str;
            if (string.IsNullOrEmpty(formatStr))
            {
                // Only the day count and the milliseconds are shown.
                str = hasDays ? ((int)(time / Day)).ToString() : string.Empty;
                // Milliseconds within the second: time 1,234,567,890 is 123456 whole milliseconds,
                // which leaves 456.
                ms = (long)(time / milliSecs) % 1000;
            }
            else
                str = FormatDateTime(time, formatStr, bInline, ref ms);

            // ms lies from 0 to 999. Two digits keep hundredths (456 gives "45") and one digit
            // keeps tenths (456 gives "4").
            if (hasMilliSecs.Length >= 3)
                str += "." + ((int)ms).ToString("000");
            else if (hasMilliSecs.Length >= 2)
                str += "." + ((int)(ms / 10)).ToString("00");
            else if (hasMilliSecs.Length >= 1)
                str += "." + ((int)(ms / 100)).ToString("0");

            // Strips leading zeros but keeps one zero when the text is all zeros or the next
            // character is ':'. So "00:05" becomes "0:05" and "000" becomes "0".
            int i;
            for (i = 0; i < str.Length; i++)
            {
                if (str[i] != '0') break;
            }
            if (i >= str.Length || str[i] == ':') i--;
            str = str.Substring(i);

            return str;
        }

        /// <summary>
        /// Above 10 seconds the step is the largest table entry not above the range. For example,
        /// 20,000,000,000 (about 33 min) lies below 36,000,000,000, so 18,000,000,000 (30 min) is
        /// returned. Beyond 100 days, the base order of the range counted in 100-day units is
        /// scaled back up.
        /// </summary>
        protected override double GetOrder(double? range)
        {
            if (range <= ranges[0])
                return base.GetOrder(range);

            for (int i = 1; i < ranges.Length; i++)
            {
                if (range < ranges[i])
                {
                    base.GetOrder(1);
                    return ranges[i - 1];
                }
            }
            range /= ranges[ranges.Length - 1];
            return base.GetOrder(range) * ranges[ranges.Length - 1];
        }

        /// <summary>
        /// Returns a multiplier toward the next step rather than a step. For 300,000,000 (30 s) the
        /// entry below is 150,000,000, so 2 is returned. Inputs more than four times the entry
        /// below, or above the second-to-last entry, fall back to the base rule.
        /// </summary>
        protected override double GetNextOrder(double order)
        {
            if (order <= ranges[0])
                return base.GetNextOrder(order);

            for (int i = 1; i < ranges.Length - 1; i++)
            {
                if (order <= ranges[i])
                {
                    double o = ranges[i - 1];

                    if (order > o * 4)
                        return base.GetNextOrder(order);

                    GetOrder(1);

                    double tmp = order / o;
                    if (tmp > 1) return tmp;
                    else return 2;
                }
            }
            return base.GetNextOrder(order);
        }

        /// <summary>
        /// Lists each unit from days down to milliseconds that lies between nMinimumRange and
        /// nDisplayRange, then drops a trailing colon. For example, a minimum of Minute with no
        /// display limit yields "d h:min".
        /// </summary>
        public string Unit
        {
            get
            {
                string str = string.Empty;
                if (nMinimumRange <= Day && Day <= nDisplayRange)
                    str += "d ";
                if (nMinimumRange <= Hour && Hour <= nDisplayRange)
                    str += "h:";
                if (nMinimumRange <= Minute && Minute <= nDisplayRange)
                    str += "min:";
                if (nMinimumRange <= Second && Second <= nDisplayRange)
                    str += "s:";
                if (nMinimumRange <= milliSecs && milliSecs <= nDisplayRange)
                    str += "ms";

                if (str != string.Empty && str[str.Length - 1] == ':')
                    str = str.Substring(0, str.Length - 1);

                return str;
            }
        }

        bool DisplayRange
        {
            get { return nDisplayRange < double.MaxValue; }
        }

        /// <summary>
        /// Both range labels are empty unless SetFormat left a finite display range.
        /// </summary>
        public string RangeStart
        {
            get
            {
                if (!DisplayRange) return string.Empty;
                double v = MinValueScaled.Value / BigValue * BigValue;
                return ToString(v);
            }
        }

        public string RangeEnd
        {
            get
            {
                if (!DisplayRange) return string.Empty;
                double v = MinValueScaled.Value + Length * BigValue / ScaleBig;
                return ToString(v);
            }
        }

        protected virtual string ToString(double value)
        {
            return null;
        }
    }
}
