// Stand-in for the outside EH.Hart.Communication library: typed requests, responses and the
// data they carry, decoded from the standard HART layouts.
using System;
using System.Collections.Generic;
using System.Linq;
using EH.Hart.Communication.Protocol.Data;

namespace EH.Hart.Communication.Protocol.Data
{
    public class DeviceIdentity
    {
        public List<byte> LongAddress { get; set; }
        public byte ManufacturerId { get; set; }
        public byte DeviceTypeId { get; set; }
        public byte HartRevisionNumber { get; set; }
        public byte DeviceRevisionLevel { get; set; }
        public byte SoftwareRevisionLevel { get; set; }
        public byte HardwareRevisionLevel { get; set; }
        public byte[] DeviceId { get; set; }

        public override string ToString()
        {
            return string.Format("[Manufacturer {0}, DeviceType {1}, DeviceId {2}]", ManufacturerId, DeviceTypeId, BitConverter.ToString(DeviceId ?? new byte[0]));
        }
    }

    public class SubDeviceIdentity
    {
        public ushort Id { get; set; }
        public byte Card { get; set; }
        public byte Channel { get; set; }
        public string LongTag { get; set; }
        public List<byte> LongAddress { get; set; }
        public byte CommunicationStatus { get; set; }

        public override string ToString()
        {
            return string.Format("[SubDevice {0}: card {1}, channel {2}, long tag '{3}', communication status 0x{4:X2}]", Id, Card, Channel, LongTag, CommunicationStatus);
        }
    }

    public class DynamicVariable
    {
        public byte UnitsCode { get; set; }
        public float Value { get; set; }
    }

    public class LCPVRange
    {
        public float LoopCurrent { get; set; }
        public float PvRange { get; set; }
    }

    public class DynamicVariableStructure
    {
        public float LoopCurrent { get; set; }
        public List<DynamicVariable> Variables { get; set; }
    }

    public class DeviceVariable
    {
        public byte Classification { get; set; }
        public byte UnitsCode { get; set; }
        public float Value { get; set; }
        public byte Status { get; set; }
    }

    public class DeviceVariableStructure
    {
        public List<DeviceVariable> Variables { get; set; }
    }

    public class SimpleDeviceVariableStructure
    {
        public List<DeviceVariable> Variables { get; set; }
    }

    public class TagDescriptorDateStructure
    {
        public string Tag { get; set; }
        public string Descriptor { get; set; }
        public DateTime DateCode { get; set; }
    }

    public class ExtendedDiagnostics
    {
        public byte[] Data { get; set; }
    }
}

namespace EH.Hart.Communication.Protocol.Requests
{
    public abstract class RequestBase
    {
        /// <summary>HART-IP message id: 3 for a HART PDU.</summary>
        public byte MessageId { get; protected set; }

        public abstract List<byte> GetBytes();
    }

    public class RequestBaseHartPdu : RequestBase
    {
        public RequestBaseHartPdu(byte command, List<byte> address) : this(command, address, null)
        {
        }

        public RequestBaseHartPdu(byte command, List<byte> address, IEnumerable<byte> data)
        {
            MessageId = 3;
            Command = command;
            Address = address;
            Data = data == null ? new List<byte>() : data.ToList();
        }

        public byte Command { get; private set; }
        public List<byte> Address { get; private set; }
        public List<byte> Data { get; protected set; }

        public override List<byte> GetBytes()
        {
            return HartFrame.Build(false, Address, Command, Data);
        }
    }

    /// <summary>Command 77: sends the embedded request to the sub-device on card and channel.</summary>
    public class RequestCommand77 : RequestBaseHartPdu
    {
        public RequestCommand77(List<byte> gatewayAddress, byte card, byte channel, RequestBaseHartPdu embeddedRequest)
            : base(77, gatewayAddress)
        {
            Data = new List<byte> { card, channel, 5 };
            Data.AddRange(embeddedRequest.GetBytes());
        }
    }
}

