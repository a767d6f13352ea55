namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// A configured device as the gateway knows it: its long tag and its counter in the node ids.
    /// </summary>
    public class DeviceIdentification
    {
        public DeviceIdentification(string longTag, int deviceCounter)
        {
            LongTag = longTag;
            DeviceCounter = deviceCounter;
        }

        public string LongTag { get; private set; }

        public int DeviceCounter { get; private set; }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", LongTag, DeviceCounter);
        }
    }
}
