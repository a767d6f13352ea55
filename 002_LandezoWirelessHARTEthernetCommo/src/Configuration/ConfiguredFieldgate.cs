/*
 * Serializable connection settings for a fieldgate: device name, IP address, port, bus address
 * byte and communication timeout.
 */
using System;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration
{
    [Serializable]
    public class ConfiguredFieldgate
    {
        public string DeviceName { get; set; }

        public string Swg70IpAddress { get; set; }

        public int Port { get; set; }

        public Byte BusAddress { get; set; }

        public int CommunicationTimeout { get; set; }
    }
}
