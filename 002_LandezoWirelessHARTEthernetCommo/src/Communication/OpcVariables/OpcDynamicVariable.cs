/*
 * Validation item that takes its data from the DynamicVariable part of a ResponseCommand1.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcDynamicVariable : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand1)
            {
                base.SetValidationData((data as ResponseCommand1).DynamicVariable);
            }
        }
    }
}