namespace EH.Hart.Communication.Protocol.Responses
{
    public class ResponseHartPduBase
    {
        public byte Command { get; private set; }
        public byte CommunicationStatus { get; private set; }
        public byte DeviceStatus { get; private set; }
        public List<byte> ResponseData { get; private set; }
        public ResponseHartPduBase EmbeddedResponse { get; protected set; }

        /// <summary>Reads the frame's data into the typed properties; the data is long enough.</summary>
        protected virtual void Decode(List<byte> d)
        {
        }

        protected virtual int MinimumLength { get { return 0; } }

        /// <summary>Builds the typed response of a response frame; null when it is no valid response.</summary>
        public static ResponseHartPduBase Parse(IList<byte> bytes)
        {
            var frame = HartFrame.Parse(bytes);
            if (frame == null || !frame.IsResponse || frame.Data.Count < 2)
            {
                return null;
            }
            var response = Create(frame.Command);
            response.Command = frame.Command;
            response.CommunicationStatus = frame.Data[0];
            response.DeviceStatus = frame.Data[1];
            response.ResponseData = frame.Data.Skip(2).ToList();
            if (response.ResponseData.Count >= response.MinimumLength && response.ResponseData.Count > 0)
            {
                response.Decode(response.ResponseData);
            }
            return response;
        }

        private static ResponseHartPduBase Create(byte command)
        {
            switch (command)
            {
                case 0: return new ResponseCommand0();
                case 1: return new ResponseCommand1();
                case 2: return new ResponseCommand2();
                case 3: return new ResponseCommand3();
                case 9: return new ResponseCommand9();
                case 12: return new ResponseCommand12();
                case 13: return new ResponseCommand13();
                case 20: return new ResponseCommand20();
                case 33: return new ResponseCommand33();
                case 48: return new ResponseCommand48();
                case 77: return new ResponseCommand77();
                default: return new ResponseHartPduBase();
            }
        }
    }

    public class ResponseCommand0 : ResponseHartPduBase
    {
        public DeviceIdentity DeviceIdentity { get; private set; }

        protected override int MinimumLength { get { return 12; } }

        /// <summary>
        /// Reads only the HART 5 layout of the command 0 reply: the preamble count in byte 3 and
        /// the flags in byte 8 are skipped. The physical signaling code in the low three bits of
        /// byte 7 is dropped. Nothing past byte 11 is read, although later HART revisions append
        /// more identity fields there.
        /// </summary>
        protected override void Decode(List<byte> d)
        {
            var deviceId = d.Skip(9).Take(3).ToArray();
            DeviceIdentity = new DeviceIdentity
            {
                ManufacturerId = d[1],
                DeviceTypeId = d[2],
                HartRevisionNumber = d[4],
                DeviceRevisionLevel = d[5],
                SoftwareRevisionLevel = d[6],
                HardwareRevisionLevel = (byte)(d[7] >> 3),
                DeviceId = deviceId,
                LongAddress = HartFrame.LongAddress(d[1], d[2], deviceId)
            };
        }
    }

    public class ResponseCommand1 : ResponseHartPduBase
    {
        public DynamicVariable DynamicVariable { get; private set; }

        protected override int MinimumLength { get { return 5; } }

        protected override void Decode(List<byte> d)
        {
            DynamicVariable = new DynamicVariable { UnitsCode = d[0], Value = HartFrame.ToFloat(d, 1) };
        }
    }

    public class ResponseCommand2 : ResponseHartPduBase
    {
        public LCPVRange LCPVRange { get; private set; }

        protected override int MinimumLength { get { return 8; } }

        protected override void Decode(List<byte> d)
        {
            LCPVRange = new LCPVRange { LoopCurrent = HartFrame.ToFloat(d, 0), PvRange = HartFrame.ToFloat(d, 4) };
        }
    }

    public class ResponseCommand3 : ResponseHartPduBase
    {
        public DynamicVariableStructure DynamicVariableStructure { get; private set; }

        protected override int MinimumLength { get { return 4; } }

