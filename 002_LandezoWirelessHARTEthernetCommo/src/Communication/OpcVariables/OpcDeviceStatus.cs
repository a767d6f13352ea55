/*
 * Subclass of ValidationItem that adds no members and behaves exactly like its base.
 */
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcDeviceStatus : ValidationItem
    {
        public OpcDeviceStatus(): base() {}
    }
}
