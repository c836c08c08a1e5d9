/*
 * Recognizes a CAN frame as a TIME (time stamp) message for one device and wraps it as a package.
 * Check compares the frame's COB-ID with the device's Time setting, and Make builds the package
 * and checks that the payload is six bytes long. GetFields decodes the payload through the
 * TIME_OF_DAY formatter into a single data field. The property bag and the ConsumerNodes and
 * ProducerNodes lists scan every device on the bus for a matching Time COB-ID. For this reason the
 * package keeps both the matched device and the bus info.
 */
using System;
using System.ComponentModel;
using System.Text;
using CommBase.Protocol;
using DeviceNetObjectLibrary;
using Eds;
using Eds.ObjDir;

namespace CanOpenProtocol
{
  public class Time : ICanOpenPackage, IPackage, IProducerConsumer
  {
    private CanComm.ICanPackage canPackage;
    private IDeviceInfo         deviceInfo;
    private IBusInfo            busInfo;

    public static bool Check(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo)
    {
      return canPackage.COBID == deviceInfo.Time;
    }

    public static IPackage Make(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo busInfo, out IError[] error)
    {
      error = null;
      IPackage p = new Time(canPackage, deviceInfo, busInfo);

      // A null payload is treated as an empty one. Exactly six
      // bytes are valid.
      if (  canPackage.Data == null || canPackage.Data.Length != 6)
      {
        // Short payloads only warn, while long ones are errors. For example, 4 bytes gives Warning
        // and 8 bytes gives Error. In both cases the package is wrapped by InvalidPackage and
        // still returned.
        ErrorLevel level = (canPackage.Data == null || canPackage.Data.Length < 6) ? ErrorLevel.Warning : ErrorLevel.Error;
        p = InvalidPackage.Make(p);
          
        error = new IError[] 
        {
          new ErrorPackage(level, RM.GetString("cao.analyze.error.time.length"), p),
        };
      }

      return p;
    }
    
    private Time(CanComm.ICanPackage canPackage, IDeviceInfo deviceInfo, IBusInfo busInfo)
    {
      this.canPackage  = canPackage;
      this.deviceInfo  = deviceInfo;
      this.busInfo     = busInfo;
    }

    #region IPackage Member
    public IStream Stream
    {
      get{ return null; }
    }

    public CommBase.ICommPackage CommPackage
    {
      get{ return canPackage; }
    }

    public int Node
    {
      // Reports the node of the device whose Time COB-ID matched in Check.
      get{ return deviceInfo.Node;  }
    }

    public string Object
    {
      get{ return "TIME";}
    }

    public string Description
    {
      get{ return String.Empty; }
    }

    public IField[] GetFields()
    {
      // The raw payload is handed to the formatter as it is; Make has already flagged any length
      // other than six.
      byte[] data = CommPackage.Data;
      IValueFormatter fTimeStamp = Formatter.Factory.Create(ObjectInfoBase.DataTypes.TIME_OF_DAY);

      // Returns exactly one field, which holds the whole formatted time stamp.
      return new IField[]
               {
                 new Field(0xffffffffffff0000, RM.GetString("field.data"),    ((INonameFormatter)fTimeStamp).ToString(data), RM.GetString("cao.analyze.time.stamp")),
               };
    }

    public object Properties
    {
      get{ return new PropertyBag(this); }
    }
    #endregion


    [TypeConverter(typeof(ExpandableObjectConverter))]
    private class PropertyBag : PackagePropertyBag
    {
      /// <summary>
      /// Property names and categories are built from this name, which differs from the Object text
      /// "TIME".
      /// </summary>
      static string objName = "TimeStamp";
      public PropertyBag(Time t) : base(t)
      {
        new Pdo.ProducerConsumerBag(this).AddProducerConsumerProps(objName ,null);
      }

      /// <summary>
      /// Uses the same lookup order as Sync: the consumer category first, then the producer
      /// category, then the base bag when no node is found (-1).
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
      get{ return CanUserFilter.CanOpenInfo.KindOf.TimeStamp;  }
    }
    public int[] ConsumerNodes
    {
      // For consumers, bit 31 is set on the COB-ID, so COB-ID 0x100 is searched as 0x80000100.
      // Producers use 0x100 itself.
      get{ return GetNodes((uint)(int.MinValue  | canPackage.COBID)); }
    }
    public int[]   ProducerNodes
    {
      get { return GetNodes(                 (Convert.ToInt32(0x0) | canPackage.COBID));  }
    }
    private int[] GetNodes(long lcobID)
    {
      // The long is cut to its low 32 bits before it is compared with each device's Time value.
      int iCobID = (int)lcobID;
      System.Collections.ArrayList al = new System.Collections.ArrayList();
      foreach (IDeviceInfo d in busInfo.GetDeviceInfos())
        if (d.Time == iCobID)
          al.Add(d.Node);
      return (int[])al.ToArray(typeof(int));
    }
    #endregion
  }
}
