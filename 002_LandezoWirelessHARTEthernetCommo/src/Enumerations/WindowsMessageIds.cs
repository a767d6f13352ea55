namespace Landezo.WirelessHART_Ethernet_Common.Enumerations
{
    /// <summary>
    /// Windows messages which are used for service error handling.
    /// </summary>
    public enum WindowsMessageIds : int
    {
        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        MissingConfiguration = 0,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        CorruptedConfiguration = 1,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        NetworkParameterError = 2,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        BusAddressError = 3,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
		CommunicationError = 4,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        LongTagError = 5,

        /// <summary>
        /// IMPORTANT: This value can never be changed due to synchronization reasons.
        /// </summary>
        OrderCodeError = 6,
    }
}
