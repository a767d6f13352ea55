// Stands in for the WirelessHART gateway device: answers HART-IP requests on 127.0.0.1 from
// the network in its sample file, computing each answer from the request and that file.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Udp;

namespace GatewaySimulator;

public class SimDevice
{
    public string LongTag, OrderCode, Message, Tag, Descriptor;
    public byte Card, Channel, BusAddress, Manufacturer, DeviceType, HartRevision, DeviceRevision, SoftwareRevision, HardwareRevision, MaxDeviceListEntries, DeviceStatus;
    public byte[] DeviceId, ExtendedStatus;
    public DateTime Date;
    public float LoopCurrent, PercentRange;
    public List<(byte Classification, byte Units, float Value)> Variables = new();
    public bool Delayed, Dead;
    /// <summary>Burst settings by command number, as the last burst request wrote them.</summary>
    public Dictionary<byte, List<byte>> Burst = new();
    public HashSet<byte> PendingDelayed = new();

    public List<byte> LongAddress => HartFrame.LongAddress(Manufacturer, DeviceType, DeviceId);

    public static SimDevice Read(XElement e)
    {
        string A(string name, string fallback = "0") => (string)e.Attribute(name) ?? fallback;
        byte B(string name) { var s = A(name); return s.StartsWith("0x") ? Convert.ToByte(s[2..], 16) : byte.Parse(s); }
        float F(string name) => float.Parse(A(name), CultureInfo.InvariantCulture);
        return new SimDevice
        {
            LongTag = A("LongTag", ""), OrderCode = A("OrderCode", ""), Message = A("Message", ""), Tag = A("Tag", ""), Descriptor = A("Descriptor", ""),
            Card = B("Card"), Channel = B("Channel"), BusAddress = B("BusAddress"), Manufacturer = B("Manufacturer"), DeviceType = B("DeviceType"),
            HartRevision = B("HartRevision"), DeviceRevision = B("DeviceRevision"), SoftwareRevision = B("SoftwareRevision"),
            HardwareRevision = B("HardwareRevision"), MaxDeviceListEntries = B("MaxDeviceListEntries"), DeviceStatus = Convert.ToByte(A("DeviceStatus"), 16),
            DeviceId = Convert.FromHexString(A("DeviceId", "000000")), ExtendedStatus = Convert.FromHexString(A("ExtendedStatus", "000000000000000000")),
            Date = DateTime.Parse(A("Date", "2000-01-01"), CultureInfo.InvariantCulture),
            LoopCurrent = F("LoopCurrent"), PercentRange = F("PercentRange"),
            Variables = A("Variables", "").Split(';', StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split(':'))
                .Select(p => (byte.Parse(p[0]), byte.Parse(p[1]), float.Parse(p[2], CultureInfo.InvariantCulture))).ToList(),
            Delayed = A("Delayed", "false") == "true", Dead = A("Dead", "false") == "true"
        };
    }
}

public class Simulator : IDisposable
{
    private Socket socket;
    private Thread thread;
    private readonly object sync = new();

    public Simulator(string sampleFile, int port)
    {
        var network = XDocument.Load(sampleFile).Root;
        Gateway = SimDevice.Read(network.Element("Gateway"));
        Devices = network.Elements("Device").Select(SimDevice.Read).ToList();
        Port = port;
    }

    public SimDevice Gateway { get; }
    public List<SimDevice> Devices { get; }
    public int Port { get; private set; }

    /// <summary>Commands to the gateway itself that get no answer.</summary>
    public HashSet<byte> Unanswered { get; } = new();

    /// <summary>One line for each request served.</summary>
    public List<string> Served { get; } = new();
    public Action<string> Output { get; set; } = Console.WriteLine;

