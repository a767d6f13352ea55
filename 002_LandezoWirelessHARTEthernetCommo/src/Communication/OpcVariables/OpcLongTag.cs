/*
 * Validation item that takes its data from the LongTag part of a ResponseCommand20.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcLongTag : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand20)
            {
                base.SetValidationData((data as ResponseCommand20).LongTag);
            }
        }
    }
}
