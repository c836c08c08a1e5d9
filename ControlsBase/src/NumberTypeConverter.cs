using System.ComponentModel;

namespace ControlsBase
{
    //
    // Custom TypeConverter offering the values 0 .. maxValue-1
    //
    public class NumberTypeConverter : StringConverter
    {
        /// <summary>
        /// Fixed at construction; the list offered always starts at 0.
        /// </summary>
        private int maxValue;

        /// <summary>
        /// maxVal is the count of offered values, so the highest one is maxVal-1; with 8 the list
        /// is "0" to "7".
        /// </summary>
        public NumberTypeConverter(int maxVal)
        {
            this.maxValue = maxVal;
        }

        // Override StandardValuesSupported to return true. This indicates
        // to the PropertyGrid that the current data type supports a 
        // standard set of values that can be picked from a list. 
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Create a list of objects. These objects represent valid 
            // values for the property.

            string[] stringList = new string[maxValue];
            // The list is rebuilt on every call, so maxValue may change between calls; zero gives
            // an empty list, and a negative value throws on the array allocation.
            for (int i = 0; i < maxValue; i++)
                stringList[i] = i.ToString();
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(stringList);
        }

        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {

            // Allow arbitrary value entry
            return false;

        }
    }
}
