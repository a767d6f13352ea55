/*
 * Discovers every device behind a gateway by reading sub-device identities at addresses 0, 1, 2
 * and so on until the first address that gives no answer. Address 0 is the gateway itself and
 * becomes the root element. Each later device that still communicates is filed under its card,
 * then its channel, then its long tag. After the scan the connection is closed and
 * Utils.CreateDeviceTree builds the children of the root from that map. Initialize runs first, and
 * a cancellation at any pass disconnects and returns null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Protocol.Data;
using Landezo.WirelessHART_Ethernet_Common.Configuration;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Resources;

namespace Landezo.WirelessHART_Ethernet_Common.Services.Implementation
{
    public class ServiceOnlineConfiguration : ServiceOnlineBase<CompositeOpcElement, GatewayCommunicationParameters>
    {
        public override CompositeOpcElement Execute(GatewayCommunicationParameters gateway, CancellationToken token)
        {
            CompositeOpcElement root = null;

            Initialize(gateway);

            Exception e;

            if (token.IsCancellationRequested)
            {
                this.CommunicationComponent.Disconnect(out e);
                return null;
            }

            // Every later identity read is addressed through this gateway address.
            var msbGatewayAddr = this.ReadGatewayAddress(gateway);

            CheckOrderCode(msbGatewayAddr);


            // Card number maps to channel number, which maps to the set of long tags seen on that
            // channel.
            var cardChannelLongTagMap = new Dictionary<byte, Dictionary<byte, HashSet<string>>>();

            // Starts at the top of the ushort range so the first increment in the loop wraps it to
            // 0, the gateway's own address.
            ushort subDeviceID = ushort.MaxValue; // means invalid -1

            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    this.CommunicationComponent.Disconnect(out e);
                    return null;
                }

                subDeviceID++;

                // ReSharper disable once InlineOutVariableDeclaration
                SubDeviceIdentity identity;
                // The scan stops at the first failed read, so a device placed after an empty
                // address is never reached.
                if (
                    !this.ReadSubDeviceIdentity(msbGatewayAddr, subDeviceID,
                        out identity))
                {
                    // No device connected to the address -> break
                    break;
                }

                if (subDeviceID == 0)
                {
                    // it is the gateway
                    var longTag = identity.LongTag;
                    // The name comparison runs only when the parameters ask for it, and a mismatch
                    // aborts the whole scan after disconnecting.
                    if (gateway.IsLongTagCheckRequired && !longTag.Equals(gateway.DeviceName))
                    {
                        this.CommunicationComponent.Disconnect(out e);
                        throw new Exception(Strings.LongTagError);
                    }
                    root = new CompositeOpcElement
                    {
                        Device = new ConfiguredDevice
                        {
                            Card = identity.Card,
                            Channel = identity.Channel,
                            DeviceName = longTag
                        },
                        Children = new List<CompositeOpcElement>()
                    };
                }
                else
                {
                    // it is a normal device
                    if (HartMessage.IsDeviceDead(identity.CommunicationStatus))
                    {
                        // the device does not respond --> do not add it to the identified device list
                        continue;
                    }

                    // Card and channel entries are created only when a live device first reports
                    // them, so the map never holds empty cards.
                    if (!cardChannelLongTagMap.ContainsKey(identity.Card))
                    {
                        cardChannelLongTagMap.Add(identity.Card, new Dictionary<byte, HashSet<string>>());
                    }

                    var channelLongTagMap = cardChannelLongTagMap[identity.Card];
                    if (!channelLongTagMap.ContainsKey(identity.Channel))
                    {
                        channelLongTagMap.Add(identity.Channel, new HashSet<string>());
                    }

                    // Tags are kept per channel, so the same long tag on two different channels is
                    // recorded once on each.
                    if (!channelLongTagMap[identity.Channel].Contains(identity.LongTag))
                    {
                        // in case two devices report the same LongTag just the first one is added to the map
                        channelLongTagMap[identity.Channel].Add(identity.LongTag);
                    }
                }
            }


            // Disconnect comes before the tree is built because CreateDeviceTree works only from
            // the collected map.
            this.CommunicationComponent.Disconnect(out e);

            // The root is passed by ref, and if address 0 never answered it is still null at this
            // point.
            Utils.CreateDeviceTree(ref root, cardChannelLongTagMap);

            return root;
        }
    }
}
