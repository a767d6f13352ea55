/*
 * Checks one device per run to see whether it has dropped out of the gateway's network.
 * HandleRequest takes and removes the first entry the busy collection enumerates, and
 * ProcessDevice asks the gateway for that sub device's identity, using the index stored in the
 * device data. ProcessResponse hands the device to CommBusinessLogic.CompleteHandleDeadDevice when
 * the reported communication status counts as dead. Nothing runs unless the business logic allows
 * sending and the collection holds at least one device.
 */
using System.Collections.Generic;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Protocol.Data;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineCheckForDeadDevices : StateMachineBase
    {
        public StateMachineCheckForDeadDevices(CommBusinessLogic commBusinessLogic) : base(commBusinessLogic)
        {
            // HandleRequest is the work this machine does through InternalRun, and since CanRun
            // returns true, CanSendRequest is its only gate.
            InternalRun = HandleRequest;
        }

        protected override bool CanRun()
        {
            return true;
        }

        private void HandleRequest()
        {
            if(!CanSendRequest())
            {
                return;
            }

            Dictionary<string, Device>.Enumerator enumerator = CommBusinessLogic.BusyDeviceCollection.GetEnumerator();

            // Only the first entry is handled. It is removed before the gateway request, and a
            // failed read does not put it back.
            if(enumerator.MoveNext())
            {
                KeyValuePair<string, Device> keyValuePair = enumerator.Current;

                // remove the device from the list
                CommBusinessLogic.BusyDeviceCollection.Remove(keyValuePair.Key);

                Log.Info(this, $"StateMachineCheckForDeadDevices deques a device to be checked for possible out-of-live-list: {keyValuePair.Key}");
                ProcessDevice(keyValuePair.Value);
            }
        }

        private void ProcessDevice(Device device)
        {
            // device.Data must hold a SubDeviceIdentity or this cast throws. Its Id is the sub
            // device index sent to the gateway, which is itself addressed by the long address in
            // its DeviceIdentity.
            ushort subDeviceIndex = ((SubDeviceIdentity) device.Data).Id;

            Log.Debug(this, "StateMachineCheckForDeadDevices: sending command 145 to the gateway. Sub device index: " + subDeviceIndex);

            bool extendedDeviceStatus;
            byte responseCode;
            byte manufacturerDeviceType;
            SubDeviceIdentity subDeviceIdentity;
            bool isSuccess = CommBusinessLogic.CommunicationComponent.ReadSubDeviceIdentity(((DeviceIdentity)CommBusinessLogic.Gateway.OpcDeviceIdentity.Data).LongAddress,
                                                                                            subDeviceIndex,
                                                                                            out extendedDeviceStatus,
                                                                                            out responseCode,
                                                                                            out manufacturerDeviceType,
                                                                                            out subDeviceIdentity);

            // When the read fails, the device is simply dropped, and the other out values are
            // never used.
            if (isSuccess)
            {
                ProcessResponse(subDeviceIdentity, device);
            }
        }

        private void ProcessResponse(SubDeviceIdentity subDeviceIdentity, Device device)
        {
            Log.Debug(this, "StateMachineCheckForDeadDevices: response command 145 to gateway received.");


            if(HartMessage.IsDeviceDead(subDeviceIdentity.CommunicationStatus))
            {
                Log.Error(this, $"StateMachineCheckForDeadDevices: the following device {device.DeviceIdentification.LongTag} is probably dead. Communication error code: {subDeviceIdentity.CommunicationStatus}");
                
                CommBusinessLogic.CompleteHandleDeadDevice(device);
            }
        }

        private bool CanSendRequest()
        {
            if(!CommBusinessLogic.CanSendRequest())
            {
                return false;
            }

            // Both conditions are needed: the business logic must permit a request, and there must
            // be a device to dequeue.
            return CommBusinessLogic.BusyDeviceCollection.Count > 0;
        }
    }
}
