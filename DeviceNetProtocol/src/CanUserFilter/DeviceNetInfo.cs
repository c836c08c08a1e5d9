/*
 * Copies a DeviceNet package's group, ID and node addresses into a read-only object for filter
 * code.
 */
namespace CanUserFilter
{
    using DeviceNetProtocol;

    public class DeviceNetInfo
    {
        private int group;
        private int id;
        private int source;
        private int destination;

        public int Group { get { return this.group; } }
        public int ID { get { return this.id; } }
        public int Source { get { return this.source; } }
        public int Destination { get { return this.destination; } }

        /// <summary>
        /// Only code in this assembly can create one. The int fields copy the package's values, so
        /// later package changes are not seen. Node becomes Source and DstNode becomes Destination.
        /// </summary>
        internal DeviceNetInfo(IDeviceNetPackage package)
        {
            this.group = package.Group;
            this.id = package.ID;
            this.source = package.Node;
            this.destination = package.DstNode;
        }
    }
}
