namespace ServiceCommons;

using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// The gateways the service knows: those configured in config.xml and those found by the port scan.
/// </summary>
public class GatewayManager
{
    public GatewayManager()
    {
        this.Gateways = new List<Gateway>();
    }

    /// <summary>
    /// One gateway per "Gateway" child of the "Gateways" element.
    /// </summary>
    public GatewayManager(XElement gatewaysElement) : this()
    {
        foreach (XElement gatewayElement in gatewaysElement.Elements("Gateway"))
        {
            this.Gateways.Add(new Gateway(gatewayElement));
        }
    }

    public List<Gateway> Gateways { get; }
}
