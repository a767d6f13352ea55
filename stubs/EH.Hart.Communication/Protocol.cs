// Stand-in for the outside EH.Hart.Communication library: HART frames, status bytes and
// response codes as shared/DESIGN.md ("HART over the wire") fixes them.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EH.Hart.Communication.Protocol
{
    public enum ResponseCodeClass
    {
        Success,
        ResponseClassWarning,
        ResponseClassError
    }

    public enum ResponseCodeError : byte
    {
        DrOperationalDeviceBusy = 32,
        DrInitiated = 33,
        DrRunning = 34,
        DrDeviceNotResponding = 35,
        DrConflict = 36
    }

    public enum ResponseCodeDelayResponse : byte
    {
        DrInitiated = 33,
        DrRunning = 34
    }

    public static class HartMessage
    {
        /// <summary>The first status byte holds a communication error when bit 7 is set.</summary>
        public static bool CommunicationStatusError(byte status)
        {
            return (status & 0x80) != 0;
        }

        /// <summary>The communication error flags of the first status byte, 0 when it is a response code.</summary>
        public static byte GetCommunicationStatus(byte status)
        {
            return CommunicationStatusError(status) ? status : (byte)0;
        }

        public static ResponseCodeClass GetResponseCodeClass(byte responseCode)
        {
            if (responseCode == 0)
            {
                return ResponseCodeClass.Success;
            }
            if (responseCode == 8 || responseCode == 14 || (responseCode >= 24 && responseCode <= 31) ||
                (responseCode >= 96 && responseCode <= 111))
            {
                return ResponseCodeClass.ResponseClassWarning;
            }
            return ResponseCodeClass.ResponseClassError;
        }

        /// <summary>A sub-device whose communication status reports an error is taken as dead.</summary>
        public static bool IsDeviceDead(byte communicationStatus)
        {
            return CommunicationStatusError(communicationStatus);
        }
    }

    /// <summary>One HART PDU: delimiter, address, command, byte count, data, XOR checksum.</summary>
    public class HartFrame
    {
        public bool IsResponse { get; set; }
        public List<byte> Address { get; set; }
        public byte Command { get; set; }
        /// <summary>The data after the byte count; a response's two status bytes come first.</summary>
        public List<byte> Data { get; set; }

        public static List<byte> Build(bool isResponse, IList<byte> address, byte command, IEnumerable<byte> data)
        {
            var body = data == null ? new List<byte>() : data.ToList();
            // This stub supports no expansion bytes: delimiter bits 5-6 stay 0. A one-byte address
            // gets bit 7 (primary master) set, so address 3 is sent as 0x83.
            var frame = new List<byte> { (byte)((address.Count == 5 ? 0x80 : 0x00) | (isResponse ? 0x06 : 0x02)) };
            if (address.Count == 5)
            {
                frame.AddRange(address);
            }
            else
            {
                frame.Add((byte)(0x80 | address[0]));
            }
            frame.Add(command);
            frame.Add((byte)body.Count);
            frame.AddRange(body);
            frame.Add(frame.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
            return frame;
        }

        /// <summary>Parses the frame at the start of bytes; null when it is short or its checksum fails.</summary>
        public static HartFrame Parse(IList<byte> bytes)
        {
            if (bytes == null || bytes.Count < 5)
            {
                return null;
            }
            // Delimiter bits 5-6, which count expansion bytes in a HART frame, are ignored here. A
            // frame that has expansion bytes is therefore misread.
            int addressLength = (bytes[0] & 0x80) != 0 ? 5 : 1;
            int countIndex = 1 + addressLength + 1;
            if (bytes.Count <= countIndex || bytes.Count < countIndex + bytes[countIndex] + 2)
            {
                return null;
            }
            int length = countIndex + bytes[countIndex] + 1;
            byte checksum = 0;
            for (int i = 0; i < length; i++)
            {
                checksum ^= bytes[i];
            }
            if (checksum != bytes[length])
            {
                return null;
            }
            var address = bytes.Skip(1).Take(addressLength).ToList();
            if (addressLength == 1)
            {
                address[0] &= 0x3F;
            }
            return new HartFrame
            {
                IsResponse = (bytes[0] & 0x07) == 0x06,
                Address = address,
                Command = bytes[1 + addressLength],
                Data = bytes.Skip(countIndex + 1).Take(bytes[countIndex]).ToList()
            };
        }

        /// <summary>HART long address: [0x80 | (manufacturer &amp; 0x3F), device type, device id].</summary>
        public static List<byte> LongAddress(byte manufacturerId, byte deviceTypeId, IList<byte> deviceId)
        {
            return new List<byte> { (byte)(0x80 | (manufacturerId & 0x3F)), deviceTypeId, deviceId[0], deviceId[1], deviceId[2] };
        }

        public static string UnpackAscii(IList<byte> data, int offset, int count)
        {
            var sb = new StringBuilder();
            for (int i = offset; i + 2 < offset + count && i + 2 < data.Count; i += 3)
            {
                int bits = (data[i] << 16) | (data[i + 1] << 8) | data[i + 2];
                for (int shift = 18; shift >= 0; shift -= 6)
                {
                    int c = (bits >> shift) & 0x3F;
                    sb.Append((char)(c < 0x20 ? c + 0x40 : c));
                }
            }
            return sb.ToString().TrimEnd();
        }

        public static List<byte> PackAscii(string text, int byteCount)
        {
            var chars = (text ?? string.Empty).ToUpperInvariant().PadRight(byteCount / 3 * 4).Substring(0, byteCount / 3 * 4);
            var result = new List<byte>();
            for (int i = 0; i < chars.Length; i += 4)
            {
                int bits = 0;
                for (int j = 0; j < 4; j++)
                {
                    bits = (bits << 6) | (chars[i + j] & 0x3F);
                }
                result.Add((byte)(bits >> 16));
                result.Add((byte)(bits >> 8));
                result.Add((byte)bits);
            }
            return result;
        }

        public static string Latin1(IList<byte> data, int offset, int count)
        {
            var chars = data.Skip(offset).Take(count).Select(b => (char)b).ToArray();
            return new string(chars).TrimEnd('\0', ' ');
        }

        public static List<byte> Latin1(string text, int count)
        {
            return (text ?? string.Empty).PadRight(count).Substring(0, count).Select(c => (byte)c).ToList();
        }

        public static float ToFloat(IList<byte> data, int offset)
        {
            var raw = new[] { data[offset + 3], data[offset + 2], data[offset + 1], data[offset] };
            return System.BitConverter.ToSingle(raw, 0);
        }

        public static List<byte> FromFloat(float value)
        {
            var raw = System.BitConverter.GetBytes(value);
            return new List<byte> { raw[3], raw[2], raw[1], raw[0] };
        }

        public static List<byte> FromUInt(uint value, int count)
        {
            var result = new List<byte>();
            for (int i = count - 1; i >= 0; i--)
            {
                result.Add((byte)(value >> (8 * i)));
            }
            return result;
        }
    }
}

namespace EH.Hart.Communication.Common
{
    public static class Utils
    {
        public static string BytesToHexString(byte[] data)
        {
            return data == null ? string.Empty : System.BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
