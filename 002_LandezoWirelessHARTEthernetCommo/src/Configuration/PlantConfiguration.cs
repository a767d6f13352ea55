using System;
using System.Collections.Generic;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration
{
    /// <summary>
    /// Serializable so the whole plant setup, gateway plus device list, can be stored and read back
    /// as one object graph.
    /// </summary>
    [Serializable]
    public class PlantConfiguration
    {
        public ConfiguredFieldgate Fieldgate { get; set; }

        public List<ConfiguredDevice> Devices { get; set; }
    }
}
