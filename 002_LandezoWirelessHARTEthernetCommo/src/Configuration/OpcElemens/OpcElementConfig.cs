/*
 * Builds the flat list of OPC items that a WirelessHART gateway server publishes, from two
 * template lists: root items and per-device items, each holding an item path, access rights, an
 * XML type name, a default value and a numeric node id. The templates are filled by
 * SetDefaultOpcElements or by XML deserialization of the two public lists, and must be filled
 * before GetOpcElementList runs. GetOpcElementList adds each root template once under the
 * gateway's tree id with its node id unchanged. It adds the device templates once for the gateway
 * and once for each ConfigDevice, with node ids passed through Utils.EncodeCommunicationNodeId
 * using that owner's Counter. Adapter devices also get a block of writable burst configuration
 * items with consecutive node ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using EH.Hart.Communication.Component;
using EH.Opc.Toolbox.Attributes;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.OpcElemens
{
    /// <summary>
    /// Holds only templates: the lists keep item paths relative to a gateway or device and raw node
    /// ids; per-gateway names and ids are produced only when GetOpcElementList copies them.
    /// </summary>
    [Serializable]
    public class OpcElementConfig
    {
        /// <summary>
        /// Appends the default templates to whatever the lists already hold, without clearing them
        /// first, so calling it on lists that already hold items gives duplicate paths and ids.
        /// With these defaults, RootElements gains 3 items and DeviceElements gains 91.
        /// </summary>
        [DefaultDataSetterAttribute]
        public void SetDefaultOpcElements()
        {
            // Post-increment numbering for the root items: the first call receives 1 and leaves i
            // at 2, the second receives 2 and leaves i at 3, and the third passes i without
            // incrementing, so it receives 3 and the ids are 1, 2, 3.
            var i = 1;
            this.RootElements.Add(new OpcElement("ServerStatus.SentRequests", OPCAccess.READABLE, new XmlQualifiedName("long"), 0L, i++));
            this.RootElements.Add(new OpcElement("ServerStatus.ReceivedResponses", OPCAccess.READABLE, new XmlQualifiedName("long"), 0L, i++));
            this.RootElements.Add(new OpcElement("ServerStatus.NotAnsweredRequests", OPCAccess.READABLE, new XmlQualifiedName("long"), 0L, i));
            // Device template ids are fixed literals rather than a counter, so inserting or
            // removing a line here does not shift any other item's id. The list order, which is
            // not the numeric order (768 comes before 513 further down), becomes the output order
            // for every device.
            this.DeviceElements.Add(new OpcElement("Device.Identification.ManufacturerCode", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 16));
            this.DeviceElements.Add(new OpcElement("Device.Identification.ManufacturerName", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 17));
            this.DeviceElements.Add(new OpcElement("Device.Identification.DeviceTypeCode", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 18));
            this.DeviceElements.Add(new OpcElement("Device.Identification.DeviceTypeName", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 19));
            this.DeviceElements.Add(new OpcElement("Device.Identification.HARTRevision", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 20));
            this.DeviceElements.Add(new OpcElement("Device.Identification.DeviceRevision", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 21));
            this.DeviceElements.Add(new OpcElement("Device.Identification.SoftwareRevision", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 22));
            this.DeviceElements.Add(new OpcElement("Device.Identification.HardwareRevision", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 23));
            this.DeviceElements.Add(new OpcElement("Device.Identification.DeviceID", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 24));
            // Item paths use dots as separators; GetOpcElementList only prefixes them with an
            // owner's tree id and a further dot, so these strings define the hierarchy below each
            // gateway or device node.
            this.DeviceElements.Add(new OpcElement("Device.Identification.Message", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 3072));
            this.DeviceElements.Add(new OpcElement("Device.Identification.Tag", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 3328));
            this.DeviceElements.Add(new OpcElement("Device.Identification.Descriptor", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 3329));
            this.DeviceElements.Add(new OpcElement("Device.Identification.Date", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 3330));
            this.DeviceElements.Add(new OpcElement("Device.Identification.LongTag", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 5120));
            this.DeviceElements.Add(new OpcElement("Device.PV.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 256));
            this.DeviceElements.Add(new OpcElement("Device.PV.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 257));
            this.DeviceElements.Add(new OpcElement("Device.PV.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 258));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.LoopCurrent", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 768));
            // The percent sign stays literally in the item path; it is later passed as a
            // string.Format argument, not as part of the format string, so it needs no escaping.
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.PV%Range", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 513));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.PV.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 770));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.PV.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 771));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.PV.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 772));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.SV.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 773));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.SV.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 774));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.SV.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 775));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.TV.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 776));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.TV.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 777));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.TV.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 778));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.QV.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 779));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.QV.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 780));
            this.DeviceElements.Add(new OpcElement("Device.Dynamic_Variables.QV.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 781));
            // Triples of Value, Units and UnitString on consecutive ids: variable k uses 8448 +
            // 3(k-1) to 8450 + 3(k-1), so Variable4 covers 8457 to 8459.
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable1.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 8448));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable1.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 8449));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable1.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 8450));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable2.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 8451));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable2.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 8452));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable2.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 8453));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable3.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 8454));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable3.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 8455));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable3.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 8456));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable4.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 8457));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable4.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 8458));
            this.DeviceElements.Add(new OpcElement("Device.4Variables.Variable4.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 8459));
            // Quadruples of Value, Units, UnitString and Status on consecutive ids from 2304: 8
            // variables times 4 items gives 32 ids, so Variable8.Status ends at 2304 + 31 = 2335.
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable1.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2304));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable1.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2305));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable1.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2306));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable1.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2307));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable2.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2308));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable2.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2309));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable2.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2310));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable2.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2311));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable3.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2312));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable3.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2313));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable3.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2314));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable3.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2315));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable4.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2316));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable4.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2317));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable4.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2318));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable4.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2319));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable5.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2320));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable5.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2321));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable5.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2322));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable5.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2323));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable6.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2324));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable6.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2325));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable6.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2326));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable6.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2327));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable7.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2328));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable7.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2329));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable7.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2330));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable7.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2331));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable8.Value", OPCAccess.READABLE, new XmlQualifiedName("float"), 0f, 2332));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable8.Units", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2333));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable8.UnitString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 2334));
            this.DeviceElements.Add(new OpcElement("Device.Variables.Variable8.Status", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 2335));
            // Device ids 0 to 8 numerically overlap the root ids 1 to 3. Root ids are used raw,
            // while device ids are passed through Utils.EncodeCommunicationNodeId in both device
            // loops, so keeping them apart depends on that encoding.
            this.DeviceElements.Add(new OpcElement("Device.Communication.CommunicationFailure", OPCAccess.READABLE, new XmlQualifiedName("byte"), (byte)0, 0));
            this.DeviceElements.Add(new OpcElement("Device.Status.DeviceMalfunction", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 1));
            this.DeviceElements.Add(new OpcElement("Device.Status.ConfigurationChanged", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 2));
            this.DeviceElements.Add(new OpcElement("Device.Status.ColdStart", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 3));
            this.DeviceElements.Add(new OpcElement("Device.Status.MoreStatusAvailable", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 4));
            this.DeviceElements.Add(new OpcElement("Device.Status.AnalogOutputFixed", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 5));
            this.DeviceElements.Add(new OpcElement("Device.Status.AnalogOutputSaturated", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 6));
            this.DeviceElements.Add(new OpcElement("Device.Status.NonPVOutOfLimits", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 7));
            this.DeviceElements.Add(new OpcElement("Device.Status.PVOutOfLimits", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 8));
            // A second run of status flags starts at 12288 and runs consecutively to 12293. The
            // string item after it uses 12296, which leaves 12294 and 12295 unassigned in this
            // list.
            this.DeviceElements.Add(new OpcElement("Device.Status.MaintenanceRequired", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12288));
            this.DeviceElements.Add(new OpcElement("Device.Status.DeviceVariableAlert", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12289));
            this.DeviceElements.Add(new OpcElement("Device.Status.CriticalPowerFailure", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12290));
            this.DeviceElements.Add(new OpcElement("Device.Status.Failure", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12291));
            this.DeviceElements.Add(new OpcElement("Device.Status.OutOfSpecifications", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12292));
            this.DeviceElements.Add(new OpcElement("Device.Status.FunctionCheck", OPCAccess.READABLE, new XmlQualifiedName("bool"), false, 12293));
            this.DeviceElements.Add(new OpcElement("Device.MoreStatusString", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, 12296));
        }

        /// <summary>
        /// Initialized inline so the list is non-null right after construction. With XmlElement on
        /// a list, XmlSerializer writes each item as a repeated element directly inside the parent,
        /// with no wrapper element.
        /// </summary>
        [XmlElement]
        public List<OpcElement> RootElements = new List<OpcElement>();

        /// <summary>
        /// Templates reused once for the gateway and once for every ConfigDevice; the stored
        /// CommunicationNodeId is a raw id that is encoded per owner and is never published as is.
        /// </summary>
        [XmlElement]
        public List<OpcElement> DeviceElements = new List<OpcElement>();

        /// <summary>
        /// Returns a new list and leaves the templates untouched, so it can be called repeatedly.
        /// opcConfiguration and its Gateway are dereferenced without checks. Size: roots + devices
        /// × (1 + number of ConfigDevice elements) + burst items per adapter. With the defaults and
        /// two non-adapter devices that is 3 + 91 × 3 = 276 items.
        /// </summary>
        public List<OpcElement> GetOpcElementList(GatewayConfiguration opcConfiguration)
        {
            Log.Enter(this, MethodBase.GetCurrentMethod().Name);
            List<OpcElement> result = new List<OpcElement>();
            foreach (var rootElement in RootElements)
            {
                // Only the path is rewritten here. For a gateway TreeItemId of GW,
                // ServerStatus.SentRequests becomes GW.ServerStatus.SentRequests, and the node id,
                // value and property id are copied from the template.
                result.Add(new OpcElement(string.Format("{0}.{1}", opcConfiguration.Gateway.TreeItemId, rootElement.ItemId), rootElement.AccessRights, rootElement.DataType, rootElement.Value, rootElement.CommunicationNodeId, rootElement.PropertyId));
            }
            foreach (var element in DeviceElements)
            {
                // The gateway itself is published with the full device item set, its node ids
                // encoded with the gateway's Counter just as each device's are encoded with its
                // own.
                result.Add(new OpcElement(string.Format("{0}.{1}", opcConfiguration.Gateway.TreeItemId, element.ItemId), element.AccessRights, element.DataType, element.Value, Utils.EncodeCommunicationNodeId(opcConfiguration.Gateway.Counter, element.CommunicationNodeId), element.PropertyId));
            }

            foreach (var configElement in opcConfiguration.Gateway.Elements)
            {
                // Exact type comparison, not an is check: elements of a class derived from
                // ConfigDevice fail this test and get no items. Elements of other types are
                // skipped as well.
                if (configElement.GetType() == typeof(ConfigDevice))
                {
                    var configDevice = (ConfigDevice)configElement;
                    foreach (var element in DeviceElements)
                    {
                        result.Add(new OpcElement(string.Format("{0}.{1}", configDevice.TreeItemId, element.ItemId), element.AccessRights, element.DataType, element.Value, Utils.EncodeCommunicationNodeId(configDevice.Counter, element.CommunicationNodeId), element.PropertyId));
                    }

                    // Burst items are appended right after this device's own items, so the output
                    // groups each adapter's burst block with that adapter.
                    if (configDevice.IsAdapter)
                        AddBurstConfigurationElements(configDevice, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends burst configuration items for one adapter, all readable and writable except the
        /// last. The base raw id 0x6D00 is encoded once with the device's Counter, and the encoded
        /// value is then incremented for each item. The items therefore get consecutive encoded ids
        /// rather than separately encoded raw ids 0x6D00, 0x6D01 and so on.
        /// </summary>
        private void AddBurstConfigurationElements(ConfigDevice configDevice, List<OpcElement> list)
        {
            int communicationNodeId = Utils.EncodeCommunicationNodeId(configDevice.Counter, 0x6D00);

            // A fresh instance used only for its default values, which become each item's initial
            // Value; it is not kept.
            var data = new BurstConfigurationData();

            // Each post-increment hands the current id to one item and advances the counter, so
            // these eight items take base+0 to base+7, where base is the encoded id.
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.MapSubDevice.Message"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("byte"), data.Message, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.MapSubDevice.DeviceIndex"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("ushort"), data.DeviceIndex, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Period.UpdatePeriod"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("uint"), data.UpdatePeriod, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Period.MaxUpdatePeriod"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("uint"), data.MaxUpdatePeriod, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Trigger.ModeSelectionCode"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("byte"), data.TriggerModeSelectionCode, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Trigger.VariableClassificationCode"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("byte"), data.TriggerVariableClassificationCode, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Trigger.UnitsCode"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("byte"), data.TriggerUnitsCode, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.Trigger.TriggerLevel"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("float"), data.TriggerLevel, communicationNodeId++));
            // Uses the index overload of Select: t is the stored code and code is its zero-based
            // position, so names read Variable 1, Variable 2 and so on, with a space before the
            // number. The lambda increments the captured counter. AddRange enumerates the query
            // immediately, so the lines below see the advanced counter. If VariableCodes holds 8
            // entries, they take base+8 to base+15.
            list.AddRange(data.VariableCodes.Select(
                (t, code) => new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.DeviceVariables.Variable "}{code + 1}", OPCAccess.READABLE | OPCAccess.WRITEABLE,
                    new XmlQualifiedName("byte"), t, communicationNodeId++)));

            // Continues the numbering after the variable block. With 8 variable codes, this item
            // takes base+16 and BurstModeControlCode takes base+17.
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.CommandNumber"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("ushort"), data.Command, communicationNodeId++));
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.BurstModeControlCode"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("byte"), data.BurstModeControlCode, communicationNodeId++));
            // Published with a default of false rather than a value from the burst data instance;
            // it is writable like the other configuration items.
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.StartConfiguration"}", OPCAccess.READABLE | OPCAccess.WRITEABLE, new XmlQualifiedName("bool"), false, communicationNodeId++));
            // The only read-only item in the block, and the last one: it uses the counter without
            // incrementing. With 8 variable codes its id is base+19, so the block spans 20
            // consecutive ids.
            list.Add(new OpcElement($"{configDevice.TreeItemId}.{"BurstConfiguration.LastInfoMessage"}", OPCAccess.READABLE, new XmlQualifiedName("string"), string.Empty, communicationNodeId));
        }
    }
}
