// Stand-in for the outside EH.Hart.Communication library: the HART-IP channel over UDP, the
// communication component the project drives, and the burst configuration sequence.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EH.Hart.Communication.Protocol;
using EH.Hart.Communication.Protocol.Data;
using EH.Hart.Communication.Protocol.Requests;
using EH.Hart.Communication.Protocol.Responses;
using EH.Hart.Communication.Udp;

namespace EH.Hart.Communication.Udp
{
    /// <summary>HART-IP over UDP: 8-byte header (version, type, id, status, sequence, byte count) and body.</summary>
    public class HartIpChannel : IDisposable
    {
        public const byte SessionInitiate = 0;
        public const byte SessionClose = 1;
        public const byte HartPdu = 3;

        private readonly Socket socket;
        private ushort sequence;

        public HartIpChannel(IPEndPoint endPoint)
        {
            socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect(endPoint);
        }

        public static byte[] BuildMessage(byte messageType, byte messageId, byte status, ushort sequence, IList<byte> body)
        {
            int count = 8 + body.Count;
            var message = new List<byte> { 1, messageType, messageId, status, (byte)(sequence >> 8), (byte)sequence, (byte)(count >> 8), (byte)count };
            message.AddRange(body);
            return message.ToArray();
        }

        /// <summary>Reads the header of a received datagram; false when it is not a whole HART-IP message.</summary>
        public static bool TryParse(byte[] buffer, int length, out byte messageType, out byte messageId, out ushort sequence, out List<byte> body)
        {
            messageType = messageId = 0;
            sequence = 0;
            body = null;
            if (length < 8 || buffer[0] != 1 || ((buffer[6] << 8) | buffer[7]) != length)
            {
                return false;
            }
            messageType = buffer[1];
            messageId = buffer[2];
            sequence = (ushort)((buffer[4] << 8) | buffer[5]);
            body = buffer.Skip(8).Take(length - 8).ToList();
            return true;
        }

        public ushort Send(byte messageId, IList<byte> body)
        {
            sequence++;
            try
            {
                socket.Send(BuildMessage(0, messageId, 0, sequence, body));
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionRefused)
            {
                // An earlier datagram found nobody at the port; this one is sent all the same.
                socket.Send(BuildMessage(0, messageId, 0, sequence, body));
            }
            return sequence;
        }

        /// <summary>Sends a request and waits up to timeout ms for its response body, calling idle meanwhile; null on timeout.</summary>
        public List<byte> Transact(byte messageId, IList<byte> body, int timeout, Action idle)
        {
            var sent = Send(messageId, body);
            var watch = Stopwatch.StartNew();
            var buffer = new byte[4096];
            while (watch.ElapsedMilliseconds < timeout)
            {
                idle?.Invoke();
                if (!socket.Poll(1000, SelectMode.SelectRead))
                {
                    continue;
                }
                int length;
                try
                {
                    length = socket.Receive(buffer);
                }
                catch (SocketException)
                {
                    // Nobody listens at the port (ICMP unreachable): wait on as for a lost answer.
                    continue;
                }
                byte type, id;
                ushort received;
                List<byte> answer;
                if (TryParse(buffer, length, out type, out id, out received, out answer) && type == 1 && id == messageId && received == sent)
                {
                    return answer;
                }
            }
            return null;
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }
}

namespace EH.Hart.Communication.Component
{
    public delegate void OnIdleEventHandler(object sender);

    public delegate void OnAbortConnectionEventHandler(object sender, Exception e);

    public class CommunicationComponent
    {
        private readonly IPEndPoint endPoint;
        private readonly int timeout;
        private HartIpChannel channel;

        public CommunicationComponent(IPAddress address, int port, int timeout)
        {
            endPoint = new IPEndPoint(address, port);
            this.timeout = timeout;
        }

        public event OnIdleEventHandler OnIdle;

        public event OnAbortConnectionEventHandler OnAbortConnection;

        public bool Connected { get; private set; }

        /// <summary>Consecutive transactions without an answer; an answer resets it.</summary>
        public int TimeoutRetryCounter { get; private set; }

        public long SentRequests { get; private set; }

        public long ReceivedResponses { get; private set; }

        public long MissingResponses { get; private set; }

        /// <summary>Opens the channel and initiates a HART-IP session.</summary>
        public bool Connect(out Exception exception)
        {
            exception = null;
            try
            {
                Disconnect(out exception);
                channel = new HartIpChannel(endPoint);
                // primary master, inactivity close time 60000 ms
                if (channel.Transact(HartIpChannel.SessionInitiate, new byte[] { 1, 0, 0, 0xEA, 0x60 }, timeout, RaiseIdle) == null)
                {
                    throw new TimeoutException(string.Format("No HART-IP session answer from {0}.", endPoint));
                }
                Connected = true;
                TimeoutRetryCounter = 0;
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                CloseChannel();
                return false;
            }
        }

