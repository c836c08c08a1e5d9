using System;
using System.ComponentModel;

namespace ControlsBase
{
	/// <summary>
	/// Handler for events raised about a property spec.
	/// </summary>
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

	/// <summary>
	/// Describes one property of a PropertyBag: its name, type, category and description, and
	/// optionally its default value, editor and type converter. Editor and converter are given as
	/// a Type or as an assembly-qualified type name; null or an empty name means none.
	/// </summary>
	public class PropertySpec
	{
		private string name;
		private string typeName;
		private string category;
		private string description;
		private object defaultValue;
		private string editorTypeName;
		private string converterTypeName;
		private TypeConverter converter;
		private bool readOnly;
		private object editorValue;

		public PropertySpec(string name, Type type)
			: this(name, type, null, null, null)
		{
		}

		public PropertySpec(string name, Type type, string category)
			: this(name, type, category, null, null)
		{
		}

		public PropertySpec(string name, Type type, string category, string description)
			: this(name, type, category, description, null)
		{
		}

		public PropertySpec(string name, Type type, string category, string description, object defaultValue)
		{
			this.name = name;
			this.typeName = type.AssemblyQualifiedName;
			this.category = category;
			this.description = description;
			this.defaultValue = defaultValue;
		}

		/// <summary>
		/// The converter instance is used for the property instead of the type's own converter.
		/// </summary>
		public PropertySpec(string name, Type type, string category, string description, TypeConverter converter)
			: this(name, type, category, description, (object)null)
		{
			this.converter = converter;
		}

		/// <param name="editor">A UITypeEditor Type, its assembly-qualified name, or null.</param>
		/// <param name="typeConverter">A TypeConverter Type, its assembly-qualified name, or null.</param>
		public PropertySpec(string name, Type type, string category, string description, object defaultValue,
			object editor, object typeConverter)
			: this(name, type, category, description, defaultValue)
		{
			this.editorTypeName = TypeNameOf(editor);
			this.converterTypeName = TypeNameOf(typeConverter);
		}

		private static string TypeNameOf(object type)
		{
			if (type is Type)
				return ((Type)type).AssemblyQualifiedName;
			string typeName = type as string;
			return string.IsNullOrEmpty(typeName) ? null : typeName;
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Assembly-qualified name of the property's type.
		/// </summary>
		public string TypeName
		{
			get { return typeName; }
			set { typeName = value; }
		}

		public string Category
		{
			get { return category; }
			set { category = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Value the grid shows as unchanged (not bold); null for none.
		/// </summary>
		public object DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		public string EditorTypeName
		{
			get { return editorTypeName; }
			set { editorTypeName = value; }
		}

		public string ConverterTypeName
		{
			get { return converterTypeName; }
			set { converterTypeName = value; }
		}

		/// <summary>
		/// Converter instance for this property; when null, ConverterTypeName or the type's own
		/// converter is used.
		/// </summary>
		public TypeConverter Converter
		{
			get { return converter; }
			set { converter = value; }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		/// <summary>
		/// Value kept for the property's editor; the bag that shows the property sets it.
		/// </summary>
		public object EditorValue
		{
			get { return editorValue; }
			set { editorValue = value; }
		}
	}
}
