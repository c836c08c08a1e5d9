/*
 * Finds CAN interface drivers once per process and holds the one that is selected. The constructor
 * scans the program folder for driver assemblies, creates every type implementing ICanInterface,
 * and logs failures instead of throwing them. Selection, buffer clearing and the CAN log are
 * passed on to an ActiveCanInterface wrapper. Dispose releases that wrapper and then every loaded
 * driver.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using CanComm;
using ControlsBase;

namespace SysaTix
{
  public class CanInterfaceManager : ICanInterfaceManager, IDisposable
  {
    private CanComm.ICanInterface[] interfaces;
    public CanComm.ActiveCanInterface GetActiveCanInterface() { return activeCanInterface; }
    
    private static CanInterfaceManager instance;
    /// <summary>
    /// Created on the first read; later reads return the same object, so the directory scan runs
    /// only once.
    /// </summary>
    public static CanComm.ICanInterfaceManager Instance
    {
      get
      {
        if (instance == null)
          instance = new CanInterfaceManager();
        return instance;
      }
    }

    private CanInterfaceManager()
    {
      try
      {
        ArrayList interfaceList = new ArrayList();
        string location = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        DirectoryInfo dir = new DirectoryInfo(location);
        // Only files ending in Interface.dll in this assembly's folder are examined. A file that
        // is not a .NET assembly makes GetAssemblyName throw, and the catch below logs it and
        // moves on to the next file.
        foreach (FileInfo file in dir.GetFiles("*Interface.dll"))
        {
          try
          {
            // try to load this assemby just to check if it is a
            // .NET assembly.
            AssemblyName an = AssemblyName.GetAssemblyName(file.FullName);
            Assembly asm = Assembly.Load(AssemblyName.GetAssemblyName(file.FullName));

            // now loop through all loadable types and look for
            // interfaces we are interested in
            foreach (Type type in asm.GetTypes())
            {
              // Matches the interface by its simple name only.
              if (type.GetInterface("ICanInterface") == null)
                continue;
              // Each driver type needs a public constructor that takes the message window. A type
              // without one, or whose constructor throws, is logged and skipped, and the remaining
              // types are still tried.
              object[] parameter = new object[] { ControlsBase.CommonWindows.Instance.MessageWindow };
              try
              {
                interfaceList.Add(Activator.CreateInstance(type, parameter));
              }
              catch (Exception e)
              {
                ILog log = LogManager.GetLogger("can_interface");
                log.Info("Loading CAN-Interface", e);
              }
            }
          }
          catch (Exception e)
          {
            ILog log = LogManager.GetLogger("can_interface");
            log.Info("Loading CAN-Interface", e);
            // GetTypes throws this when some types cannot load. Each underlying loader exception
            // is logged, and no driver from that assembly is added.
            if (e is ReflectionTypeLoadException)
            {
              foreach (var ex in ((ReflectionTypeLoadException)e).LoaderExceptions)
              {
                log.Error("LoaderException loading CAN-Interface", ex);
              }
            }
          }
        }

        interfaces = (ICanInterface[])interfaceList.ToArray(typeof(ICanInterface));
      }
      catch (Exception ex)
      {
        // An empty array rather than null keeps Interfaces and Dispose usable after a failed scan.
        interfaces = new CanComm.ICanInterface[0];
        ILog log = LogManager.GetLogger("can_interface");
        log.Error("Loading CAN-Interface", ex);
      }
    }

    public void ClearBuffers()
    {
      activeCanInterface.ClearBuffers();
    }


    public ICanInterface[] Interfaces { get { return interfaces; } }
    private ActiveCanInterface activeCanInterface = new ActiveCanInterface();

    public CanComm.ICanInterface Active
    {
      // Null whenever the wrapper reports IsActive as false.
      get { return activeCanInterface.IsActive ? activeCanInterface.Active : null; }
    }

    public CanComm.ICanLog CanLog
    {
      get { return activeCanInterface.CanLog;  }
      set {  activeCanInterface.CanLog = value; }
    }

    public void SetCanInterface(CanComm.ICanInterface canInterface)
    {
        activeCanInterface.Active = canInterface;                 
    }


    #region IDispose implementation

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        activeCanInterface.Dispose();
        // Every loaded driver is disposed, not only the active one; the cast requires each of them
        // to implement IDisposable.
        foreach (var canIf in interfaces)
          ((IDisposable)canIf).Dispose();
      }
    }

    #endregion
  }
}
