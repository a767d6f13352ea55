/*
 * Validation item that takes its data from the ExtendedDiagnostics part of a ResponseCommand48.
 */
using EH.Hart.Communication.Protocol.Responses;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcExtendedDiagnostics : ValidationItem
    {
        public override void SetValidationData(object data)
        {
            // Data of any other type is dropped without calling the base.
            if (data is ResponseCommand48)
            {
                base.SetValidationData((data as ResponseCommand48).ExtendedDiagnostics);
            }
        }
    }
}
