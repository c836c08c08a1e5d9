/*
 * Holds the data array of one chart axis, with one subclass per element type: int, string, double,
 * bool, TimeSpan, DateTime and nullable TimeSpan and DateTime. Each typed SetValues stores the
 * array and calls Reset, which recomputes min, max, Valid and in most classes AllValid. IsValid
 * first checks the index range, then takes the AllValid shortcut, and only then asks the subclass
 * whether one element is invalid. Each type marks invalid elements its own way: int.MinValue,
 * double.NegativeInfinity, TimeSpan.MinValue, DateTime.MinValue or null, and empty strings for the
 * string class. Clone builds a new instance bound to another axis, and Add sums another instance
 * element by element.
 */
using System;
using System.Linq;

namespace Curve
{
    /// <summary>
    /// The base keeps the axis and the Valid and AllValid flags. Subclasses supply the array, min
    /// and max and the test for an invalid element.
    /// </summary>
    public abstract class ICCAxValues
    {
        /// <summary>
        /// When true, IsValid accepts any index in range without calling IsValueInvalid. It is only
        /// assigned inside subclass Reset methods.
        /// </summary>
        protected bool AllValid;
        private CCAxis axis;

        /// <summary>
        /// Every derived SetValues throws NullReferenceException when Axis is null, so a null axis
        /// makes every derived constructor fail.
        /// </summary>
        public ICCAxValues(CCAxis a)
        {
            axis = a;
        }

        public abstract object MinValue { get; }

        public abstract object MaxValue { get; }

        /// <summary>
        /// Counts the subclass array and throws NullReferenceException when none is assigned. For
        /// CCAxValueString it counts the index array, which has one entry per string.
        /// </summary>
        public int Length
        {
            get
            {
                if (InternValues == null)
                    throw new NullReferenceException();

                return InternValues.Length;
            }
        }

        public bool Valid { get; protected set; }

        /// <summary>
        /// The setter only replaces the array and does not call Reset, so min, max and Valid keep
        /// their old values until Reset runs.
        /// </summary>
        public abstract System.Array InternValues { get; set; }

        /// <summary>
        /// Can only lower Valid, never raise it. Each Reset calls it last, so an empty array ends
        /// up invalid whatever the earlier steps set.
        /// </summary>
        protected void CheckValuesLength()
        {
            if (Length < 1)
                Valid = false;
        }

        /// <summary>
        /// Returns the element boxed through Array.GetValue. The Add overrides unbox from it, so
        /// the other instance must hold the same element type. For CCAxValueString the result is
        /// the int index, not the string.
        /// </summary>
        public object this[int n]
        {
            get
            {
                return InternValues.GetValue(n);
            }
        }

        /// <summary>
        /// Standardverhalten: Unspezifisches clone für Actions und Funcs, die für Arrays verwendet werden, da diese kein Clone haben
        /// </summary>
        /// <returns></returns>
        public virtual System.Array InternValuesClone()
        {
            return (System.Array)InternValues.Clone();
        }

        /// <summary>
        /// For example, with Length 3, index 3 gives false. With AllValid set, index 1 gives true
        /// without a look at the element. Otherwise the subclass sentinel test decides.
        /// </summary>
        public bool IsValid(int i)
        {
            if (i < 0 || i >= Length)
                return false;

            if (AllValid)
                return true;

            return !IsValueInvalid(i);
        }

        /// <summary>
        /// The base getter always returns false and its setter discards the value, so only
        /// CCAxValueInt and its string subclass keep the flag and react to it.
        /// </summary>
        internal virtual bool BarGraphMode
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gibt es Elemente im Array, die kleiner/gleich dem Default-Wert sind?
        /// Dann ist AllValid false, ansonsten true. Nur in diesem Fall braucht nicht überprüft werden,
        /// ob einzelne Elemente ungültig sind.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        protected abstract bool IsValueInvalid(int i);

