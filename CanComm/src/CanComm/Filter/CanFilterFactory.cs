/*
 * Two singleton factories load user filter classes from a list of assemblies and wrap the
 * instances they create for the filter framework. Each factory keeps a FilterLoaderList that
 * LoadFilterClasses builds from the assemblies and an interface name. GetNames, Create, Clear and
 * GetFilterType all go through that list, so LoadFilterClasses must run first or they dereference
 * null. During deserialization each factory's FilterBinder passes type lookup back to the
 * singleton's loader list.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using CommBase.Filter;

namespace CanComm.Filter
{
    public class RawCanFilterFactory : IFilterFactory, IFilterFactoryCustomFiles
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read; the constructor
        /// is private, so this is the only instance.
        /// </summary>
        private static RawCanFilterFactory    instance = null;
        /// <summary>
        /// Stays null until LoadFilterClasses runs; each later call replaces the list instead of
        /// adding to it.
        /// </summary>
        private FilterManagerList.FilterLoaderList filterLoaders = null;

        private RawCanFilterFactory()
        {
        }

        public static IFilterFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RawCanFilterFactory();
                }
                return instance;
            }
        }
#region IFilterFactoryPf Members for PathFinder Filters
        SerializationBinder IFilterFactoryCustomFiles.FilterBinder
        {
            get
            {
                // A new binder is returned on each read, but every one resolves through the same
                // singleton and so sees the loader list current at bind time.
                return new RawCanFilterFactory.FilterBinder(Instance as IFilterFactoryCustomFiles);
            }
        }

        public class FilterBinder : SerializationBinder
        {
            private IFilterFactoryCustomFiles filterFact;

            public FilterBinder(IFilterFactoryCustomFiles ff)
            {
                this.filterFact = ff;
            }

            /// <summary>
            /// assemblyName is ignored and the type is resolved by typeName alone, so a serialized
            /// type name binds to the matching loaded class whatever assembly it was written from.
            /// </summary>
            public override  Type BindToType(string assemblyName,string typeName)
            {
                return this.filterFact.GetFilterType(typeName);
            }
        }

		Type IFilterFactoryCustomFiles.GetFilterType(string name)
        {
            return this.filterLoaders.GetFilterType(name);
        }


        void IFilterFactoryCustomFiles.LoadFilterClasses(ArrayList assemblies)
        {
            // The interface name chooses which filter kind this list loads; the bus status factory
            // passes its own name.
            filterLoaders = new FilterManagerList.FilterLoaderList(assemblies,"CanUserFilter.IFilterCan");
        }
#endregion

        public string[] GetNames()
        {
            return filterLoaders.Names;
        }

        public IFilter Create(string name)
        {
            // A direct cast: a null result reaches the check below, but a created object that does
            // not implement IFilterCan throws InvalidCastException here.
            CanUserFilter.IFilterCan userFilter = (CanUserFilter.IFilterCan)this.filterLoaders.CreateFilter(name);
            if (userFilter == null) return null;
            return new FilterLoader.CFilterCan(userFilter);
        }

        public void Clear()
        {
            this.filterLoaders.Clear();
        }

        public string XmlStartToken
        {
            get {return "CAN-Bus";}
        }
    }
    #region Filter Factory for BusStatus

    public class BusStatusFilterFactory : IFilterFactory, IFilterFactoryCustomFiles
    {
        private static BusStatusFilterFactory instance = null;
        private FilterManagerList.FilterLoaderList filterLoaders = null;

        private BusStatusFilterFactory()
        {
        }

        public static IFilterFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BusStatusFilterFactory();
                }
                return instance;
            }
        }
        #region IFilterFactoryPf Members for PathFinder Filters
        SerializationBinder IFilterFactoryCustomFiles.FilterBinder
        {
            get
            {
                return new BusStatusFilterFactory.FilterBinder(Instance as IFilterFactoryCustomFiles);
            }
        }

        public class FilterBinder : SerializationBinder
        {
            private IFilterFactoryCustomFiles filterFact;

            public FilterBinder(IFilterFactoryCustomFiles ff)
            {
                this.filterFact = ff;
            }

            public override  Type BindToType(string assemblyName,string typeName)
            {
                return this.filterFact.GetFilterType(typeName);
            }
        }

		Type IFilterFactoryCustomFiles.GetFilterType(string name)
        {
            return this.filterLoaders.GetFilterType(name);
        }


        void IFilterFactoryCustomFiles.LoadFilterClasses(ArrayList assemblies)
        {
            filterLoaders = new FilterManagerList.FilterLoaderList(assemblies,"CanUserFilter.IFilterBusStatus");
        }
        #endregion

        public string[] GetNames()
        {
            return filterLoaders.Names;
        }

        public IFilter Create(string name)
        {
            // The loaded object may implement either interface, so it is kept untyped and tested
            // below.
            object userFilter = this.filterLoaders.CreateFilter(name);
            //check for IFilterCan
            CanUserFilter.IFilterCan userFilterCan = userFilter as CanUserFilter.IFilterCan;
            if (userFilterCan != null)
            {
                return new FilterLoader.CFilterCan(userFilterCan);
            }

            CanUserFilter.IFilterBusStatus userFilterBusStatus = userFilter as CanUserFilter.IFilterBusStatus;
            if (userFilterBusStatus != null)
            {
                return new FilterLoader.CFilterBusStatus(userFilterBusStatus);
            }
            return null;
        }

        public void Clear()
        {
            this.filterLoaders.Clear();
        }

        public string XmlStartToken
        {
            get { return "BusStatus"; }
        }
    }
#endregion
}
