// Stands in for the WirelessHART gateway device. Usage: GatewaySimulator [sample.xml] [port]
namespace GatewaySimulator;

public static class Program
{
    public static void Main(string[] args)
    {
        var file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SampleNetwork.xml");
        var port = args.Length > 1 ? int.Parse(args[1]) : 5094;
        using var simulator = new Simulator(file, port);
        simulator.Start();
        Console.WriteLine($"Gateway stand-in '{simulator.Gateway.LongTag}' with {simulator.Devices.Count} sub-devices on 127.0.0.1:{simulator.Port} (UDP). Ctrl+C stops it.");
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.WaitOne();
    }
}
