/*
 * Connects to the gateway and confirms it is the expected one, running only while
 * CommBusinessLogic does not yet allow requests to be sent. Each attempt, throttled by
 * ConnectGatewayInterval, connects and reads command 0 at the configured bus address. It then
 * flushes delayed-response buffers (command 106), reads system capabilities (command 74), reads
 * sub-device identity index 0 and checks the extended order code. A failure in connect, command 0,
 * index 0 or the order-code step sends an event-viewer message, resets the communication and ends
 * the attempt; 106 and 74 failures are only logged. Finally the long tag must match the expected
 * one before validation data and OPC variables are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.EventViewer;
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Requests;
using EH.Hart.Communication.Protocol.Responses;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Enumerations;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineIdentifyGateway : StateMachineBase
    {
        public StateMachineIdentifyGateway(CommBusinessLogic commBusinessLogic) : base(commBusinessLogic)
        {
            InternalRun = TaskIdentify;
            LastExecutionTime = 0;
        }

        private int LastExecutionTime { get; set; }

        protected override bool CanRun()
        {
            return !CommBusinessLogic.CanSendRequest();
        }

        private void TaskIdentify()
        {
            // Masking the difference with int.MaxValue gives the elapsed milliseconds modulo 2^31,
            // which stays correct when TickCount wraps negative. Example: last stored as
            // int.MaxValue-100 and current tick int.MinValue+400 give 501.
            if (((Environment.TickCount - LastExecutionTime) & int.MaxValue) < CommBusinessLogic.DataManager.GatewayConfiguration.Gateway.ConnectGatewayInterval)
            {
                return;
            }

            // Stored before connecting, so a failed attempt also waits a full interval before the
            // next one.
            LastExecutionTime = Environment.TickCount & int.MaxValue;

            Exception exception = null;
            if (!CommBusinessLogic.CommunicationComponent.Connect(out exception))
            {
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.NetworkParameterError);
                CommBusinessLogic.ResetCommunication();
                return;
            }
            ResponseCommand0 response0;
            if (!ReadDeviceIdentification(out response0))
            {
                return;
            }

            DeviceIdentity gatewayIdentity = response0.DeviceIdentity;
            Log.Debug(this, string.Format("TaskIdentifyGateway: response command 0: {0}", gatewayIdentity));

            // Both steps use the long address from command 0, and neither result can stop
            // identification.
            FlushDrmBuffers(gatewayIdentity.LongAddress);

            GetSystemCapabilities(gatewayIdentity.LongAddress);

            SubDeviceIdentity subDeviceIdentity;
            if (!ReadSubDeviceIdentity(gatewayIdentity.LongAddress, out subDeviceIdentity))
            {
                return;
            }

            if (!CheckExtendedOrderCode(gatewayIdentity.LongAddress))
            {
                return;
            }

            Log.Debug(this, subDeviceIdentity.ToString());

            DeviceIdentification cbdi = new DeviceIdentification(subDeviceIdentity.LongTag, 0);
            // A long tag other than the expected one stops identification before any validation
            // data or OPC variables are stored.
            if (!CommBusinessLogic.Gateway.DeviceIdentification.LongTag.Equals(cbdi.LongTag))
            {
                var message = string.Format("Gateway identification failed. The long tag is different than the expected one. Expected: {0}, found: {1}", CommBusinessLogic.Gateway.DeviceIdentification.LongTag, cbdi.LongTag);
                Log.Error(this, message);
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.LongTagError, CommBusinessLogic.Gateway.DeviceIdentification.LongTag);
                CommBusinessLogic.ResetCommunication();
                return;
            }

            CommBusinessLogic.Gateway.SetValidationData(subDeviceIdentity);
            CommBusinessLogic.Gateway.SetOpcVariables(response0);

            Log.Debug(this, "TaskIdentifyGateway found gateway: " + CommBusinessLogic.Gateway);
        }

        private bool ReadSubDeviceIdentity(List<byte> address, out SubDeviceIdentity subDeviceIdentity)
        {
            bool isTimeout;
            byte responseCode;
            byte commStatus;

            // Index 0 of the sub-device list is the entry TaskIdentify compares with the gateway's
            // expected long tag.
            var result = CommBusinessLogic.CommunicationComponent.ReadSubDeviceIdentity(address, 0, out isTimeout, out responseCode, out commStatus, out subDeviceIdentity);
            if (!result)
            {
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.CommunicationError);
                CommBusinessLogic.ResetCommunication();
            }
            return result;
        }

        private bool ReadDeviceIdentification(out ResponseCommand0 response0)
        {
            response0 = null;
            // Command 0 is addressed by the configured short bus address, wrapped as a one-byte
            // address list.
            byte busAddress = (byte) CommBusinessLogic.DataManager.GatewayConfiguration.Gateway.BusAddress;
            ResponseHartPduBase responseCommand0;
            // The || chain short-circuits, so CommunicationStatus is only read after a successful
            // transaction; the type test rejects any reply that is not a command 0 response.
            if (!CommBusinessLogic.CommunicationComponent.ExecuteTransaction(new RequestBaseHartPdu(0, new List<byte> { busAddress }), out responseCommand0) ||
                EH.Hart.Communication.Protocol.HartMessage.CommunicationStatusError(responseCommand0.CommunicationStatus) || !(responseCommand0 is ResponseCommand0))
            {
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.BusAddressError);
                CommBusinessLogic.ResetCommunication();
                return false;
            }
            response0 = responseCommand0 as ResponseCommand0;
            return true;
        }

        private void GetSystemCapabilities(List<byte> address)
        {
            Log.Debug(this, "TaskIdentifyGateway: send command 74, get system capabilities.");
            ResponseHartPduBase response74 = null;
            var result = CommBusinessLogic.CommunicationComponent.ExecuteTransaction(new RequestBaseHartPdu(74, address, null), out response74);

            if (!result || EH.Hart.Communication.Protocol.HartMessage.CommunicationStatusError(response74.CommunicationStatus))
            {
                Log.Debug(this, "TaskIdentifyGateway: response command 74 timeout.");
            }
            // Without an answer there is no data to read.
            var data = response74 != null ? response74.ResponseData : null;
            if (data != null && data.Count >= 6)
            {
                // Byte 5 of the reply sets MaxDRBuffers to one less than its value, so 5 gives 4
                // and 0 gives 0 rather than -1. Replies shorter than six bytes leave MaxDRBuffers
                // unchanged.
                int maxDeviceListEntries = data[5];
                CommBusinessLogic.MaxDRBuffers = maxDeviceListEntries > 0 ? (maxDeviceListEntries - 1) : 0;
            }
        }

        private bool CheckExtendedOrderCode(List<byte> longAddress)
        {
            string orderCode;
            bool isTimeout;
            byte responseCode;
            byte commStatus;

            var result = CommBusinessLogic.CommunicationComponent.ReadExtendedOrderCode(longAddress, out isTimeout, out responseCode, out commStatus, out orderCode);
            if (!result)
            {
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.CommunicationError);
                CommBusinessLogic.ResetCommunication();
            }
            else if (!Utils.CheckOrderCode(orderCode))
            {
                // An order code that fails Utils.CheckOrderCode turns a successful read into a
                // false result.
                result = false;
                var message = string.Format("Gateway identification failed. The order code does not match the agreed rule. Order code found: {0}", orderCode);
                Log.Error(this, message);
                EventViewer.EventViewer.SendMessage(WindowsMessageIds.OrderCodeError);
                CommBusinessLogic.ResetCommunication();
            }

            return result;
        }

        private void FlushDrmBuffers(List<byte> longAddress)
        {
            Log.Debug(this, "TaskIdentifyGateway: send command 106, Flush Delay Response Buffers.");
            ResponseHartPduBase response106 = null;
            var result = CommBusinessLogic.CommunicationComponent.ExecuteTransaction(new RequestBaseHartPdu(106, longAddress, null), out response106);

            if (!result || EH.Hart.Communication.Protocol.HartMessage.CommunicationStatusError(response106.CommunicationStatus))
            {
                Log.Debug(this, "TaskIdentifyGateway: response command 106 timeout.");
            }
        }
    }
}
