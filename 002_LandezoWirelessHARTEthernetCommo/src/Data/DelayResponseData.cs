/*
 * Immutable record of a pending HART command number and the last delay response code received for
 * it, with a ToString for log output.
 */
using EH.Hart.Communication.Protocol;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class DelayResponseData
    {
        private readonly byte command;
        private readonly ResponseCodeDelayResponse delayResponseCode;

        #region Constructor(s)

        public DelayResponseData(byte command, ResponseCodeDelayResponse delayResponseCode)
        {
            this.command           = command;
            this.delayResponseCode = delayResponseCode;
        }

        #endregion

        #region Property(ies)

        public byte Command
        {
            get
            {
                return this.command;
            }
        }

        public ResponseCodeDelayResponse DelayResponseCode
        {
            get
            {
                return this.delayResponseCode;
            }
        }

        #endregion

        public override string ToString()
        {
            // The command prints as its decimal number and the code as its own ToString text.
            return string.Format("[Pending command: {0}, Last DR response Code: {1}]", this.Command, this.DelayResponseCode);
        }
    }
}
