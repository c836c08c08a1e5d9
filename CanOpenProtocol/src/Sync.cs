/*
 * Recognizes a CAN frame as a SYNC message and wraps it as a package. Check matches the frame's
 * COB-ID against a device's Sync setting, and Make builds the package and marks it invalid when it
 * carries data. The package has no stream or fields. Its property bag lists which bus devices
 * consume or produce the SYNC. Both node lists come from scanning every device in busInfo for a
 * matching Sync COB-ID.
 */
using System;
using System.ComponentModel;
using System.Text;
using CommBase.Protocol;

namespace CanOpenProtocol
{
  public class Sync : ICanOpenPackage, IPackage, IProducerConsumer
  {
    private CanComm.ICanPackage package;
    private IBusInfo            busInfo;

    public static bool Check(CanComm.ICanPackage canPackage, IDeviceInfo device)
    {
      return canPackage.COBID == device.Sync;
    }

    /// <summary>
    /// A SYNC with any payload byte is still returned, but it is wrapped by InvalidPackage and
    /// paired with a single warning. A null or empty payload leaves error null.
    /// </summary>
    public static IPackage Make(CanComm.ICanPackage package, IBusInfo busInfo,out IError[] error)
    {
      error = null;
      IPackage p = new Sync(package, busInfo);

      if (  package.Data != null 
        && (package.Data.Length > 0)
        )
      {
        p = InvalidPackage.Make(p);
        error = new IError[] 
        {
          new ErrorPackage(ErrorLevel.Warning,   RM.GetString("cao.analyze.error.sync.length"), p),
        };
      }

      return p;
    }
    
    private Sync(CanComm.ICanPackage package, IBusInfo busInfo)
    {
      this.package           = package;
      this.busInfo           = busInfo;
    }

    #region IPackage Member
    public IStream Stream
    {
      get{ return null; }
    }

    public CommBase.ICommPackage CommPackage
    {
      get{ return package; }
    }

    public int Node
    {
      get
      {
        // Returns -1 for every SYNC, unlike Time, which reports the node of its matched device.
        return -1;
      }
    }

    public string Object
    {
      get{ return "Sync";}
    }

    public string Description
    {
      get
      {
        return RM.GetString("desc.sync");
      }
    }

    public IField[] GetFields()
    {
      return null;
    }

    public object Properties
    {
      get{ return new PropertyBag(this); }
    }
    #endregion

    [TypeConverter(typeof(ExpandableObjectConverter))]
    private class PropertyBag : PackagePropertyBag
    {
      static string objName = "Sync";
      public PropertyBag(Sync t) : base(t)
      {
        new Pdo.ProducerConsumerBag(this).AddProducerConsumerProps(objName ,null);
      }

      /// <summary>
      /// Consumer and producer rows are resolved to node numbers first. A lookup result of -1 means
      /// no match, and the property then falls through to the base bag's value.
      /// </summary>
      protected override void OnGetValue(ControlsBase.PropertySpecEventArgs e    )
      {
        if (  (e.Property.Category == Pdo.ProducerConsumerBag.CategoryConsumer(objName)))
        {
          int n = new Pdo.ProducerConsumerBag(this).GetConsumerNode(e.Property.Name); 
          if (n != -1)
          {
            e.Value = n;
            return;
          }
        }
        
        if (  (e.Property.Category == Pdo.ProducerConsumerBag.CategoryProducer(objName)))
        {
          int n = new Pdo.ProducerConsumerBag(this).GetProducerNode(e.Property.Name); 
          if (n != -1)
          {
            e.Value = n;
            return;
          }
        }

        base.OnGetValue(e);
      }
    }

  
    #region Implementation of IConsumerProducer
    public  CanUserFilter.CanOpenInfo.KindOf KindOf
    {
      get{ return CanUserFilter.CanOpenInfo.KindOf.Sync;  }
    }
    public int[] ConsumerNodes
    {
      // Consumer matching uses the COB-ID with bit 31 set. For COB-ID 0x80 it looks for a device
      // Sync value with the bits 0x80000080, while ProducerNodes looks for plain 0x80.
      get{ return GetNodes((uint)(int.MinValue  | package.COBID)); }
    }
    public int[]   ProducerNodes
    {
      get { return GetNodes(                 (Convert.ToInt32(0x0) | package.COBID));  }
    }
    private int[] GetNodes(long lcobID)
    {
      // Casting back to int keeps only the low 32 bits, so a value with bit 31 set becomes a
      // negative int with the same bit pattern before the comparison.
      int iCobID = (int)lcobID;
      System.Collections.ArrayList al = new System.Collections.ArrayList();
      foreach (IDeviceInfo d in busInfo.GetDeviceInfos())
        if (d.Sync == iCobID)
          al.Add(d.Node);
      // Devices are kept in bus order, and a bus with no matching devices yields an empty array
      // rather than null.
      return (int[])al.ToArray(typeof(int));
    }
    #endregion
  }
}
