/*
 * Validation item that takes its data from the DynamicVariableStructure part of a
 * ResponseCommand3.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcDynamicVariableStructure : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand3)
            {
                base.SetValidationData((data as ResponseCommand3).DynamicVariableStructure);
            }
        }
    }
}
