/*
 * A PropertyBag that stores each property's value in a Hashtable keyed by property name; the get
 * and set overrides use that table before calling the base, and the indexer reaches it directly.
 */
using System.Collections;
using System.ComponentModel.Design;

namespace ControlsBase
{
	public class PropertyTable : PropertyBag
	{
		private Hashtable	propValues;
		
		public PropertyTable()
		{
			propValues		= new Hashtable();
		}
		
		public object this[string key]
		{
			// A name never stored yields null, since Hashtable returns null for missing keys.
			get { return propValues[key]; }
			set { propValues[key] = value; }
		}
		

		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			e.Value = propValues[e.Property.Name];
			base.OnGetValue(e);
		}

		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			propValues[e.Property.Name] = e.Value;
			base.OnSetValue(e);
		}
	}
}
