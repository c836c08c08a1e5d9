/*
 * Keeps one shared list of filter managers and gives them the filter assemblies loaded from a
 * directory, but only managers whose factory accepts custom files. The nested list wraps, per
 * assembly, a list of filter classes that match a spec type, and resolves filter names to
 * instances or types by searching those lists in order. Managers must be added before LoadAllFiles
 * runs, because only managers present then receive the assemblies.
 */
using System;
using System.Reflection;
using System.Collections;
using CommBase.Filter;

namespace CanComm.Filter
{
	public class FilterManagerList
	{
		public class FilterLoaderList
		{
			System.Collections.ArrayList filterLoaders = new System.Collections.ArrayList();

			/// <summary>
			/// An assembly with no matching filter classes is skipped, so lookups only search
			/// assemblies that gave at least one class.
			/// </summary>
			public FilterLoaderList(System.Collections.ArrayList assemblies, string specType)
			{
				foreach (System.Reflection.Assembly a in assemblies)
				{
					FilterClassList l = new FilterClassList(a, specType);
					if (!l.Empty)
						filterLoaders.Add(l);
				}
			}

			public void Clear()
			{
				filterLoaders.Clear();
			}

			public string[] Names
			{
				get
				{
					ArrayList l = new ArrayList();
					foreach (FilterClassList fl in filterLoaders)
					{
						foreach (string name in fl.Names)
							l.Add(name);
					}
					// Names are gathered in assembly order, with duplicates kept; CreateFilter and
					// GetFilterType return the first match found, or null.
					return (string[])l.ToArray(typeof(string));
				}
			}

			public object CreateFilter(string name)
			{
				foreach (FilterClassList fl in filterLoaders)
				{
					foreach (string flname in fl.Names)
					{
						if (flname == name)
							return fl.CreateFilter(name);
					}
				}
				return null;
			}

			public System.Type GetFilterType(string name)
			{
				foreach (FilterClassList fl in filterLoaders)
				{
					System.Type t = fl.GetFilterType(name);
					if (t != null)
						return t;
				}
				return null;
			}
		}

		private static FilterManagerList instance = null;
		private FilterManagerList()
		{
		}

		public static FilterManagerList Instance
		{
			get
			{
				if (instance == null)
					instance = new FilterManagerList();
				return instance;
			}
		}

		System.Collections.ArrayList managers = new ArrayList();
		public void Add(CommBase.Filter.IFilterManager manager)
		{
			managers.Add(manager);
		}

		public void LoadAllFiles(string directory, ControlsBase.IMessageWindow messageWindow)
		{
			ArrayList assemblies = new ArrayList();
			assemblies = FilterLoader.LoadFilterDirectory(directory, messageWindow);

			// Load the filter class files found in the filter directory into the different manager factory objects.
			foreach (IFilterManager manager in managers)
			{
				IFilterFactory fact = manager.FilterFactory;

				// Load additional filter classes.
				if (!(fact is IFilterFactoryCustomFiles))
					continue;

				// A failure in one factory is printed to the message window, and loading continues
				// for the remaining managers.
				try
				{
					((IFilterFactoryCustomFiles)fact).LoadFilterClasses(assemblies);
				}
				catch (System.Exception e)
				{
					messageWindow.Print(e.Source, -1, -1, e.Message);
				}
			}
		}
	}
}
