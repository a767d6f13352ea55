/*
 * Builds a throwaway data folder holding an edited copy of the sample network and gateway
 * configuration, starts the Simulator on that network file, and then starts HartDataProvider and
 * StructureProvider on the same folder. Items indexes the structure's elements by ItemId, and Read
 * and Write pass on each item's CommunicationNodeId. Standard error goes to one static buffer
 * shared by every rig, so the log only makes sense while tests run one at a time.
 */
using System.Text;
using System.Xml.Linq;
using EH.OpcDa.Common.DataTypes;
using GatewaySimulator;
using Landezo.WirelessHART_Ethernet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Landezo.WirelessHART_Ethernet.Tests;

/// <summary>
/// The plug-in as the OPC server starts it, on a copy of the shipped data folder, against the
/// gateway stand-in on a free loopback port. The standard error log is captured. The communication
/// timeout leaves room for a busy machine; tests that wait for timeouts pass a shorter one.
/// </summary>
public sealed class Rig : IDisposable
{
    public const int EFail = -2147467259;
    private static readonly StringBuilder LogText = new();

    static Rig()
    {
        // Runs once per process; the synchronized writer lets plug-in threads write at the same
        // time, and readers lock the builder itself.
        Console.SetError(TextWriter.Synchronized(new StringWriter(LogText)));
    }

    public Rig(Action<XElement> editNetwork = null, Action<XElement> editConfiguration = null, bool start = true, int timeout = 1000)
    {
        Folder = Directory.CreateTempSubdirectory("whart").FullName;
        var network = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SampleNetwork.xml"));
        editNetwork?.Invoke(network.Root);
        network.Save(Path.Combine(Folder, "network.xml"));
        Simulator = new Simulator(Path.Combine(Folder, "network.xml"), 0) { Output = null };
        Simulator.Start();

        var configuration = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "PluginData", "GatewayConfiguration.xml"));
        var gateway = configuration.Root.Element("Gateway");
        // Simulator.Port is read only after Start, so the configuration carries the port the
        // Simulator actually holds.
        gateway.Element("Port").Value = Simulator.Port.ToString();
        gateway.Element("CommunicationTimeout").Value = timeout.ToString();
        gateway.Element("ConnectGatewayInterval").Value = "300";
        editConfiguration?.Invoke(configuration.Root);
        configuration.Save(Path.Combine(Folder, "GatewayConfiguration.xml"));
        // Clearing here leaves only output from this rig's own start onward in Log.
        lock (LogText) LogText.Clear();
        // Passing start false lets a test change files in Folder before calling Start itself.
        if (start) Start();
    }

    public string Folder { get; }
    public Simulator Simulator { get; }
    public HartDataProvider Data { get; private set; }
    public Dictionary<string, OpcElement> Items { get; private set; }

    public static string Log { get { lock (LogText) return LogText.ToString(); } }

    public void Start()
    {
        Data = new HartDataProvider();
        Data.Initialize(Folder, null, null);
        var structure = new StructureProvider();
        structure.Initialize(Folder, new EH.OpcDa.Common.Interfaces.IDataProvider[] { Data }, null, null);
        structure.GetStructure(Data, out var elements);
        // ToDictionary throws if two elements share an ItemId.
        Items = elements.ToDictionary(e => e.ItemId);
    }

    public ValueQt Read(string itemId) => Read(itemId, out _);

    public ValueQt Read(string itemId, out int result)
    {
        // An unknown itemId throws KeyNotFoundException before the provider is called.
        result = Data.Read(Items[itemId].CommunicationNodeId, out var value);
        return value;
    }

    public int Write(string itemId, object value) => Data.Write(Items[itemId].CommunicationNodeId, new ValueQt(value, OPCQuality.Good, DateTime.UtcNow));

    /// <summary>Waits up to seconds for the item to read with the quality.</summary>
    public ValueQt WaitFor(string itemId, OPCQuality quality, double seconds = 10)
    {
        var value = Read(itemId);
        // Polls every 50 ms; on timeout the last value read is returned whatever its quality.
        Until(() => (value = Read(itemId)).Quality == quality, seconds);
        return value;
    }

    public static bool Until(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is checked at least once even when seconds is zero, and false comes back
        // only once the deadline has passed.
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(50);
        }
        return true;
    }

    public int Served(string text)
    {
        lock (Simulator.Served) return Simulator.Served.Count(l => l.Contains(text));
    }

    public string LastServed
    {
        get { lock (Simulator.Served) return Simulator.Served.LastOrDefault(); }
    }

    public static XElement Device(XElement network, string longTag) => network.Elements().First(e => (string)e.Attribute("LongTag") == longTag);

    public void Dispose()
    {
        // Data is null when Start was never called; the folder is deleted recursively only after
        // both have stopped.
        Data?.Shutdown();
        Simulator.Dispose();
        Directory.Delete(Folder, true);
    }
}