        /// <summary>
        /// A plain settable property in the base. CCAxValueBool overrides the getter to return
        /// true, and CCAxValueDouble.Clone copies the value across.
        /// </summary>
        public virtual bool IsBool { get; set; }

        /// <summary>
        /// Only the CCAxValueDouble constructor sets this to true.
        /// </summary>
        public bool IsDouble { get; protected set; }

        public CCAxis Axis 
        { 
            get 
            { 
                return axis; 
            } 
        }

        /// <summary>
        /// Replaces the held axis with the result of its Clone, so this instance no longer refers
        /// to the axis it was built with.
        /// </summary>
        public void AxisClone()
        {
            axis = axis.Clone();
        }

        /// <summary>
        /// The base does nothing here, and CCAxValueBool inherits that.
        /// </summary>
        public virtual void Add(ICCAxValues other)
        {
            // pur virtual geht nicht wegen Axvalues[] im Curvedata-Constructor
        }

        /// <summary>
        /// Overrides return false for a null or empty array or a wrong first element type, and
        /// otherwise store the array and recompute. Only element 0 is type-checked before the whole
        /// array is cast.
        /// </summary>
        public abstract bool SetValues(System.Array vals);

        /// <summary>
        /// Berechne Min und Max
        /// </summary>
        public abstract void Reset();

        public abstract void Clear();

        public abstract ICCAxValues Clone(CCAxis axis);
    }

    /// <summary>
    /// Keeps the strings next to an int index array 0..n-1 held by the base, so min, max and the
    /// bar graph range are worked out over positions, not over text.
    /// </summary>
    internal class CCAxValueString : CCAxValueInt
    {
        private string[] values;

        /// <summary>
        /// Die Methode SixCurveApplicationUI.AxPainter::PaintTitles muss durch Exceptions abgesichert sein!!!!!
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public string GetValue(int i)
        {
            // Validity is judged on the position through IsValid, so an index out of range yields
            // an empty string instead of an exception.
            if (!IsValid(i))
                return string.Empty;
            else
                return values[i];
        }

