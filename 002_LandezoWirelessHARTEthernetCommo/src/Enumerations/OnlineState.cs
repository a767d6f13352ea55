namespace Landezo.WirelessHART_Ethernet_Common.Enumerations
{
    /// <summary>
    /// Whether a configured element was seen on the gateway.
    /// </summary>
    public enum OnlineState
    {
        Unknown = 0,
        Offline = 1,
        Online = 2
    }
}
