using System;
namespace SysaTix.LogWindow
{
    /// <summary>
    /// Provides a set of methods for the conversion
    /// of nullables.
    /// </summary>
    /// <typeparam name="TInput">the input type</typeparam>
    static class NullableConverter<TInput>
        where TInput : struct
    {
        /// <summary>
        /// Gets the converted nullable value as int64 value.
        /// </summary>
        /// <param name="value">The nullable value which should be converted.</param>
        /// <returns>The converted value.</returns>
        public static long? ToInt64(TInput? value)
        {
            // Null is returned as null instead of zero, so a missing value stays distinguishable
            // from a real zero.
            if (!value.HasValue)
                return null;
            // The struct is boxed and passed through IConvertible. Fractions round to even (2.5
            // gives 2), and out-of-range values throw OverflowException.
            return Convert.ToInt64(value.Value);
        }
        /// <summary>
        /// Gets the converted nullable value as double.
        /// </summary>
        /// <param name="value">The nullable value which should be converted.</param>
        /// <returns>The converted value.</returns>
        public static double? ToDouble(TInput? value)
        {
            if (!value.HasValue)
                return null;
            return Convert.ToDouble(value.Value);
        }
        /// <summary>
        /// Gets the converted nullable value as bool.
        /// </summary>
        /// <param name="value">The nullable value which should be converted.</param>
        /// <returns>The converted value.</returns>
        public static bool? ToBool(TInput? value)
        {
            if (!value.HasValue)
                return null;
            // Any nonzero number gives true.
            return Convert.ToBoolean(value.Value);
        }

        /// <summary>
        /// Gets the converted nullable value as int32.
        /// </summary>
        /// <param name="value">The nullable value which should be converted.</param>
        /// <returns>The converted value.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public static int? ToInt32(TInput? value)
        {
            if (!value.HasValue)
                return null;
            // Same rounding as ToInt64, but values outside the int32 range throw.
            return Convert.ToInt32(value.Value);
        }

        /// <summary>
        /// Converts the double to a int64 by using the bitconverter. Any conversion by cast would round the value 
        /// and lead to an unwanted value. The passed value is used as bits for the return value. So the value will
        /// be the same.
        /// </summary>
        /// <param name="value">The int64 value from which the double should be read.</param>
        /// <returns>The corresponding double value.</returns>
        public static double? BitWiseFromInt64ToDouble(long? value)
        {
            if (!value.HasValue)
                return null;
            // The bits are reinterpreted, not converted, so no rounding happens:
            // 4607182418800017408 gives 1.0. BitConverter.DoubleToInt64Bits reverses it exactly.
            return BitConverter.Int64BitsToDouble(value.Value);
        }
    }
}
