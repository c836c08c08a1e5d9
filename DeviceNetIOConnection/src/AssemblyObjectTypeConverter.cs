/*
 * Offers a two-entry drop-down of localized "default" and "custom" labels for a string property.
 * Typing other text stays allowed, because the list is not exclusive.
 */
using System.ComponentModel;
using System.Resources;
using System.Text;

using DeviceNetProtocol.Communication;
using DeviceNetProtocol;
using Can;
using CanComm;

namespace DeviceNetIOConnection
{
    public class AssemblyObjectTypeConverter : StringConverter
    {
        /// <summary>
        /// Built on the first request and reused, so each converter instance reads the resources
        /// only once.
        /// </summary>
        private StandardValuesCollection values = null;

        public AssemblyObjectTypeConverter()
        {
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (values == null)
                values = new StandardValuesCollection(new string[] { RM.GetString("default"), RM.GetString("custom") });

            return values;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False lets the user type any value that is not in the list.
            return false;
        }
    }
}
