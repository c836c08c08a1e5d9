namespace Eds.DeviceNet
{
    /// <summary>
    /// Used to hold / pass data about a size adder, which is a special feature
    /// of some of the structures.
    /// </summary>
    /// <see cref="Assembly.GenericAssemblyNode"/>
    public class SizeAdder
    {
        public string Minimum;
        public string Maximum;
        public string Default;

        /// <summary>
        /// Stores the three strings as given, with no parsing, range check or null check.
        /// </summary>
        public SizeAdder(string minimum, string maximum, string defaultValue)
        {
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.Default = defaultValue;
        }
    }
}
