#region using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Descriptions;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Common.Configuration.OpcElemens;
using Landezo.WirelessHART_Ethernet_Common.Communication.BO;
using Landezo.WirelessHART_Ethernet_Common.Enumerations;
using EH.Opc.Toolbox.Serialization;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Logging;

#endregion

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// Manages all data
    /// </summary>    
    public class DataManager : IDisposable
    {
        #region private constants

        private const string ConstDefaultIniFileName = "ehswa70config.ini";
        private const string ConstDefaultOpcElementsFile = "OpcElements.xml";
        private const string ConstDefaultGatwayConfigurationFile = "GatewayConfiguration.xml";

        #endregion

        #region private attributes

        private string defaultGatwayConfigurationFile;
        private GatewayConfiguration gatewayConfiguration;
        private bool disposed;

        #endregion

        #region public properties

        /// <summary>
        /// Default gatway configuration file name.
        /// </summary>
        public string DefaultGatwayConfigurationFile
        {
            get { return defaultGatwayConfigurationFile; }
            set { defaultGatwayConfigurationFile = value; }
        }

        /// <summary>
        /// Default plugin data path.
        /// </summary>
        public string DefaultPluginDataPath { get; set; }

        /// <summary>
        /// Default gateway configuration file path.
        /// </summary>
        public string DefaultGatwayConfigurationFilePath
        {
            // DefaultPluginDataPath must be set before any load, because Path.Combine throws on a
            // null part.
            get { return Path.Combine(DefaultPluginDataPath, DefaultGatwayConfigurationFile); }
        }

        /// <summary>
        /// Gets or sets the current configuration file folder.
        /// </summary>
        /// <value>
        /// The current configuration file folder.
        /// </value>
        public string CurrentConfigurationFileFolder { get; set; }

        /// <summary>
        /// Gets or sets the current configuration file.
        /// </summary>
        /// <value>
        /// The current configuration file.
        /// </value>
        public string CurrentConfigurationFile { get; set; }

        /// <summary>
        /// Gets the current configuration file path.
        /// </summary>
        /// <value>
        /// The current configuration file path.
        /// </value>
        public string CurrentConfigurationFilePath
        {
            get
            {
                return Path.Combine(CurrentConfigurationFileFolder, CurrentConfigurationFile);
            }
        }

        #endregion

        #region internal properties

        /// <summary>
        /// Gets the description data base.
        /// </summary>
        /// <value>
        /// The description data base.
        /// </value>
        internal CIniFileDataBase IniFileDataBase { get; private set; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        internal ObservableCollection<Device> Devices { get; set; }

        /// <summary>
        /// Gets or sets the comm business logic.
        /// </summary>
        /// <value>
        /// The comm business logic.
        /// </value>
        internal CommBusinessLogic CommBusinessLogic { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the hart OPC server.
        /// </summary>
        /// <value>
        /// The hart OPC server.
        /// </value>
        public Gateway Gateway { get; private set; }

        /// <summary>
        /// Gets or sets the gateway configuration.
        /// </summary>
        /// <value>
        /// The gateway configuration.
        /// </value>
        public GatewayConfiguration GatewayConfiguration
        {
            get { return gatewayConfiguration; }
            set { gatewayConfiguration = value; }
        }

        /// <summary>
        /// Gets the opc element config.
        /// </summary>
        /// <value>
        /// The opc element config.
        /// </value>
        public OpcElementConfig OpcElementConfig { get; private set; }

        #endregion


        #region constructor

        public DataManager()
        {
            defaultGatwayConfigurationFile = ConstDefaultGatwayConfigurationFile;
            CurrentConfigurationFile = defaultGatwayConfigurationFile;
            // DefaultPluginDataPath still holds null here, so the current folder stays null until
            // Load or SaveAs sets it; CurrentConfigurationFilePath throws until then.
            CurrentConfigurationFileFolder = DefaultPluginDataPath;
        }

        #endregion

        #region private methods
        private void GatewayConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios. If disposing equals true, the method has been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed. If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing">False: Dispose is called by destructor. True: Dispose is called by user code </param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called. 
            if (!disposed)
            {
                // If disposing equals true, dispose all managed and unmanaged resources. 
                if (disposing)
                {
                    if (Devices != null)
                    {
                        // Clearing first raises a reset on the collection, so subscribers drop the
                        // devices before the reference is released.
                        Devices.Clear();
                        Devices = null;
                    }

                    if (Gateway != null)
                    {
                        Gateway.Dispose();
                        Gateway = null;
                    }
                }
                // Set on both paths, so further Dispose calls do nothing.
                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Gets the OPC element list.
        /// </summary>
        /// <returns></returns>
        public List<OpcElement> GetOpcElementList()
        {
            // Needs a prior Load so that OpcElementConfig is set, and uses the configuration held
            // at the time of the call.
            return OpcElementConfig.GetOpcElementList(gatewayConfiguration);
        }


        /// <summary>
        /// Descriptions the read device descriptions.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <param name="deviceTypeId">The device type id.</param>
        /// <param name="manufacturer">The manufacturer.</param>
        /// <param name="deviceType">Type of the device.</param>
        public void ReadDeviceDescriptions(byte manufacturerId, byte deviceTypeId,  out string manufacturer, out string deviceType)
        {
            // Determine a Manufacturer name from Device Hart Database file.
            manufacturer = ReadManufacturerDescription(manufacturerId);

            // Search for the Device description
            uint key = (uint)(manufacturerId << 8) + deviceTypeId;
            // The key puts the manufacturer id in the high byte and the device type in the low
            // byte, e.g. 0x11 and 0x22 give 0x1122; two bytes never exceed 0xFFFF.
            var deviceTypeData = IniFileDataBase.DeviceData(manufacturerId, key);
            // When no entry is found, the key is shown as four hex digits, e.g. "Device Type:
            // 1122".
            deviceType = deviceTypeData != null ? deviceTypeData.Description : string.Format("Device Type: {0:X4}", key);
        }

        /// <summary>
        /// Descriptions the read manufacturer description.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer id.</param>
        /// <returns></returns>
        public string ReadManufacturerDescription(byte manufacturerId)
        {
            // Determine a Manufacturer name from Device Hart Database file.
            var manufacturer = IniFileDataBase.Name(manufacturerId);
            // Only an empty name counts as unknown; the result must not be null.
            if (manufacturer.Equals(string.Empty))
            {
                // X4 pads the byte to four digits, e.g. id 0x1A gives "Manufacturer: 001A".
                manufacturer = string.Format("Manufacturer: {0:X4}", manufacturerId);
            }
            return manufacturer;
        }

        /// <summary>
        /// Save configuration to file as specified file.
        /// </summary>
        /// <param name="configurationPath">configuration path with name</param>
        public void SaveAs(string configurationPath)
        {
            // A path without an extension is taken as a folder and the default file name is
            // appended, so a folder whose name contains a dot is taken as a file.
            if (String.IsNullOrEmpty(Path.GetExtension(configurationPath)))
            {
                CurrentConfigurationFile = defaultGatwayConfigurationFile;
                CurrentConfigurationFileFolder = configurationPath;
                configurationPath = Path.Combine(configurationPath, defaultGatwayConfigurationFile);
            }
            else
            {
                CurrentConfigurationFile = Path.GetFileName(configurationPath);
                CurrentConfigurationFileFolder = Path.GetDirectoryName(configurationPath);
            }

            // Serialize data base config
            XmlSerialization.XmlSerializeObject(configurationPath, gatewayConfiguration);

            //Set configuration Modify
            GatewayConfiguration.Modify = false;
        }

        /// <summary>
        /// Save configuration to same file.
        /// </summary>
        public void Save()
        {
            // Serialize data base config
            XmlSerialization.XmlSerializeObject(Path.Combine(CurrentConfigurationFileFolder, CurrentConfigurationFile), gatewayConfiguration);

            //Set configuration Modify
            GatewayConfiguration.Modify = false;
        }

        /// <summary>
        /// Load configurations from specified file.
        /// </summary>
        /// <param name="configFilePath">configuration path with name</param>
        public void Load(string configFilePath)
        {
            try
            {
                // A path with an extension is split into file name and folder; otherwise the whole
                // path is the folder and the default file name is used.
                if (!String.IsNullOrEmpty(Path.GetExtension(configFilePath)))
                {
                    CurrentConfigurationFile = Path.GetFileName(configFilePath);
                    configFilePath = Path.GetDirectoryName(configFilePath);
                }
                else
                {
                    CurrentConfigurationFile = defaultGatwayConfigurationFile;
                }
                CurrentConfigurationFileFolder = configFilePath;

                Devices = new ObservableCollection<Device>();
                // The ini file must be copied before LoadDescriptions reads it.
                CopyDefaultPluginData();

                // load gateway configuration data
                if (CurrentConfigurationFileFolder != null &&
                    CurrentConfigurationFile != null)
                {
                    var gatewayConfigurationFile = Path.Combine(CurrentConfigurationFileFolder,
                        CurrentConfigurationFile);
                    // If specifyed file does not exist, load the default gateway configuration data.
                    if (!File.Exists(gatewayConfigurationFile))
                    {
                        gatewayConfigurationFile = DefaultGatwayConfigurationFilePath;
                    }

                    LoadGatewayConfiguration(gatewayConfigurationFile);
                }

                // load opc element configuration data
                LoadOpcElementConfig();
                // load descriptions form ini file
                LoadDescriptions();
                // and setup OPC Server
            }
            finally
            {
                // The gateway is built here even when a step above throws, using whatever
                // configuration is held at that moment, and the exception still propagates after
                // it. The previous gateway is disposed first.
                if (Gateway != null)
                {
                    Gateway.Dispose();
                }
                Gateway = new Gateway(gatewayConfiguration, this);
            }
        }

        /// <summary>
        /// Load default configurations from default file. 
        /// </summary>
        public void Load()
        {
            // Without a try/finally, a failed load leaves the previous Gateway in place.
            Devices = new ObservableCollection<Device>();

            CurrentConfigurationFile = DefaultGatwayConfigurationFile;
            CurrentConfigurationFileFolder = DefaultPluginDataPath;
            CopyDefaultPluginData();
            // Same path as DefaultGatwayConfigurationFilePath.
            LoadGatewayConfiguration(Path.Combine(DefaultPluginDataPath, DefaultGatwayConfigurationFile));
            LoadOpcElementConfig();
            LoadDescriptions();

            if (Gateway != null)
            {
                Gateway.Dispose();
            }
            Gateway = new Gateway(gatewayConfiguration, this);
        }

        /// <summary>
        /// New gateway configuration data initialize with default.
        /// </summary>
        public void NewGatewayConfiguration()
        {
            // Defaults are applied before Initialize so that Initialize works on the reset data.
            gatewayConfiguration.SetDefaultGateway();
            gatewayConfiguration.Initialize();
        }

        /// <summary>
        /// Set Gateway and All Devices State.
        /// </summary>
        /// <param name="state">The state.</param>
        public void SetStatesFromAllDevices(OnlineState state)
        {
            // The gateway itself and every element get the same state.
            GatewayConfiguration.Gateway.State = state;
            for (int i = 0; i < GatewayConfiguration.Gateway.Elements.Count; i++)
            {
                GatewayConfiguration.Gateway.Elements[i].State = state;
            }
        }

        /// <summary>
        /// Load gateway configuration.
        /// </summary>
        /// <param name="gatwayConfigurationPath">The gatway configuration path.</param>
        private void LoadGatewayConfiguration(string gatwayConfigurationPath)
        {
            Exception ex;
            GatewayConfiguration = (GatewayConfiguration)
                XmlSerialization.XmlDeserializeObject(gatwayConfigurationPath, typeof(GatewayConfiguration), out ex,  false);
            if (ex != null)
            {
                Log.Error(this, ex.Message);
                // The stack trace is logged here because the rethrow below restarts it at this
                // method.
                Log.Error(this, ex.StackTrace);
                // A missing file and any other read error are reported under different message
                // ids.
                EventViewer.EventViewer.SendMessage(ex is FileNotFoundException
                    ? WindowsMessageIds.MissingConfiguration
                    : WindowsMessageIds.CorruptedConfiguration);
                throw ex;
            }
        }

        /// <summary>
        /// Load opc element configuration.
        /// </summary>
        private void LoadOpcElementConfig()
        {
            var opcElementsPath = Path.Combine(DefaultPluginDataPath, ConstDefaultOpcElementsFile);
            Exception ex;
            // Unlike the gateway configuration, a failure here is only logged and reported, so
            // loading goes on and OpcElementConfig holds whatever the deserializer returned.
            OpcElementConfig = (OpcElementConfig)XmlSerialization.XmlDeserializeObject(opcElementsPath,
                typeof(OpcElementConfig), out ex, true);
            if (ex != null)
            {
                Log.Error(this, ex.Message);
                Log.Error(this, ex.StackTrace);
                EventViewer.EventViewer.SendMessage(ex is FileNotFoundException
                    ? WindowsMessageIds.MissingConfiguration
                    : WindowsMessageIds.CorruptedConfiguration);
            }
            
        }

        /// <summary>
        /// Load descriptions from ini file.
        /// </summary>
        private void LoadDescriptions()
        {
            var iniFile = Path.Combine(DefaultPluginDataPath, ConstDefaultIniFileName);
            IniFileDataBase = new CIniFileDataBase(iniFile);
        }

        /// <summary>
        /// Copies the default resources to plugin data path.
        /// </summary>
        private void CopyDefaultPluginData()
        {
            // Copy the default device IniFile form resource.
            var resourcePath = String.Empty;
            var resList = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            // Search the resource path for default plugin data.
            foreach (var resource in resList)
            {
                // Only the first resource name containing the marker is used, and the path keeps
                // everything up to the end of the marker, e.g. "A.Resources.PluginData.x.ini"
                // gives "A.Resources.PluginData".
                int index = resource.IndexOf("Resources.PluginData", StringComparison.Ordinal);
                if (index >= 0)
                {
                    resourcePath = resource.Substring(0, index + "Resources.PluginData".Length);
                    break;
                }
            }

            // Copy the drfault ini file to defauult plugin data path.
            Utils.CopyResourceFile(Assembly.GetExecutingAssembly(), resourcePath, ConstDefaultIniFileName,
                Path.Combine(DefaultPluginDataPath, ConstDefaultIniFileName), false, null);
        }
    }
}
