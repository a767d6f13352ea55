/*
 * Serializable settings for one configured device: card and channel bytes, their display names,
 * and the device name.
 */
using System;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration
{
    [Serializable]
    public class ConfiguredDevice
    {
        public byte Card { get; set; }

        public byte Channel { get; set; }

        public string CardDisplayName { get; set; }

        public string ChannelDisplayName { get; set; }

        public string DeviceName { get; set; }
    }
}
