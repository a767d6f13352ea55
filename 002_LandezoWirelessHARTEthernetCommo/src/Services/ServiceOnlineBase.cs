/*
 * Base for services that talk to the gateway directly. Initialize must run first, since it creates
 * and connects the CommunicationComponent that the other helpers use. ReadGatewayAddress turns the
 * configured bus address into the gateway's long address, which CheckOrderCode and
 * ReadSubDeviceIdentity take. Failures are mostly reported by throwing an Exception with a message
 * from Strings, after disconnecting when a connection was made.
 */
using System;
using System.Collections.Generic;
using System.Net;
using EH.Hart.Communication.Component;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Protocol.Data;
using EH.Opc.Toolbox.Generic;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Resources;

namespace Landezo.WirelessHART_Ethernet_Common.Services
{
    public abstract class ServiceOnlineBase <TResult,TArgument> : GenericService<TResult, TArgument>
    {
        protected CommunicationComponent CommunicationComponent { get; set; }

        protected void Initialize(GatewayCommunicationParameters gateway)
        {
            // IPAddress.Parse throws on a malformed Address before any connection is tried.
            CommunicationComponent = new CommunicationComponent(IPAddress.Parse(gateway.Address), gateway.Port, gateway.Timeout);

            Exception exception;
            if (!CommunicationComponent.Connect(out exception))
            {
                throw new Exception(Strings.CommunicationError);
            }
        }

        protected List<byte> ReadGatewayAddress(GatewayCommunicationParameters gateway)
        {
            DeviceIdentity deviceIdentity;
            bool isTimeout;
            byte responseCode;
            byte commStatus;
            var result = CommunicationComponent.ReadUniqueIdentifier(gateway.BusAddress, out isTimeout, out responseCode, out commStatus, out deviceIdentity);
            if (!result)
            {
                Exception exception;
                CommunicationComponent.Disconnect(out exception);
                throw new Exception(Strings.BusAddressError);
            }
            return deviceIdentity.LongAddress;
        }

        protected void CheckOrderCode(List<byte> gatewayAddress)
        {
            Exception exception;
            string orderCode;
            bool isTimeout;
            byte responseCode;
            byte commStatus;

            var result = CommunicationComponent.ReadExtendedOrderCode(gatewayAddress, out isTimeout, out responseCode, out commStatus, out orderCode);

            if (!result)
            {
                CommunicationComponent.Disconnect(out exception);
                throw new Exception(Strings.CommunicationError);
            }

            // A readable order code that does not pass the rule gets its own message, distinct
            // from a failed read.
            if (!Utils.CheckOrderCode(orderCode))
            {
                CommunicationComponent.Disconnect(out exception);
                throw new Exception(Strings.OrderCodeError);
            }
        }

        protected bool ReadSubDeviceIdentity(List<byte> gatewayAddress, ushort index, out SubDeviceIdentity subDeviceIdentity)
        {
            bool isTimeout;
            byte responseCode;
            byte commStatus;

            var result = CommunicationComponent.ReadSubDeviceIdentity(gatewayAddress, index, out isTimeout, out responseCode, out commStatus, out subDeviceIdentity);
            if (!result)
            {
                // Only a timeout or a communication status error throws; any other failed read
                // just returns false.
                if (isTimeout || HartMessage.CommunicationStatusError(responseCode))
                {
                    Exception exception;
                    CommunicationComponent.Disconnect(out exception);
                    throw new Exception(Strings.CommunicationError);
                }
            }
            return result;
        }
    }
}
