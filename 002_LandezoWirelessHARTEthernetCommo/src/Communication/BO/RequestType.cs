/*
 * Lists two request kinds: Cache with value 0 and Delayed with value 1.
 */
namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO
{
    enum RequestType
    {
        Cache = 0,
        Delayed
    }
}
