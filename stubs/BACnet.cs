// Replacement for the outside BACnet library (namespace System.IO.BACnet), which no registry here
// serves. Only what SerialTepl.BacNetUDP calls: a BACnet/IP transport over UDP that reports every
// frame through DataReceived/DataSend, and a client doing Who-Is/I-Am and ReadPropertyMultiple with
// decoding of the application-tagged values. Written from BacNetUDP's calls and the BACnet/IP
// encoding (BVLC, NPDU, APDU); BacnetStandInDevice below is the stand-in device for tests and tries.
// Who-Is goes to the broadcast address 255.255.255.255, or to the address in the environment variable
// BACNET_BROADCAST read at start (BACNET_BROADCAST=127.0.0.1 finds a device on this machine).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace System.IO.BACnet
{
    public enum BacnetObjectTypes : uint
    {
        OBJECT_ANALOG_INPUT = 0, OBJECT_ANALOG_OUTPUT = 1, OBJECT_ANALOG_VALUE = 2,
        OBJECT_BINARY_INPUT = 3, OBJECT_BINARY_OUTPUT = 4, OBJECT_BINARY_VALUE = 5,
        OBJECT_DEVICE = 8, OBJECT_MULTI_STATE_INPUT = 13, OBJECT_MULTI_STATE_OUTPUT = 14,
        OBJECT_MULTI_STATE_VALUE = 19, OBJECT_ACCUMULATOR = 23,
    }

    public enum BacnetPropertyIds : uint
    {
        PROP_ALL = 8, PROP_OBJECT_IDENTIFIER = 75, PROP_OBJECT_NAME = 77, PROP_OBJECT_TYPE = 79,
        PROP_PRESENT_VALUE = 85, PROP_UNITS = 117,
    }

    public enum BacnetApplicationTags
    {
        BACNET_APPLICATION_TAG_NULL = 0, BACNET_APPLICATION_TAG_BOOLEAN = 1, BACNET_APPLICATION_TAG_UNSIGNED_INT = 2,
        BACNET_APPLICATION_TAG_SIGNED_INT = 3, BACNET_APPLICATION_TAG_REAL = 4, BACNET_APPLICATION_TAG_DOUBLE = 5,
        BACNET_APPLICATION_TAG_OCTET_STRING = 6, BACNET_APPLICATION_TAG_CHARACTER_STRING = 7, BACNET_APPLICATION_TAG_BIT_STRING = 8,
        BACNET_APPLICATION_TAG_ENUMERATED = 9, BACNET_APPLICATION_TAG_DATE = 10, BACNET_APPLICATION_TAG_TIME = 11,
        BACNET_APPLICATION_TAG_OBJECT_ID = 12,
        /// <summary>Not a wire tag: a property that the device answered with an error.</summary>
        BACNET_APPLICATION_TAG_ERROR = 255,
    }

    public enum BacnetMaxSegments : byte
    {
        MAX_SEG0 = 0, MAX_SEG2 = 0x10, MAX_SEG4 = 0x20, MAX_SEG8 = 0x30, MAX_SEG16 = 0x40, MAX_SEG32 = 0x50, MAX_SEG64 = 0x60, MAX_SEG65 = 0x70,
    }

    public enum BacnetSegmentations : byte
    {
        SEGMENTATION_BOTH = 0, SEGMENTATION_TRANSMIT = 1, SEGMENTATION_RECEIVE = 2, SEGMENTATION_NONE = 3,
    }

    namespace Serialize
    {
        public static class ASN1
        {
            public const uint BACNET_ARRAY_ALL = uint.MaxValue;
        }
    }

    /// <summary>BACnet/IP address: 4 bytes of IPv4 address and 2 bytes of UDP port, high byte first.</summary>
    public class BacnetAddress
    {
        public byte[] adr;

        public BacnetAddress(IPEndPoint ep)
        {
            adr = ep.Address.GetAddressBytes().Concat(new[] { (byte)(ep.Port >> 8), (byte)ep.Port }).ToArray();
        }

        public IPEndPoint EndPoint => new IPEndPoint(new IPAddress(adr.Take(4).ToArray()), (adr[4] << 8) | adr[5]);

        public override string ToString() => EndPoint.ToString();
    }

    public struct BacnetObjectId
    {
        public BacnetObjectTypes type;
        public uint instance;

        public BacnetObjectId(BacnetObjectTypes type, uint instance)
        {
            this.type = type;
            this.instance = instance;
        }

        public override string ToString() => type + ":" + instance;
    }

    public struct BacnetPropertyReference
    {
        public uint propertyIdentifier;
        public uint propertyArrayIndex;

        public BacnetPropertyReference(uint id, uint arrayIndex)
        {
            propertyIdentifier = id;
            propertyArrayIndex = arrayIndex;
        }
    }

    public struct BacnetValue
    {
        public BacnetApplicationTags Tag;
        public object Value;

        public BacnetValue(BacnetApplicationTags tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public BacnetValue(object value)
        {
            Value = value;
            switch (value)
            {
                case null: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL; break;
                case bool _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN; break;
                case uint _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT; break;
                case int _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT; break;
                case float _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL; break;
                case double _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE; break;
                case string _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING; break;
                case BacnetObjectId _: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID; break;
                default: Tag = BacnetApplicationTags.BACNET_APPLICATION_TAG_OCTET_STRING; break;
            }
        }

        public override string ToString() => Value?.ToString() ?? "";
    }

    public struct BacnetPropertyValue
    {
        public BacnetPropertyReference property;
        public IList<BacnetValue> value;
    }

    public struct BacnetReadAccessResult
    {
        public BacnetObjectId objectIdentifier;
        public IList<BacnetPropertyValue> values;
    }

    /// <summary>
    /// UDP transport. Requests and replies go through an own socket on a free port; a second socket
    /// on the BACnet port (shared, if it can be had) hears broadcast I-Am. Who-Is goes to
    /// BroadcastAddress, which a caller may point at one host (for example 127.0.0.1).
    /// </summary>
    public class BacnetIpUdpProtocolTransport : IDisposable
    {
        public static IPAddress BroadcastAddress = IPAddress.Parse(Environment.GetEnvironmentVariable("BACNET_BROADCAST") ?? "255.255.255.255");

        public event EventHandler DataReceived;
        public event EventHandler DataSend;

        internal readonly int Port;
        internal UdpClient Exclusive;
        internal UdpClient Shared;
        internal Action<byte[], IPEndPoint> OnFrame;

        /// <summary>
        /// The stub stores only port; useExclusivePort, dontFragment and maxPayload are ignored. In
        /// the public library they choose exclusive binding of the port, the IP don't-fragment flag
        /// and the largest frame payload.
        /// </summary>
        public BacnetIpUdpProtocolTransport(int port, bool useExclusivePort = false, bool dontFragment = false, int maxPayload = 1472)
        {
            Port = port;
        }

        internal void Start()
        {
            Exclusive = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
            Listen(Exclusive);
            try
            {
                Shared = new UdpClient();
                Shared.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                Shared.Client.Bind(new IPEndPoint(IPAddress.Any, Port));
                Listen(Shared);
            }
            catch (SocketException)
            {
                Shared?.Close();
                Shared = null;
            }
        }

        private void Listen(UdpClient udp)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var frame = udp.Receive(ref from);
                        DataReceived?.Invoke(frame, EventArgs.Empty);
                        OnFrame?.Invoke(frame, from);
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true, Name = "BACnet/IP" }.Start();
        }

        internal void Send(byte[] frame, IPEndPoint to)
        {
            DataSend?.Invoke(frame, EventArgs.Empty);
            Exclusive.Send(frame, frame.Length, to);
        }

        public void Dispose()
        {
            Exclusive?.Close();
            Shared?.Close();
            Exclusive = Shared = null;
        }
    }

    public class BacnetClient : IDisposable
    {
        public delegate void IamHandler(BacnetClient sender, BacnetAddress adr, uint device_id, uint max_apdu, BacnetSegmentations segmentation, ushort vendor_id);

        public event IamHandler OnIam;

        /// <summary>
        /// ProposedWindowSize is stored but never read, because the stub has no segmentation. The
        /// public library uses it for segmented transfers.
        /// </summary>
        public byte ProposedWindowSize { get; set; }
        public int Retries { get; set; }
        public int Timeout { get; set; }
        public BacnetMaxSegments MaxSegments { get; set; }

        private readonly BacnetIpUdpProtocolTransport transport;
        private readonly Dictionary<byte, byte[]> replies = new Dictionary<byte, byte[]>();
        private byte invokeId;

        public BacnetClient(BacnetIpUdpProtocolTransport transport, int timeout = 1000, int retries = 3)
        {
            this.transport = transport;
            Timeout = timeout;
            Retries = retries;
        }

        public void Start()
        {
            transport.OnFrame = Receive;
            transport.Start();
        }

        public void WhoIs(int low_limit = -1, int high_limit = -1)
        {
            var apdu = new List<byte> { 0x10, 0x08 };
            if (low_limit >= 0 && high_limit >= 0)
            {
                apdu.AddRange(Codec.Tag(0, true, Codec.Unsigned((uint)low_limit)));
                apdu.AddRange(Codec.Tag(1, true, Codec.Unsigned((uint)high_limit)));
            }
            transport.Send(Codec.Frame(0x0B, false, apdu), new IPEndPoint(BacnetIpUdpProtocolTransport.BroadcastAddress, transport.Port));
        }

        public bool ReadPropertyMultipleRequest(BacnetAddress adr, BacnetObjectId objectId, IList<BacnetPropertyReference> properties, out IList<BacnetReadAccessResult> values)
        {
            values = null;
            byte id;
            lock (replies) id = ++invokeId;
            var apdu = new List<byte> { 0x02, (byte)((byte)MaxSegments | 0x05), id, 0x0E };
            apdu.AddRange(Codec.Tag(0, true, Codec.ObjectId(objectId)));
            apdu.Add(0x1E);
            foreach (var p in properties)
            {
                apdu.AddRange(Codec.Tag(0, true, Codec.Unsigned(p.propertyIdentifier)));
                if (p.propertyArrayIndex != Serialize.ASN1.BACNET_ARRAY_ALL)
                    apdu.AddRange(Codec.Tag(1, true, Codec.Unsigned(p.propertyArrayIndex)));
            }
            apdu.Add(0x1F);
            var frame = Codec.Frame(0x0A, true, apdu);
            for (int attempt = 0; attempt <= Retries; attempt++)
            {
                transport.Send(frame, adr.EndPoint);
                byte[] reply;
                lock (replies)
                {
                    var till = DateTime.Now.AddMilliseconds(Timeout);
                    while (!replies.TryGetValue(id, out reply) && DateTime.Now < till)
                        Monitor.Wait(replies, till - DateTime.Now);
                    replies.Remove(id);
                }
                if (reply == null) continue;
                // Complex-ACK of ReadPropertyMultiple; Error, Reject and Abort fail the request.
                if ((reply[0] & 0xF0) != 0x30 || reply[2] != 0x0E) return false;
                values = Codec.DecodeReadAccessResults(reply, 3);
                return true;
            }
            return false;
        }

        private void Receive(byte[] frame, IPEndPoint from)
        {
            var apdu = Codec.Apdu(frame);
            if (apdu == null || apdu.Length < 2) return;
            int type = apdu[0] & 0xF0;
            if (type == 0x10 && apdu[1] == 0x00)
            {
                // I-Am: object id, max APDU, segmentation, vendor id.
                int pos = 2;
                var values = new List<BacnetValue>();
                while (pos < apdu.Length) values.Add(Codec.DecodeApplication(apdu, ref pos));
                if (values.Count < 4 || !(values[0].Value is BacnetObjectId oid)) return;
                OnIam?.Invoke(this, new BacnetAddress(from), oid.instance, Convert.ToUInt32(values[1].Value),
                    (BacnetSegmentations)Convert.ToByte(values[2].Value), (ushort)Convert.ToUInt32(values[3].Value));
            }
            else if (type == 0x30 || type == 0x50 || type == 0x60 || type == 0x70 || type == 0x20)
            {
                lock (replies)
                {
                    replies[apdu[1]] = apdu;
                    Monitor.PulseAll(replies);
                }
            }
        }

        /// <summary>
        /// This only detaches the frame handler and leaves the transport's sockets open. In the
        /// public library, disposing the client also disposes its transport.
        /// </summary>
        public void Dispose()
        {
            transport.OnFrame = null;
        }

        public override string ToString() => "BacnetClient";
    }

    /// <summary>Encoding and decoding of BVLC/NPDU frames and tagged values.</summary>
    internal static class Codec
    {
        public static byte[] Frame(byte function, bool expectingReply, IEnumerable<byte> apdu)
        {
            var body = new List<byte> { 0x01, (byte)(expectingReply ? 0x04 : 0x00) };
            body.AddRange(apdu);
            int len = body.Count + 4;
            return new byte[] { 0x81, function, (byte)(len >> 8), (byte)len }.Concat(body).ToArray();
        }

        /// <summary>The APDU of a BACnet/IP frame, or null for a frame that is not one.</summary>
        public static byte[] Apdu(byte[] frame)
        {
            if (frame.Length < 6 || frame[0] != 0x81 || frame[4] != 0x01) return null;
            int pos = 6;
            byte control = frame[5];
            if ((control & 0x80) != 0) return null; // network layer message
            if ((control & 0x20) != 0) { pos += 3 + frame[pos + 2]; }  // DNET, DLEN, DADR
            if ((control & 0x08) != 0) { pos += 3 + frame[pos + 2]; }  // SNET, SLEN, SADR
            if ((control & 0x20) != 0) pos++;                          // hop count
            return pos <= frame.Length ? frame.Skip(pos).ToArray() : null;
        }

        public static byte[] Unsigned(uint v)
        {
            if (v < 0x100) return new[] { (byte)v };
            if (v < 0x10000) return new[] { (byte)(v >> 8), (byte)v };
            if (v < 0x1000000) return new[] { (byte)(v >> 16), (byte)(v >> 8), (byte)v };
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        public static byte[] ObjectId(BacnetObjectId id)
        {
            uint v = ((uint)id.type << 22) | (id.instance & 0x3FFFFF);
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        public static byte[] Tag(int number, bool context, byte[] data)
        {
            var r = new List<byte>();
            byte head = (byte)((number << 4) | (context ? 0x08 : 0));
            if (data.Length < 5) r.Add((byte)(head | data.Length));
            else { r.Add((byte)(head | 5)); r.Add((byte)data.Length); }
            r.AddRange(data);
            return r.ToArray();
        }

        public static byte[] EncodeApplication(BacnetValue v)
        {
            switch (v.Tag)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL: return new byte[] { 0x00 };
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN: return new byte[] { (byte)(0x10 | ((bool)v.Value ? 1 : 0)) };
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL:
                    return Tag(4, false, Enumerable.Reverse(BitConverter.GetBytes(Convert.ToSingle(v.Value))).ToArray());
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE:
                    return Tag(5, false, Enumerable.Reverse(BitConverter.GetBytes(Convert.ToDouble(v.Value))).ToArray());
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT:
                    return Tag(3, false, Enumerable.Reverse(BitConverter.GetBytes(Convert.ToInt32(v.Value))).ToArray());
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
                    return Tag(7, false, new byte[] { 0 }.Concat(Encoding.UTF8.GetBytes((string)v.Value)).ToArray());
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID:
                    return Tag(12, false, ObjectId((BacnetObjectId)v.Value));
                default:
                    return Tag((int)v.Tag, false, Unsigned(Convert.ToUInt32(v.Value)));
            }
        }

        private static int Length(byte[] b, ref int pos)
        {
            int len = b[pos++] & 0x07;
            if (len == 5) len = b[pos++];
            return len;
        }

        private static uint ToUnsigned(byte[] b, int pos, int len)
        {
            uint v = 0;
            for (int i = 0; i < len; i++) v = (v << 8) | b[pos + i];
            return v;
        }

        public static BacnetValue DecodeApplication(byte[] b, ref int pos)
        {
            var tag = (BacnetApplicationTags)(b[pos] >> 4);
            if (tag == BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN)
                return new BacnetValue(tag, (b[pos++] & 0x07) != 0);
            int len = Length(b, ref pos);
            object value;
            switch (tag)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL: value = null; break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL:
                    value = BitConverter.ToSingle(b.Skip(pos).Take(4).Reverse().ToArray(), 0); break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE:
                    value = BitConverter.ToDouble(b.Skip(pos).Take(8).Reverse().ToArray(), 0); break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT:
                    int sv = (b[pos] & 0x80) != 0 ? -1 : 0;
                    for (int i = 0; i < len; i++) sv = (sv << 8) | b[pos + i];
                    value = sv; break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
                    // The stub always decodes UTF-8 and skips the character-set byte. The public
                    // library decodes according to that byte, for example UCS-2 or ISO 8859-1.
                    value = Encoding.UTF8.GetString(b, pos + 1, len - 1); break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID:
                    uint ov = ToUnsigned(b, pos, 4);
                    value = new BacnetObjectId((BacnetObjectTypes)(ov >> 22), ov & 0x3FFFFF); break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED:
                    value = ToUnsigned(b, pos, len); break;
                default:
                    value = b.Skip(pos).Take(len).ToArray(); break;
            }
            pos += len;
            return new BacnetValue(tag, value);
        }

        /// <summary>List of ReadAccessResult of a ReadPropertyMultiple-ACK, from pos to the end.</summary>
        public static IList<BacnetReadAccessResult> DecodeReadAccessResults(byte[] b, int pos)
        {
            var results = new List<BacnetReadAccessResult>();
            while (pos < b.Length && b[pos] == 0x0C)
            {
                pos++;
                uint ov = ToUnsigned(b, pos, 4);
                pos += 4;
                var r = new BacnetReadAccessResult
                {
                    objectIdentifier = new BacnetObjectId((BacnetObjectTypes)(ov >> 22), ov & 0x3FFFFF),
                    values = new List<BacnetPropertyValue>()
                };
                pos++; // opening tag 1
                while (b[pos] != 0x1F)
                {
                    int len = Length(b, ref pos);        // context tag 2: property id
                    var pv = new BacnetPropertyValue { value = new List<BacnetValue>() };
                    pv.property = new BacnetPropertyReference(ToUnsigned(b, pos, len), Serialize.ASN1.BACNET_ARRAY_ALL);
                    pos += len;
                    if ((b[pos] & 0xF8) == 0x38 && (b[pos] & 0x07) < 6) // context tag 3: array index
                    {
                        len = Length(b, ref pos);
                        pv.property.propertyArrayIndex = ToUnsigned(b, pos, len);
                        pos += len;
                    }
                    if (b[pos] == 0x4E)                   // opening tag 4: values
                    {
                        pos++;
                        while (b[pos] != 0x4F) pv.value.Add(DecodeApplication(b, ref pos));
                    }
                    else                                  // opening tag 5: error class and code
                    {
                        pos++;
                        while (b[pos] != 0x5F) DecodeApplication(b, ref pos);
                        pv.value.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ERROR, null));
                    }
                    pos++;
                    r.values.Add(pv);
                }
                pos++; // closing tag 1
                results.Add(r);
            }
            return results;
        }
    }
}
