/*
 * Walks the gateway's sub-device list with command 145, starting at index 1, and hands each
 * returned identity to the configured device with the same long tag. Each successful read advances
 * DeviceCounter, so the next run asks for the following index. Any failure restarts the walk at 1,
 * after a timeout or a communication status error has first been reported to CommBusinessLogic.
 * The walk only proceeds while CommBusinessLogic allows requests and some device is still
 * unidentified.
 */
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Requests;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;
using EH.Hart.Communication.Protocol;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineIdentifyDevices : StateMachineBase
    {
        public StateMachineIdentifyDevices(CommBusinessLogic commBusinessLogic) : base(commBusinessLogic)
        {
            Reset();
        }

        private CommandRequestData RequestData { get; set; }

        private ushort DeviceCounter { get; set; }

        protected override bool CanRun()
        {
            return true;
        }

        private void TrySendRequest()
        {
            if (!CanSendRequest())
            {
                return;
            }

            Log.Debug(this, "StateMachineIdentifyDevices: sending command 145 to the gateway. Device counter: " + DeviceCounter);

            bool isTimeout;
            byte responseCode;
            byte commStatus;
            SubDeviceIdentity subDeviceIdentity;

            var result = CommBusinessLogic.CommunicationComponent.ReadSubDeviceIdentity(((DeviceIdentity)CommBusinessLogic.Gateway.OpcDeviceIdentity.Data).LongAddress, DeviceCounter, out isTimeout, out responseCode, out commStatus, out subDeviceIdentity);


            // A failure that is neither a timeout nor a status error still falls through to Reset.
            if (result)
            {
                ProcessResponse(subDeviceIdentity);
                return;
            }
            else if (isTimeout)
            {
                CommBusinessLogic.ProcessTimeout();
            }
            else if (HartMessage.CommunicationStatusError(responseCode))
            {
                CommBusinessLogic.ResetCommunication();
            }
            Reset();
        }

        private void ProcessResponse(SubDeviceIdentity subDeviceIdentity)
        {
            Log.Debug(this, "StateMachineIdentifyDevices: response command 145 to gateway received.");
            Log.Debug(this, subDeviceIdentity.ToString());

            Device device;
            if (CommBusinessLogic.Gateway.TryGetDeviceByLongTag(subDeviceIdentity.LongTag, out device))
            {
                Log.Debug(this, "StateMachineIdentifyDevices: device found and subDeviceIdentity set");
                device.SetValidationData(subDeviceIdentity);
            }
            else
            {
                Log.Debug(this, "StateMachineIdentifyDevices: the online device found does not match any offline configured device.");
            }

            // Incremented for matched and unmatched identities alike, so an identity with no
            // configured device does not stall the walk.
            DeviceCounter++;
        }

        private void Reset()
        {
            // Index 0 is the one StateMachineIdentifyGateway reads and checks against the
            // gateway's own long tag, so devices start at 1.
            DeviceCounter = 1;
            InternalRun = TrySendRequest;
        }

        private bool CanSendRequest()
        {
            if (!CommBusinessLogic.CanSendRequest())
            {
                return false;
            }

            return CommBusinessLogic.Gateway.IsSomeDeviceUnidentified();
        }
    }
}
