/*
 * Sends DeviceNet explicit service requests and I/O messages from a tool node to a destination
 * node, with each message call passing the one Config that the constructor builds from the active
 * CAN interface and both node numbers.
 */
using DeviceNetIOConnection;
using DeviceNetProtocol.Communication;
using SysaTix;

namespace DeviceNetHelper
{
    public class Functions
    {
        private int toolNode;
        private int dstNode;

        private Config config;

        /// <summary>
        /// Writes through the IConfig view of the shared Config, which exists only once the
        /// constructor has run.
        /// </summary>
        public void SetTimeout(int timeout)
        {
            ((IConfig)config).Timeout = timeout;
        }
        public Functions(int toolNode, int dstNode)
        {
            this.toolNode = toolNode;
            this.dstNode = dstNode;
            this.config = new Config(CanInterfaceManager.Instance.GetActiveCanInterface(), toolNode, dstNode);
        }
        //用户调用这个函数来执行相应的功能
        public byte[] InvokeService(int classID, int instance, int service, byte[] para)
        {
            // The allocation object is disposed when this block ends, even if the service throws,
            // so the reply is read inside the block.
            using (new AllocateMscs(config))
            {
                Service s = new Service(classID, instance, service);
                InvokeService invokeService = new InvokeService(config, s, para);
                return invokeService.Data;
            }
           
        }
        public byte[] RxIOMessage(string name, int cobID, int expectedLength)
        {
            RxIOMessage r = new RxIOMessage(config, name, cobID, expectedLength);
            return r.GetData();
        }
        public void TxIOMessage(string name, int cobID, byte[] data)
        {
            // Only the constructor runs here, and nothing is returned to the caller.
            TxIOMessage t = new TxIOMessage(config, name, cobID, data);
        }
    }
}
