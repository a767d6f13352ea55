/*
 * Stores the device variable structure from a ResponseCommand9 as this item's validation data. Any
 * other response type does not reach the base call, so the stored data stays as it was.
 */
using Landezo.WirelessHART_Ethernet_Common.Data;
using EH.Hart.Communication.Protocol.Responses;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
    public class OpcDeviceVariableStructure : ValidationItem
    {
        #region ValidationItem Members

        public override void SetValidationData(object data)
        {
            if (data is ResponseCommand9)
            {
                base.SetValidationData((data as ResponseCommand9).DeviceVariableStructure);
            }
        }

        #endregion
    }
}
