/*
 * Builds the gateway's device tree from a GatewayConfiguration and keeps two lookups, one by long
 * tag and one by device counter, covering the gateway and each accepted device. The constructor
 * registers the gateway first and turns its active commandos into CommandRequestData entries. It
 * then does the same for each ConfigDevice element, adding each accepted device to the DataManager
 * and to Items. AddLongTagAndDeviceCount guards both lookups so that a tag or a counter maps to
 * one device only. The TryGet methods read these lookups, and IsSomeDeviceUnidentified scans Items
 * for devices that are still invalid.
 */
using System.Collections.Generic;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Common.EventViewer;
using EH.Hart.Communication.Protocol.Data;
using EH.OpcDa.Common.Logging;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public class Gateway : Device
    {
        #region Properties

        private Dictionary<string, Device> DevicesByLongTag { get; set; }

        private Dictionary<int, Device> DevicesByCounter { get; set; }

        #endregion

        #region Constructor

        public Gateway(GatewayConfiguration opcConfiguration, DataManager dataManager)
            : base(new DeviceIdentification(opcConfiguration.Gateway.DeviceName,
                    opcConfiguration.Gateway.Counter),
                dataManager)
        {
            DevicesByLongTag = new Dictionary<string, Device>();
            DevicesByCounter = new Dictionary<int, Device>();

            // If the gateway's own tag and counter are rejected, construction stops here: the
            // gateway gets no commands or devices and is not added to dataManager.Devices.
            if(!AddLongTagAndDeviceCount(DeviceIdentification.LongTag, DeviceIdentification.DeviceCounter, this))
            {
                return;
            }

            dataManager.Devices.Add(this);

            foreach (ConfigCommando configCommando in opcConfiguration.Gateway.Commandos)
            {
                if(configCommando.IsActive)
                {
                    var command = new CommandRequestData(configCommando.ID
                        , configCommando.RequestData
                        , configCommando.SamplingInterval
                        , 0
                        , this);

                    Commands.Add(command);
                }
            }

            foreach (ConfigElement configElement in opcConfiguration.Gateway.Elements)
            {
                // The exact type is compared, so only ConfigDevice itself is taken, not its
                // subclasses, and other element kinds are ignored.
                if (configElement.GetType() == typeof(ConfigDevice))
                {
                    var configDevice = (ConfigDevice)configElement;
                    var newDevice = new Device(new DeviceIdentification(configDevice.DeviceName, configDevice.Counter), dataManager);

                    // A device whose name or counter is already in use is logged and skipped
                    // entirely: it gets no DataManager entry, no Items entry and none of its
                    // commands.
                    if(AddLongTagAndDeviceCount(configDevice.DeviceName, configDevice.Counter, newDevice))
                    {
                        dataManager.Devices.Add(newDevice);
                        Items.Add(newDevice);

                        foreach(ConfigCommando configCommando in configDevice.Commandos)
                        {
                            if (configCommando.IsActive)
                            {
                                var command = new CommandRequestData(configCommando.ID
                                    , configCommando.RequestData
                                    , configCommando.SamplingInterval
                                    , 0
                                    , newDevice);

                                newDevice.Commands.Add(command);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Method

        public bool IsSomeDeviceUnidentified()
        {
            foreach(ValidationItem item in Items)
            {
                // Only items of exactly type Device are checked, so neither the gateway nor any
                // other ValidationItem kind counts. The scan stops at the first invalid device.
                if(item.GetType() == typeof(Device) &&
                    !item.IsValid)
                {
                    return true;
                }
            }

            return false;
        }

        public bool TryGetDeviceByLongTag(string longTag,
                                            out Device device)
        {
            return DevicesByLongTag.TryGetValue(longTag, out device);
        }

        public bool TryGetDeviceByCounter(int counter,
                                            out Device device)
        {
            return DevicesByCounter.TryGetValue(counter, out device);
        }

        private bool AddLongTagAndDeviceCount(string longTag,
                                                int deviceCounter,
                                                Device device)
        {
            // Both keys are checked before either is added, so the two dictionaries hold the same
            // devices. Example: if counter 5 is already taken, a new tag with counter 5 is refused
            // and neither map changes.
            if(DevicesByLongTag.ContainsKey(longTag) ||
                DevicesByCounter.ContainsKey(deviceCounter))
            {
                Log.Error(this, "Gateway: Duplicate entry in the configuration file. LongTag or DeviceCount");
                return false;
            }

            DevicesByLongTag.Add(longTag, device);
            DevicesByCounter.Add(deviceCounter, device);

            return true;
        }

        #endregion
    }
}
