using System.Threading;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// Hands OPC requests to the communication thread and its responses back; each response
    /// signals ResponseEvent.
    /// </summary>
    public class OpcReadManager
    {
        public OpcReadManager()
        {
            ResponseEvent = new AutoResetEvent(false);
            Requests = new ExtendedQueue(null);
            Responses = new ExtendedQueue(ResponseEvent);
        }

        public ExtendedQueue Requests { get; private set; }

        public ExtendedQueue Responses { get; private set; }

        public AutoResetEvent ResponseEvent { get; private set; }
    }
}
