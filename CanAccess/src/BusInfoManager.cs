/*
 * Holds one process-wide bus info object behind a lazily created singleton; the getter and setter
 * ignore their interface argument, so every interface shares one stored value.
 */
namespace CanAccess
{
    public class BusInfoManager
    {
        private static BusInfoManager instance;
        public static BusInfoManager Instance
        {
            get
            {
                if (instance == null) instance = new BusInfoManager();
                return instance;
            }
        }

        private CanOpenProtocol.BusInfo busInfo = new CanOpenProtocol.BusInfo();

        private BusInfoManager()
        { 
        
        }

        public CanOpenProtocol.BusInfo GetBusInfo(CanComm.ICanInterface canInterface)
        {
            return busInfo;
        }

        public void SetBusInfo(CanComm.ICanInterface canInterface, CanOpenProtocol.IBusInfo busInfo)
        {
            // Only a BusInfo instance replaces the stored value; null or any other IBusInfo
            // implementation leaves it unchanged.
            if(busInfo as CanOpenProtocol.BusInfo != null) this.busInfo = (CanOpenProtocol.BusInfo)busInfo;
        }
    }
}
