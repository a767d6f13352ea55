// Example: OnlineServices <address> <port> [bus address] [gateway long tag]
// Runs the online test (average response time) and the online scan (device tree) of the common
// library against a gateway and prints what they return.
using Landezo.WirelessHART_Ethernet_Common.Data;
using Landezo.WirelessHART_Ethernet_Common.Services.Implementation;

if (args.Length < 2)
{
    Console.WriteLine("usage: OnlineServices <address> <port> [bus address] [gateway long tag]");
    return 1;
}
var parameters = new GatewayCommunicationParameters(args[0], int.Parse(args[1]), 2000,
    args.Length > 2 ? byte.Parse(args[2]) : (byte)0, args.Length > 3 ? args[3] : "GATEWAY_01", true);
try
{
    var milliseconds = new ServiceOnlineTest().Execute(parameters, CancellationToken.None);
    Console.WriteLine($"Online test: average response time {milliseconds} ms");
    var root = new ServiceOnlineConfiguration().Execute(parameters, CancellationToken.None);
    Print(root, "");
    return 0;
}
catch (Exception e)
{
    Console.WriteLine($"Failed: {e.Message}");
    return 2;
}

static void Print(CompositeOpcElement element, string indent)
{
    var d = element.Device;
    Console.WriteLine($"{indent}{d.DeviceName} (card {d.Card}, channel {d.Channel})");
    foreach (var child in element.Children ?? new List<CompositeOpcElement>())
    {
        Print(child, indent + "  ");
    }
}