        protected override void Decode(List<byte> d)
        {
            var variables = new List<DynamicVariable>();
            for (int i = 4; i + 5 <= d.Count; i += 5)
            {
                variables.Add(new DynamicVariable { UnitsCode = d[i], Value = HartFrame.ToFloat(d, i + 1) });
            }
            DynamicVariableStructure = new DynamicVariableStructure { LoopCurrent = HartFrame.ToFloat(d, 0), Variables = variables };
        }
    }

    /// <summary>Extended device status, then per slot: code, classification, units, value, status; then a time stamp.</summary>
    public class ResponseCommand9 : ResponseHartPduBase
    {
        public DeviceVariableStructure DeviceVariableStructure { get; private set; }

        protected override int MinimumLength { get { return 1; } }

        protected override void Decode(List<byte> d)
        {
            var variables = new List<DeviceVariable>();
            // Unlike the standard command 9 layout, several fields are read past without being
            // kept: the extended device status byte at 0, each slot's device variable code at i,
            // and the time stamp after the last slot.
            for (int i = 1; i + 8 <= d.Count; i += 8)
            {
                variables.Add(new DeviceVariable { Classification = d[i + 1], UnitsCode = d[i + 2], Value = HartFrame.ToFloat(d, i + 3), Status = d[i + 7] });
            }
            DeviceVariableStructure = new DeviceVariableStructure { Variables = variables };
        }
    }

    public class ResponseCommand12 : ResponseHartPduBase
    {
        public string Message { get; private set; }

        protected override int MinimumLength { get { return 24; } }

        protected override void Decode(List<byte> d)
        {
            Message = HartFrame.UnpackAscii(d, 0, 24);
        }
    }

    public class ResponseCommand13 : ResponseHartPduBase
    {
        public TagDescriptorDateStructure TagDescriptorDateStructure { get; private set; }

        protected override int MinimumLength { get { return 21; } }

        protected override void Decode(List<byte> d)
        {
            DateTime date;
            try
            {
                date = new DateTime(1900 + d[20], d[19], d[18]);
            }
            catch (ArgumentOutOfRangeException)
            {
                date = DateTime.MinValue;
            }
            TagDescriptorDateStructure = new TagDescriptorDateStructure
            {
                Tag = HartFrame.UnpackAscii(d, 0, 6),
                Descriptor = HartFrame.UnpackAscii(d, 6, 12),
                DateCode = date
            };
        }
    }

    public class ResponseCommand20 : ResponseHartPduBase
    {
        public string LongTag { get; private set; }

        protected override int MinimumLength { get { return 32; } }

        protected override void Decode(List<byte> d)
        {
            LongTag = HartFrame.Latin1(d, 0, 32);
        }
    }

    /// <summary>Per slot: code, units, value.</summary>
    public class ResponseCommand33 : ResponseHartPduBase
    {
        public SimpleDeviceVariableStructure SimpleDeviceVariableStructure { get; private set; }

        protected override void Decode(List<byte> d)
        {
            var variables = new List<DeviceVariable>();
            for (int i = 0; i + 6 <= d.Count; i += 6)
            {
                // The slot's device variable code at i is not kept. Classification and Status stay
                // 0, because the command 33 reply carries neither.
                variables.Add(new DeviceVariable { UnitsCode = d[i + 1], Value = HartFrame.ToFloat(d, i + 2) });
            }
            SimpleDeviceVariableStructure = new SimpleDeviceVariableStructure { Variables = variables };
        }
    }

    public class ResponseCommand48 : ResponseHartPduBase
    {
        public ExtendedDiagnostics ExtendedDiagnostics { get; private set; }

        protected override void Decode(List<byte> d)
        {
            ExtendedDiagnostics = new ExtendedDiagnostics { Data = d.ToArray() };
        }
    }

    /// <summary>Card, channel, then the sub-device's own response frame.</summary>
    public class ResponseCommand77 : ResponseHartPduBase
    {
        protected override int MinimumLength { get { return 3; } }

        protected override void Decode(List<byte> d)
        {
            EmbeddedResponse = Parse(d.Skip(2).ToList());
        }
    }
}
