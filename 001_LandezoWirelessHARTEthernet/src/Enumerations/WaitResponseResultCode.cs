/*
 * Defines three outcomes of waiting for a response: success, still waiting, or timeout.
 */
namespace Landezo.WirelessHART_Ethernet.Enumerations
{
    public enum WaitResponseResultCode
    {
        Success,
        Waiting,
        Timeout
    }
}
