/*
 * Declares a public class with no members.
 */
namespace Landezo.WirelessHART_Ethernet_Common.DataModel
{
    public class Person1
    {
    }
}
