using System.Xml.Linq;
using EH.OpcDa.Common.DataTypes;
using Xunit;

namespace Landezo.WirelessHART_Ethernet.Tests;

/// <summary>The plug-in's start, structure and jobs, from the OPC server's calls against the gateway stand-in.</summary>
public class PluginTests
{
    /// <summary>
    /// Item id prefix of the device behind the adapter; its items come from the same template as
    /// the gateway's own Gateway.Device. items.
    /// </summary>
    private const string Device = "Gateway.Adapter1.Device1.Device.";
    /// <summary>
    /// Item id prefix of the adapter, the only element that holds burst configuration items.
    /// </summary>
    private const string Adapter = "Gateway.Adapter1.";

    [Fact]
    public void Initialize_LoadsConfigurationCopiesCatalogueAndStartsCommunication()
    {
        using var rig = new Rig();

        // A non-null Comm shows that the configuration loaded and communication started; the
        // catalogue file is copied into the data folder, and its names resolve through the
        // DataManager.
        Assert.NotNull(rig.Data.Comm);
        Assert.True(File.Exists(Path.Combine(rig.Folder, "ehswa70config.ini")));
        Assert.Equal("Acme Process Instruments", rig.Data.Comm.DataManager.ReadManufacturerDescription(0x26));
        rig.Data.Comm.DataManager.ReadDeviceDescriptions(0x1E, 0x51, out var manufacturer, out var deviceType);
        Assert.Equal(("Beta Sensor Works", "Temperature Transmitter TT-51"), (manufacturer, deviceType));
    }

    [Fact]
    public void GetStructure_HoldsServerItemsDeviceTemplatesAndAdapterBurstItems()
    {
        using var rig = new Rig();
        var ids = rig.Items.Keys.ToList();
        // The size of the per-device template, taken from the gateway's own items so the test need
        // not fix the number.
        int template = ids.Count(i => i.StartsWith("Gateway.Device."));

        Assert.Equal(3, ids.Count(i => i.StartsWith("Gateway.ServerStatus.")));
        Assert.Equal(template, ids.Count(i => i.StartsWith(Adapter + "Device.")));
        Assert.Equal(template, ids.Count(i => i.StartsWith(Device)));
        Assert.Equal(20, ids.Count(i => i.StartsWith(Adapter + "BurstConfiguration.")));
        Assert.DoesNotContain(ids, i => i.StartsWith("Gateway.Adapter1.Device1.BurstConfiguration"));
        // Three server status items, the template three times (gateway, adapter, device) and
        // twenty burst items; with a template of 50 that is 3 + 150 + 20 = 173, so no other item
        // may exist.
        Assert.Equal(3 + 3 * template + 20, ids.Count);
    }

    [Fact]
    public void OpcElementsXml_IsWrittenOnFirstStartAndReadBackUnchanged()
    {
        using var rig = new Rig();
        var path = Path.Combine(rig.Folder, "OpcElements.xml");
        var written = File.ReadAllText(path);
        var first = rig.Items.Values.Select(e => (e.ItemId, e.DataType.Name, e.Value, e.CommunicationNodeId)).ToList();
        // Shutting down and starting again makes the second start read the OpcElements.xml written
        // by the first.
        rig.Data.Shutdown();

        rig.Start();

        Assert.Equal(written, File.ReadAllText(path));
        // The items read back match id, type name, value and node id in the same order, and the
        // file text is unchanged.
        Assert.Equal(first, rig.Items.Values.Select(e => (e.ItemId, e.DataType.Name, e.Value, e.CommunicationNodeId)).ToList());
        // The value's type survives the file: ManufacturerCode comes back as a byte, not as text
        // or int.
        Assert.IsType<byte>(rig.Items["Gateway.Device.Identification.ManufacturerCode"].Value);
    }

