using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    /// <summary>
    /// Signature of the work step a state machine runs.
    /// </summary>
    public delegate void RunType();
}

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    /// <summary>
    /// Base of the state machines the communication thread runs in turn: each holds its current
    /// step in InternalRun and runs it when CanRun allows.
    /// </summary>
    public abstract class StateMachineBase
    {
        protected StateMachineBase(CommBusinessLogic commBusinessLogic)
        {
            CommBusinessLogic = commBusinessLogic;
        }

        protected CommBusinessLogic CommBusinessLogic { get; private set; }

        /// <summary>
        /// The step run next; a machine replaces it to move to its next state.
        /// </summary>
        protected RunType InternalRun { get; set; }

        protected abstract bool CanRun();

        public void Run()
        {
            if (CanRun())
            {
                InternalRun();
            }
        }
    }
}
