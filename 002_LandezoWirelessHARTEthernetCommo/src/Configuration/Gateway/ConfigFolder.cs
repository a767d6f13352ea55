using System;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway
{
    /// <summary>
    /// Folder for organizing devices in the gateway configuration.
    /// </summary>
    [Serializable]
    public class ConfigFolder : ConfigElement
    {
        /// <summary>
        /// Constructs an empty ConfigFolder
        /// </summary>
        public ConfigFolder() : this(string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Constructs a ConfigFolder with the name and OpcItemId specified
        /// </summary>
        /// <param name="name"></param>
        /// <param name="itemId"></param>
        public ConfigFolder(string name, string itemId) : base(name, itemId)
        {
        }
    }
}
