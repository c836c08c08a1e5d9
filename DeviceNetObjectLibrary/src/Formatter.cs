using System;
using System.Globalization;
using System.Text;

namespace DeviceNetObjectLibrary
{
    /// <summary>
    /// Helpers shared by the value formatters.
    /// </summary>
    public class FormatterUtil
    {
        private FormatterUtil()
        {
        }

        /// <summary>
        /// Copies data into a new buffer of exactly size bytes: a shorter input is padded with
        /// zeros, a longer one is cut.
        /// </summary>
        public static byte[] CopyTo(byte[] data, int size)
        {
            byte[] ret = new byte[size];
            Array.Copy(data, ret, Math.Min(data.Length, size));
            return ret;
        }
    }

    /// <summary>
    /// Signed little-endian integer of a given number of bytes (1..8).
    /// </summary>
    public abstract class AnyIntFormatter : INonameFormatter
    {
        private readonly byte bytes;

        protected AnyIntFormatter(byte bytes)
        {
            this.bytes = bytes;
        }

        public int Size
        {
            get { return bytes; }
        }

        public virtual string ToString(byte[] data)
        {
            byte[] values = FormatterUtil.CopyTo(data, Size);
            long value = 0;
            for (int i = Size - 1; i >= 0; i--)
                value = (value << 8) | values[i];
            // sign extension from the highest bit of the last byte
            int shift = 64 - 8 * Size;
            value = (value << shift) >> shift;
            return value.ToString(CultureInfo.CurrentCulture);
        }

        public virtual byte[] Parse(string value)
        {
            long v = long.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture);
            if (Size < 8)
            {
                long max = (1L << (8 * Size - 1)) - 1;
                if (v > max || v < -max - 1)
                    throw new OverflowException();
            }
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
                ret[i] = (byte)(v >> (8 * i));
            return ret;
        }
    }

    /// <summary>
    /// Unsigned little-endian integer of a given number of bytes (1..8).
    /// </summary>
    public abstract class AnyUIntFormatter : INonameFormatter
    {
        private readonly byte bytes;

        protected AnyUIntFormatter(byte bytes)
        {
            this.bytes = bytes;
        }

        public int Size
        {
            get { return bytes; }
        }

        public virtual string ToString(byte[] data)
        {
            byte[] values = FormatterUtil.CopyTo(data, Size);
            ulong value = 0;
            for (int i = Size - 1; i >= 0; i--)
                value = (value << 8) | values[i];
            return value.ToString(CultureInfo.CurrentCulture);
        }

        public virtual byte[] Parse(string value)
        {
            ulong v = ulong.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture);
            if (Size < 8 && v >> (8 * Size) != 0)
                throw new OverflowException();
            byte[] ret = new byte[Size];
            for (int i = 0; i < Size; i++)
                ret[i] = (byte)(v >> (8 * i));
            return ret;
        }
    }

    /// <summary>
    /// IEEE 754 single precision value, 4 bytes little-endian.
    /// </summary>
    public abstract class ARealFormatter : INonameFormatter
    {
        public int Size
        {
            get { return 4; }
        }

        public virtual string ToString(byte[] data)
        {
            byte[] values = FormatterUtil.CopyTo(data, Size);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(values);
            return BitConverter.ToSingle(values, 0).ToString(CultureInfo.CurrentCulture);
        }

        public virtual byte[] Parse(string value)
        {
            byte[] ret = BitConverter.GetBytes(float.Parse(value.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture));
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(ret);
            return ret;
        }
    }

    /// <summary>
    /// Boolean of one byte: 0 is false, anything else true.
    /// </summary>
    public abstract class ABoolFormatter : INonameFormatter
    {
        public int Size
        {
            get { return 1; }
        }

        public virtual string ToString(byte[] data)
        {
            return (FormatterUtil.CopyTo(data, Size)[0] != 0).ToString();
        }

        public virtual byte[] Parse(string value)
        {
            return new byte[] { (byte)(bool.Parse(value.Trim()) ? 1 : 0) };
        }
    }

    /// <summary>
    /// Visible string of any length (Size -1: no fixed length).
    /// </summary>
    public abstract class AStringFormatter : INonameFormatter
    {
        public int Size
        {
            get { return -1; }
        }

        public virtual string ToString(byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        public virtual byte[] Parse(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }
    }
}
