/*
 * Lists the fixed port numbers of the network services and interfaces, with zero as Invalid.
 */
namespace ValbeVanCommunication
{
    public enum ControlPorts
    {
        Invalid = 0,

        //ValbeVan network service
        ValbeVanService = 55555,

        //SID services
        SidService = 55556,

        ValbeVan = 55560,

        ValbeVanInterface = 55561,

        SidInterface = 55661
    }
}
