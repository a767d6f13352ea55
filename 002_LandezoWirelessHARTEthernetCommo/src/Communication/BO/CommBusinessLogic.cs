// File:    CommBusinessLogic.cs
// Created: 2012-06-12 3:46:45 PM
// Purpose: Definition of Class CommBusinessLogic

using System;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Communication.BO.StateMachines;
using EH.Hart.Communication.Component;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Requests;
using EH.Hart.Communication.Protocol.Responses;
using EH.Hart.Communication.Resource;
using EH.Hart.Communication.Udp;
using Landezo.WirelessHART_Ethernet_Common.Configuration;
using Landezo.WirelessHART_Ethernet_Common.Data;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Landezo.WirelessHART_Ethernet_Common.Communication.BO
{
    /// <summary>
    /// Polls HART devices through one gateway. The constructor wires together the communication
    /// component, the request scheduler and seven state machines. A thread-pool thread then runs
    /// those machines in order until it is stopped. Response, error and dead-device handling here
    /// update device OPC values and the server counters.
    /// </summary>
    public class CommBusinessLogic
    {
        private const string ClassName = "Landezo.WirelessHART_Ethernet_Common.Communication.BO.CommBusinessLogic";

        /// <summary>
        /// Milliseconds of consecutive DR_Busy responses after which a request's device is queued
        /// for a dead-device check. ResetRequestTime also uses it to cap how long a request with a
        /// longer sampling interval waits after a reset.
        /// </summary>
        private const int CheckDeadDeviceTimeout = 60000;

        #region "Properties"

        public DataManager DataManager { get; private set; }

        internal RequestScheduler RequestScheduler { get; private set; }

        internal Gateway Gateway { get; private set; }

        internal CommunicationComponent CommunicationComponent
        {
            get; private set;
        }

        public OpcReadManager OpcReadManager { get; set; }

        public OpcReadManager OpcWriteManager { get; set; }

        internal ServerStatus ServerStatus { get; set; }

        internal int MaxDRBuffers { get; set; }

        /// <summary>
        /// Devices keyed by long tag that are queued for a dead-device check.
        /// TryEnqueueDeadDeviceCheckRequest adds at most one entry per tag, and only for a device
        /// that is still alive.
        /// </summary>
        internal Dictionary<string, Device> BusyDeviceCollection { get; set; }

        /// <summary>
        /// Non-null while a burst configuration is in progress, and TryConfigureBurst refuses a new
        /// burst while it is set. It is set by StartBurstConfiguration and cleared by
        /// BurstConfigurationCompleted.
        /// </summary>
        internal Device DeviceUnderBurstConfiguration { get; private set; }

        /// <summary>
        /// Static and reassigned on every constructor call. The static GetUnitDescription overloads
        /// therefore need an instance to have been built first, and they use the list of the most
        /// recent one.
        /// </summary>
        private static DeviceVariableClassificationElementList OpcDeviceVariableClassificationElementList { get; set; }

        /// <summary>
        /// Serializes StartCommunication and StopCommunication around the CommunicationRunning
        /// flag, so that a second call does not queue another communication thread while one is
        /// marked running.
        /// </summary>
        private Mutex CommunicationMutex { get; set; }

        private AutoResetEvent StopCommunicationEvent { get; set; }

        /// <summary>
        /// Set by CommunicationThread as its last step; StopCommunication waits on it for up to
        /// 5000 ms.
        /// </summary>
        private AutoResetEvent TerminatedCommunicationEvent { get; set; }

        private bool CommunicationRunning { get; set; }

        private List<StateMachineBase> StateMachines { get; set; }

        /// <summary>
        /// First index in StateMachines run from the OnIdle callback. With the list built in the
        /// constructor, 5 selects the StateMachineOpcRead and StateMachineOpcWrite entries.
        /// </summary>
        private int IdleMachineStartIndex { get; set; }

        /// <summary>
        /// Currently used DR buffers
        /// </summary>
        private int DRBuffersInUse { get; set; }
        #endregion

        #region "Public"
        #region "Ctor"
        public CommBusinessLogic(DataManager dataManager)
        {
            // Created from the gateway configuration before DataManager is assigned, so it reads
            // that configuration through the parameter.
            CommunicationComponent = new CommunicationComponent(IPAddress.Parse(dataManager.GatewayConfiguration.Gateway.IpAddress), dataManager.GatewayConfiguration.Gateway.Port, dataManager.GatewayConfiguration.Gateway.CommunicationTimeout);

            RequestScheduler = new RequestScheduler(this);

            BusyDeviceCollection = new Dictionary<string, Device>();

            DataManager = dataManager;

            // Back-reference so the data manager can reach this object.
            DataManager.CommBusinessLogic = this;

            MaxDRBuffers = 10;
            DRBuffersInUse = 0; 

            Gateway = DataManager.Gateway;

            this.CommunicationMutex = new Mutex();

            this.StopCommunicationEvent = new AutoResetEvent(false);

            this.TerminatedCommunicationEvent = new AutoResetEvent(false);

            this.CommunicationRunning = false;

            this.ServerStatus = new ServerStatus();

            OpcReadManager = new OpcReadManager();
          
            OpcWriteManager = new OpcReadManager();

            // Must follow the creation of RequestScheduler and the assignment of DataManager,
            // because it walks DataManager.Devices into the scheduler.
            FillRequestScheduler();

            this.IdleMachineStartIndex = 5;

            // Order matters. CommunicationThread runs these entries in list order on every pass,
            // and Idle runs only the entries from IdleMachineStartIndex on. Inserting an entry
            // before index 5 would therefore change which machines run on idle.
            this.StateMachines = new List<StateMachineBase>() { new StateMachineIdentifyGateway(this),
                                                                new StateMachineIdentifyDevices(this),
                                                                new StateMachineReadData(this),
                                                                new StateMachineCheckForDeadDevices(this),
                                                                new StateMachineBurstConfiguration(this),
                                                                new StateMachineOpcRead(this),
                                                                new StateMachineOpcWrite(this)};

            OpcDeviceVariableClassificationElementList = new DeviceVariableClassificationElementList();
            OpcDeviceVariableClassificationElementList.Initialize();
        }
        #endregion

        public static string GetUnitDescription(byte classification, byte unitsCode)
        {
            // Universal unit codes are looked up by code alone and ignore the classification.
            // Other codes need a match on both classification and code, and an unknown pair yields
            // an empty string.
            if (OpcDeviceVariableClassificationElementList.IsUnitCodeUniversal(unitsCode))
            {
                //since this is an universal unit, just try to get the description from the global unit list
                return GetUnitDescription(unitsCode);
            }

            var findDeviceVariableClassificationElement = OpcDeviceVariableClassificationElementList.FindDeviceVariableClassificationElement(classification, unitsCode);
            if (findDeviceVariableClassificationElement == null)
            {
                return string.Empty;
            }

            return findDeviceVariableClassificationElement.Description;
        }

        public static string GetUnitDescription(byte unitsCode)
        {
            var deviceVariableClassificationElement = OpcDeviceVariableClassificationElementList.FindDeviceVariableClassificationElement(unitsCode);

            if (deviceVariableClassificationElement == null)
            {
                return string.Empty;
            }

            return deviceVariableClassificationElement.Description;
        }

        /// <summary>
        /// Starts communication thread
        /// </summary>
        public void StartCommunication()
        {
            // A Mutex has thread affinity, so ReleaseMutex below must run on this same thread. The
            // flag check means a repeated call queues no second thread.
            this.CommunicationMutex.WaitOne();

            if (!this.CommunicationRunning)
            {
                this.CommunicationRunning = true;

                ThreadPool.QueueUserWorkItem(this.CommunicationThread);
            }

            this.CommunicationMutex.ReleaseMutex();
        }

        /// <summary>
        /// Stops communication thread
        /// </summary>
        public void StopCommunication()
        {
            this.CommunicationMutex.WaitOne();

            if (this.CommunicationRunning)
            {
                this.CommunicationRunning = false;

                // The stop event ends the loop in CommunicationThread. The wait then gives that
                // thread up to 5000 ms to reset the connection and signal termination, and returns
                // after that time in any case. The mutex stays held meanwhile, so a concurrent
                // StartCommunication blocks until this call finishes.
                this.StopCommunicationEvent.Set();

                this.TerminatedCommunicationEvent.WaitOne(5000);
            }
            this.CommunicationMutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns the HART response as a result of HART reuqest sent
        /// </summary>
        /// <param name="request">HART request to be executed</param>
        /// <param name="requestData">Parameter used for loggin the timoeout</param>
        /// <param name="response">The HART response</param>
        /// <returns>
        /// true if a response arrived
        /// false if the udp transaction timed out or the communication was aborted
        /// </returns>
        public bool ExecuteCompleteTransaction(RequestBaseHartPdu request, CommandRequestData requestData, out ResponseHartPduBase response)
        {
            // Masking the sign bit keeps tick values in 0..Int32.MaxValue, so differences masked
            // the same way stay correct when Environment.TickCount wraps.
            var now = Environment.TickCount & Int32.MaxValue;

            if(requestData != null)
            {
                // The request is stamped before it is sent, so RequestShouldBeSent measures the
                // sampling interval from the send time, not from the arrival of the response.
                requestData.RequestTime = now;
                var message = string.Format("TransactionRequest: now: {0}, device: {1}, command: {2}, requestTime: {3}, " +
                                            "samplingInterval: {4}", now, requestData.Device.DeviceIdentification.LongTag, requestData.Command, 
                                            requestData.RequestTime, requestData.SamplingInterval);
                Log.Debug(this, message);
            }
            else
            {
                // Without request data only the message id is logged, and no request time is
                // changed.
                Log.Debug(this, string.Format("TransactionRequest: now: {0}, HART message Id: {1}", now, request.MessageId));
            }

            // Returns true when a response arrived, false on timeout or abort.
            return CommunicationComponent.ExecuteTransaction(request, out response);
        }

        /// <summary>
        /// Check if a HART request can be sent by the communication thread
        /// </summary>
        public bool CanSendRequest()
        {
            // Only the connection state is checked; TryConfigureBurst uses this as its first
            // condition.
            return CommunicationComponent.Connected;
        }

        /// <summary>
        /// Reset request time
        /// </summary>
        /// <param name="request">Request for that to reset the request time</param>
        internal static void ResetRequestTime(CommandRequestData request)
        {
            // Puts the next send at most CheckDeadDeviceTimeout ms away. With SamplingInterval
            // 5000, the request time becomes now and the request is due after 5000 ms. With
            // SamplingInterval 300000, the request time becomes now minus 240000, so the delta in
            // RequestShouldBeSent exceeds 300000 after about 60000 ms.
            if (request.SamplingInterval <= CheckDeadDeviceTimeout)
            {
                request.RequestTime = Environment.TickCount & Int32.MaxValue;
            }
            else
            {
                request.RequestTime = (Environment.TickCount - (request.SamplingInterval - CheckDeadDeviceTimeout)) & Int32.MaxValue;
            }
        }

        /// <summary>
        /// Reset connection and disconnect the channel
        /// </summary>
        internal void ResetCommunication()
        {
            Exception e;
            
            // The exception returned by Disconnect is discarded. Besides closing the channel, the
            // gateway is invalidated, its command request times are reset and the DR buffer count
            // goes back to 0. This runs after too many timeouts, on an abort event and when the
            // communication thread ends.
            CommunicationComponent.Disconnect(out e);

            Gateway.Invalidate();
            
            Gateway.ResetCommandRequestTime();

            ResetDRBuffers();
        }

        /// <summary>
        /// Process the timeout if occured
        /// </summary>
        internal void ProcessTimeout()
        {
            // Resets only once the component's consecutive-timeout counter reaches the configured
            // maximum. For example, with a maximum of 3, a counter of 2 does nothing and a counter
            // of 3 resets the communication.
            if (this.CommunicationComponent.TimeoutRetryCounter >= this.DataManager.GatewayConfiguration.Gateway.MaxTimeoutRetryValue)
            {
                Log.Error(this, string.Format("The communication is now reset after max consecutive timeout value reached. Current max retry value: {0}", 
                    this.DataManager.GatewayConfiguration.Gateway.MaxTimeoutRetryValue));

                //device timeout
                ResetCommunication();
            }
        }

        /// <summary>
        /// Handles a device identified as dead; if it is an adapter, all devices
        /// on the same card are handled as dead too
        /// </summary>
        /// <param name="device">Device which has been identified as so</param>
        internal void CompleteHandleDeadDevice(Device device)
        {
            // The device itself is handled first. TryHandleDeadAdapter then extends the handling
            // to the other channels on the same card when the device sits on channel 0.
            this.HandleDeadDevice(device);

            this.TryHandleDeadAdapter(device);
        }

        internal bool ProcessHartPduResponse(CommandRequestData request, ResponseHartPduBase response)
        {
            // A command 77 response wraps a response from a sub-device. Its status fields are
            // recorded on the gateway, and on success the embedded response is processed by a
            // recursive call with the same request, which then takes the device branch below.
            if (response is ResponseCommand77)
            {
                var gateway = this.Gateway;
                gateway.OpcCommunicationStatus.SetValidationData(HartMessage.GetCommunicationStatus(response.CommunicationStatus));
                gateway.OpcDeviceStatus.SetValidationData(response.DeviceStatus);

                var communicationStatus = response.CommunicationStatus;
                //a timeout occured
                if (HartMessage.CommunicationStatusError(communicationStatus))
                {
                    // On a communication error, the OPC variables for this command are invalidated
                    // on the request's device and false is returned; no response-code handling
                    // follows.
                    request.Device.InvalidateOpcVariables(request.Command);

                    return false;
                }

                var responseCodeClass = HartMessage.GetResponseCodeClass(communicationStatus);

                if (responseCodeClass == ResponseCodeClass.ResponseClassError)
                {
                    Log.Debug(this, "ProcessHartPduResponse: response code error from command 77: Request " + request + ", Response Code " +
                        communicationStatus);

                    ProcessResponseError(request, communicationStatus);
                }
                else
                {
                    // A successful gateway response ends any DR_Busy streak for the request, even
                    // before the embedded response is examined.
                    request.ResetDrBusyCounter();

                    ResponseHartPduBase embeddedResponse = response.EmbeddedResponse;
                    if (embeddedResponse != null)
                    {
                        // The result of the recursive call is not used; this call returns true
                        // once the gateway's own status shows no error.
                        ProcessHartPduResponse(request, embeddedResponse);
                    }
                    else
                    {
                        Log.Debug(this, "ProcessHartPduResponse: response from command 77 WITHOUT embedded response: " +
                            request);
                    }
                }
            }
            else
            {
                var device = request.Device;

                // Status values are recorded on the device before the error checks, so they are
                // updated even for a failed response.
                device.OpcCommunicationStatus.SetValidationData(HartMessage.GetCommunicationStatus(response.CommunicationStatus));
                device.OpcDeviceStatus.SetValidationData(response.DeviceStatus);

                var communicationStatus = response.CommunicationStatus;
                //a timeout occured
                if (HartMessage.CommunicationStatusError(communicationStatus))
                {
                    device.InvalidateOpcVariables(request.Command);

                    return false;
                }

                var responseCodeClass = HartMessage.GetResponseCodeClass(communicationStatus);

                if (responseCodeClass == ResponseCodeClass.ResponseClassError)
                {
                    ProcessResponseError(request, communicationStatus);
                }
                else
                {
                    request.ResetDrBusyCounter();

                    // A completed delayed response frees one DR buffer, and an incomplete one is
                    // handed to the scheduler to be cached as the last request. In both cases the
                    // OPC variables are then set from the response.
                    bool isResponseCompleted = device.HandleDelayResponse(response);
                    if (isResponseCompleted)
                    {
                        ReleaseDRBuffer();
                    }
                    else
                    {
                        this.RequestScheduler.TrySetLastRequestCached(request);
                    }

                    device.SetOpcVariables(response);
                }
            }

            return true;
        }

        /// <summary>
        /// Check if a request should be sent
        /// </summary>
        /// <param name="data">The request to be checked</param>
        /// <returns>True, if the request should be sent, false otherwise</returns>
        internal bool RequestShouldBeSent(CommandRequestData data)
        {
            int now = Environment.TickCount;

            // The masked difference handles tick wrap. With RequestTime 2147483640 and a masked
            // now of 5, (5 - 2147483640) & Int32.MaxValue is 13. Using the unmasked now gives the
            // same delta, because the mask keeps only the low 31 bits.
            var delta = (now - data.RequestTime) & Int32.MaxValue;

            // The test is strictly greater. A request whose time was set to exactly now minus
            // SamplingInterval becomes due after one more millisecond.
            var retValue = (delta > data.SamplingInterval);

            if (retValue)
            {
                Log.Debug(ClassName, string.Format("RequestShouldBeSent: now: {0}, device: {1}, command: {2}, " +
                    "requestTime: {3}, samplingInterval: {4}, delta {5}", 
                    now, data.Device.DeviceIdentification.LongTag, data.Command, data.RequestTime,
                    data.SamplingInterval, delta));
            }

            return retValue;
        }

        /// <summary>
        /// Add a DR buffer in the box for the devices
        /// </summary>
        /// <returns>
        /// Always true
        /// </returns>
        internal bool TryAddDRBuffer()
        {
            // Returns true unconditionally and changes no buffer count.
            return true;
        }

        /// <summary>
        /// Try to configure a new burst to the specified device
        /// </summary>
        /// <param name="device">Device that has to be configured</param>
        /// <returns>true if supported, fase otherwise</returns>
        internal bool TryConfigureBurst(Device device, out string message)
        {
            var success = true;
            message = "Burst configuration has started.";

            // Conditions are checked in order, and the first failure sets the message. The burst
            // starts only if all three pass, by recording the device as the one under
            // configuration.
            if (!this.CanSendRequest())
            {
                message = "There is no communication with the underlying hardware.";
                success = false;
            }
            else if (!device.IsValid)
            {
                message = "This device has not been identified yet.";
                success = false;
            }
            else if (BurstRunning())
            {
                message = "A burst configuration is already running.";
                success = false;
            }

            if (success)
            {
                StartBurstConfiguration(device);
            }

            return success;
        }

        /// <summary>
        /// Check if a burst is currently running
        /// </summary>
        /// <returns>True if the burst is currently running, false otherwise</returns>
        internal bool BurstRunning()
        {
            return this.DeviceUnderBurstConfiguration != null;
        }

        /// <summary>
        /// Called when a configuration has been completed
        /// </summary>
        internal void BurstConfigurationCompleted()
        {
            this.DeviceUnderBurstConfiguration = null;
        }

        /// <summary>
        /// Check if the device is currently configuring the burst
        /// </summary>
        /// <param name="device">Device to be checked</param>
        /// <returns>true if the device is under burst configuration; false otherwise</returns>
        internal bool IsUnderBurstConfiguration(Device device)
        {
            // Reference comparison, so only the exact Device object passed to TryConfigureBurst
            // matches.
            return object.ReferenceEquals(this.DeviceUnderBurstConfiguration, device);
        }
        #endregion"
        #region "Private"
        private void StartBurstConfiguration(Device device)
        {
            this.DeviceUnderBurstConfiguration = device;
        }

        private void ReleaseDRBuffer()
        {
            // Decrements without going below 0: 2 becomes 1, and 0 stays 0.
            if (DRBuffersInUse > 0)
            {
                DRBuffersInUse--;
            }
            else
            {
                DRBuffersInUse = 0;
            }
        }

        private void ResetDRBuffers()
        {
            DRBuffersInUse = 0;
        }

        private void TryHandleDeadAdapter(Device device)
        {
            //we need here the original device; we are just checking the channel, because
            //the rest should be the same for an adapter
            if(device.IsValid)
            {
                // Device.Data is cast to SubDeviceIdentity, so a valid device must carry that
                // type. Channel 0 marks the adapter on a card. For card 3 channel 0, every valid
                // device with card 3 and a nonzero channel is handled as dead too, while devices
                // on other cards are untouched.
                var subDeviceIdentity = (SubDeviceIdentity)device.Data;
                if (subDeviceIdentity.Channel == 0)
                {
                    //it is the adapter; we have to set all subdevices with the same card number
                    //to out of live
                    
                    foreach (var iterDevice in this.DataManager.Devices)
                    {
                        if(iterDevice.IsValid)
                        {

                            var identity = (SubDeviceIdentity)iterDevice.Data;
                            if (identity.Card == subDeviceIdentity.Card &&
                                identity.Channel != 0)
                            {
                                this.HandleDeadDevice(iterDevice);
                            }
                        }
                    }
                }
            }
        }

        private void Idle(object sender)
        {
            // Called through CommunicationComponent.OnIdle, which is subscribed only while
            // CommunicationThread runs. It runs only the tail of StateMachines, from
            // IdleMachineStartIndex to the end.
            for (var i = this.IdleMachineStartIndex; i < StateMachines.Count; i++)
            {
                StateMachines[i].Run();
            }
        }

        /// <summary>
        /// Send command 131 with dr of the local gateway and the device specified in the parameter
        /// </summary>
        /// <param name="device">Device to be checked</param>
        private void FlushDrBuffers(Device device)
        {
            Log.Debug(this, "FlushDrBuffers: send command 131, Flush Delay Response Buffers for device: " +
                            device.DeviceIdentification.LongTag + ".");

            // Command 131 is addressed with the gateway's long address and the device's long
            // address. A timeout is only logged, and the DR buffer count is reset to 0 whether or
            // not a response arrived.
            var gatewayId = (SubDeviceIdentity)Gateway.Data;
            var deviceId = (SubDeviceIdentity)device.Data;

            ResponseHartPduBase response;
            // ExecuteTransaction returns true when a response arrived, so this branch runs on
            // timeout.
            var isResponse = CommunicationComponent.ExecuteTransaction(new RequestBaseHartPdu(131,
                gatewayId.LongAddress, deviceId.LongAddress), out response);
            if (!isResponse)
            {
                Log.Error(this, "FlushDrBuffers: response command 131 timeout.");
            }

            ResetDRBuffers();
        }

        /// <summary>
        /// Remove the device from the device list of the adapter, to whom it is connected
        /// </summary>
        /// <param name="device">Device to remove</param>
        private void HandleDeadDevice(Device device)
        {
            // IsAlive is read before SetOutOfLiveList, so the flush is sent only when the device
            // goes from alive to dead. Handling an already dead device again sends no command 131.
            var wasAlive = device.IsAlive;

            device.SetOutOfLiveList();

            if (wasAlive)
            {
                FlushDrBuffers(device);
            }
        }

        /// <summary>
        /// Try to request 48 command. That is, whether the device is dead or not
        /// </summary>
        /// <param name="request">Request to be checked whether device is dead</param>
        private void TryEnqueueDeadDeviceCheckRequest(CommandRequestData request)
        {
            Device dev;
            // TryGetValue is checked before Add because Dictionary.Add throws on a duplicate key.
            // A device that is already queued, or no longer alive, is skipped without logging.
            if (request.Device.IsAlive && !this.BusyDeviceCollection.TryGetValue(request.Device.DeviceIdentification.LongTag, out dev))
            {
                //there is not another request that want to check if the device is dead
                this.BusyDeviceCollection.Add(request.Device.DeviceIdentification.LongTag, request.Device);

                Log.Info(this, "TryEnqueueDeadDeviceCheckRequest consecutive DR_Busy: " + request.Device.DeviceIdentification.LongTag +
                    ", " + request.Command + ", " + request.ConsecutiveBusyResponseCodes);
            }

        }

        /// <summary>
        /// Process response code error
        /// </summary>
        /// <param name="request">Request to be processed with error code</param>
        /// <param name="responseCode">Received response code</param>
        private void ProcessResponseError(CommandRequestData request, byte responseCode)
        {
            var device = request.Device;

            // A DR dead code counts the response and handles the device as dead, including the
            // rest of its card when it is an adapter.
            if (responseCode == (byte)ResponseCodeError.DrDeviceNotResponding)
            {
                this.ServerStatus.ReceivedResponsesDrDead++;
                CompleteHandleDeadDevice(device);
            }
            else if (32 <= responseCode && responseCode <= 36)
            {
                this.RequestScheduler.TrySetLastRequestDelayed(request);

                if (responseCode == (byte)ResponseCodeError.DrOperationalDeviceBusy)
                {
                    request.IncrementDrBusyCounter();
                    this.ServerStatus.ReceivedResponsesDrBusy++;
                    // After more than CheckDeadDeviceTimeout ms of uninterrupted DR_Busy
                    // responses, the device is queued for a dead-device check and the streak
                    // restarts. The next busy response then opens a new 60000 ms window.
                    if (request.CheckForDeadDevice(CommBusinessLogic.CheckDeadDeviceTimeout))
                    {
                        this.TryEnqueueDeadDeviceCheckRequest(request);

                        request.ResetDrBusyCounter();
                    }
                }
                else if (responseCode == (byte)ResponseCodeError.DrInitiated)
                {
                    this.ServerStatus.ReceivedResponsesDrInit++;
                    // DR initiated and DR running each record the command and code on the device
                    // as its delay response data, replacing any earlier value.
                    device.DelayResponseData = new DelayResponseData(request.Command, (ResponseCodeDelayResponse)ResponseCodeError.DrInitiated);
                }
                else if (responseCode == (byte)ResponseCodeError.DrRunning)
                {
                    this.ServerStatus.ReceivedResponsesDrRunning++;
                    device.DelayResponseData = new DelayResponseData(request.Command, (ResponseCodeDelayResponse)ResponseCodeError.DrRunning);
                }
                else if (responseCode == (byte)ResponseCodeError.DrConflict)
                {
                    this.ServerStatus.ReceivedResponsesDrConflict++;
                }

                // Setting the time to now minus SamplingInterval makes the delta in
                // RequestShouldBeSent equal to the interval. The request is then due on the next
                // check a millisecond later, instead of after a full interval.
                request.RequestTime = (Environment.TickCount - request.SamplingInterval) & Int32.MaxValue;
            }
            else
            {
                // Any other error response code invalidates the OPC variables for this command,
                // without a retry time change.
                device.InvalidateOpcVariables(request.Command);
            }
        }

        private void FillRequestScheduler()
        {
            foreach (var device in DataManager.Devices)
            {
                // Null devices and null command entries are skipped; every other command of every
                // device is added once, at construction.
                if (device != null)
                {
                    foreach (var commandRequestData in device.Commands)
                    {
                        if (commandRequestData != null)
                        {
                            this.RequestScheduler.AddRequest(commandRequestData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event callback method for the abort connection event. This event occurs if the max consecutive timeout
        /// value is reached.
        /// The communication will be reset.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Exception value</param>
        private void Channel_OnAbortConnection(object sender, Exception e)
        {
            // Subscribed to OnAbortConnection only while CommunicationThread runs. It resets the
            // connection the same way ProcessTimeout does once the maximum is reached.
            Log.Error(this, "Channel_OnAbortConnection received: " + e.Message);
            Log.Error(this, "The UDP communication has been interrupted.");

            ResetCommunication();
        }

        /// <summary>
        /// Each percentage is an integer division of a counter by the total received responses,
        /// with 0 when no responses arrived. For example, 25 DR_Busy out of 200 responses logs 12%.
        /// </summary>
        private void LogDRCounters(TimeSpan interval)
        {
            Log.Info(this, string.Format("Total communication running time: {0}, # Received Responses {1}", 
                interval, this.CommunicationComponent.ReceivedResponses));

            Log.Info(this, string.Format("Received: DR_Busy Responses {0} ({1}%)", ServerStatus.ReceivedResponsesDrBusy,
                this.CommunicationComponent.ReceivedResponses == 0 ? 0 : ServerStatus.ReceivedResponsesDrBusy * 100 / this.CommunicationComponent.ReceivedResponses));

            Log.Info(this, string.Format("Received: DR_Init Responses {0} ({1}%)", ServerStatus.ReceivedResponsesDrInit,
                this.CommunicationComponent.ReceivedResponses == 0 ? 0 : ServerStatus.ReceivedResponsesDrInit * 100 / this.CommunicationComponent.ReceivedResponses));

            Log.Info(this, string.Format("Received: DR_Running Responses {0} ({1}%)", ServerStatus.ReceivedResponsesDrRunning,
                this.CommunicationComponent.ReceivedResponses == 0 ? 0 : ServerStatus.ReceivedResponsesDrRunning * 100 / this.CommunicationComponent.ReceivedResponses));

            Log.Info(this, string.Format("Received: DR_Dead Responses {0} ({1}%)", ServerStatus.ReceivedResponsesDrDead,
                this.CommunicationComponent.ReceivedResponses == 0 ? 0 : ServerStatus.ReceivedResponsesDrDead * 100 / this.CommunicationComponent.ReceivedResponses));

            Log.Info(this, string.Format("Received: DR_Conflict Responses {0} ({1}%)", ServerStatus.ReceivedResponsesDrConflict,
                this.CommunicationComponent.ReceivedResponses == 0 ? 0 : ServerStatus.ReceivedResponsesDrConflict * 100 / this.CommunicationComponent.ReceivedResponses));
        }

        /// <summary>
        /// Communication thread
        /// </summary>
        private void CommunicationThread(object stateInfo)
        {
            //set the on idle method callback
            this.CommunicationComponent.OnIdle += Idle;

            // Both handlers are attached at thread start and removed after the loop, so Idle and
            // the abort reset run only while this thread is active.
            this.CommunicationComponent.OnAbortConnection += Channel_OnAbortConnection;

            var beginTime = DateTime.Now;
            Log.Info(this, "CommunicationThread started at: " + beginTime);

            // Raises the Windows timer resolution to 1 ms so that WaitOne(1) below waits about one
            // millisecond between passes. TimeEndPeriod(1) after the loop pairs with this call.
            TimeBeginPeriod(1);

            // Each pass runs all seven state machines in list order and then checks the stop
            // event. The loop ends only when StopCommunication sets that event.
            while (!StopCommunicationEvent.WaitOne(1))
            {
                foreach (StateMachineBase stateMachine in StateMachines)
                {
                    stateMachine.Run();
                }
            }

            TimeEndPeriod(1);

            var endTime = DateTime.Now;
            Log.Info(this, "CommunicationThread stopped at: " + endTime);

            LogDRCounters(endTime - beginTime);

            // The connection is reset before the handlers are removed and before
            // TerminatedCommunicationEvent is set. A StopCommunication that is still waiting
            // therefore returns with the channel already closed.
            ResetCommunication();

            //remove the on idle method callback
            this.CommunicationComponent.OnIdle -= Idle;

            this.CommunicationComponent.OnAbortConnection -= Channel_OnAbortConnection;

            this.TerminatedCommunicationEvent.Set();
        }

        /// <summary>
        /// Windows multimedia timer API: timeBeginPeriod requests a minimum timer resolution in
        /// milliseconds, and each call is paired with a timeEndPeriod call using the same value.
        /// </summary>
        [DllImport("Winmm.dll", EntryPoint = "timeBeginPeriod", CharSet = CharSet.Auto)]
        static internal extern uint TimeBeginPeriod(uint period);

        [DllImport("Winmm.dll", EntryPoint = "timeEndPeriod", CharSet = CharSet.Auto)]
        static internal extern uint TimeEndPeriod(uint period);
        #endregion
    }
}
