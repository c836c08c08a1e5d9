/*
 * Carries a PropertySpec together with a value for property events; Value is writable so a handler
 * can supply the value to return.
 */
using System;
using System.ComponentModel.Design;

namespace ControlsBase
{
	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec	property;
		private object			val;
		

		public PropertySpecEventArgs(PropertySpec property, object val)
		{
			this.property = property;
			this.val = val;
		}
		
		public PropertySpec Property
		{
			get { return property; }
		}
		
		public object Value
		{
			get { return val; }
			set { val = value; }
		}
	}
}
