using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Landezo.WirelessHART_Ethernet_Common.Enumerations;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway
{
    /// <summary>
    /// An element of the address space: its device name (the long tag), its OPC name and its tree
    /// id, which is the parent's tree id, a dot and the OPC name.
    /// </summary>
    [Serializable]
    public class ConfigElement
    {
        public ConfigElement() : this(string.Empty, string.Empty)
        {
        }

        public ConfigElement(string name, string itemId)
        {
            DeviceName = name;
            OpcName = name;
            TreeItemId = itemId;
        }

        public string DeviceName { get; set; }

        public string OpcName { get; set; }

        public string TreeItemId { get; set; }

        [XmlIgnore]
        public OnlineState State { get; set; }

        /// <summary>
        /// The folders, devices and adapters of the whole tree; only the gateway holds them.
        /// </summary>
        [XmlArrayItem(typeof(ConfigFolder))]
        [XmlArrayItem(typeof(ConfigDevice))]
        public List<ConfigElement> Elements { get; set; }

        /// <summary>
        /// Folders and devices hold no elements, so none are written for them.
        /// </summary>
        public bool ShouldSerializeElements()
        {
            return Elements != null && Elements.Count > 0;
        }
    }

    /// <summary>
    /// A field device or, with IsAdapter, the adapter on channel 0 of a card.
    /// </summary>
    [Serializable]
    public class ConfigDevice : ConfigElement
    {
        public ConfigDevice() : this(string.Empty, string.Empty)
        {
        }

        public ConfigDevice(string name, string itemId) : base(name, itemId)
        {
            // XmlSerializer adds the commands of the file to this list, so it starts empty.
            Commandos = new List<ConfigCommando>();
        }

        /// <summary>
        /// Unique 1 to 255: node ids carry it in 8 bits.
        /// </summary>
        public int Counter { get; set; }

        public bool IsAdapter { get; set; }

        public List<ConfigCommando> Commandos { get; set; }

        /// <summary>
        /// The commands every new element polls: identification (0, 12, 13, 20) once a minute,
        /// values every ten seconds, 9 and 33 for the first four device variables.
        /// </summary>
        public static List<ConfigCommando> DefaultCommandos()
        {
            var result = new List<ConfigCommando>();
            foreach (var id in new byte[] { 0, 1, 2, 3, 9, 12, 13, 20, 33, 48 })
            {
                bool identification = id == 0 || id == 12 || id == 13 || id == 20;
                result.Add(new ConfigCommando
                {
                    ID = id,
                    IsActive = true,
                    SamplingInterval = identification || id == 48 ? 60000 : 10000,
                    RequestData = new System.Collections.ObjectModel.ObservableCollection<byte>(id == 9 || id == 33 ? new byte[] { 0, 1, 2, 3 } : new byte[0])
                });
            }
            return result;
        }
    }

    /// <summary>
    /// The gateway: its connection, the commands it is polled with, and every element of the tree.
    /// </summary>
    [Serializable]
    public class ConfigGateway : ConfigDevice
    {
        public ConfigGateway() : this(string.Empty, string.Empty)
        {
        }

        public ConfigGateway(string name, string itemId) : base(name, itemId)
        {
            Elements = new List<ConfigElement>();
        }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public int BusAddress { get; set; }

        /// <summary>
        /// Milliseconds to wait for one answer.
        /// </summary>
        public int CommunicationTimeout { get; set; }

        public int MaxTimeoutRetryValue { get; set; }

        /// <summary>
        /// Milliseconds between two attempts to identify the gateway.
        /// </summary>
        public int ConnectGatewayInterval { get; set; }
    }
}
