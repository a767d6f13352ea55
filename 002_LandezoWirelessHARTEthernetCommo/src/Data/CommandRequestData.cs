using System;
using System.Collections.ObjectModel;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// Data of a transaction
    /// </summary>
    public class CommandRequestData
    {
        #region "Properties"
        /// <summary>
        /// HART transaction command
        /// </summary>
        private readonly byte command;

        /// <summary>
        /// Request data
        /// </summary>
        private readonly ObservableCollection<byte> requestData;

        /// <summary>
        /// Sampling interval in milliseconds
        /// </summary>
        private readonly int samplingInterval;

        /// <summary>
        /// Device that is associated with the command request
        /// </summary>
        private readonly Device device;

        /// <summary>
        /// Last time the request was sent
        /// </summary>
        private int requestTime;

        /// <summary>
        /// Whether it is processed in a polling manner or with a command 74 to the adapter
        /// </summary>
        private bool underDelayResponse;

        /// <summary>
        /// Count the consecutive DR_Busy response codes 
        /// </summary>
        private int consecutiveBusyResponseCodes;

        /// <summary>
        /// The time in milliseconds since when the first consecutive DR_Busy response code occured.
        /// </summary>
        private int timeFirstDrBusy;
        #endregion"

        public CommandRequestData(byte command, ObservableCollection<byte> requestData, int samplingInterval, 
            int requestTime, Device device)
        {
            this.command = command;
            this.requestData = requestData;
            this.samplingInterval = samplingInterval;
            this.requestTime = requestTime;
            this.device = device;
            this.underDelayResponse = false;
            ConsecutiveBusyResponseCodes = 0;
        }

        #region "Properties"

        public byte Command
        {
            get { return this.command; }
        }

        public ObservableCollection<byte> RequestData
        {
            get { return this.requestData; }
        }

        public int SamplingInterval
        {
            get { return this.samplingInterval; }
        }

        public int RequestTime
        {
            get { return this.requestTime; }
            set { this.requestTime = value; }
        }

        public Device Device
        {
            get { return this.device; }
        }

        public bool UnderDelayResponse
        {
            get { return this.underDelayResponse; }
            set { this.underDelayResponse = value; }
        }

        public int ConsecutiveBusyResponseCodes
        {
            get { return this.consecutiveBusyResponseCodes; }
            set { this.consecutiveBusyResponseCodes = value; }
        }

        /// <summary>
        /// Only meaningful while ConsecutiveBusyResponseCodes is above zero; it is set on the first
        /// busy answer of a run.
        /// </summary>
        private int TimeFirstDrBusy { get { return this.timeFirstDrBusy; } set { this.timeFirstDrBusy = value; } }
        #endregion"

        #region "Public"

        public void ResetDrBusyCounter()
        {
            ConsecutiveBusyResponseCodes = 0;
        }

        /// <summary>
        /// Increment our counter by 1 to determine how many consecutive DR_Busy response codes occured
        /// </summary>
        public void IncrementDrBusyCounter()
        {
            ConsecutiveBusyResponseCodes++;
            // The start time is taken only for the first busy answer, so later ones do not push
            // back the dead-device timeout.
            if (ConsecutiveBusyResponseCodes == 1)
            {
                TimeFirstDrBusy = Environment.TickCount & Int32.MaxValue;
            }
        }

        /// <summary>
        /// If the device did not responsed to the request withing a specified timeout to the current dr_busy response,
        /// we assume that the device is dead
        /// </summary>
        /// <param name="timeout">Timeout value in milliseconds</param>
        /// <returns>
        /// True, if the request has failed without a response
        /// False, if the device either did not get a dr_busy response after the first (last?) transaction
        /// or the current dr_busy response is within the timeout value
        /// </returns>
        public bool CheckForDeadDevice(int timeout)
        {
            // Uses the same 31-bit masked elapsed time as the scheduler, so a TickCount wrap does
            // not break the comparison.
            return ConsecutiveBusyResponseCodes > 0 && ((Environment.TickCount - TimeFirstDrBusy) & Int32.MaxValue) > timeout;
        }

        public override string ToString()
        {
            try
            {
                // Falls back to an empty string when Device or its identification is not set.
                return string.Format("[CommandRequestData Command: {0}, Device: {1}]", Command, Device.DeviceIdentification.LongTag);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion
    }
}
