/*
 * Declares contracts for converting a fixed-size byte array to a string and back, with a named
 * variant.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DeviceNetObjectLibrary
{
    public interface INonameFormatter
    {
        int Size { get; }
        string ToString(byte[] data);
        byte[] Parse(string value);
    }

    public interface IValueFormatter : INonameFormatter
    {
        string Name { get; }
    }
}
