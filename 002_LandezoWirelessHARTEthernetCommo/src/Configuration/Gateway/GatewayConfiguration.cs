using System;
using System.Xml.Serialization;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway
{
    /// <summary>
    /// The content of GatewayConfiguration.xml.
    /// </summary>
    [Serializable]
    public class GatewayConfiguration
    {
        public ConfigGateway Gateway { get; set; }

        /// <summary>
        /// True while there are changes that were not saved.
        /// </summary>
        [XmlIgnore]
        public bool Modify { get; set; }

        /// <summary>
        /// Replaces the gateway by a default one with no elements.
        /// </summary>
        public void SetDefaultGateway()
        {
            Gateway = new ConfigGateway("Gateway", "Gateway")
            {
                IpAddress = "127.0.0.1",
                Port = 5094,
                BusAddress = 0,
                CommunicationTimeout = 2000,
                MaxTimeoutRetryValue = 3,
                ConnectGatewayInterval = 10000,
                Counter = 1,
                Commandos = ConfigDevice.DefaultCommandos()
            };
        }

        /// <summary>
        /// Starts a configuration with nothing to save.
        /// </summary>
        public void Initialize()
        {
            Modify = false;
        }
    }
}
