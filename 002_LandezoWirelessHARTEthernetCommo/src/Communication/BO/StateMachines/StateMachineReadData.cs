/*
 * Sends at most one scheduled HART request per invocation and hands the result to
 * CommBusinessLogic. It does nothing unless CommBusinessLogic allows a request and its
 * RequestScheduler has one pending. A request for the gateway itself goes out as a plain PDU
 * addressed to the gateway's long address. A request for any other device is wrapped in a
 * RequestCommand77 sent to the gateway together with that device's card and channel. A failed
 * transaction goes to ProcessTimeout and a successful one to ProcessHartPduResponse.
 */
using EH.Hart.Communication.Component;
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Requests;
using EH.Hart.Communication.Protocol.Responses;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineReadData : StateMachineBase
    {
        public StateMachineReadData(CommBusinessLogic commBusinessLogic) : base(commBusinessLogic)
        {
            this.InternalRun = this.TrySendRequest;
        }

        /// <summary>
        /// This machine has no precondition of its own; all gating happens inside TrySendRequest.
        /// </summary>
        protected override bool CanRun()
        {
            return true;
        }

        private void TrySendRequest()
        {
            // As the current implementation is not thread safe CommBusinessLogic acts
            // as a synchronization monitor.
            // Do not send HART requests parallely with other calls in the class.
            if (!this.CommBusinessLogic.CanSendRequest())
            {
                return;
            }

            CommandRequestData commandData = this.CommBusinessLogic.RequestScheduler.Next();

            // There is no requests right now. So do nothing.
            if (commandData == null)
            {
                return;
            }

            Device                  device = commandData.Device;
            ResponseHartPduBase     response = null;

            // Both casts assume SubDeviceIdentity data; the gateway's long address is the outer
            // address on either path.
            SubDeviceIdentity deviceIdentity = (SubDeviceIdentity)device.Data;
            SubDeviceIdentity gatewayIdentity = (SubDeviceIdentity)this.CommBusinessLogic.Gateway.Data;

            Log.Debug(this, "TaskReadData: sending HART command to device: " + deviceIdentity.LongTag);

            bool transactionSucceed;

            // The test is on the device object itself, so the gateway's own commands are sent
            // without wrapping.
            if (device is Gateway)
            {
                // Prepare HART command that we want to send
                var requestHartCommand = new RequestBaseHartPdu(commandData.Command, gatewayIdentity.LongAddress, commandData.RequestData);

                transactionSucceed = this.CommBusinessLogic.ExecuteCompleteTransaction(requestHartCommand, commandData, out response);
            }
            else
            {
                // Prepare HART command that we want to send
                var requestCommand77 = new RequestCommand77(gatewayIdentity.LongAddress,
                                                            deviceIdentity.Card,
                                                            deviceIdentity.Channel,
                                                            new RequestBaseHartPdu(commandData.Command, deviceIdentity.LongAddress,
                                                                                                                                 commandData.RequestData));

                transactionSucceed = this.CommBusinessLogic.ExecuteCompleteTransaction(requestCommand77, commandData, out response);
            }

            // Send and receive the HART command.
            if (!transactionSucceed)
            {
                // On failure the response is not inspected at all; only the timeout handling runs.
                this.CommBusinessLogic.ProcessTimeout();
                return;
            }

            this.CommBusinessLogic.ProcessHartPduResponse(commandData, response);
        }
    }
}
