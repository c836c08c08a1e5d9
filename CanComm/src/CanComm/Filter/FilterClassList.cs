/*
 * Sorts the types of a filter assembly into filter implementations and helper types, then finds
 * them by full name. Only types marked serializable are considered. Those without IUserFilter
 * become helpers. Those with both IUserFilter and the interface named by specType become filters,
 * and the rest are dropped.
 */
using System;
using System.Collections;
using System.Reflection;

using CanUserFilter;

namespace CanComm.Filter
{
	public class FilterClassList {
		#region Private
		private Assembly assembly = null;
		private Type[] filters = null;
		private Type[] helpers = null;
		#endregion Private

		#region Construction
		public FilterClassList(Assembly assembly, string specType) {
			this.assembly = assembly;

			ArrayList impls = new ArrayList();
			ArrayList helperTypes = new ArrayList();

			foreach (Type t in assembly.GetTypes()) {
				if ((t.Attributes & TypeAttributes.Serializable) != 0) {
					if (t.GetInterface("CanUserFilter.IUserFilter") == null)
						helperTypes.Add(t);
					else if (null != t.GetInterface(specType))
						impls.Add(t);
				}
			}
			// An empty list leaves its array null. Empty reports this, and Names and the filter
			// loop in GetFilterType expect filters to be set.
			if (impls.Count > 0) filters = (Type[])impls.ToArray(typeof(Type));
			if (helperTypes.Count > 0) helpers = (Type[])helperTypes.ToArray(typeof(Type));
		}
		#endregion Construction

		#region Get/set
		public bool Empty {
			get {
				return filters == null;
			}
		}

		public string[] Names {
			get {
				int n = filters.Length;
				string[] names = new string[n];
				for (int i = 0; i < n; i++)
					names[i] = filters[i].Name;

				return names;
			}
		}

		/// <summary>
		/// Filters are searched before helpers, and a leading dot is accepted: ".Ns.MyFilter" finds
		/// a type whose FullName is "Ns.MyFilter".
		/// </summary>
		public Type GetFilterType(string name) {
			foreach (Type t in filters)
				if (t.FullName == name || "." + t.FullName == name)
					return t;

			if (helpers != null) {
				foreach (Type t in helpers)
					if (t.FullName == name || "." + t.FullName == name)
						return t;
			}
			return null;
		}

		/// <summary>
		/// The name must be a full type name; CreateInstance returns null when the assembly has no
		/// such type.
		/// </summary>
		public object CreateFilter(string name) {
			return assembly.CreateInstance(name);
		}
		#endregion Get/set
	}
}
