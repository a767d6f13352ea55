namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// Base element
    /// </summary>
    public class Element : ValidationItem
    {
        /// <summary>
        /// Element name
        /// </summary>
        public string Name {
            // Display name; the device constructor sets it to the long tag from the device
            // identification.
            get;
            set;
        }
    }
}
