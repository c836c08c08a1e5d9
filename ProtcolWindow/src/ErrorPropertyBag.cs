/*
 * Exposes a set of protocol errors as read-only string properties for a property grid, added
 * either to a wrapped CanPropertyBag or to this bag itself. The constructor builds one
 * PropertySpec per error, named after its level and described by the error's description. A
 * GetValue handler then supplies the error's name as the value. Every type-descriptor query is
 * forwarded to the wrapped bag when there is one, so the grid sees that bag's properties with the
 * error entries appended.
 */
using System;
using System.Text;
using CommBase.Protocol;
using System.ComponentModel;
using ControlsBase;

namespace ProtcolWindow
{
    class ErrorPropertyBag : CanPropertyBag
    {
        /// <summary>
        /// The bag that receives the error properties; when null, this instance holds them itself.
        /// </summary>
        private CanPropertyBag propertyBag;
        private PropertySpec[] errorSpecs;
        IError[] errors;

        /// <summary>
        /// Non-null only when a wrapped bag was given and it implements ICustomTypeDescriptor; each
        /// override below uses it to choose between that bag and the base implementation.
        /// </summary>
        private ICustomTypeDescriptor Ctd { get { return propertyBag != null ? propertyBag as ICustomTypeDescriptor : null; } }

        public ErrorPropertyBag(CanPropertyBag propertyBag, IError[] errors)
        {
            this.propertyBag = propertyBag;
            this.errors = errors;

            // With null errors no specs are built and no handler is attached, so the bag only
            // forwards descriptor calls.
            if (this.errors != null)
            {
                CreateErrorPropSpecs();

                // The handler goes on whichever bag owns the specs, because that bag raises
                // GetValue when its properties are read.
                if (propertyBag != null)
                    propertyBag.GetValue += new PropertySpecEventHandler(propertyBag_GetValue);
                else
                    GetValue += new PropertySpecEventHandler(propertyBag_GetValue);
            }
         }

        private void CreateErrorPropSpecs()
        {
            // errorSpecs[i] is built from errors[i]; the value handler relies on this parallel
            // order to map a spec back to its error.
            errorSpecs = new PropertySpec[errors.Length];

            int i = 0;
            foreach (IError error in errors)
            {
                 string name;
                switch (error.Level)
                {
                    case ErrorLevel.Error:
                        name = RM.GetString("protocol.errorlevel.error");
                        break;
                    case ErrorLevel.Warning:
                        name = RM.GetString("protocol.errorlevel.warning");
                        break;
                    case ErrorLevel.Unsafe:
                        name = RM.GetString("protocol.errorlevel.unsafe");
                        break;
                    case ErrorLevel.Unknown:
                        name = RM.GetString("protocol.errorlevel.unknown");
                        break;
                    case ErrorLevel.Description:
                        name = RM.GetString("protocol.errorlevel.description");
                        break;
                    default:
                        name = string.Empty;
                        break;
                }

                // Errors of the same level share a display name and differ only by their
                // description.
                PropertySpec ps = new PropertySpec(name, typeof(string), RM.GetString("protocol.errors.category"), error.Description);
                ps.ReadOnly = true;

                if (propertyBag == null)
                    Properties.Add(ps);
                else
                    propertyBag.Properties.Add(ps);

                errorSpecs[i++] = ps;

            }

       }

        void propertyBag_GetValue(object sender, PropertySpecEventArgs e)
        {
            // With three errors, a request for the third spec gives iPos 2, so the value shown is
            // errors[2].Name.
            int iPos = Array.IndexOf(errorSpecs, e.Property);

            // Properties that are not error specs, such as the wrapped bag's own, leave e.Value
            // untouched.
            if (iPos == -1)
                return;

            e.Value = errors[iPos].Name;
        }

        /// <summary>
        /// This and the following overrides keep the grid's view on the bag where the specs were
        /// added.
        /// </summary>
        public override TypeConverter GetConverter()
        {
            return Ctd != null ? Ctd.GetConverter() : base.GetConverter();
        }

        public override EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return Ctd != null ? Ctd.GetEvents(attributes) : base.GetEvents(attributes);
        }

        public override EventDescriptorCollection GetEvents()
        {
            return Ctd != null ? Ctd.GetEvents() : base.GetEvents();
        }

        public override string GetComponentName()
        {
            return Ctd != null ? Ctd.GetComponentName() : base.GetComponentName(); 
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
           return Ctd != null ? Ctd.GetPropertyOwner(pd) : base.GetPropertyOwner(pd);
        }

        public override AttributeCollection GetAttributes()
        {
           return Ctd != null ? Ctd.GetAttributes() : base.GetAttributes(); 
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
          return Ctd != null ? Ctd.GetProperties(attributes) : base.GetProperties(attributes);  
        }

        public override PropertyDescriptorCollection GetProperties()
        {
           return Ctd != null ? Ctd.GetProperties() : base.GetProperties();
        }

        public override object GetEditor(Type editorBaseType)
        {
            return Ctd != null ? Ctd.GetEditor(editorBaseType) : base.GetEditor(editorBaseType);
        }

        public override PropertyDescriptor GetDefaultProperty()
        {
           return Ctd != null ? Ctd.GetDefaultProperty() : base.GetDefaultProperty();
        }

        public override EventDescriptor GetDefaultEvent()
        {
            return Ctd != null ? Ctd.GetDefaultEvent() : base.GetDefaultEvent();
        }

        public override string GetClassName()
        {
            return Ctd != null ? Ctd.GetClassName() : base.GetClassName();
        }

    }
}
