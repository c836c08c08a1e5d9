/*
 * Property-grid converter that offers a fixed string array as drop-down values. The exclusive flag
 * decides whether only those strings may be entered.
 */
using System.ComponentModel;

namespace ControlsBase
{
    public class StringArrayTypeConverter : StringConverter
     {
        private string[] strings = null;
        private bool exclusive = false;
        private TypeConverter.StandardValuesCollection stringsCollection = null;

        public StringArrayTypeConverter(string[] strings, bool exclusive)
        {
            this.strings = strings;
            this.exclusive = exclusive;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Built on the first request and reused for every later call.
            if (stringsCollection == null)
                stringsCollection = new TypeConverter.StandardValuesCollection(strings);

            return stringsCollection;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return exclusive;

        }
    }
}
