// File:    OpcDeviceIdentity.cs
// Created: 2012-02-03 10:52:32
// Purpose: Definition of Class OpcDeviceIdentity

using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcDeviceIdentity : ValidationItem
    {
        /// <summary>
        /// Only a command 0 response updates the validation data, using its DeviceIdentity. Any
        /// other object, including null, leaves the item unchanged.
        /// </summary>
        public override void SetValidationData(object data)
        {
            if (data is ResponseCommand0)
            {
                base.SetValidationData((data as ResponseCommand0).DeviceIdentity);
            }

        }
    }
}
