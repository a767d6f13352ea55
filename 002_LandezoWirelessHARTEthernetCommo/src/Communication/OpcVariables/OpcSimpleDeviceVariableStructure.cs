/*
 * Validation item that takes its data from the SimpleDeviceVariableStructure part of a
 * ResponseCommand33.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcSimpleDeviceVariableStructure : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand33)
            {
                base.SetValidationData((data as ResponseCommand33).SimpleDeviceVariableStructure);
            }
        }
    }
}