    [Theory]
    [InlineData(null, "Missing/Unrecognized configuration.")]
    [InlineData("<GatewayConfiguration><Gateway>", "Corrupted configuration.")]
    public void MissingOrBrokenConfiguration_LogsAndAnswersEFail(string content, string text)
    {
        using var rig = new Rig(start: false);
        var file = Path.Combine(rig.Folder, "GatewayConfiguration.xml");
        // null deletes the configuration file; other content replaces it with a truncated
        // document.
        if (content == null) File.Delete(file); else File.WriteAllText(file, content);

        rig.Start();

        // Without a usable configuration no communication starts and no items exist, so any read
        // or write fails with EFail, and the read value has Bad quality.
        Assert.Null(rig.Data.Comm);
        Assert.Contains(text, Rig.Log);
        Assert.Empty(rig.Items);
        Assert.Equal(Rig.EFail, rig.Data.Read(1, out var value));
        Assert.Equal(OPCQuality.Bad, value.Quality);
        Assert.Equal(Rig.EFail, rig.Data.Write(1, value));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GatewayIdentification_MakesTheGatewayIdentityGood(bool answer74)
    {
        using var rig = new Rig(start: false);
        // With command 74 left unanswered, identification must still reach Good quality; command
        // 106 is served once either way, while 74 is served once only when answered.
        if (!answer74) rig.Simulator.Unanswered.Add(74);
        rig.Start();

        Assert.Equal("Acme Process Instruments", rig.WaitFor("Gateway.Device.Identification.ManufacturerName", OPCQuality.Good).Value);
        Assert.Equal("WirelessHART Ethernet Gateway", rig.Read("Gateway.Device.Identification.DeviceTypeName").Value);
        Assert.Equal("000001", rig.Read("Gateway.Device.Identification.DeviceID").Value);
        Assert.Equal(1, rig.Served("gateway: command 106"));
        Assert.Equal(answer74 ? 1 : 0, rig.Served("gateway: command 74"));
    }

    [Theory]
    [InlineData("LongTag", "LongTag doesn't match configured tag.")]
    [InlineData("OrderCode", "Order Code doesn't match configured device.")]
    [InlineData("NoGateway", "Network parameters don't match configured connection.")]
    public void GatewayIdentification_FailsAndRetries(string fault, string text)
    {
        using var rig = new Rig(
            network => { if (fault == "OrderCode") network.Element("Gateway").SetAttributeValue("OrderCode", "SWG70-AA9B1"); },
            configuration => { if (fault == "LongTag") configuration.Element("Gateway").Element("DeviceName").Value = "GATEWAY_99"; },
            start: false, timeout: fault == "NoGateway" ? 200 : 1000);
        if (fault == "NoGateway") rig.Simulator.Stop();
        rig.Start();

        // Split gives one more piece than there are occurrences, so more than two pieces means the
        // text was logged at least twice, that is, identification was tried again.
        Assert.True(Rig.Until(() => Rig.Log.Split(text).Length > 2), "identification is not retried");
        Assert.Equal(OPCQuality.Bad, rig.Read("Gateway.Device.Identification.ManufacturerName").Quality);
        // While the gateway is unidentified, both its own items and its devices' items stay Bad.
        Assert.Equal(OPCQuality.Bad, rig.Read(Device + "PV.Value").Quality);
    }

    [Fact]
    public void DeviceIdentification_MatchesByLongTagAndLeavesAMissingDeviceUnidentified()
    {
        using var rig = new Rig(editConfiguration: configuration =>
        {
            var elements = configuration.Element("Gateway").Element("Elements");
            var ghost = new XElement(elements.Elements().Last());
            ghost.Element("DeviceName").Value = "GHOST_01";
            ghost.Element("OpcName").Value = "Ghost";
            ghost.Element("TreeItemId").Value = "Gateway.Ghost";
            ghost.Element("Counter").Value = "9";
            elements.Add(ghost);
        });

        Assert.Equal(21.5f, rig.WaitFor(Device + "PV.Value", OPCQuality.Good).Value);
        // More than one command 145 [00 01] shows that the sub-device list is read again, not only
        // once at start.
        Assert.True(Rig.Until(() => rig.Served("gateway: command 145 [00 01]") > 1), "the sub-device list is not walked again");
        // The ghost is never matched by long tag, so its items keep Bad quality.
        Assert.Equal(OPCQuality.Bad, rig.Read("Gateway.Ghost.Device.Identification.LongTag").Quality);
    }

    [Fact]
    public void Polling_ReachesGoodValuesAlsoFromADelayedDevice()
    {
        using var rig = new Rig(network => Rig.Device(network, "DEVICE_01").SetAttributeValue("Delayed", "true"));

        Assert.Equal(21.5f, rig.WaitFor(Device + "PV.Value", OPCQuality.Good).Value);
        Assert.Equal("GATEWAY IN HALL 1", rig.WaitFor("Gateway.Device.Identification.Message", OPCQuality.Good).Value);
        // The delayed device first answers command 1 with response code 33; polling repeats the
        // request until response code 0 has come back more than once.
        Assert.True(rig.Served("via 77: command 1 [] -> response code 33") > 0);
        Assert.True(Rig.Until(() => rig.Served("via 77: command 1 [] -> response code 0") > 1), "the delayed request is not polled again");
    }

    [Fact]
    public void OpcRead_ServesEveryKindOfVariable()
    {
        // The values 21.5, 19.75 and 7.44 in this list come back below as PV, SV and LoopCurrent.
        using var rig = new Rig(network => Rig.Device(network, "DEVICE_01").SetAttributeValue("Variables", "64:32:21.5;64:32:19.75;0:39:7.44;65:170:101.3"));
        // Waits for the identification item and both variable-command items so the reads below see
        // Good data.
        rig.WaitFor(Device + "Identification.LongTag", OPCQuality.Good);
        rig.WaitFor(Device + "Variables.Variable4.Value", OPCQuality.Good);
        rig.WaitFor(Device + "4Variables.Variable2.Value", OPCQuality.Good);

        Assert.True((long)rig.Read("Gateway.ServerStatus.SentRequests").Value > 0);
        // Every request that was sent got an answer.
        Assert.Equal(0L, rig.Read("Gateway.ServerStatus.NotAnsweredRequests").Value);
        Assert.Equal("Beta Sensor Works", rig.Read(Device + "Identification.ManufacturerName").Value);
        Assert.Equal("°C", rig.Read(Device + "PV.UnitString").Value);
        Assert.Equal((byte)7, rig.Read(Device + "Identification.HARTRevision").Value);
        Assert.Equal((byte)2, rig.Read(Device + "Identification.DeviceRevision").Value);
        Assert.Equal((byte)4, rig.Read(Device + "Identification.SoftwareRevision").Value);
        Assert.Equal((byte)3, rig.Read(Device + "Identification.HardwareRevision").Value);
        Assert.Equal(7.44f, rig.Read(Device + "Dynamic_Variables.LoopCurrent").Value);
        Assert.Equal(21.5f, rig.Read(Device + "Dynamic_Variables.PV%Range").Value);
        // PV%Range is a float item.
        Assert.Equal("float", rig.Items[Device + "Dynamic_Variables.PV%Range"].DataType.Name);
        // The date item is text in the current culture's format, so the expected value is built
        // with DateTime.ToString rather than written as fixed text.
        Assert.Equal(new DateTime(2026, 9, 30).ToString(), rig.Read(Device + "Identification.Date").Value);
        Assert.Equal(21.5f, rig.Read(Device + "Dynamic_Variables.PV.Value").Value);
        Assert.Equal(19.75f, rig.Read(Device + "Dynamic_Variables.SV.Value").Value);
        Assert.Equal("Pa abs", rig.Read(Device + "Variables.Variable4.UnitString").Value);
        Assert.Equal((byte)0xC0, rig.Read(Device + "Variables.Variable1.Status").Value);
        Assert.Equal("mA", rig.Read(Device + "4Variables.Variable3.UnitString").Value);
        Assert.Equal(true, rig.Read(Device + "Status.CriticalPowerFailure").Value);
        Assert.Equal(false, rig.Read(Device + "Status.Failure").Value);
        Assert.Equal(true, rig.Read(Device + "Status.MoreStatusAvailable").Value);
        Assert.Equal(false, rig.Read(Device + "Status.ColdStart").Value);
        // MoreStatusString gives the status bytes as two-digit hex values separated by spaces.
        Assert.Equal("00 00 00 00 00 00 05 00 00", rig.Read(Device + "MoreStatusString").Value);
        Assert.Equal("TANK 4 TEMPERATURE", rig.Read(Device + "Identification.Message").Value);
        Assert.Equal("TT401", rig.Read(Device + "Identification.Tag").Value);
        Assert.Equal("TANK TEMPERATURE", rig.Read(Device + "Identification.Descriptor").Value);
        Assert.Equal("DEVICE_01", rig.Read(Device + "Identification.LongTag").Value);
        Assert.Equal(OPCQuality.Good, rig.Read(Device + "Communication.CommunicationFailure").Quality);
        // Node id 4 and the id with 200 in the upper 16 bits and 256 in the lower (13107200 + 256
        // = 13107456) name no readable item, so Read answers EFail and Bad quality.
        Assert.Equal(Rig.EFail, rig.Data.Read(4, out var unknown));
        Assert.Equal(Rig.EFail, rig.Data.Read((200 << 16) + 256, out unknown));
        Assert.Equal(OPCQuality.Bad, unknown.Quality);
    }

    [Fact]
    public void DeadAdapter_LeavesTheLiveListWithTheDevicesOnItsCard()
    {
        using var rig = new Rig(network => Rig.Device(network, "ADAPTER_01").SetAttributeValue("Dead", "true"));

        // Until waits for the flush of the device behind the dead adapter; the adapter itself is
        // flushed too, and its own command 0 gets response code 35.
        Assert.True(Rig.Until(() => rig.Served("gateway: command 131 [9E 51 00 00 03]") > 0), "the device behind the dead adapter is not flushed");
        Assert.True(rig.Served("gateway: command 131 [A6 9B 00 00 02]") > 0);
        Assert.True(rig.Served("ADAPTER_01 (card 1, channel 0) via 77: command 0 [] -> response code 35") > 0);
        // Items of the dead adapter's own device template stay Bad.
        Assert.Equal(OPCQuality.Bad, rig.Read(Adapter + "Device.PV.Value").Quality);
    }

    [Fact]
    public void Timeouts_ResetTheCommunicationAndIdentificationStartsAgain()
    {
        using var rig = new Rig(timeout: 200);
        rig.WaitFor(Device + "PV.Value", OPCQuality.Good);

        rig.Simulator.Stop();
        // After the stop, PV turns BadLastKnownValue and keeps its last good value 21.5.
        var stale = rig.WaitFor(Device + "PV.Value", OPCQuality.BadLastKnownValue);
        Assert.Equal(21.5f, stale.Value);
        Assert.Contains("The communication is now reset after max consecutive timeout value reached", Rig.Log);

        rig.Simulator.Start();
        Assert.Equal(OPCQuality.Good, rig.WaitFor(Device + "PV.Value", OPCQuality.Good).Quality);
    }

    [Fact]
    public void BurstConfiguration_WrittenItemsReachTheDevice()
    {
        using var rig = new Rig();
        // Waits for the adapter to be identified before writing its burst items.
        rig.WaitFor(Adapter + "Device.Identification.LongTag", OPCQuality.Good);
        var burst = Adapter + "BurstConfiguration.";

        // Each write of the item's own type answers 0, and the value can be read back, as
        // DeviceIndex shows below.
        Assert.Equal(0, rig.Write(burst + "MapSubDevice.Message", (byte)1));
        Assert.Equal(0, rig.Write(burst + "MapSubDevice.DeviceIndex", (ushort)2));
        Assert.Equal(0, rig.Write(burst + "Period.UpdatePeriod", 32000u));
        Assert.Equal(0, rig.Write(burst + "Period.MaxUpdatePeriod", 64000u));
        Assert.Equal(0, rig.Write(burst + "Trigger.TriggerLevel", 1.5f));
        Assert.Equal(0, rig.Write(burst + "DeviceVariables.Variable 2", (byte)7));
        Assert.Equal(0, rig.Write(burst + "CommandNumber", (ushort)9));
        Assert.Equal(0, rig.Write(burst + "BurstModeControlCode", (byte)4));
        Assert.Equal((ushort)2, rig.Read(burst + "MapSubDevice.DeviceIndex").Value);
        // An int written to the ushort CommandNumber fails, and so does a write to a device's PV
        // value.
        Assert.Equal(Rig.EFail, rig.Write(burst + "CommandNumber", 9));
        Assert.Equal(Rig.EFail, rig.Write(Adapter + "Device.PV.Value", 1f));

        Assert.Equal(0, rig.Write(burst + "StartConfiguration", true));
        // Until gets a longer limit of 15 here, because the sequence sends several commands before
        // reporting success in LastInfoMessage.
        Assert.True(Rig.Until(() => (string)rig.Read(burst + "LastInfoMessage").Value == "Burst configuration completed successfully.", 15));

        var adapter = rig.Simulator.Devices[0];
        // Multi-byte values go out big-endian, alongside burst message 1: 102 carries 1 and then
        // DeviceIndex 2 as 0, 2; 103 carries 1, then 32000 (0x00007D00) and 64000 (0x0000FA00) as
        // four bytes each; 107 has eight variable slots with 7 in the second, then 1; 108 is
        // command 9 as 0, 9, then 1; 109 is control code 4, then 1.
        Assert.Equal(new byte[] { 1, 0, 2 }, rig.Simulator.Gateway.Burst[102]);
        Assert.Equal(new byte[] { 1, 0, 0, 0x7D, 0, 0, 0, 0xFA, 0 }, adapter.Burst[103]);
        Assert.Equal(new byte[] { 0, 7, 0, 0, 0, 0, 0, 0, 1 }, adapter.Burst[107]);
        Assert.Equal(new byte[] { 0, 9, 1 }, adapter.Burst[108]);
        Assert.Equal(new byte[] { 4, 1 }, adapter.Burst[109]);
    }

    [Fact]
    public void Shutdown_StopsTheThreadAndLogsTheDelayedResponseCounters()
    {
        using var rig = new Rig();
        rig.WaitFor(Device + "PV.Value", OPCQuality.Good);

        rig.Data.Shutdown();

        Assert.Contains("CommunicationThread stopped", Rig.Log);
        Assert.Contains("Received: DR_Busy Responses 0 (0%)", Rig.Log);
        Assert.True(Rig.Until(() => rig.LastServed == "session close"));
    }
}
