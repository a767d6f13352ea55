/*
 * Validation item that takes its data from the Message part of a ResponseCommand12.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcMessage : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand12)
            {
                base.SetValidationData((data as ResponseCommand12).Message);
            }
        }
    }
}
