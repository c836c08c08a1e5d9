/*
 * Singleton factory for CANopen user filters. LoadFilterClasses builds a loader list from the
 * given assemblies for types implementing CanUserFilter.IFilterCanOpen. GetNames, Create,
 * GetFilterType and Clear all delegate to that list, so loading has to happen before they are
 * used. Create wraps each loaded filter object in CFilterCanOpen, which lets only packages
 * carrying CANopen data reach the user filter.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using CanComm;
using CanComm.Filter;
using CanUserFilter;
using CommBase.Filter;

namespace CanOpenProtocol.Filter {
  // ==================================================================
  public class CanOpenFilterFactory : IFilterFactory, IFilterFactoryCustomFiles {
    // ----------------------------------------------------------------
    #region Implementation of IFilterFactory

    private CanOpenFilterFactory() {
    }

    // ------------------------------------------------------------------
    public static IFilterFactory Instance {
      get {
        // Created on first access and reused afterwards.
        if (instance == null)
          instance = new CanOpenFilterFactory();

        return instance;
      }
    }

    public string[] GetNames() {
      return filterLoaders.Names;
    }

    public IFilter Create(string name) {
      IFilterCanOpen myFilter = (IFilterCanOpen) filterLoaders.CreateFilter(name);

      // An unknown name yields null instead of a wrapper.
      if (myFilter == null)
        return null;
      return new CFilterCanOpen(myFilter);
    }

    // ----------------------------------------------------------------
    public void Clear() {
      filterLoaders.Clear();
    }

    #endregion
    // ----------------------------------------------------------------
    #region Implementation of IFilterFactoryCustomFiles

    Type IFilterFactoryCustomFiles.GetFilterType(string name) {
      return filterLoaders.GetFilterType(name);
    }

    void IFilterFactoryCustomFiles.LoadFilterClasses(ArrayList assemblies) {
      // Replaces any previously loaded list rather than adding to it.
      filterLoaders = new FilterManagerList.FilterLoaderList(assemblies, "CanUserFilter.IFilterCanOpen");
    }

    public string XmlStartToken {
      get { return "CANopen"; }
    }

    #endregion
    // ==================================================================
    [Serializable]
    public class CFilterCanOpen : FilterLoader.CFilterAnyCan, IFilter {
      // ----------------------------------------------------------------
      public CFilterCanOpen(IFilterCanOpen filterObject)
        : base(filterObject) {
      }

      #region Implementation of IFilter

      public bool Filter(CommBase.ICommPackage package, Hashtable userData) {
        // CAN packages without CANopen content are rejected before the user filter runs; a package
        // that is not an ICanPackage makes this cast throw.
        if (!(((ICanPackage)package).CanOpen is ICanOpenPackage))
          return false;

        // The user method is called by reflection with four arguments in this order: a CanOpenInfo
        // wrapper, the COB-ID, the raw data and userData. Its return value is unboxed to bool.
        return (bool)FilterMethod.Invoke(FilterObject,
                                        new object[] {
                                                       new CanOpenInfo((ICanOpenPackage) ((ICanPackage) package).CanOpen),
                                                       ((ICanPackage) package).COBID, package.Data, userData
                                                     });
      }

      public string Name {
      get { return base.Name; }    
      }

      #endregion
    }

    // ------------------------------------------------------------------
    private static CanOpenFilterFactory instance = null;

    private CanComm.Filter.FilterManagerList.FilterLoaderList filterLoaders;

    public System.Runtime.Serialization.SerializationBinder FilterBinder {
      get {
        // A new binder is built on every get, always tied to the singleton instance.
        return new RawCanFilterFactory.FilterBinder((IFilterFactoryCustomFiles) Instance);
      }
    }
  }
}