        /// <summary>Closes the HART-IP session and the channel.</summary>
        public bool Disconnect(out Exception exception)
        {
            exception = null;
            try
            {
                if (Connected)
                {
                    channel.Send(HartIpChannel.SessionClose, new byte[0]);
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            CloseChannel();
            return exception == null;
        }

        /// <summary>True when a response arrived; raises OnIdle while it waits.</summary>
        public bool ExecuteTransaction(RequestBase request, out ResponseHartPduBase response)
        {
            response = null;
            if (channel == null)
            {
                return false;
            }
            SentRequests++;
            List<byte> answer;
            try
            {
                answer = channel.Transact(request.MessageId, request.GetBytes(), timeout, RaiseIdle);
            }
            catch (Exception e)
            {
                MissingResponses++;
                OnAbortConnection?.Invoke(this, e);
                return false;
            }
            response = answer == null ? null : ResponseHartPduBase.Parse(answer);
            if (response == null)
            {
                MissingResponses++;
                TimeoutRetryCounter++;
                return false;
            }
            ReceivedResponses++;
            TimeoutRetryCounter = 0;
            return true;
        }

        public bool ReadUniqueIdentifier(byte busAddress, out bool isTimeout, out byte responseCode, out byte commStatus, out DeviceIdentity deviceIdentity)
        {
            ResponseHartPduBase response;
            var result = Read(new RequestBaseHartPdu(0, new List<byte> { busAddress }), out isTimeout, out responseCode, out commStatus, out response);
            deviceIdentity = (response as ResponseCommand0)?.DeviceIdentity;
            return result && deviceIdentity != null;
        }

        /// <summary>Command 145 to the gateway: the sub-device at index in its list.</summary>
        public bool ReadSubDeviceIdentity(List<byte> gatewayAddress, ushort index, out bool isTimeout, out byte responseCode, out byte commStatus, out SubDeviceIdentity subDeviceIdentity)
        {
            ResponseHartPduBase response;
            subDeviceIdentity = null;
            var result = Read(new RequestBaseHartPdu(145, gatewayAddress, new[] { (byte)(index >> 8), (byte)index }), out isTimeout, out responseCode, out commStatus, out response);
            var d = response?.ResponseData;
            if (!result || d.Count < 42)
            {
                return false;
            }
            subDeviceIdentity = new SubDeviceIdentity
            {
                Id = (ushort)((d[0] << 8) | d[1]),
                Card = d[2],
                Channel = d[3],
                LongAddress = HartFrame.LongAddress(d[4], d[5], d.Skip(6).Take(3).ToList()),
                LongTag = HartFrame.Latin1(d, 9, 32),
                CommunicationStatus = d[41]
            };
            return true;
        }

        /// <summary>Device-specific command 160: the order code, 32 Latin-1 characters.</summary>
        public bool ReadExtendedOrderCode(List<byte> address, out bool isTimeout, out byte responseCode, out byte commStatus, out string orderCode)
        {
            ResponseHartPduBase response;
            orderCode = null;
            var result = Read(new RequestBaseHartPdu(160, address), out isTimeout, out responseCode, out commStatus, out response);
            if (result)
            {
                orderCode = HartFrame.Latin1(response.ResponseData, 0, 32);
            }
            return result;
        }

        private bool Read(RequestBaseHartPdu request, out bool isTimeout, out byte responseCode, out byte commStatus, out ResponseHartPduBase response)
        {
            isTimeout = !ExecuteTransaction(request, out response);
            responseCode = isTimeout ? (byte)0 : response.CommunicationStatus;
            commStatus = isTimeout ? (byte)0 : response.DeviceStatus;
            return !isTimeout && !HartMessage.CommunicationStatusError(responseCode) &&
                   HartMessage.GetResponseCodeClass(responseCode) != ResponseCodeClass.ResponseClassError;
        }

        private void RaiseIdle()
        {
            OnIdle?.Invoke(this);
        }

        private void CloseChannel()
        {
            channel?.Dispose();
            channel = null;
            Connected = false;
        }
    }

    /// <summary>Settings of one burst message; the variable codes have eight slots.</summary>
    public class BurstConfigurationData
    {
        public BurstConfigurationData()
        {
            VariableCodes = new byte[8];
        }

        public byte Message { get; set; }
        public ushort DeviceIndex { get; set; }
        public uint UpdatePeriod { get; set; }
        public uint MaxUpdatePeriod { get; set; }
        public byte TriggerModeSelectionCode { get; set; }
        public byte TriggerVariableClassificationCode { get; set; }
        public byte TriggerUnitsCode { get; set; }
        public float TriggerLevel { get; set; }
        public byte[] VariableCodes { get; private set; }
        public ushort Command { get; set; }
        public byte BurstModeControlCode { get; set; }

        public void WriteVariableCode(int index, byte code)
        {
            VariableCodes[index] = code;
        }
    }

    public enum States
    {
        Active,
        Success,
        Failed
    }

    /// <summary>
    /// One step a call: 102 to the gateway maps the sub-device to the burst message, then 103, 104,
    /// 107, 108 and 109 go to the device through command 77. A delayed or busy answer repeats the step.
    /// </summary>
    public class BurstConfigurationComponent
    {
        private readonly CommunicationComponent communication;
        private readonly List<byte> gatewayAddress;
        private readonly List<byte> deviceAddress;
        private readonly byte card;
        private readonly byte channel;
        private readonly BurstConfigurationData data;
        private int step;

        public BurstConfigurationComponent(CommunicationComponent communication, List<byte> gatewayLongAddress, List<byte> deviceLongAddress,
            byte card, byte channel, BurstConfigurationData data)
        {
            this.communication = communication;
            gatewayAddress = gatewayLongAddress;
            deviceAddress = deviceLongAddress;
            this.card = card;
            this.channel = channel;
            this.data = data;
            CurrentState = States.Active;
            LastInfoMessage = "Burst configuration is running.";
        }

        public States CurrentState { get; private set; }

        public string LastInfoMessage { get; private set; }

        public void Continue()
        {
            if (CurrentState != States.Active)
            {
                return;
            }
            byte command;
            var request = Request(out command);
            ResponseHartPduBase response;
            if (!communication.ExecuteTransaction(request, out response))
            {
                Fail(string.Format("Command {0}: no answer from the gateway.", command));
                return;
            }
            var code = response.CommunicationStatus;
            if (response is ResponseCommand77 && !HartMessage.CommunicationStatusError(code) && HartMessage.GetResponseCodeClass(code) != ResponseCodeClass.ResponseClassError)
            {
                if (response.EmbeddedResponse == null)
                {
                    Fail(string.Format("Command {0}: the gateway returned no device answer.", command));
                    return;
                }
                code = response.EmbeddedResponse.CommunicationStatus;
            }
            if (HartMessage.CommunicationStatusError(code))
            {
                Fail(string.Format("Command {0}: communication error 0x{1:X2}.", command, code));
            }
            else if (code >= (byte)ResponseCodeError.DrOperationalDeviceBusy && code <= (byte)ResponseCodeError.DrRunning)
            {
                LastInfoMessage = string.Format("Command {0}: delayed response (code {1}), repeating.", command, code);
            }
            else if (HartMessage.GetResponseCodeClass(code) == ResponseCodeClass.ResponseClassError)
            {
                Fail(string.Format("Command {0} refused with response code {1}.", command, code));
            }
            else if (++step == 6)
            {
                CurrentState = States.Success;
                LastInfoMessage = "Burst configuration completed successfully.";
            }
            else
            {
                LastInfoMessage = string.Format("Command {0} accepted.", command);
            }
        }

        private RequestBaseHartPdu Request(out byte command)
        {
            var body = new List<byte>();
            switch (step)
            {
                case 0:
                    command = 102;
                    return new RequestBaseHartPdu(command, gatewayAddress, new[] { data.Message, (byte)(data.DeviceIndex >> 8), (byte)data.DeviceIndex });
                case 1:
                    command = 103;
                    body.Add(data.Message);
                    body.AddRange(HartFrame.FromUInt(data.UpdatePeriod, 4));
                    body.AddRange(HartFrame.FromUInt(data.MaxUpdatePeriod, 4));
                    break;
                case 2:
                    command = 104;
                    body.AddRange(new[] { data.Message, data.TriggerModeSelectionCode, data.TriggerVariableClassificationCode, data.TriggerUnitsCode });
                    body.AddRange(HartFrame.FromFloat(data.TriggerLevel));
                    break;
                case 3:
                    command = 107;
                    body.AddRange(data.VariableCodes);
                    body.Add(data.Message);
                    break;
                case 4:
                    command = 108;
                    body.AddRange(HartFrame.FromUInt(data.Command, 2));
                    body.Add(data.Message);
                    break;
                default:
                    command = 109;
                    body.AddRange(new[] { data.BurstModeControlCode, data.Message });
                    break;
            }
            return new RequestCommand77(gatewayAddress, card, channel, new RequestBaseHartPdu(command, deviceAddress, body));
        }

        private void Fail(string message)
        {
            CurrentState = States.Failed;
            LastInfoMessage = message;
        }
    }
}
