/*
 * Immutable holder of what is needed to reach a gateway: network address, port, timeout, bus
 * address, a device name and a long-tag-check flag, all set at construction.
 */
namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class GatewayCommunicationParameters
    {
        private readonly string address;
        private readonly int port;
        private readonly int timeout;
        private readonly byte busAddress;
        private readonly string deviceName;
        private readonly bool isLongTagCheckRequired;

        /// <summary>
        /// Nothing is checked here; Address is parsed by IPAddress.Parse in
        /// ServiceOnlineBase.Initialize, where a malformed string throws.
        /// </summary>
        public GatewayCommunicationParameters(string address, int port, int timeout, byte busAddress, string deviceName, bool isLongTagCheckRequired)
        {
            this.address = address;
            this.port = port;
            this.timeout = timeout;
            this.busAddress = busAddress;
            this.deviceName = deviceName;
            this.isLongTagCheckRequired = isLongTagCheckRequired;
        }

        public string Address
        {
            get { return address; }
        }

        public int Port
        {
            get { return port; }
        }

        public int Timeout
        {
            get { return timeout; }
        }

        public byte BusAddress
        {
            get { return busAddress; }
        }

        public string DeviceName
        {
            get { return deviceName; }
        }

        public bool IsLongTagCheckRequired
        {
            get { return isLongTagCheckRequired; }
        }
    }
}
