/*
 * Keeps the state of one WirelessHART device and serves it as OPC items. Incoming responses go
 * through SetOpcVariables, which routes each one by HART command number to a ValidationItem. OPC
 * reads go through ReadOpcVariable, which uses the same command number to reach a handler; the
 * handler picks a field by opcId and wraps it with a quality and timestamp. Communication errors
 * and live-list loss invalidate items, so reads of data still held report BadLastKnownValue.
 * Command 109 holds burst configuration locally, is the only writable command, and writing true to
 * opcId 18 triggers burst configuration. A pending delay response decides which requests may be
 * sent.
 */
using System;
using System.Collections.Generic;
using Landezo.WirelessHART_Ethernet_Common.Communication.OpcVariables;
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Responses;
using EH.OpcDa.Common.Logging;
using EH.OpcDa.Common.DataTypes;
using EH.Hart.Communication.Component;
using Landezo.WirelessHART_Ethernet_Common.Communication.BO;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class Device : Element
    {
        #region Public Properties

        #region OPC VARIABLES

        /// <summary>
        /// These items are created in Initialize, which also captures the same instances in
        /// OpcVariables. SetOpcVariables updates them through that map, while the read handlers
        /// reach them through these properties. An instance assigned later through a protected
        /// setter is therefore not the one the map updates.
        /// </summary>
        public OpcDeviceIdentity OpcDeviceIdentity {
            get;
            protected set;
        }

        /// <summary>
        /// No command number maps to this item, so SetOpcVariables never updates it. It is read as
        /// command 0, opcId 0, and SetOutOfLiveList invalidates it directly.
        /// </summary>
        public OpcCommunicationStatus OpcCommunicationStatus {
            get;
            protected set;
        }

        /// <summary>
        /// Like OpcCommunicationStatus, this item is outside the command map. Command 0 reads one
        /// bit of its byte for each opcId from 1 to 8.
        /// </summary>
        public OpcDeviceStatus OpcDeviceStatus {
            get;
            protected set;
        }

        public OpcLCPVRange OpcLcpvRange {
            get;
            protected set;
        }

        public OpcDynamicVariableStructure OpcDynamicVariableStructure {
            get;
            protected set;
        }

        public OpcDeviceVariableStructure OpcDeviceVariableStructure {
            get;
            protected set;
        }

        public OpcDynamicVariable OpcDynamicVariable {
            get;
            protected set;
        }

        public OpcSimpleDeviceVariableStructure OpcSimpleDeviceVariableStructure {
            get;
            protected set;
        }

        public OpcMessage OpcMessage {
            get;
            protected set;
        }

        public OpcTagDescriptorDateStructure OpcTagDescriptorDateStructure {
            get;
            protected set;
        }

        public OpcExtendedDiagnostics OpcExtendedDiagnostics {
            get;
            protected set;
        }

        public OpcLongTag OpcLongTag {
            get;
            protected set;
        }

        #endregion

        /// <summary>
        /// Device Burst Configuration Data.
        /// </summary>
        public BurstConfigurationData BurstConfigurationData {
            // Read and written field by field through command 109 opcIds. It is not a
            // ValidationItem, so its reads always report Good quality.
            get;
            protected set;
        }

        /// <summary>
        /// Configure Burst function will be executed.
        /// </summary>
        public bool BurstConfigurationStart {
            // Written through command 109, opcId 18. WriteOpcVariableCommand109 resets it to false
            // before starting configuration, so reads normally return false.
            get;
            protected set;
        }

        /// <summary>
        /// Information about the last configure burst action.
        /// </summary>
        public string BurstConfigurationLastInfoMessage {
            // Starts as placeholder text set in Initialize. After each triggered configuration it
            // is replaced by the message TryConfigureBurst returns, and it is read as command 109,
            // opcId 19.
            get;
            protected set;
        }

        /// <summary>
        /// Supplies the manufacturer and device-type descriptions for command 0 reads, and the
        /// CommBusinessLogic used to configure burst.
        /// </summary>
        public DataManager DataManager {
            get;
            private set;
        }

        /// <summary>
        /// Received delay response.
        /// </summary>
        public DelayResponseData DelayResponseData {
            // A non-null value means a delay response is pending for its Command. RequestCanBeSent
            // reads it; HandleDelayResponse and ResetCommandRequestTime set it back to null.
            get;
            set;
        }

        /// <summary>
        /// Is device alive
        /// </summary>
        public bool IsAlive {
            // True from construction. A response whose command is in the map sets it true, and
            // only SetOutOfLiveList sets it false.
            get;
            private set;
        }

        public DeviceIdentification DeviceIdentification {
            get;
            private set;
        }

        /// <summary>
        /// Initializes an onstance of Device class.
        /// </summary>
        public Device(DeviceIdentification deviceIdentification, DataManager dataManager)
        {
            // Name is taken from the long tag, so a null deviceIdentification throws here.
            // Initialize must run next, because every other member relies on the dictionaries and
            // items it creates.
            DeviceIdentification = deviceIdentification;
            DataManager = dataManager;
            Name = deviceIdentification.LongTag;
            Initialize();
        }

        /// <summary>
        /// Returns the device in our own format.
        /// </summary>
        public override string ToString()
        {
            // Both parts use their own ToString. Example: an identification that prints as A and
            // an identity that prints as B give "[A, B]".
            return string.Format("[{0}, {1}]", DeviceIdentification, OpcDeviceIdentity);
        }

        /// <summary>
        /// Indicates if the request can be sent. Possible cases that it cannot be sent: there is a delay response
        /// with the same command running.
        /// </summary>
        public bool RequestCanBeSent(CommandRequestData request, out bool hasDRRunning)
        {
            // A request not flagged UnderDelayResponse always passes, and so does any request
            // while no delay response is pending.
            bool sendRequest = true;
            hasDRRunning = false;

            if ((request.UnderDelayResponse) && (DelayResponseData != null))
            {
                // A pending delay response blocks every other flagged command, but the same
                // command may be resent; hasDRRunning then tells the caller it is the one already
                // pending. Example: with command 9 pending, a request for 9 passes with
                // hasDRRunning true, and a request for 3 is refused.
                if (request.Command != DelayResponseData.Command)
                {
                    sendRequest = false;
                }
                else
                {
                    hasDRRunning = true;
                }
            }

            if (!sendRequest)
            {
                Log.Debug(this, string.Format("Current request cannot be sent because of delay response running. Device: {0}, Command {1}, Current DR pending: {2}", DeviceIdentification.LongTag, request.Command, DelayResponseData));
            }

            return sendRequest;
        }

       

        /// <summary>
        /// Sets opc variable for the specified request.
        /// This method is only called by the receive thread.
        /// </summary>
        public void SetOpcVariables(ResponseHartPduBase response)
        {
            ValidationItem validationItem;
            // Responses are routed by command number, and only the ten commands in OpcVariables
            // are accepted. Any other command, including 109, is logged and leaves IsAlive
            // unchanged.
            if (OpcVariables.TryGetValue(response.Command, out validationItem))
            {
                // Update validation item data
                validationItem.SetValidationData(response);

                // Device is alive
                IsAlive = true;
            }
            else
            {
                Log.Error(this, string.Format("Device.SetOpcVariables received request: command {0}. COMMAND NOT FOUND", response.Command));
            }
        }

        /// <summary>
        /// To be called whenever the device goes out of live list.
        /// </summary>
        public void SetOutOfLiveList()
        {
            // Items are invalidated, not cleared here. A later read of an item that still holds
            // data reports BadLastKnownValue through FormatResponse.
            Log.Error(this, string.Format("Device: {0} out of live list.", DeviceIdentification.LongTag));
            IsAlive = false;
            // Clears any pending delay response and resets the request time of every command.
            ResetCommandRequestTime();
            // These two items are outside OpcVariables, so the loop below would not reach them.
            OpcCommunicationStatus.Invalidate();
            OpcDeviceStatus.Invalidate();
            foreach (ValidationItem validationItem in OpcVariables.Values)
            {
                validationItem.Invalidate();
            }
        }

        /// <summary>
        /// Handle a delay response message.
        /// </summary>
        public bool HandleDelayResponse(ResponseHartPduBase response)
        {
            // Only a response to the pending command ends the delay, and the return value tells
            // the caller whether this response was that one. With nothing pending it returns
            // false.
            if (DelayResponseData != null && response.Command == DelayResponseData.Command)
            {
                DelayResponseData = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// To be called for error and communication errors situations.
        /// </summary>
        public void InvalidateOpcVariables(byte command)
        {
            // This runs before the lookup, so request times and the pending delay response are
            // reset even when the command is unknown.
            ResetCommandRequestTime();
            ValidationItem validationItem;
            if (OpcVariables.TryGetValue(command, out validationItem))
            {
                validationItem.Invalidate();
            }
            else
            {
                Log.Error(this, string.Format("Device.InvalidateOpcVariables received request: command {0}. COMMAND NOT FOUND", command));
            }
        }

        public bool ReadOpcVariable(byte command, byte opcId, out OpcResponseData responseData)
        {
            try
            {
                ReadOpcVariableDelegate readOpcVariableDelegate;
                // Dispatch uses ReadOpcVariables, which also has command 109, unlike OpcVariables.
                // A handler returns false for an opcId it does not serve and true otherwise,
                // including Bad-quality answers when no data has arrived.
                if (ReadOpcVariables.TryGetValue(command, out readOpcVariableDelegate))
                {
                    return readOpcVariableDelegate(opcId, out responseData);
                }
                else
                {
                    Log.Error(this, string.Format("Device.ReadOpcVariable received request: command {0}, opcId {1}. NODE NOT FOUND", command, opcId));
                    // Unknown commands give a default OpcResponseData and false. The out parameter
                    // is assigned on every path.
                    responseData = new OpcResponseData();
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception from a handler, such as a cast of an item's Data to the wrong
                // type, is logged and turned into false with a default response.
                Log.Error(this, e.Message);
                Log.Error(this, e.StackTrace);
                responseData = new OpcResponseData();
                return false;
            }
        }

        public bool WriteOpcVariable(byte command, byte opcId, ValueQt value, out int result)
        {
            bool success = true;
            // result stays 0 on success.
            result = 0;

            try
            {
                // Command 109 is the only writable command; every other command number fails with
                // E_FAIL.
                if (command != 109)
                {
                    Log.Error(this, string.Format("Device.WriteOpcVariable error: command {0}, opcId {1}. NODE NOT FOUND", command, opcId));
                    // unchecked is needed because 0x80004005 exceeds int.MaxValue. The cast
                    // reinterprets its bits as a negative int.
                    result = unchecked((int)0x80004005); //E_FAIL
                    success = false;
                }
                else
                {
                    // WriteOpcVariableCommand109 has its own catch and sets the result code. This
                    // outer catch covers only what escapes it.
                    success = WriteOpcVariableCommand109(opcId, value, out result);
                }
            }
            catch (Exception e)
            {
                Log.Error(this, e.Message);
                Log.Error(this, e.StackTrace);
                result = unchecked((int)0x80004005); //E_FAIL
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Also called from SetOutOfLiveList and InvalidateOpcVariables. It clears the pending
        /// delay response and passes every entry in Commands to CommBusinessLogic.ResetRequestTime.
        /// </summary>
        public void ResetCommandRequestTime()
        {
            DelayResponseData = null;
            foreach (CommandRequestData request in Commands)
            {
                CommBusinessLogic.ResetRequestTime(request);
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Commands list for this the current device.
        /// </summary>
        internal List<CommandRequestData> Commands
        {
            // Starts empty in Initialize. ResetCommandRequestTime resets the request time of its
            // entries.
            get;
            private set;
        }

        /// <summary>
        /// Maps a command number to the handler that turns an opcId into an OPC value. Initialize
        /// builds it with eleven entries.
        /// </summary>
        private Dictionary<byte, ReadOpcVariableDelegate> ReadOpcVariables {
            get;
            set;
        }

        /// <summary>
        /// Maps a command number to the item its responses update. It has ten entries: none for
        /// 109, and none for the communication or device status.
        /// </summary>
        private Dictionary<byte, ValidationItem> OpcVariables {
            get;
            set;
        }

        #endregion

        #region Internal Methods

        internal void SetLastBurstConfigurationInfo(string message)
        {
            BurstConfigurationLastInfoMessage = message;
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {
            // A new device counts as alive before any response arrives.
            IsAlive = true;
            Commands = new List<CommandRequestData>();

            // Each item is also added to Items, which is declared in a base class rather than in
            // Device.
            OpcCommunicationStatus = new OpcCommunicationStatus();
            Items.Add(OpcCommunicationStatus);

            OpcDeviceStatus = new OpcDeviceStatus();
            Items.Add(OpcDeviceStatus);

            OpcDeviceIdentity = new OpcDeviceIdentity();
            Items.Add(OpcDeviceIdentity);

            OpcLcpvRange = new OpcLCPVRange();
            Items.Add(OpcLcpvRange);

            OpcDynamicVariableStructure = new OpcDynamicVariableStructure();
            Items.Add(OpcDynamicVariableStructure);

            OpcDeviceVariableStructure = new OpcDeviceVariableStructure();
            Items.Add(OpcDeviceVariableStructure);

            OpcDynamicVariable = new OpcDynamicVariable();
            Items.Add(OpcDynamicVariable);

            OpcSimpleDeviceVariableStructure = new OpcSimpleDeviceVariableStructure();
            Items.Add(OpcSimpleDeviceVariableStructure);

            OpcMessage = new OpcMessage();
            Items.Add(OpcMessage);

            OpcTagDescriptorDateStructure = new OpcTagDescriptorDateStructure();
            Items.Add(OpcTagDescriptorDateStructure);

            OpcLongTag = new OpcLongTag();
            Items.Add(OpcLongTag);

            OpcExtendedDiagnostics = new OpcExtendedDiagnostics();
            Items.Add(OpcExtendedDiagnostics);

            // Keys are HART command numbers, and a response for one of them updates the item the
            // key points to. ReadOpcVariables uses the same numbers plus 109.
            OpcVariables = new Dictionary<byte, ValidationItem>() {
                {0, OpcDeviceIdentity},
                {1, OpcDynamicVariable},
                {2, OpcLcpvRange},
                {3, OpcDynamicVariableStructure},
                {9, OpcDeviceVariableStructure},
                {12, OpcMessage},
                {13, OpcTagDescriptorDateStructure},
                {20, OpcLongTag},
                {33, OpcSimpleDeviceVariableStructure},
                {48, OpcExtendedDiagnostics}
            };

            // Every handler takes (opcId, out responseData) and returns bool, so ReadOpcVariable
            // can call them all the same way.
            ReadOpcVariables = new Dictionary<byte, ReadOpcVariableDelegate>() {
                {0, ReadOpcVariableCommand0},
                {1, ReadOpcVariableCommand1},
                {2, ReadOpcVariableCommand2},
                {3, ReadOpcVariableCommand3},
                {9, ReadOpcVariableCommand9},
                {12, ReadOpcVariableCommand12},
                {13, ReadOpcVariableCommand13},
                {20, ReadOpcVariableCommand20},
                {33, ReadOpcVariableCommand33},
                {48, ReadOpcVariableCommand48},
                {109, ReadOpcVariableCommand109}
            };

            // Burst configuration starts with a new data object, the trigger off and a placeholder
            // info message.
            BurstConfigurationData = new BurstConfigurationData();
            BurstConfigurationStart = false;
            SetLastBurstConfigurationInfo("<Last burst configuration message>");
        }

        private bool ReadOpcVariableCommand0(byte opcId, out OpcResponseData responseData)
        {
            #region COMMUNICATION STATUS (opcId = 0)
            // Command 0 serves three items: opcId 0 is the communication status, 1 to 8 are device
            // status bits, and 16 to 24 are identity fields. Each range checks its own item for
            // data, so an empty item affects only that range.
            if (opcId == 0) // Communication status
            {
                if (OpcCommunicationStatus.Data == null)
                {
                    FormatNullResponse(out responseData);
                    return true;
                }
                
                // Data is cast straight to byte. A different stored type throws, and
                // ReadOpcVariable catches it and returns false.
                byte communicationStatus = (byte)OpcCommunicationStatus.Data;
                FormatResponse(OpcCommunicationStatus, communicationStatus, out responseData);
                return true;
            }
            #endregion

            #region DEVICE STATUS (opcId = 1 -- 8)
            if ((opcId >= 1) && (opcId <= 8)) // Device status
            {
                if (OpcDeviceStatus.Data == null)
                {
                    FormatNullResponse(out responseData);
                    return true;
                }

                byte deviceStatus = (byte)OpcDeviceStatus.Data;
                // opcId 1 picks the most significant bit and opcId 8 the least significant.
                // Example: opcId 3 gives the mask 128 >> 2 = 32, so a status byte of 0x24 yields
                // true.
                FormatResponse(OpcDeviceStatus, (deviceStatus & (128 >> (opcId - 1))) != 0, out responseData);
                return true;
            }
            #endregion

            #region DEVICE IDENTITY (opcId = 16 -- 24)
            if (opcId >= 16)
            {
                if (OpcDeviceIdentity.Data == null)
                {
                    FormatNullResponse(out responseData);
                    return true;
                }

                DeviceIdentity deviceIdentity = (DeviceIdentity)OpcDeviceIdentity.Data;
                string manufacturerDescription, deviceTypeDescription;

                switch (opcId)
                {
                    case 16:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.ManufacturerId, out responseData);
                        return true;

                    case 17:
                        // Descriptions are looked up through DataManager at read time; they are
                        // not stored with the identity.
                        FormatResponse(OpcDeviceIdentity, DataManager.ReadManufacturerDescription(deviceIdentity.ManufacturerId), out responseData);
                        return true;

                    case 18:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.DeviceTypeId, out responseData);
                        return true;

                    case 19:
                        // Only the device-type description is returned; the manufacturer
                        // description is discarded.
                        DataManager.ReadDeviceDescriptions(deviceIdentity.ManufacturerId, deviceIdentity.DeviceTypeId, 
                            out manufacturerDescription, out deviceTypeDescription);
                        FormatResponse(OpcDeviceIdentity, deviceTypeDescription, out responseData);
                        return true;

                    case 20:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.HartRevisionNumber, out responseData);
                        return true;

                    case 21:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.DeviceRevisionLevel, out responseData);
                        return true;

                    case 22:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.SoftwareRevisionLevel, out responseData);
                        return true;

                    case 23:
                        FormatResponse(OpcDeviceIdentity, deviceIdentity.HardwareRevisionLevel, out responseData);
                        return true;

                    case 24:
                        // The device ID is returned as the text made by Utils.ConvertToHexString.
                        FormatResponse(OpcDeviceIdentity, Utils.ConvertToHexString(deviceIdentity.DeviceId), out responseData);
                        return true;
                }
            }
            #endregion

            // Reached for opcId 9 to 15 and for values above 24. A default response with false
            // marks the opcId as not served.
            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand1(byte opcId, out OpcResponseData responseData)
        {
            #region DYNAMIC VARIABLE (opcId = 0 -- 2)
            // The data check comes before the opcId check. While the item is empty, every opcId,
            // even one out of range, returns true with Bad quality; once data exists, opcIds above
            // 2 return false.
            if (OpcDynamicVariable.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            DynamicVariable dynamicVariable = (DynamicVariable)OpcDynamicVariable.Data;

            // opcId 0 is the value, 1 the units code, and 2 the units description.
            if ((opcId >= 0) && (opcId <= 2))
            {
                switch (opcId)
                {
                    case 0:
                        FormatResponse(OpcDynamicVariable, dynamicVariable.Value, out responseData);
                        return true;

                    case 1:
                        FormatResponse(OpcDynamicVariable, dynamicVariable.UnitsCode, out responseData);
                        return true;

                    case 2:
                        FormatResponse(OpcDynamicVariable, CommBusinessLogic.GetUnitDescription(dynamicVariable.UnitsCode), out responseData);
                        return true;
                }
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand2(byte opcId, out OpcResponseData responseData)
        {
            #region LCPV RANGE (opcId = 0 -- 1)
            // As in command 1, an empty item gives Bad for any opcId. Otherwise opcId 0 is the
            // loop current, 1 is the PV range, and any other opcId returns false.
            if (OpcLcpvRange.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            LCPVRange lcpvRange = (LCPVRange)OpcLcpvRange.Data;

            switch (opcId)
            {
                case 0:
                    FormatResponse(OpcLcpvRange, lcpvRange.LoopCurrent, out responseData);
                    return true;

                case 1:
                    FormatResponse(OpcLcpvRange, lcpvRange.PvRange, out responseData);
                    return true;
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand3(byte opcId, out OpcResponseData responseData)
        {
            #region DYNAMIC VARIABLE STRUCTURE (opcId = 0 -- 13)
            if (OpcDynamicVariableStructure.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            DynamicVariableStructure dynamicVariableStructure = (DynamicVariableStructure)OpcDynamicVariableStructure.Data;

            // opcId 0 is the loop current. opcId 1 matches neither branch and returns false.
            if (opcId == 0)
            {
                FormatResponse(OpcDynamicVariableStructure, dynamicVariableStructure.LoopCurrent, out responseData);
                return true;
            }

            if ((opcId >= 2) && (opcId <= 13))
            {
                // From opcId 2 on, each variable takes three opcIds, for up to four variables.
                // Example: opcId 7 gives index (7 - 2) / 3 = 1 and 7 % 3 = 1, which is the units
                // description of the second variable.
                int dvIndex = (opcId - 2) / 3;
                // A variable the response did not contain reads as Bad quality, not as false.
                if ((dynamicVariableStructure.Variables == null) || (dynamicVariableStructure.Variables.Count <= dvIndex))
                {
                    FormatNullResponse(out responseData);
                    return true;
                }

                // The remainder is taken of opcId itself, not of opcId - 2. That is why remainder
                // 2 is the value: opcIds 2, 5, 8 and 11 are the values.
                switch (opcId % 3)
                {
                    case 0:
                        // Units Code
                        FormatResponse(OpcDynamicVariableStructure, dynamicVariableStructure.Variables[dvIndex].UnitsCode, out responseData);
                        return true;

                    case 1:
                        // Units Code Description
                        FormatResponse(OpcDynamicVariableStructure, CommBusinessLogic.GetUnitDescription(dynamicVariableStructure.Variables[dvIndex].UnitsCode), out responseData);
                        return true;

                    case 2:
                        // PV
                        FormatResponse(OpcDynamicVariableStructure, dynamicVariableStructure.Variables[dvIndex].Value, out responseData);
                        return true;
                }
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand9(byte opcId, out OpcResponseData responseData)
        {
            #region DEVICE VARIABLE STRUCTURE (opcId = 0 -- 31)
            if (OpcDeviceVariableStructure.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            DeviceVariableStructure deviceVariableStructure = (DeviceVariableStructure)OpcDeviceVariableStructure.Data;

            if ((opcId >= 0) && (opcId <= 31))
            {
                // Each variable takes four opcIds from 0, for up to eight variables: value, units
                // code, units description and status. Example: opcId 14 gives index 14 / 4 = 3 and
                // remainder 2, which is the units description of the fourth variable.
                int dvIndex = opcId / 4;
                // A variable the response did not contain reads as Bad quality.
                if ((deviceVariableStructure.Variables == null) || (deviceVariableStructure.Variables.Count <= dvIndex))
                {
                    FormatNullResponse(out responseData);
                    return true;
                }

                switch (opcId % 4)
                {
                    case 0:
                        // PV
                        FormatResponse(OpcDeviceVariableStructure, deviceVariableStructure.Variables[dvIndex].Value, out responseData);
                        return true;

                    case 1:
                        // Units Code
                        FormatResponse(OpcDeviceVariableStructure, deviceVariableStructure.Variables[dvIndex].UnitsCode, out responseData);
                        return true;

                    // Unlike commands 1, 3 and 33, the description lookup here also passes the
                    // variable's Classification.
                    case 2:
                        // Units Code Description
                        FormatResponse(OpcDeviceVariableStructure, CommBusinessLogic.GetUnitDescription(deviceVariableStructure.Variables[dvIndex].Classification, deviceVariableStructure.Variables[dvIndex].UnitsCode), out responseData);
                        return true;

                    case 3:
                        // Device Variable Status
                        FormatResponse(OpcDeviceVariableStructure, deviceVariableStructure.Variables[dvIndex].Status, out responseData);
                        return true;
                }
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand12(byte opcId, out OpcResponseData responseData)
        {
            #region MESSAGE (opcId = 0)
            if (OpcMessage.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            string message = (string)OpcMessage.Data;

            // Only opcId 0 exists. Once a message has been received, any other opcId returns
            // false.
            switch (opcId)
            {
                case 0:
                    // Message
                    FormatResponse(OpcMessage, message, out responseData);
                    return true;
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand13(byte opcId, out OpcResponseData responseData)
        {
            #region TAG, DESCRIPTION, AND DATE (opcId = 0 -- 2)
            if (OpcTagDescriptorDateStructure.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            TagDescriptorDateStructure tagDescriptorDateStructure = (TagDescriptorDateStructure)OpcTagDescriptorDateStructure.Data;

            switch (opcId)
            {
                case 0:
                    // Tag
                     FormatResponse(OpcTagDescriptorDateStructure, tagDescriptorDateStructure.Tag, out responseData);
                    return true;

                case 1:
                    // Descriptor
                    FormatResponse(OpcTagDescriptorDateStructure, tagDescriptorDateStructure.Descriptor, out responseData);
                    return true;

                // The date code is returned as its ToString text.
                case 2:
                    // Date
                    FormatResponse(OpcTagDescriptorDateStructure, tagDescriptorDateStructure.DateCode.ToString(), out responseData);
                    return true;
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand20(byte opcId, out OpcResponseData responseData)
        {
            #region LONG TAG (opcId = 0)
            if (OpcLongTag.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            string longTag = (string)OpcLongTag.Data;

            switch (opcId)
            {
                case 0:
                    // Long Tag
                    FormatResponse(OpcLongTag, longTag, out responseData);
                    return true;
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }
        
        private bool ReadOpcVariableCommand33(byte opcId, out OpcResponseData responseData)
        {
            #region SIMPLE DEVICE VARIABLE STRUCTURE (opcId = 0 -- 11)
            if (OpcSimpleDeviceVariableStructure.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            SimpleDeviceVariableStructure simpleDeviceVariableStructure = (SimpleDeviceVariableStructure)OpcSimpleDeviceVariableStructure.Data;

            if ((opcId >= 0) && (opcId <= 11))
            {
                // Each variable takes three opcIds, for up to four variables: value, units code
                // and units description. Example: opcId 10 gives index 3 and remainder 1, which is
                // the units code of the fourth variable.
                int dvIndex = opcId / 3;
                if ((simpleDeviceVariableStructure.Variables == null) || (simpleDeviceVariableStructure.Variables.Count <= dvIndex))
                {
                    FormatNullResponse(out responseData);
                    return true;
                }

                switch (opcId % 3)
                {
                    case 0:
                        // PV
                        FormatResponse(OpcSimpleDeviceVariableStructure, simpleDeviceVariableStructure.Variables[dvIndex].Value, out responseData);
                        return true;

                    case 1:
                        // Units Code
                        FormatResponse(OpcSimpleDeviceVariableStructure, simpleDeviceVariableStructure.Variables[dvIndex].UnitsCode, out responseData);
                        return true;

                    case 2:
                        // Units Code Description
                        FormatResponse(OpcSimpleDeviceVariableStructure, CommBusinessLogic.GetUnitDescription(simpleDeviceVariableStructure.Variables[dvIndex].UnitsCode), out responseData);
                        return true;
                }
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand48(byte opcId, out OpcResponseData responseData)
        {
            #region EXTENDED DEVICE STATUS (opcId = 0 -- 8)
            // There are two null checks: the item may hold no ExtendedDiagnostics, and the
            // diagnostics may hold no byte array. Either case gives Bad quality.
            if (OpcExtendedDiagnostics.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }
            ExtendedDiagnostics extendedDeviceStatus = (ExtendedDiagnostics)OpcExtendedDiagnostics.Data;

            if (extendedDeviceStatus.Data == null)
            {
                FormatNullResponse(out responseData);
                return true;
            }

            // opcIds 0 to 5 read bits 0 to 5 of byte 6, least significant first, which is the
            // reverse of the command 0 device-status order. Example: opcId 2 gives mask 4. An
            // array of six bytes or fewer skips this and returns false.
            if ((opcId >= 0) && (opcId < 6))
            {
                if (extendedDeviceStatus.Data.Length > 6)
                {
                    byte mask = (byte)(1 << opcId);
                    FormatResponse(OpcExtendedDiagnostics, (extendedDeviceStatus.Data[6] & mask) != 0, out responseData);
                    return true;
                }
            }

            // opcId 8 returns the whole array as a hex string. opcIds 6 and 7, and anything above
            // 8, return false.
            if (opcId == 8)
            {
                FormatResponse(OpcExtendedDiagnostics, EH.Hart.Communication.Common.Utils.BytesToHexString(extendedDeviceStatus.Data), out responseData);
                return true;
            }
            #endregion

            responseData = new OpcResponseData();
            return false;
        }

        private bool ReadOpcVariableCommand109(byte opcId, out OpcResponseData responseData)
        {
            #region BURST CONFIGURATION DATA (opcId = 0 -- 19)
            // These fields are not ValidationItems, so the item-less FormatResponse is used. Every
            // value reports Good quality stamped with the current UTC time; opcIds 0 to 19 succeed
            // and any other returns false.
            bool success = true;

            switch (opcId)
            {
                case 0:
                    FormatResponse(BurstConfigurationData.Message, out responseData);
                    break;

                case 1:
                    FormatResponse(BurstConfigurationData.DeviceIndex, out responseData);
                    break;

                case 2:
                    FormatResponse(BurstConfigurationData.UpdatePeriod, out responseData);
                    break;

                case 3:
                    FormatResponse(BurstConfigurationData.MaxUpdatePeriod, out responseData);
                    break;

                case 4:
                    FormatResponse(BurstConfigurationData.TriggerModeSelectionCode, out responseData);
                    break;

                case 5:
                    FormatResponse(BurstConfigurationData.TriggerVariableClassificationCode, out responseData);
                    break;

                case 6:
                    FormatResponse(BurstConfigurationData.TriggerUnitsCode, out responseData);
                    break;

                case 7:
                    FormatResponse(BurstConfigurationData.TriggerLevel, out responseData);
                    break;

                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    // opcIds 8 to 15 map to VariableCodes entries 0 to 7; for example, opcId 12
                    // reads entry 4.
                    FormatResponse(BurstConfigurationData.VariableCodes[opcId - 8], out responseData);
                    break;

                case 16:
                    FormatResponse(BurstConfigurationData.Command, out responseData);
                    break;

                case 17:
                    FormatResponse(BurstConfigurationData.BurstModeControlCode, out responseData);
                    break;

                case 18:
                    FormatResponse(BurstConfigurationStart, out responseData);
                    break;

                case 19:
                    FormatResponse(BurstConfigurationLastInfoMessage, out responseData);
                    break;

                default:
                    success = false;
                    responseData = new OpcResponseData();
                    break;
            }
            #endregion

            return success;
        }

        private bool WriteOpcVariableCommand109(byte opcId, ValueQt value, out int result)
        {
            bool success = true;
            result = 0;

            try
            {
                #region BURST CONFIGURATION DATA (opcId = 0 -- 18)
                // Each case casts value.Value straight to the field's type. A cast that fails
                // throws, and the catch below returns E_FAIL.
                switch (opcId)
                {
                    case 0:
                        BurstConfigurationData.Message = (byte)value.Value;
                        break;

                    case 1:
                        BurstConfigurationData.DeviceIndex = (ushort)value.Value;
                        break;

                    case 2:
                        BurstConfigurationData.UpdatePeriod = (uint)value.Value;
                        break;

                    case 3:
                        BurstConfigurationData.MaxUpdatePeriod = (uint)value.Value;
                        break;

                    case 4:
                        BurstConfigurationData.TriggerModeSelectionCode = (byte)value.Value;
                        break;

                    case 5:
                        BurstConfigurationData.TriggerVariableClassificationCode = (byte)value.Value;
                        break;

                    case 6:
                        BurstConfigurationData.TriggerUnitsCode = (byte)value.Value;
                        break;

                    case 7:
                        BurstConfigurationData.TriggerLevel = (float)value.Value;
                        break;

                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                        // Writes go through WriteVariableCode rather than the VariableCodes array
                        // that reads use. opcIds 8 to 15 give indexes 0 to 7.
                        BurstConfigurationData.WriteVariableCode(opcId - 8, (byte)value.Value);
                        break;

                    case 16:
                        BurstConfigurationData.Command = (ushort)value.Value;
                        break;

                    case 17:
                        BurstConfigurationData.BurstModeControlCode = (byte)value.Value;
                        break;

                    case 18:
                        // opcId 18 works as a trigger. Writing true clears the flag again and runs
                        // TryConfigureBurst with the current fields, which earlier writes to
                        // opcIds 0 to 17 set up; writing false only stores false.
                        BurstConfigurationStart = (bool)value.Value;
                        if (BurstConfigurationStart)
                        {
                            BurstConfigurationStart = false;
                            string burstConfigLastMessage;
                            DataManager.CommBusinessLogic.TryConfigureBurst(this, out burstConfigLastMessage);
                            // The outcome message is kept for reads of opcId 19.
                            SetLastBurstConfigurationInfo(burstConfigLastMessage);
                        }
                        break;

                    // opcId 19 cannot be written. It and any other opcId not listed fail with
                    // E_FAIL.
                    default:
                        result = unchecked((int)0x80004005); //E_FAIL
                        success = false;
                        break;
                }
                #endregion
            }
            catch (Exception e)
            {
                Log.Error(this, e.Message);
                Log.Error(this, e.StackTrace);
                result = unchecked((int)0x80004005); //E_FAIL
                success = false;
            }

            return success;
        }

        private void FormatResponse(object variable, out OpcResponseData responseData)
        {
            // Used only for command 109 fields; the timestamp is the time of the read.
            ValueQt valueQT = new ValueQt(variable, OPCQuality.Good, DateTime.UtcNow);
            responseData = new OpcResponseData(0, valueQT);
        }

        private void FormatResponse(ValidationItem item, object variable, out OpcResponseData responseData)
        {
            // An invalidated item still returns the value passed in, marked BadLastKnownValue.
            // Both qualities use the item's own timestamp rather than the current time.
            if (!item.IsValid)
            {
                ValueQt valueQT = new ValueQt(variable, OPCQuality.BadLastKnownValue, item.TimeStamp);
                responseData = new OpcResponseData(0, valueQT);
                return;
            }

            ValueQt valueQT2 = new ValueQt(variable, OPCQuality.Good, item.TimeStamp);
            responseData = new OpcResponseData(0, valueQT2);
        }

        private void FormatNullResponse(out OpcResponseData responseData)
        {
            // Used when an item holds no data or a variable index is missing. The value is null
            // and the time is the current UTC time.
            ValueQt valueQT2 = new ValueQt(null, OPCQuality.Bad, DateTime.UtcNow);
            responseData = new OpcResponseData(0, valueQT2);
        }
        #endregion
    }
}
