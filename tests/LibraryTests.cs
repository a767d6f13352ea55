using System.Security.Cryptography;
using System.Text;
using Landezo.WirelessHART_Ethernet_Common;
using Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway;
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Enumerations;
using Landezo.WirelessHART_Ethernet_Common.Services.Implementation;
using Xunit;

namespace Landezo.WirelessHART_Ethernet.Tests;

/// <summary>The common library's jobs for the configurator: online services, configuration files, recent files, catalogue.</summary>
public class LibraryTests
{
    private static GatewayCommunicationParameters Parameters(Rig rig, string longTag = "GATEWAY_01", byte busAddress = 0) =>
        new("127.0.0.1", rig.Simulator.Port, 200, busAddress, longTag, true);

    /// <summary>
    /// DefaultPluginDataPath is set before Load, so that Load, given the folder rather than a file,
    /// works only on the rig's files.
    /// </summary>
    private static DataManager Loaded(Rig rig)
    {
        var manager = new DataManager { DefaultPluginDataPath = rig.Folder };
        manager.Load(rig.Folder);
        return manager;
    }

    [Fact]
    public void OnlineTest_ReturnsTheAverageTimeOfTenIdentifierReads()
    {
        using var rig = new Rig(start: false);

        Assert.InRange(new ServiceOnlineTest().Execute(Parameters(rig), CancellationToken.None), 0, 200);
        // Eleven command 0 requests reach the gateway, one more than the ten reads that are
        // averaged.
        Assert.Equal(11, rig.Served("gateway: command 0 "));
        // The service closes its session when done, and Until polls until that is the last served
        // entry.
        Assert.True(Rig.Until(() => rig.LastServed == "session close"));
        // An already cancelled token gives 0 rather than an exception.
        Assert.Equal(0, new ServiceOnlineTest().Execute(Parameters(rig), new CancellationToken(true)));
    }

    [Theory]
    [InlineData("GATEWAY_02", 0, "LongTag doesn't match configured tag.")]
    [InlineData("GATEWAY_01", 5, "Bus Address doesn't match.")]
    public void OnlineTest_FailureThrowsTheText(string longTag, byte busAddress, string text)
    {
        using var rig = new Rig(start: false);

        // Assert.Throws matches the exact type, so the service must throw a plain Exception, not a
        // subclass, with this message.
        var error = Assert.Throws<Exception>(() => new ServiceOnlineTest().Execute(Parameters(rig, longTag, busAddress), CancellationToken.None));
        Assert.Equal(text, error.Message);
        Assert.True(Rig.Until(() => rig.LastServed == "session close"));
    }

    [Fact]
    public void OnlineTest_WrongOrderCodeThrows()
    {
        using var rig = new Rig(network => network.Element("Gateway").SetAttributeValue("OrderCode", "ABC"), start: false);

        Assert.Equal("Order Code doesn't match configured device.",
            Assert.Throws<Exception>(() => new ServiceOnlineTest().Execute(Parameters(rig), CancellationToken.None)).Message);
    }

    [Fact]
    public void OnlineScan_BuildsTheTreeOfLiveDevices()
    {
        using var rig = new Rig(network =>
        {
            // A copy of DEVICE_01, renamed and on channel 2, that is marked dead; the scan must
            // leave it out, so the adapter keeps a single child.
            var dead = new System.Xml.Linq.XElement(Rig.Device(network, "DEVICE_01"));
            dead.SetAttributeValue("LongTag", "DEVICE_02");
            dead.SetAttributeValue("Channel", "2");
            dead.SetAttributeValue("Dead", "true");
            network.Add(dead);
        }, start: false);

        // The tree is built from the devices that answer: gateway at the root, then the adapter,
        // then the device behind it.
        var root = new ServiceOnlineConfiguration().Execute(Parameters(rig), CancellationToken.None);

        Assert.Equal("GATEWAY_01", root.Device.DeviceName);
        var adapter = Assert.Single(root.Children);
        // The adapter is card 1, channel 0, and the device behind it is card 1, channel 1.
        Assert.Equal(("ADAPTER_01", 1, 0), (adapter.Device.DeviceName, adapter.Device.Card, adapter.Device.Channel));
        var device = Assert.Single(adapter.Children);
        Assert.Equal(("DEVICE_01", 1, 1), (device.Device.DeviceName, device.Device.Card, device.Device.Channel));
        Assert.Throws<Exception>(() => new ServiceOnlineConfiguration().Execute(Parameters(rig, "OTHER"), CancellationToken.None));
    }

