using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    /// <summary>
    /// Signature of the work step a state machine runs.
    /// </summary>
    public delegate void RunType();
}