    public void Start()
    {
        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, Port));
        Port = ((IPEndPoint)socket.LocalEndPoint).Port;
        thread = new Thread(Serve) { IsBackground = true };
        thread.Start(socket);
    }

    public void Stop()
    {
        socket?.Dispose();
        thread?.Join();
        socket = null;
    }

    public void Dispose() => Stop();

    private void Serve(object state)
    {
        var s = (Socket)state;
        var buffer = new byte[4096];
        EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
        while (true)
        {
            int length;
            try { length = s.ReceiveFrom(buffer, ref remote); }
            catch (SocketException) { if (s.SafeHandle.IsClosed) return; continue; }
            catch (ObjectDisposedException) { return; }
            if (!HartIpChannel.TryParse(buffer, length, out var type, out var id, out var sequence, out var body) || type != 0)
            {
                continue;
            }
            List<byte> answer;
            lock (sync)
            {
                // PDUs are answered without checking that a session was opened first, whereas a
                // HART-IP server serves PDU requests only inside an initiated session. A session
                // initiate is answered by echoing its own body.
                answer = id == HartIpChannel.HartPdu ? AnswerPdu(body) : id == HartIpChannel.SessionInitiate ? body : new List<byte>();
            }
            if (id == HartIpChannel.SessionInitiate) Log("session initiate");
            if (id == HartIpChannel.SessionClose) Log("session close");
            if (answer != null)
            {
                try { s.SendTo(HartIpChannel.BuildMessage(1, id, 0, sequence, answer), remote); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { return; }
            }
        }
    }

    private void Log(string line)
    {
        lock (Served) Served.Add(line);
        Output?.Invoke(line);
    }

    /// <summary>The response frame to a request frame; null (no answer) when it is not addressed to the gateway or its command is unanswered.</summary>
    private List<byte> AnswerPdu(List<byte> pdu)
    {
        var frame = HartFrame.Parse(pdu);
        if (frame == null || frame.IsResponse)
        {
            return null;
        }
        // A long-address request matches only when it equals the gateway's address with the
        // primary-master bit 0x80 set and the burst bit clear. A secondary master's request
        // therefore gets no answer, and every reply carries 0x80. A HART field device answers
        // either master and echoes the master bit of the request.
        bool toGateway = frame.Address.Count == 1 ? frame.Command == 0 && frame.Address[0] == Gateway.BusAddress : frame.Address.SequenceEqual(Gateway.LongAddress);
        if (!toGateway || Unanswered.Contains(frame.Command))
        {
            return null;
        }
        byte code;
        List<byte> data;
        if (frame.Command == 77)
        {
            data = Command77(frame.Data, out code);
        }
        else
        {
            data = GatewayAnswer(frame.Command, frame.Data, out code);
            if (data == null) data = DeviceAnswer(Gateway, frame.Command, frame.Data, out code);
            Log($"gateway: command {frame.Command} [{Hex(frame.Data)}] -> response code {code}");
        }
        return HartFrame.Build(true, Gateway.LongAddress, frame.Command, new List<byte> { code, Gateway.DeviceStatus }.Concat(data));
    }

    private List<byte> GatewayAnswer(byte command, List<byte> request, out byte code)
    {
        code = 0;
        switch (command)
        {
            case 74:
                return new List<byte> { 1, 16, 1, 0, (byte)Devices.Count, Gateway.MaxDeviceListEntries, 1, 3 };
            case 106:
                Devices.ForEach(d => d.PendingDelayed.Clear());
                return new List<byte>();
            case 131:
                foreach (var d in Devices.Where(d => request.Count >= 5 && d.LongAddress.SequenceEqual(request.Take(5))))
                {
                    d.PendingDelayed.Clear();
                }
                return new List<byte>(request);
            case 145:
                int index = request.Count >= 2 ? (request[0] << 8) | request[1] : -1;
                var sub = index == 0 ? Gateway : index > 0 && index <= Devices.Count ? Devices[index - 1] : null;
                if (sub == null)
                {
                    code = 2; // invalid selection
                    return new List<byte>();
                }
                var result = new List<byte> { (byte)(index >> 8), (byte)index, sub.Card, sub.Channel, sub.Manufacturer, sub.DeviceType };
                result.AddRange(sub.DeviceId);
                result.AddRange(HartFrame.Latin1(sub.LongTag, 32));
                result.Add(sub.Dead ? (byte)0x90 : (byte)0);
                return result;
            case 160:
                return HartFrame.Latin1(Gateway.OrderCode, 32);
            case 102:
                Gateway.Burst[command] = new List<byte>(request);
                return new List<byte>(request);
            default:
                return null;
        }
    }

    /// <summary>Card, channel, preambles and the device's request frame; the answer carries the device's response frame.</summary>
    private List<byte> Command77(List<byte> request, out byte code)
    {
        var embedded = request.Count > 3 ? HartFrame.Parse(request.Skip(3).ToList()) : null;
        var device = request.Count > 3 ? Devices.FirstOrDefault(d => d.Card == request[0] && d.Channel == request[1]) : null;
        if (embedded == null || device == null)
        {
            code = 2;
            Log("command 77 to an unknown card/channel -> response code 2");
            return new List<byte>();
        }
        var prefix = $"{device.LongTag} (card {device.Card}, channel {device.Channel}) via 77: command {embedded.Command} [{Hex(embedded.Data)}]";
        if (device.Dead)
        {
            code = (byte)ResponseCodeError.DrDeviceNotResponding;
        }
        else if (device.Delayed && device.PendingDelayed.Add(embedded.Command))
        {
            // A delayed sub-device answers DrInitiated the first time a command comes and sends
            // the full response as soon as that command is repeated, never DrRunning in between. A
            // HART I/O system can answer DrRunning to repeats while the sub-device is still
            // working.
            code = (byte)ResponseCodeError.DrInitiated;
        }
        else
        {
            device.PendingDelayed.Remove(embedded.Command);
            var data = DeviceAnswer(device, embedded.Command, embedded.Data, out var deviceCode);
            Log($"{prefix} -> response code {deviceCode}");
            code = 0;
            return new List<byte> { request[0], request[1] }
                .Concat(HartFrame.Build(true, device.LongAddress, embedded.Command, new List<byte> { deviceCode, device.DeviceStatus }.Concat(data))).ToList();
        }
        Log($"{prefix} -> response code {code}");
        return new List<byte>();
    }

    private static List<byte> DeviceAnswer(SimDevice d, byte command, List<byte> request, out byte code)
    {
        code = 0;
        var r = new List<byte>();
        (byte Classification, byte Units, float Value) V(int i) => i < d.Variables.Count ? d.Variables[i] : ((byte)0, (byte)250, float.NaN);
        switch (command)
        {
            case 0:
                // Only the 12 identity bytes of the HART 5 layout are sent, with the minimum
                // preamble count fixed at 5, whatever HartRevision the sample gives. A device of
                // HART revision 6 or later appends further fields after the device id, such as the
                // maximum number of device variables and the configuration change counter.
                r.AddRange(new byte[] { 254, d.Manufacturer, d.DeviceType, 5, d.HartRevision, d.DeviceRevision, d.SoftwareRevision, (byte)(d.HardwareRevision << 3), 0 });
                r.AddRange(d.DeviceId);
                break;
            case 1:
                r.Add(V(0).Units);
                r.AddRange(HartFrame.FromFloat(V(0).Value));
                break;
            case 2:
                r.AddRange(HartFrame.FromFloat(d.LoopCurrent));
                r.AddRange(HartFrame.FromFloat(d.PercentRange));
                break;
            case 3:
                r.AddRange(HartFrame.FromFloat(d.LoopCurrent));
                for (int i = 0; i < Math.Min(4, d.Variables.Count); i++)
                {
                    r.Add(V(i).Units);
                    r.AddRange(HartFrame.FromFloat(V(i).Value));
                }
                break;
            case 9:
                r.Add(d.ExtendedStatus.Length > 6 ? d.ExtendedStatus[6] : (byte)0);
                foreach (var c in request)
                {
                    r.AddRange(new[] { c, V(c).Classification, V(c).Units });
                    r.AddRange(HartFrame.FromFloat(V(c).Value));
                    r.Add(c < d.Variables.Count ? (byte)0xC0 : (byte)0x30);
                }
                r.AddRange(HartFrame.FromUInt((uint)DateTime.UtcNow.TimeOfDay.TotalMilliseconds * 32, 4));
                break;
            case 12:
                r.AddRange(HartFrame.PackAscii(d.Message, 24));
                break;
            case 13:
                r.AddRange(HartFrame.PackAscii(d.Tag, 6));
                r.AddRange(HartFrame.PackAscii(d.Descriptor, 12));
                r.AddRange(new[] { (byte)d.Date.Day, (byte)d.Date.Month, (byte)(d.Date.Year - 1900) });
                break;
            case 20:
                r.AddRange(HartFrame.Latin1(d.LongTag, 32));
                break;
            case 33:
                foreach (var c in request)
                {
                    r.AddRange(new[] { c, V(c).Units });
                    r.AddRange(HartFrame.FromFloat(V(c).Value));
                }
                break;
            case 48:
                r.AddRange(d.ExtendedStatus);
                break;
            case 103:
            case 104:
            case 107:
            case 108:
            case 109:
                d.Burst[command] = new List<byte>(request);
                r.AddRange(request);
                break;
            default:
                code = 64; // command not implemented
                break;
        }
        return r;
    }

    private static string Hex(IEnumerable<byte> data) => string.Join(" ", data.Select(b => b.ToString("X2")));
}
