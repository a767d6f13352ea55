/*
 * Runs one burst configuration for the device that CommBusinessLogic marks as under burst
 * configuration. The step in InternalRun starts as Initialize. Initialize builds a
 * BurstConfigurationComponent from the gateway's and the device's addressing plus the device's
 * burst configuration data, then switches the step to Continue. Continue advances that component
 * at most once per Frequency milliseconds and copies its progress message to the device until the
 * component leaves the Active state. Completed runs on the final state or on any exception: it
 * resets the step to Initialize, drops the component and reports the outcome to CommBusinessLogic.
 */
using System;
using EH.Hart.Communication.Component;
using EH.Hart.Communication.Protocol.Data;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines
{
    public class StateMachineBurstConfiguration : StateMachineBase
    {
        #region Private constant(s)

        /// <summary>
        /// Minimum spacing in milliseconds between two steps of the component; Continue acts only
        /// once more than this has elapsed since LastRequestTime.
        /// </summary>
        private const int Frequency = 1000;

        #endregion

        #region Private propert(y/ies)

        private BurstConfigurationComponent BurstConfigurationComponent { get; set; }

        /// <summary>
        /// Environment.TickCount masked to a non-negative value, taken when the component is
        /// created and again after each step.
        /// </summary>
        private int LastRequestTime { get; set; }

        #endregion

        public StateMachineBurstConfiguration(CommBusinessLogic commBusinessLogic) : base(commBusinessLogic)
        {
            InternalRun = Initialize;
        }

        /// <summary>
        /// The machine may only run while CommBusinessLogic reports a burst in progress.
        /// </summary>
        protected override bool CanRun()
        {
            return CommBusinessLogic.BurstRunning();
        }

        private void Initialize()
        {
            try
            {
                Device device = CommBusinessLogic.DeviceUnderBurstConfiguration;

                // The casts expect the gateway identity to be a DeviceIdentity and the device data
                // a SubDeviceIdentity; a failed cast lands in the catch below and ends the run as
                // failed.
                BurstConfigurationComponent = new BurstConfigurationComponent(CommBusinessLogic.CommunicationComponent,
                                                                              ((DeviceIdentity)CommBusinessLogic.Gateway.OpcDeviceIdentity.Data).LongAddress,
                                                                              ((SubDeviceIdentity)device.Data).LongAddress,
                                                                              ((SubDeviceIdentity)device.Data).Card,
                                                                              ((SubDeviceIdentity)device.Data).Channel,
                                                                              device.BurstConfigurationData);

                LastRequestTime = Environment.TickCount & Int32.MaxValue;
                InternalRun = Continue;
            }
            catch (Exception e)
            {
                Log.Error(this, e.Message);
                Log.Error(this, e.StackTrace);
                Completed(false, e.Message);
            }
        }

        private void Continue()
        {
            try
            {
                // Masked difference tolerates the TickCount wrap; one step per Frequency ms.
                int deltaT = (Environment.TickCount - LastRequestTime) & Int32.MaxValue;

                // Example: with LastRequestTime 5000, a TickCount of 6000 gives 1000, which is not
                // greater, so nothing happens; at 6001 the step runs and the time is taken again.
                if (deltaT > Frequency)
                {
                    LastRequestTime = Environment.TickCount & Int32.MaxValue;
                    Device device = CommBusinessLogic.DeviceUnderBurstConfiguration;

                    if (BurstConfigurationComponent.CurrentState == States.Active)
                    {
                        // The message is stored before Continue, so the device shows the message
                        // the component left after its previous step.
                        device.SetLastBurstConfigurationInfo(BurstConfigurationComponent.LastInfoMessage);
                        BurstConfigurationComponent.Continue();
                    }
                    else
                    {
                        // Any state other than Active ends the run, and it counts as successful
                        // only for States.Success.
                        Completed(BurstConfigurationComponent.CurrentState == States.Success, BurstConfigurationComponent.LastInfoMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(this, e.Message);
                Log.Error(this, e.StackTrace);
                Completed(false, e.Message);
            }
        }

        private void Completed(bool success, string message)
        {
            // The step is reset first so that the next invocation starts a fresh configuration
            // with a new component.
            InternalRun = Initialize;
            BurstConfigurationComponent = null;

            CommBusinessLogic.DeviceUnderBurstConfiguration.SetLastBurstConfigurationInfo(message);
            CommBusinessLogic.BurstConfigurationCompleted();
        }
    }
}