    [Fact]
    public void ReadPlantConfiguration_ReadsAFileAndGivesNullForAMissingOrBrokenOne()
    {
        using var rig = new Rig(start: false);
        var file = Path.Combine(rig.Folder, "plant.xml");
        File.WriteAllText(file, "<PlantConfiguration><Fieldgate><DeviceName>GATEWAY_01</DeviceName><Port>5094</Port></Fieldgate>" +
                                "<Devices><ConfiguredDevice><Card>1</Card><Channel>0</Channel><DeviceName>ADAPTER_01</DeviceName></ConfiguredDevice></Devices></PlantConfiguration>");

        var plant = Utils.ReadPlantConfiguration(file);

        Assert.Equal(5094, plant.Fieldgate.Port);
        Assert.Equal("ADAPTER_01", Assert.Single(plant.Devices).DeviceName);
        // A missing file gives null rather than an exception, and so does the truncated document
        // written next.
        Assert.Null(Utils.ReadPlantConfiguration(Path.Combine(rig.Folder, "none.xml")));
        File.WriteAllText(file, "<PlantConfiguration><Devices>");
        Assert.Null(Utils.ReadPlantConfiguration(file));
    }

    [Fact]
    public void ConfigurationFile_SavedAndLoadedAgainIsTheSame()
    {
        using var rig = new Rig(start: false);
        var manager = Loaded(rig);
        manager.GatewayConfiguration.Gateway.Elements.Add(new ConfigFolder("Hall", "Gateway.Hall"));
        // Modify is set so that the check after SaveAs shows that saving clears it.
        manager.GatewayConfiguration.Modify = true;
        var copy = Path.Combine(rig.Folder, "copy.xml");

        manager.SaveAs(copy);
        var again = new DataManager { DefaultPluginDataPath = rig.Folder };
        again.Load(copy);

        Assert.False(manager.GatewayConfiguration.Modify);
        // Loading the copy makes it the current file, split into file name and folder.
        Assert.Equal(("copy.xml", rig.Folder), (again.CurrentConfigurationFile, again.CurrentConfigurationFileFolder));
        // Elements come back in saved order, two devices and then the added folder; the first is
        // the adapter, and the second keeps command 9 with request bytes 0 to 3.
        Assert.Equal(new[] { "ConfigDevice", "ConfigDevice", "ConfigFolder" }, again.GatewayConfiguration.Gateway.Elements.Select(e => e.GetType().Name));
        Assert.True(((ConfigDevice)again.GatewayConfiguration.Gateway.Elements[0]).IsAdapter);
        Assert.Equal(new byte[] { 0, 1, 2, 3 }, ((ConfigDevice)again.GatewayConfiguration.Gateway.Elements[1]).Commandos.Single(c => c.ID == 9).RequestData);
        // A second save of the reloaded file that matches the first text for text shows that
        // loading loses and reorders nothing.
        again.SaveAs(Path.Combine(rig.Folder, "copy2.xml"));
        Assert.Equal(File.ReadAllText(copy), File.ReadAllText(Path.Combine(rig.Folder, "copy2.xml")));
    }

