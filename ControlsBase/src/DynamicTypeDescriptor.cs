/*
 * Lets an object show a property set chosen at run time in a property grid. A subclass overrides
 * GetDesc to supply descriptors, and GetProperties wraps each one in a DynamicPropertyDescriptor.
 * That wrapper forwards value access and type queries to the descriptor it wraps. The other
 * ICustomTypeDescriptor queries go to TypeDescriptor with noCustomTypeDesc set to true, so they
 * read the class's own metadata instead of calling back into this implementation. GetPropertyOwner
 * returns the object itself, so the grid reads and writes values on this instance.
 */
using System;
using System.ComponentModel;

namespace ControlsBase
{
    public class DynamicTypeDescriptor : ICustomTypeDescriptor, ISupportInitialize
    {
        /// <summary>
        /// Replaced with a fresh collection on every GetProperties call.
        /// </summary>
        private PropertyDescriptorCollection dynamicProps;

        public DynamicTypeDescriptor()
        {
        }

        /// <summary>
        /// Subclasses must override this, because GetProperties enumerates the result and the base
        /// null cannot be enumerated.
        /// </summary>
        protected virtual PropertyDescriptorCollection GetDesc()
        { return null; }

        /// <summary>
        /// By the ShouldSerialize naming convention, these report that PropertyCommands and
        /// CategoryCommands always need serializing.
        /// </summary>
        public bool ShouldSerializePropertyCommands()
        {
            return true;
        }
        public bool ShouldSerializeCategoryCommands()
        {
            return true;
        }

        public virtual void BeginInit()
        {
        }

        public virtual void EndInit()
        {
        }

        /// <summary>
        /// The base returns its argument unchanged, as GetLocalizedDescription does; subclasses can
        /// override both.
        /// </summary>
        public virtual string GetLocalizedName(string Name)
        {
            return Name;
        }

        public virtual string GetLocalizedDescription(string Description)
        {
            return Description;
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// The attribute filter is ignored, so every filter gets the full set from GetDesc.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Each call creates new wrapper instances, so descriptors from two calls are never the
            // same objects.
            PropertyDescriptorCollection prp = GetDesc();

            dynamicProps = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor origProperty in prp)
            {
                dynamicProps.Add(new DynamicPropertyDescriptor(origProperty));
            }
            return dynamicProps;
        }
    }

    /// <summary>
    /// Wraps a descriptor taken from GetDesc. The base constructor takes over its name and
    /// attributes, so Description, Category and DisplayName are answered from that copied state.
    /// Value access, reset, serialization and the type queries call the wrapped descriptor on each
    /// use.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        PropertyDescriptor basePropertyDescriptor;

        public DynamicPropertyDescriptor(PropertyDescriptor basePropertyDescriptor)
            : base(basePropertyDescriptor)
        {
            this.basePropertyDescriptor = basePropertyDescriptor;
        }

        public override bool CanResetValue(object component)
        {
            return basePropertyDescriptor.CanResetValue(component);
        }

        public override Type ComponentType
        {
            get { return basePropertyDescriptor.ComponentType; }
        }

        public override string Description
        {
            get
            {
                return base.Description;
            }
        }

        public override string Category
        {
            get
            {
                return base.Category;
            }
        }

        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
        }

        public override object GetValue(object component)
        {
            return basePropertyDescriptor.GetValue(component);
        }

        public override bool IsReadOnly
        {
            get { return basePropertyDescriptor.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return basePropertyDescriptor.PropertyType; }
        }

        public override void ResetValue(object component)
        {
            basePropertyDescriptor.ResetValue(component);
        }
        public override bool ShouldSerializeValue(object component)
        {
            return basePropertyDescriptor.ShouldSerializeValue(component);
        }
        public override void SetValue(object component, object value)
        {
            basePropertyDescriptor.SetValue(component, value);
        }
    }
}
