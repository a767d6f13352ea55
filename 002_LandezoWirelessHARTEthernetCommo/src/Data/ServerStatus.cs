/*
 * Running totals of delay-response outcomes by response code. ProcessResponseError increments
 * them, and LogDRCounters reports them when communication stops.
 */
namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class ServerStatus
    {
        public long ReceivedResponsesDrBusy { get; set; }

        public long ReceivedResponsesDrInit { get; set; }

        public long ReceivedResponsesDrRunning { get; set; }

        public long ReceivedResponsesDrDead { get; set; }

        public long ReceivedResponsesDrConflict { get; set; }
    }
}
