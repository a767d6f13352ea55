/*
 * Checks that the configured gateway can be reached and then measures how fast it answers.
 * Sub-device 0 must return an identity whose long tag equals the configured device name, or an
 * exception is thrown after disconnecting. The method then times ten gateway address reads with
 * Environment.TickCount and returns the average in milliseconds. A cancellation returns 0.
 */
using System;
using System.Threading;
using EH.Hart.Communication.Protocol.Data;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Resources;

namespace Landezo.WirelessHART_Ethernet_Common.Services.Implementation
{
    public class ServiceOnlineTest : ServiceOnlineBase<int, GatewayCommunicationParameters>
    {
        public override int Execute(GatewayCommunicationParameters gateway, CancellationToken token)
        {
            Initialize(gateway);

            Exception e;

            if (token.IsCancellationRequested)
            {
                this.CommunicationComponent.Disconnect(out e);
                return 0;
            }

            var msbGatewayAddr = this.ReadGatewayAddress(gateway);

            this.CheckOrderCode(msbGatewayAddr);

            // ReSharper disable once InlineOutVariableDeclaration
            SubDeviceIdentity idn;
            // Address 0 is the gateway itself, so a failed read here means the gateway did not
            // answer.
            if (!this.ReadSubDeviceIdentity(msbGatewayAddr, 0, out idn))
            {
                this.CommunicationComponent.Disconnect(out e);
                throw new Exception(Strings.CommunicationError);
            }
            var longTag = idn.LongTag;
            // Unlike the configuration scan, this name check always runs.
            if (!longTag.Equals(gateway.DeviceName))
            {
                this.CommunicationComponent.Disconnect(out e);
                throw new Exception(Strings.LongTagError);
            }

            var start = Environment.TickCount;
            const int NumOfGatewayReads = 10;
            for (int i = 0; i < NumOfGatewayReads; i++)
            {
                if (token.IsCancellationRequested)
                {
                    this.CommunicationComponent.Disconnect(out e);
                    return 0;
                }

                this.ReadGatewayAddress(gateway);
            }

            var end = Environment.TickCount;

            // The subtraction happens before the &, and the mask clears the sign bit so the
            // elapsed time is never negative.
            var responseTime = end - start & int.MaxValue;

            this.CommunicationComponent.Disconnect(out e);

            // Integer division truncates, so 47 ms over 10 reads gives 4.
            return responseTime/NumOfGatewayReads;
        }
    }
}