    [Fact]
    public void ConfigurationFile_MissingFileFallsBackToTheDefaultAndNewStartsEmpty()
    {
        using var rig = new Rig(start: false);
        var manager = new DataManager { DefaultPluginDataPath = rig.Folder };

        // A missing file falls back to the default configuration, whose gateway is GATEWAY_01.
        manager.Load(Path.Combine(rig.Folder, "missing.xml"));
        Assert.Equal("GATEWAY_01", manager.GatewayConfiguration.Gateway.DeviceName);
        // SetStatesFromAllDevices reaches every element directly under the gateway.
        manager.SetStatesFromAllDevices(OnlineState.Online);
        Assert.All(manager.GatewayConfiguration.Gateway.Elements, e => Assert.Equal(OnlineState.Online, e.State));

        // A new configuration has no elements but a nonzero Counter.
        manager.NewGatewayConfiguration();
        Assert.Empty(manager.GatewayConfiguration.Gateway.Elements);
        Assert.NotEqual(0, manager.GatewayConfiguration.Gateway.Counter);
        // Save writes where the missing-file load falls back to, so loading it again gives the
        // empty configuration instead of GATEWAY_01's.
        manager.Save();
        manager.Load(Path.Combine(rig.Folder, "missing.xml"));
        Assert.Empty(manager.GatewayConfiguration.Gateway.Elements);
    }

    [Fact]
    public void RecentFiles_MoveAReopenedFileToTheFrontAndDropTheOldest()
    {
        using var rig = new Rig(start: false);
        // Capacity 2: after one, two, one and three, two is dropped as the oldest, while one,
        // added a second time, is kept.
        var list = new LastOpenedFileList(2);
        foreach (var name in new[] { "/a/one.xml", "/a/two.xml", "/a/one.xml", "/a/three.xml" })
        {
            list.AddFile(name);
            // The pauses keep the adds apart in time, so the descending order is fixed by when
            // each path was last added.
            Thread.Sleep(20);
        }
        var path = Path.Combine(rig.Folder, "recent.xml");
        // Save answers null when it succeeds.
        Assert.Null(list.Save(path));

        var loaded = new LastOpenedFileList(2, path);

        Assert.Equal(new[] { "/a/three.xml", "/a/one.xml" }, loaded.GetLastFileListSortedByDescending().Select(f => f.Path));
        Assert.Equal(("three.xml", "/a/three.xml"), (loaded.GetLastFileName(), loaded.GetLastFilePath()));
        // Loading a missing file answers a non-null value, unlike a successful Save.
        Assert.NotNull(new LastOpenedFileList(2).Load(Path.Combine(rig.Folder, "none.xml")));
    }

    [Theory]
    [InlineData("Version=1.0.0\n", "Version=1.0.0\nPatch=2\n", null)]
    [InlineData("0x26=Acme Process Instruments", "0x26=Acme Process Instrument", "00000000000000000000000000000000")]
    [InlineData("Version=1.0.0\n", "Version=1.0.0\n", "X")]
    public void Catalogue_WithTwoVersionsOrAWrongChecksumGivesNumericNames(string from, string to, string checksum)
    {
        using var rig = new Rig(start: false);
        var manager = Loaded(rig);
        var file = Path.Combine(rig.Folder, "ehswa70config.ini");
        var text = File.ReadAllText(file);
        // head is the file up to and including the [Checksum] line, with from replaced by to;
        // everything after it is replaced by a single checksum line.
        var head = text.Substring(0, text.IndexOf("[Checksum]\n") + "[Checksum]\n".Length).Replace(from, to);
        // A null checksum gives the uppercase hex MD5 of head's ASCII bytes, which matches the
        // edited text, so in that case only the edit itself can cause the fallback; otherwise the
        // given text is written unchanged.
        var sum = checksum ?? Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(head)));
        File.WriteAllText(file, head + sum + "\n");

        // Reloading makes the manager read the edited catalogue.
        manager.Load(rig.Folder);

        // A rejected catalogue gives numeric names: 0x26 becomes Manufacturer: 0026, and the type
        // bytes 0x1E and 0x51 become Device Type: 1E51.
        Assert.Equal("Manufacturer: 0026", manager.ReadManufacturerDescription(0x26));
        manager.ReadDeviceDescriptions(0x1E, 0x51, out _, out var deviceType);
        Assert.Equal("Device Type: 1E51", deviceType);
    }
}
