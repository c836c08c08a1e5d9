/*
 * Singleton factory that loads user filter classes implementing IFilterDeviceNet from the given
 * assemblies and wraps each one in CFilterDeviceNet. That wrapper passes only DeviceNet-decoded
 * CAN packages to the user's Filter method through reflection, as DeviceNetInfo, COB-ID, raw data
 * and user data. LoadFilterClasses must run before GetNames, Create, Clear or GetFilterType, since
 * they use the loader list it builds.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using Can;
using CanComm;
using CanComm.Filter;
using CommBase;
using CommBase.Filter;
using CanUserFilter;

namespace DeviceNetProtocol.Filter
{
	public class DeviceNetFilterFactory : IFilterFactory, IFilterFactoryCustomFiles
	{
		[Serializable]
		public class CFilterDeviceNet : FilterLoader.CFilterAnyCan, IFilter {
			public CFilterDeviceNet(IFilterDeviceNet filterObject) : base (filterObject) {}

			public bool Filter(ICommPackage package, Hashtable userData)
			{
				// Packages without a DeviceNet decoding are rejected before the user filter is
				// invoked.
				if (!(((ICanPackage)package).DeviceNet is IDeviceNetPackage)) return false;
				// The invoked result is unboxed to bool, so the user method must return bool.
				return (bool)FilterMethod.Invoke(FilterObject,new Object[] {
					new DeviceNetInfo((IDeviceNetPackage)((ICanPackage)package).DeviceNet),
					((ICanPackage)package).COBID,
					package.Data,
					userData
				});
			}
			public new string Name { get { return base.Name; }}
		}

		private static DeviceNetFilterFactory instance;
		private FilterManagerList.FilterLoaderList filterLoaders;

		private DeviceNetFilterFactory()
		{
		}

		public static IFilterFactory Instance {
			get {
				if (instance == null) instance = new DeviceNetFilterFactory();
				return instance;
			}
		}

		public string[] GetNames()
		{
			return filterLoaders.Names;
		}

		public IFilter Create(string name)
		{
			// A null result from the loader passes the cast and yields null.
			IFilterDeviceNet userFilter = (IFilterDeviceNet)filterLoaders.CreateFilter(name);
			if (userFilter == null) return null;
			return new CFilterDeviceNet(userFilter);
		}

		public void Clear()
		{
			filterLoaders.Clear();
		}

		public string XmlStartToken { get { return "DeviceNet"; } }

		public SerializationBinder FilterBinder { get { return new RawCanFilterFactory.FilterBinder((IFilterFactoryCustomFiles)Instance); }}
		Type IFilterFactoryCustomFiles.GetFilterType(string name)
		{
			return filterLoaders.GetFilterType(name);
		}
		void IFilterFactoryCustomFiles.LoadFilterClasses(ArrayList assemblies)
		{
			filterLoaders = new FilterManagerList.FilterLoaderList(assemblies,typeof(IFilterDeviceNet).FullName);
		}
	}
}