        /// <summary>
        /// Copies the string array, not the index array that InternValues returns.
        /// </summary>
        public override System.Array InternValuesClone()
        {
            return (System.Array)values.Clone();
        }

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is string))
                return false;

            SetValues((string[])v);
            return true;
        }

        /// <summary>
        /// The strings are stored before the index is handed down, because SetValues(int[]) calls
        /// the virtual Reset, which returns early while values is null.
        /// </summary>
        private void SetValues(string[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            SetValues(MakeIndex(v));
            // The second Reset runs with both arrays in place, so min, max and Valid reflect the
            // final state.
            Reset();
        }

        private static int[] MakeIndex(string[] v)
        {
            var indices = new int[v.Length];

            for (int i = 0; i < v.Length; i++)
                indices[i] = i;

            return indices;
        }

        /// <summary>
        /// The base constructor calls SetValues(int[]) and so this class's Reset while values is
        /// still null. That Reset returns at once, and the body then assigns the strings and
        /// recomputes everything.
        /// </summary>
        public CCAxValueString(CCAxis a, string[] v)
            : base(a, MakeIndex(v))
        {
            SetValues(v);
        }

        public override void Reset()
        {
            Valid = false; // Es gibt keinen führenden Wert, der andeutet, dass ein Array nicht ungültig ist. 
            if (values == null)
                return;

            // Over the index array: for 3 strings, min is 0 and max is 2. In bar graph mode max
            // becomes 2 + 2 - 1 = 3.
            base.Reset();

            // Any non-empty string sets Valid to true.
            foreach (var x in values)
            {
                // min und max können beides sein, nicht sinnvoll vergleichbar
                if (!isValueInvalid(x))
                    Valid = true;
            }
            CheckValuesLength();
        }

        /// <summary>
        /// base.Clear swaps the index for [0], and one empty string is stored to match it, keeping
        /// both arrays at length 1.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            values = new string[1];
            values[0] = string.Empty;
            Reset();
        }

        /// <summary>
        /// The new instance shares this string array, while its index array is built afresh from
        /// the string count.
        /// </summary>
        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueString(ax, values);
        }

        public override void Add(ICCAxValues other)
        {
            throw new NotImplementedException("Zu einem Enum-Array kann nichts hinzugefügt werden");
        }

        private bool isValueInvalid(string v)
        {
            return string.IsNullOrEmpty(v);
        }

        /// <summary>
        /// Returns the longest string, keeping the first one on a tie. For "a", "abc" and "xy" it
        /// gives "abc". With no longer string it stays string.Empty.
        /// </summary>
        public string MaxValueString
        {
            get
            {
                var maxLength = string.Empty;

                foreach (var x in values)
                {
                    if (x.Length > maxLength.Length)
                        maxLength = x;
                }

                return maxLength;
            }
        }
    }

    internal class CCAxValueInt : ICCAxValues
    {
        private int[] values;
        private int min;
        private int max;
        /// <summary>
        /// Backing field for BarGraphMode. When set, Reset widens max by one step.
        /// </summary>
        private bool barGraphMode;

        /// <summary>
        /// Führt ggf. zum Aufruf von Reset, was die Daten neu durchsucht.
        /// </summary>
        internal override bool BarGraphMode
        {
            get
            {
                return barGraphMode;
            }
            set
            {
                // Reset only runs on a real change, so setting the same value again does not
                // rescan the data.
                if (value != BarGraphMode)
                {
                    barGraphMode = value;
                    Reset();
                }
            }
        }

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is Int32))
                return false;

            SetValues((int[])v);
            return true;
        }

        /// <summary>
        /// Protected so CCAxValueString can pass its position index through here.
        /// </summary>
        protected void SetValues(int[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        public CCAxValueInt(CCAxis a, int[] v)
            : base(a)
        {
            SetValues(v);
        }

        public override Object MaxValue
        {
            get { return max; }
        }

        public override Object MinValue
        {
            get { return min; }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (int[])value;
            }
        }

        /// <summary>
        /// Only int.MinValue counts as an invalid element.
        /// </summary>
        protected override bool IsValueInvalid(int i)
        {
            // derzeit zwar bei int von CCCurve verboten, aber als Möglichkeit nicht ausgeschlossen
            return values[i] == int.MinValue;
        }

        /// <summary>
        /// Starts from the extreme opposites, so on an empty array min stays int.MaxValue and max
        /// stays int.MinValue, with Valid false.
        /// </summary>
        public override void Reset()
        {
            min = int.MaxValue;
            max = int.MinValue;

            Valid = false;

            // SetValues rejects empty arrays, so this path is only reached through the
            // InternValues setter.
            if (values == null || values.Any() == false)
                return;  // die Default-Werte von min und max zurückgeben

            min = values.Min();
            max = values.Max();

            AllValid = values.Any(x => x == int.MinValue);

            // Widens max by the last step so the last bar has room. For 0, 10 and 20, max becomes
            // 20 + 20 - 10 = 30. A single value 5 gives max 6.
            if (BarGraphMode)
            {
                if (values.Length > 1)
                {
                    int endSpace = values.Last();
                    // Enumerable.Reverse from LINQ, so the array itself is left in its order. The
                    // element taken is the second-to-last one.
                    int startSpace = values.Reverse().Skip(1).First();
                    max = max + endSpace - startSpace;
                }
                else
                    max += 1;
            }

            Valid = true;

            CheckValuesLength();
        }

        /// <summary>
        /// Leaves one zero, so after Reset min = max = 0 and Valid is true.
        /// </summary>
        public override void Clear()
        {
            values = new int[1];
            values[0] = 0;
            Reset();
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            // The copy gets its own value array, so Add on either one leaves the other unchanged.
            return new CCAxValueInt(ax, (int[])values.Clone());
        }

        /// <summary>
        /// Adds in place over this array's length. The other instance must hold ints and be at
        /// least as long.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] += (int)other[i];
        }
    }

    /// <summary>
    /// Unlike the other typed classes, an empty array is accepted here.
    /// </summary>
    internal class CCAxValueDouble : ICCAxValues
    {
        private double[] values;
        private double min;
        private double max;

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is Double))
                return false;

            SetValues((double[])v);
            return true;
        }

        /// <summary>
        /// Only null is rejected. An empty array gives Valid false through Reset.
        /// </summary>
        private void SetValues(Double[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            // v.Length == 0 ist erlaubt und führt zu Valid = false, wird aber von BarGraph benötigt


            values = v;
            Reset();
        }

        /// <summary>
        /// For 3, negative infinity and 1, min becomes 1, max 3 and AllValid false, and Valid is
        /// true.
        /// </summary>
        public override void Reset()
        {
            min = double.MaxValue; // muss immer initialisiert werden - für SetValues zum Beispiel
            max = double.MinValue;

            Valid = false;

            bool allValid = true;

            foreach (var e in values)
            {
                // Set for every element, including the sentinel. An empty array leaves it false,
                // with min double.MaxValue and max double.MinValue.
                Valid = true; // min und max muss bei jedem Wert, incl. double.MinValue, geprüft werden

                // Negative infinity is kept out of min. It can never exceed max, so it stays out
                // of max as well.
                if (e == double.NegativeInfinity)
                {
                    allValid = false;
                }
                else if (e < min)
                {
                    min = e; // muss so gemacht werden, da ansonsten Min als NegativeInfinity zurückgegeben wird, was grafisch fatal ist.
                }
                if (e > max)
                {
                    max = e;
                }
            }

            AllValid = allValid;

            CheckValuesLength(); // letzte Reparatur der Valid-Bedingungen
        }

        protected override bool IsValueInvalid(int i)
        {
            return values[i] == double.NegativeInfinity;
        }

        /// <summary>
        /// Leaves one 0.0, so min = max = 0 and Valid and AllValid are true.
        /// </summary>
        public override void Clear()
        {
            values = new double[1];
            values[0] = 0.0;
            Reset();
        }

        public CCAxValueDouble(CCAxis a, double[] v)
            : base(a)
        {
            IsDouble = true;
            SetValues(v);
        }

        public override Object MaxValue
        {
            get
            {
                return max;
            }
        }

        public override Object MinValue
        {
            get
            {
                return min;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (double[])value;
            }
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            // IsBool is set after construction, so it has to be copied here. The value array
            // is copied too.
            return new CCAxValueDouble(ax, (double[])values.Clone()) { IsBool = this.IsBool };
        }

        /// <summary>
        /// Adds in place. The other instance's elements must unbox as double.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] += (double)other[i];
        }
    }

    /// <summary>
    /// Has no minimum scan. The range is fixed at false to true, and every element counts as valid.
    /// </summary>
    internal class CCAxValueBool : ICCAxValues
    {
        private bool[] values;

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is bool))
                return false;

            SetValues((bool[])v);

            return true;
        }

        private void SetValues(Boolean[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        /// <summary>
        /// Valid and AllValid are set unconditionally. CheckValuesLength then clears Valid only for
        /// an empty array.
        /// </summary>
        public override void Reset()
        {
            Valid = true;
            AllValid = true;
            CheckValuesLength();
        }

        protected override bool IsValueInvalid(int i)
        {
            return false;
        }

        /// <summary>
        /// Only the getter is overridden, so reads always give true whatever was assigned.
        /// </summary>
        public override bool IsBool
        {
            get
            {
                return true;
            }
        }

        public override void Clear()
        {
            values = new bool[1];
            values[0] = false;
            Reset();
        }

        public CCAxValueBool(CCAxis a, bool[] v)
            : base(a)
        {
            SetValues(v);
        }

        /// <summary>
        /// Fixed bounds, whatever the data holds.
        /// </summary>
        public override Object MaxValue
        {
            get
            {
                return (object)true;
            }
        }

        public override Object MinValue
        {
            get
            {
                return (object)false;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (bool[])value;
            }
        }

        /// <summary>
        /// The new instance shares this array rather than a copy.
        /// </summary>
        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueBool(ax, values);
        }
    }

    // Es ist schade, dass hier viel Code redundant ist, aber man kann von einer Enum-Klasse nicht mehr ableiten.

    internal class CCAxValueTimeSpan : ICCAxValues
    {
        /// <summary>
        /// TimeSpan.MinValue marks an invalid element.
        /// </summary>
        private TimeSpan[] values;
        private TimeSpan min;
        private TimeSpan max;

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is TimeSpan))
                return false;

            SetValues((TimeSpan[])v);
            return true;
        }

        public void SetValues(TimeSpan[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        /// <summary>
        /// The sentinel is left out of min and cannot raise max. With only sentinels, min stays
        /// TimeSpan.MaxValue and max TimeSpan.MinValue, yet Valid is true.
        /// </summary>
        public override void Reset()
        {
            min = TimeSpan.MaxValue;
            max = TimeSpan.MinValue;

            Valid = false;

            bool allValid = true;

            foreach (var e in values)
            {
#pragma warning disable CS0253 // Warning soll nicht ausgelöst werden
                Valid = true; // min und max muss bei jedem Wert, incl. double.MinValue, geprüft werden

                if (e == TimeSpan.MinValue)
                {
                    allValid = false;
                }
                else if (e < min)
                {
                    min = e; // muss so gemacht werden, da ansonsten Min als NegativeInfinity zurückgegeben wird, was grafisch fatal ist.
                }
                if (e > max)
                {
                    max = e;
                }
#pragma warning restore CS0253
            }

            AllValid = allValid;

            CheckValuesLength(); // letzte Reparatur der Valid-Bedingungen
        }

        protected override bool IsValueInvalid(int i)
        {
            return values[i] == TimeSpan.MinValue;
        }

        /// <summary>
        /// After this, Valid is true and AllValid false, and min and max keep their initial
        /// extremes because the only element is the sentinel.
        /// </summary>
        public override void Clear()
        {
            values = new TimeSpan[1];
            values[0] = TimeSpan.MinValue;
            Reset();
        }

        public CCAxValueTimeSpan(CCAxis a, TimeSpan[] v)
            : base(a)
        {
            SetValues(v);
        }

        public override Object MaxValue
        {
            get
            {
                return max;
            }
        }

        public override Object MinValue
        {
            get
            {
                return min;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (TimeSpan[])value;
            }
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueTimeSpan(ax, (TimeSpan[])values.Clone());
        }

        /// <summary>
        /// TimeSpan addition throws OverflowException when a sum leaves the TimeSpan range.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] += (TimeSpan)other[i];
        }
    }

    internal class CCAxValueNullableTimeSpan : ICCAxValues
    {
        /// <summary>
        /// Null marks an invalid element.
        /// </summary>
        private TimeSpan?[] values;
        private TimeSpan? min;
        private TimeSpan? max;

        public override bool SetValues(System.Array v)
        {
            // A null first element is accepted as well as a TimeSpan.
            if (v == null || v.Length == 0 || !(v.GetValue(0) is TimeSpan || v.GetValue(0) == null))
                return false;

            SetValues((TimeSpan?[])v);
            return true;
        }

        private void SetValues(TimeSpan?[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        public CCAxValueNullableTimeSpan(CCAxis a, TimeSpan?[] v)
            : base(a)
        {
            SetValues(v);
        }

        public override Object MaxValue
        {
            get
            {
                return max;
            }
        }

        public override Object MinValue
        {
            get
            {
                return min;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (TimeSpan?[])value;
            }
        }

        protected override bool IsValueInvalid(int i)
        {
            return IsValueInvalid(values[i]);
        }

        private bool IsValueInvalid(TimeSpan? value)
        {
            return value.HasValue == false;
        }

        /// <summary>
        /// Only non-null elements count toward Valid, min and max. AllValid is not assigned in this
        /// class, so IsValid always checks the element itself.
        /// </summary>
        public override void Reset()
        {
            min = TimeSpan.MaxValue;
            max = TimeSpan.MinValue;

            Valid = false;

            foreach (var e in values)
            {
                // gültige Werte
                if (!IsValueInvalid(e))
                {
                    Valid = true; // min und max muss bei jedem Wert, incl. double.MinValue, geprüft werden

                    if (e < min)
                    {
                        min = e; // muss so gemacht werden, da ansonsten Min als NegativeInfinity zurückgegeben wird, was grafisch fatal ist.
                    }
                    if (e > max)
                    {
                        max = e;
                    }
                }
            }

            CheckValuesLength(); // letzte Reparatur der Valid-Bedingungen
        }

        /// <summary>
        /// Stores TimeSpan.MinValue, not null, so after Reset the single element is valid and min =
        /// max = TimeSpan.MinValue.
        /// </summary>
        public override void Clear()
        {
            values = new TimeSpan?[1];
            values[0] = TimeSpan.MinValue;
            Reset();
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueNullableTimeSpan(ax, (TimeSpan?[])values.Clone());
        }

        /// <summary>
        /// Null takes the other value, a null in the other leaves this one as it is, and two values
        /// are summed. For example, null plus 2s gives 2s, and 1s plus null stays 1s.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
            {
                var v = (TimeSpan?)other[i];
                if (!values[i].HasValue)
                    values[i] = v;
                else if (v.HasValue)
                    values[i] += v.Value;
            }
        }
    }

    /// <summary>
    /// DateTime.MinValue marks an invalid element.
    /// </summary>
    internal class CCAxValueDateTime : ICCAxValues
    {
        private DateTime[] values;
        private DateTime min;
        private DateTime max;

        public override bool SetValues(System.Array v)
        {
            if (v == null || v.Length == 0 || !(v.GetValue(0) is DateTime))
                return false;

            SetValues((DateTime[])v);
            return true;
        }

        public void SetValues(DateTime[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        /// <summary>
        /// Scans like the TimeSpan version, then rejects data whose latest date lies before year
        /// 1000.
        /// </summary>
        public override void Reset()
        {
            min = DateTime.MaxValue;
            max = DateTime.MinValue;

            Valid = false;

            bool allValid = true;

            foreach (var e in values)
            {
#pragma warning disable CS0253 // Warning soll nicht ausgelöst werden
                Valid = true; // min und max muss bei jedem Wert, incl. double.MinValue, geprüft werden

                if (e == DateTime.MinValue)
                {
                    allValid = false;
                }
                else if (e < min)
                {
                    min = e; // muss so gemacht werden, da ansonsten Min als NegativeInfinity zurückgegeben wird, was grafisch fatal ist.
                }
                if (e > max)
                {
                    max = e;
                }
#pragma warning restore CS0253
            }

            // For a latest value of year 1, day 2, this throws and asks for a TimeSpan axis. When
            // every element is the sentinel, max stays DateTime.MinValue and nothing is thrown.
            // The throw happens inside SetValues and so inside the constructor.
            if (max.Year < 1000 && max != DateTime.MinValue)
                throw new Exception("TimeSpan-Achse verwenden!");

            AllValid = allValid;

            CheckValuesLength(); // letzte Reparatur der Valid-Bedingungen
        }

        protected override bool IsValueInvalid(int i)
        {
            return values[i] == DateTime.MinValue;
        }

        public override void Clear()
        {
            // One sentinel, so Valid is true, AllValid false, and max stays DateTime.MinValue
            // without tripping the year check.
            values = new DateTime[1];
            values[0] = DateTime.MinValue;
            Reset();
        }

        public CCAxValueDateTime(CCAxis a, DateTime[] v)
            : base(a)
        {
            SetValues(v);
        }

        public override Object MaxValue
        {
            get
            {
                return max;
            }
        }

        public override Object MinValue
        {
            get
            {
                return min;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (DateTime[])value;
            }
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueDateTime(ax, (DateTime[])values.Clone());
        }

        /// <summary>
        /// Treats the other instance's dates as tick counts and adds them. A date of
        /// DateTime.MinValue plus one hour shifts this element by one hour. AddTicks throws
        /// ArgumentOutOfRangeException past DateTime.MaxValue.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = values[i].AddTicks(((DateTime)other[i]).Ticks);
        }
    }

    internal class CCAxValueNullableDateTime : ICCAxValues
    {
        /// <summary>
        /// min and max are plain DateTime and take e.Value, so the boxed bounds are never null.
        /// </summary>
        private DateTime?[] values;
        private DateTime min;
        private DateTime max;

        public override bool SetValues(System.Array v)
        {
            // A null first element is accepted as well as a DateTime.
            if (v == null || v.Length == 0 || !(v.GetValue(0) is DateTime || v.GetValue(0) == null))
                return false;

            SetValues((DateTime?[])v);
            return true;
        }

        private void SetValues(DateTime?[] v)
        {
            if (v == null || Axis == null)
                throw new NullReferenceException();

            if (v.Length == 0)
                throw new CCInvalidArgumentException("Es sind keine Werte zugewiesen worden");

            values = v;
            Reset();
        }

        public CCAxValueNullableDateTime(CCAxis a, DateTime?[] v)
            : base(a)
        {
            SetValues(v);
        }

        public override Object MaxValue
        {
            get
            {
                return max;
            }
        }

        public override Object MinValue
        {
            get
            {
                return min;
            }
        }

        public override System.Array InternValues
        {
            get
            {
                return values;
            }
            set
            {
                values = (DateTime?[])value;
            }
        }

        protected override bool IsValueInvalid(int i)
        {
            return IsValueInvalid(values[i]);
        }

        private bool IsValueInvalid(DateTime? value)
        {
            return value.HasValue == false;
        }

        /// <summary>
        /// Null elements are skipped. AllValid is not assigned here, so IsValid checks each
        /// element.
        /// </summary>
        public override void Reset()
        {
            min = DateTime.MaxValue;
            max = DateTime.MinValue;

            Valid = false;

            foreach (var e in values)
            {
                // gültige Werte
                if (!IsValueInvalid(e))
                {
                    Valid = true; // min und max muss bei jedem Wert, incl. double.MinValue, geprüft werden

                    if (e < min)
                    {
                        min = e.Value; // muss so gemacht werden, da ansonsten Min als NegativeInfinity zurückgegeben wird, was grafisch fatal ist.
                    }
                    if (e > max)
                    {
                        max = e.Value;
                    }
                }
            }

            // Same year check as CCAxValueDateTime, applied only to the non-null values.
            if (max.Year < 1000 && max != DateTime.MinValue)
                throw new Exception("TimeSpan-Achse verwenden!");

            CheckValuesLength(); // letzte Reparatur der Valid-Bedingungen
        }

        /// <summary>
        /// Stores DateTime.MinValue, not null, so after Reset min = max = DateTime.MinValue and
        /// Valid is true.
        /// </summary>
        public override void Clear()
        {
            values = new DateTime?[1];
            values[0] = DateTime.MinValue;
            Reset();
        }

        public override ICCAxValues Clone(CCAxis ax)
        {
            return new CCAxValueNullableDateTime(ax, (DateTime?[])values.Clone());
        }

        /// <summary>
        /// Null takes the other value, and two values are summed by ticks. The DateTime constructor
        /// throws ArgumentOutOfRangeException when the sum passes DateTime.MaxValue.
        /// </summary>
        public override void Add(ICCAxValues other)
        {
            for (int i = 0; i < values.Length; i++)
            {
                var dt = (DateTime?)other[i];
                if (!values[i].HasValue)
                    values[i] = dt;
                else if (dt.HasValue)
                    values[i] = new DateTime(values[i].Value.Ticks + dt.Value.Ticks);
            }
        }
    }
}
