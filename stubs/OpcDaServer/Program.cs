// Stands in for the OPC DA server host: finds the providers in the plug-in assembly by their
// attributes, starts them on a data folder and serves list/read/write/quit from standard input.
using System.Globalization;
using System.Reflection;
using EH.OpcDa.Common.Attributes;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Interfaces;

namespace OpcDaServer;

public static class Program
{
    public static int Main(string[] args)
    {
        var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "PluginData"));
        var plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Landezo.WirelessHART_Ethernet.dll"));
        var dataType = plugin.GetTypes().First(t => t.GetCustomAttribute<DataProviderAttribute>() != null);
        var structureType = plugin.GetTypes().First(t => t.GetCustomAttribute<StructureProviderAttribute>() != null);
        var dataProvider = (IDataProvider)Activator.CreateInstance(dataType);
        var structureProvider = (IStructureProvider)Activator.CreateInstance(structureType);

        dataProvider.Initialize(dataFolder, null, null);
        structureProvider.Initialize(dataFolder, new[] { dataProvider }, null, null);
        structureProvider.GetStructure(dataProvider, out var elements);
        var items = elements.ToDictionary(e => e.ItemId);
        Console.WriteLine($"{dataProvider.Name}: {items.Count} items from {dataFolder}. Commands: list, read <item id>, write <item id> <value>, quit");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Item ids may hold spaces: read takes the rest of the line, write its last word as the value.
            var parts = line.Trim().Split(' ', 2);
            if (parts[0] == "quit") break;
            if (parts[0] == "list")
            {
                foreach (var e in elements) Console.WriteLine($"{e.ItemId} ({e.DataType.Name}, {e.AccessRights})");
                continue;
            }
            if (parts[0] == "write" && parts.Length == 2 && parts[1].LastIndexOf(' ') > 0)
            {
                var split = parts[1].LastIndexOf(' ');
                parts = new[] { "write", parts[1].Substring(0, split), parts[1].Substring(split + 1) };
            }
            if (parts.Length < 2 || !items.TryGetValue(parts[1], out var item) || (parts[0] == "write" && parts.Length < 3))
            {
                Console.WriteLine("unknown command or item");
                continue;
            }
            if (parts[0] == "read")
            {
                var result = dataProvider.Read(item.CommunicationNodeId, out var value);
                Console.WriteLine($"{item.ItemId} = {Format(value.Value)} quality {value.Quality} time {value.TimeStamp:O} result 0x{result:X8}");
            }
            else if (parts[0] == "write")
            {
                object converted;
                // Only the type names listed in Convert are parsed here; for any other data type
                // the text goes to Write unchanged, whereas an OPC DA server coerces a written
                // value to the item's canonical type or rejects the write.
                try { converted = Convert(item.DataType.Name, parts[2]); }
                catch (Exception e) when (e is FormatException || e is OverflowException) { Console.WriteLine("the value does not fit the item's data type"); continue; }
                var result = dataProvider.Write(item.CommunicationNodeId, new ValueQt(converted, OPCQuality.Good, DateTime.UtcNow));
                Console.WriteLine($"{item.ItemId} written: result 0x{result:X8}");
            }
        }

        structureProvider.Shutdown();
        dataProvider.Shutdown();
        return 0;
    }

    /// <summary>The text as a value of the item's data type, as an OPC server converts a client's write.</summary>
    public static object Convert(string dataType, string text) => dataType switch
    {
        "byte" => byte.Parse(text, CultureInfo.InvariantCulture),
        "ushort" => ushort.Parse(text, CultureInfo.InvariantCulture),
        "uint" => uint.Parse(text, CultureInfo.InvariantCulture),
        "long" => long.Parse(text, CultureInfo.InvariantCulture),
        "float" => float.Parse(text, CultureInfo.InvariantCulture),
        "bool" => bool.Parse(text),
        _ => text
    };

    private static string Format(object value) => value switch
    {
        null => "(null)",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };
}
