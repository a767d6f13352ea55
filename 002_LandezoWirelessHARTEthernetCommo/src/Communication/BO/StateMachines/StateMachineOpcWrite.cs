/*
 * Carries OPC write requests from the write manager's request queue to a device and answers each
 * one on the response queue. Each Run dequeues at most one request, splits its node id into a
 * device counter, HART command and OPC id, finds the device in the gateway and writes the value to
 * it. Every dequeued request yields exactly one response: the device's result code when the write
 * succeeds, otherwise WriteFailedResult. The machine has a single state, so TryWrite stays the
 * step for every Run.
 */
using Landezo.WirelessHART_Ethernet_Common.Data;
using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineOpcWrite : StateMachineBase
    {
        #region Constants

        /// <summary>
        /// Code queued as the response when the device is not found or its write reports failure,
        /// so a request is never left without an answer.
        /// </summary>
        private const int WriteFailedResult = -2147467259;

        #endregion

        #region Constructors

        public StateMachineOpcWrite(CommBusinessLogic commBusinessLogic)
            : base(commBusinessLogic)
        {
            InternalRun = new RunType(TryWrite);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always true, so every Run call tries one dequeue.
        /// </summary>
        protected override bool CanRun()
        {
            return true;
        }

        private void TryWrite()
        {
            object responseElement;
            // Returns false on an empty queue, and then this Run does nothing.
            if (CommBusinessLogic.OpcWriteManager.Requests.Dequeue(out responseElement))
            {
                // Throws InvalidCastException if anything other than OpcWriteData was queued.
                OpcWriteData writeData = (OpcWriteData)responseElement;

                // Write data to device
                int result;
                if (WriteToDevice(writeData, out result))
                {
                    CommBusinessLogic.OpcWriteManager.Responses.Enqueue(result);
                }
                else
                {
                    // On failure any result the device set is dropped and WriteFailedResult is
                    // sent instead.
                    CommBusinessLogic.OpcWriteManager.Responses.Enqueue(WriteFailedResult);
                }
            }
        }

        private bool WriteToDevice(OpcWriteData writeData, out int result)
        {
            int iDeviceCounter;
            byte bHartDataCommand;
            byte bOpcId;
            Utils.DecodeCommunicationNodeId(writeData.NodeId, out iDeviceCounter, out bHartDataCommand, out bOpcId);

            Data.Device device;
            if (CommBusinessLogic.Gateway.TryGetDeviceByCounter(iDeviceCounter, out device))
            {
                return device.WriteOpcVariable(bHartDataCommand, bOpcId, writeData.ValueQt, out result);
            }
            else
            {
                Log.Error(this, string.Format("StateMachineOpcWrite.WriteToDevice device not found ERROR. DeviceCounter {0}, Command {1}, OpcId {2}", iDeviceCounter, bHartDataCommand, bOpcId));
                // The out parameter must be assigned on every path, including this one.
                result = WriteFailedResult;
                return false;
            }
        }

        #endregion
    }
}
