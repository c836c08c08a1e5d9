using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace ControlsBase
{
	/// <summary>
	/// An object whose properties are not members of a class but PropertySpecs in Properties. A
	/// PropertyGrid reads and writes them through this class's ICustomTypeDescriptor methods,
	/// which raise GetValue and SetValue (or call OnGetValue and OnSetValue of a subclass).
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor
	{
		#region PropertySpecCollection
		/// <summary>
		/// The specs of a bag, in the order the grid lists them when it does not sort.
		/// </summary>
		[Serializable]
		public class PropertySpecCollection : IEnumerable
		{
			private ArrayList list = new ArrayList();

			public int Count
			{
				get { return list.Count; }
			}

			public PropertySpec this[int index]
			{
				get { return (PropertySpec)list[index]; }
				set { list[index] = value; }
			}

			public int Add(PropertySpec value)
			{
				return list.Add(value);
			}

			public void AddRange(PropertySpec[] array)
			{
				list.AddRange(array);
			}

			public void Clear()
			{
				list.Clear();
			}

			public bool Contains(PropertySpec item)
			{
				return list.Contains(item);
			}

			public int IndexOf(PropertySpec value)
			{
				return list.IndexOf(value);
			}

			/// <summary>
			/// Index of the first spec with that name, -1 if none.
			/// </summary>
			public int IndexOf(string name)
			{
				for (int i = 0; i < list.Count; i++)
					if (((PropertySpec)list[i]).Name == name)
						return i;
				return -1;
			}

			public void Insert(int index, PropertySpec value)
			{
				list.Insert(index, value);
			}

			public void Remove(PropertySpec obj)
			{
				list.Remove(obj);
			}

			public void RemoveAt(int index)
			{
				list.RemoveAt(index);
			}

			public PropertySpec[] ToArray()
			{
				return (PropertySpec[])list.ToArray(typeof(PropertySpec));
			}

			public IEnumerator GetEnumerator()
			{
				return list.GetEnumerator();
			}
		}
		#endregion

		#region PropertySpecDescriptor
		/// <summary>
		/// The grid's view of one spec; values go through the bag.
		/// </summary>
		private class PropertySpecDescriptor : PropertyDescriptor
		{
			private PropertyBag bag;
			private PropertySpec item;

			public PropertySpecDescriptor(PropertySpec item, PropertyBag bag, string name, Attribute[] attrs)
				: base(name, attrs)
			{
				this.bag = bag;
				this.item = item;
			}

			public PropertySpec Spec
			{
				get { return item; }
			}

			public override Type ComponentType
			{
				get { return item.GetType(); }
			}

			public override bool IsReadOnly
			{
				get { return item.ReadOnly; }
			}

			public override Type PropertyType
			{
				get { return Type.GetType(item.TypeName); }
			}

			public override TypeConverter Converter
			{
				get { return item.Converter != null ? item.Converter : base.Converter; }
			}

			public override bool CanResetValue(object component)
			{
				if (item.DefaultValue == null)
					return false;
				return !item.DefaultValue.Equals(GetValue(component));
			}

			public override object GetValue(object component)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(item, null);
				bag.OnGetValue(e);
				return e.Value;
			}

			public override void ResetValue(object component)
			{
				SetValue(component, item.DefaultValue);
			}

			public override void SetValue(object component, object value)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(item, value);
				bag.OnSetValue(e);
			}

			/// <summary>
			/// Values that differ from the default are shown bold.
			/// </summary>
			public override bool ShouldSerializeValue(object component)
			{
				object val = GetValue(component);
				if (item.DefaultValue == null && val == null)
					return false;
				return item.DefaultValue == null || !item.DefaultValue.Equals(val);
			}
		}
		#endregion

		private string defaultProperty;
		private PropertySpecCollection properties;

		public PropertyBag()
		{
			defaultProperty = null;
			properties = new PropertySpecCollection();
		}

		/// <summary>
		/// Name of the property the grid selects first.
		/// </summary>
		public string DefaultProperty
		{
			get { return defaultProperty; }
			set { defaultProperty = value; }
		}

		public PropertySpecCollection Properties
		{
			get { return properties; }
		}

		/// <summary>
		/// Raised when the grid reads a property; the handler sets e.Value.
		/// </summary>
		public event PropertySpecEventHandler GetValue;

		/// <summary>
		/// Raised when the grid writes a property; e.Value holds the new value.
		/// </summary>
		public event PropertySpecEventHandler SetValue;

		protected virtual void OnGetValue(PropertySpecEventArgs e)
		{
			if (GetValue != null)
				GetValue(this, e);
		}

		protected virtual void OnSetValue(PropertySpecEventArgs e)
		{
			if (SetValue != null)
				SetValue(this, e);
		}

		/// <summary>
		/// Reads every property's current value and makes it the property's default, so the grid
		/// shows later changes bold.
		/// </summary>
		protected void SetCurrentValuesAsDefault()
		{
			foreach (PropertySpec spec in properties)
			{
				PropertySpecEventArgs e = new PropertySpecEventArgs(spec, null);
				OnGetValue(e);
				spec.DefaultValue = e.Value;
			}
		}

		#region ICustomTypeDescriptor
		public virtual AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		public virtual string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public virtual string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public virtual TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public virtual EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public virtual PropertyDescriptor GetDefaultProperty()
		{
			// With no default property, or one that is not among the specs, the grid selects none.
			if (defaultProperty != null)
			{
				int index = properties.IndexOf(defaultProperty);
				if (index != -1)
					return GetProperties()[index];
			}
			return null;
		}

		public virtual object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public virtual EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public virtual EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public virtual PropertyDescriptorCollection GetProperties()
		{
			return GetProperties(new Attribute[0]);
		}

		/// <summary>
		/// One descriptor per spec, in spec order; the filter attributes are not applied.
		/// </summary>
		public virtual PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			ArrayList props = new ArrayList();

			foreach (PropertySpec property in properties)
			{
				ArrayList attrs = new ArrayList();

				// Mono's property grid files a property under the row labelled like its category, so
				// a category that is also a property's name gets a trailing space there.
				if (property.Category != null)
					attrs.Add(new CategoryAttribute(properties.IndexOf(property.Category) != -1 ? property.Category + " " : property.Category));

				if (property.Description != null)
					attrs.Add(new DescriptionAttribute(property.Description));

				if (property.EditorTypeName != null)
					attrs.Add(new EditorAttribute(property.EditorTypeName, typeof(UITypeEditor)));

				if (property.ConverterTypeName != null)
					attrs.Add(new TypeConverterAttribute(property.ConverterTypeName));

				if (property.ReadOnly)
					attrs.Add(ReadOnlyAttribute.Yes);

				Attribute[] attrArray = (Attribute[])attrs.ToArray(typeof(Attribute));

				props.Add(new PropertySpecDescriptor(property, this, property.Name, attrArray));
			}

			PropertyDescriptor[] propArray = (PropertyDescriptor[])props.ToArray(typeof(PropertyDescriptor));
			return new PropertyDescriptorCollection(propArray);
		}

		public virtual object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}
		#endregion
	}
}
