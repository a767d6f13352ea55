namespace Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables
{
	using EH.Hart.Communication.Protocol.Responses;
    using Landezo.WirelessHART_Ethernet_Common.Data;

	/// <summary>
	/// Class for the TagDescriptorDateStructure OPC variable.
	/// </summary>
	public class OpcTagDescriptorDateStructure : ValidationItem
	{
        #region Public methods

		/// <summary>
		/// Sets the data which is used to validate the value of this variable.
		/// </summary>
        /// <param name="data">The response of command 13 holding the TagDescriptorDateStructure.</param>
        public override void SetValidationData(object data) 
        {
            // Anything other than a command 13 response is ignored and leaves the validation data
            // unchanged.
            ResponseCommand13 data13 = data as ResponseCommand13;
            if (data13 != null)
            {
                base.SetValidationData(data13.TagDescriptorDateStructure);
            }
        }
        
        #endregion
	}
}
