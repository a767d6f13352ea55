/*
 * Serves OPC read requests one at a time: TryRead dequeues a node id from the OpcReadManager
 * request queue, answers it and enqueues exactly one response for it. Ids below 65536 select
 * general statistics, which ReadGeneral reads from the communication component's counters. Larger
 * ids are split by Utils.DecodeCommunicationNodeId into a device counter, a command and an OPC id,
 * and the value is read from the matching gateway device. A failed read becomes a failure result
 * with Bad quality, so each dequeued request still gets its response.
 */
using System;
using EH.Hart.Communication.Protocol.Data;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineOpcRead : StateMachineBase
    {
        /// <summary>
        /// Node ids at or above this value address device variables, and ids below it select a
        /// general counter.
        /// </summary>
        private const int StartDeviceCommunicationNodeId = 65536;

        private const int SentRequestsNodeId = 1;
        private const int ReceivedResponsesNodeId = 2;
        private const int MissingResponsesNodeId = 3;

        private const int OpcResultOk = 0;
        private const int OpcResultFail = -2147467259;

        public StateMachineOpcRead(CommBusinessLogic commBusinessLogic)
            : base(commBusinessLogic)
        {
            InternalRun = TryRead;
        }

        protected override bool CanRun()
        {
            return true;
        }

        private void TryRead()
        {
            object item;
            if(CommBusinessLogic.OpcReadManager.Requests.Dequeue(out item))
            {
                // The queued item must be a boxed int, otherwise this unboxing throws. Example: 2
                // goes to ReadGeneral and returns ReceivedResponses, while 70000 goes to
                // ReadFromDevice.
                int nodeId = (int) item;

                OpcResponseData response;
                bool success = nodeId < StartDeviceCommunicationNodeId ? ReadGeneral(nodeId, out response) : ReadFromDevice(nodeId, out response);

                if (!success)
                {
                    // Replaces whatever the failed reader left, such as an empty default
                    // OpcResponseData, with the failure code and a null Bad-quality value stamped
                    // with the current UTC time.
                    response = new OpcResponseData(OpcResultFail, new ValueQt(null, OPCQuality.Bad, DateTime.UtcNow));
                }

                CommBusinessLogic.OpcReadManager.Responses.Enqueue(response);
            }
        }

        private bool ReadGeneral(int nodeId, out OpcResponseData responseData)
        {
            switch (nodeId)
            {
                case SentRequestsNodeId:
                    responseData = new OpcResponseData(
                        OpcResultOk,
                        new ValueQt(CommBusinessLogic.CommunicationComponent.SentRequests, OPCQuality.Good, DateTime.UtcNow));
                    return true;
                case ReceivedResponsesNodeId:
                    responseData = new OpcResponseData(
                        OpcResultOk,
                        new ValueQt(CommBusinessLogic.CommunicationComponent.ReceivedResponses, OPCQuality.Good, DateTime.UtcNow));
                    return true;
                case MissingResponsesNodeId:
                    responseData = new OpcResponseData(
                        OpcResultOk,
                        new ValueQt(CommBusinessLogic.CommunicationComponent.MissingResponses, OPCQuality.Good, DateTime.UtcNow));
                    return true;
                // Ids 0 and 4 through 65535 land here, and TryRead turns them into a failure
                // response.
                default:
                    responseData = new OpcResponseData();
                    return false;
            }
        }

        private bool ReadFromDevice(int nodeId, out OpcResponseData responseData)
        {
            int deviceCounter;
            byte commandId;
            byte opcId;

            Utils.DecodeCommunicationNodeId(nodeId, out deviceCounter, out commandId, out opcId);

            Device device;

            if (CommBusinessLogic.Gateway.TryGetDeviceByCounter(deviceCounter, out device))
            {
                return device.ReadOpcVariable(commandId, opcId, out responseData);
            }

            Log.Error(this, $"StateMachineOpcRead.ReadFromDevice device not found ERROR. DeviceCounter {deviceCounter}, Command {commandId}, OpcId {opcId}");
            responseData = new OpcResponseData();
            return false;
        }
    }
}
