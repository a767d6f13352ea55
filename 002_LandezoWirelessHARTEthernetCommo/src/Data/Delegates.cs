/*
 * Signature for reading one OPC variable by id into an OpcResponseData, returning success.
 */
namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    #region Delegates

    delegate bool ReadOpcVariableDelegate(byte opcId, out OpcResponseData responseData);

    #endregion Delegates
}
