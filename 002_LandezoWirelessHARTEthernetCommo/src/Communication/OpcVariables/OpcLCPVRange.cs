/*
 * Hands only the LCPVRange of a ResponseCommand2 to the base ValidationItem.
 */
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Responses;
using EH.OpcDa.Common.Logging;
using EH.OpcDa.Common.DataTypes;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcLCPVRange : ValidationItem
    {
        public override void SetValidationData(object data)
        {   
            // Any other data type is ignored, and the base is not called.
            if (data is ResponseCommand2)
            {
                base.SetValidationData((data as ResponseCommand2).LCPVRange);
            }
        }
    }
}
