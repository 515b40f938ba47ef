// Stand-in BACnet/IP device for tests and tries on 127.0.0.1: answers Who-Is with I-Am (unicast to
// the asker) and ReadPropertyMultiple for its device object and the objects given to it
// (present value, object name, object identifier; any other property or object answers with an
// error). It is not part of the program.
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class BacnetStandInDevice : System.IDisposable
    {
        private readonly uint deviceId;
        private readonly UdpClient udp;
        public readonly Dictionary<BacnetObjectId, BacnetValue> PresentValues = new Dictionary<BacnetObjectId, BacnetValue>();

        public BacnetStandInDevice(uint deviceId, IPEndPoint listen)
        {
            this.deviceId = deviceId;
            udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(listen);
            new Thread(Loop) { IsBackground = true, Name = "BACnet stand-in" }.Start();
        }

        private void Loop()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var apdu = Codec.Apdu(udp.Receive(ref from));
                    if (apdu == null || apdu.Length < 2) continue;
                    // Any Who-Is gets an I-Am, even one whose instance range leaves this device
                    // out, unlike a real BACnet device, which answers only when its instance is in
                    // range; of confirmed services only ReadPropertyMultiple gets a reply, where a
                    // real device sends a reject for a service it does not support.
                    if (apdu[0] == 0x10 && apdu[1] == 0x08)
                        Send(IAm(), from, false);
                    else if ((apdu[0] & 0xF0) == 0x00 && apdu.Length > 3 && apdu[3] == 0x0E)
                        Send(ReadPropertyMultipleAck(apdu), from, false);
                }
            }
            catch (SocketException) { }
            catch (System.ObjectDisposedException) { }
        }

        private void Send(IEnumerable<byte> apdu, IPEndPoint to, bool expectingReply)
        {
            var frame = Codec.Frame(0x0A, expectingReply, apdu);
            udp.Send(frame, frame.Length, to);
        }

        private IEnumerable<byte> IAm()
        {
            return new byte[] { 0x10, 0x00 }
                .Concat(Codec.EncodeApplication(new BacnetValue(new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, deviceId))))
                .Concat(Codec.EncodeApplication(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, 1476u)))
                .Concat(Codec.EncodeApplication(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)BacnetSegmentations.SEGMENTATION_NONE)))
                .Concat(Codec.EncodeApplication(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT, 260u)));
        }

        private static uint Read(byte[] b, ref int pos)
        {
            int len = b[pos++] & 0x07;
            uint v = 0;
            for (int i = 0; i < len; i++) v = (v << 8) | b[pos++];
            return v;
        }

        private IEnumerable<byte> ReadPropertyMultipleAck(byte[] rq)
        {
            var ack = new List<byte> { 0x30, rq[2], 0x0E };
            int pos = 4;
            while (pos < rq.Length && rq[pos] == 0x0C)
            {
                uint ov = Read(rq, ref pos);
                var oid = new BacnetObjectId((BacnetObjectTypes)(ov >> 22), ov & 0x3FFFFF);
                ack.AddRange(Codec.Tag(0, true, Codec.ObjectId(oid)));
                ack.Add(0x1E);
                pos++; // opening tag 1
                while (rq[pos] != 0x1F)
                {
                    uint prop = Read(rq, ref pos);
                    if ((rq[pos] & 0xF8) == 0x18 && (rq[pos] & 0x07) < 6) Read(rq, ref pos); // array index
                    bool known = oid.type == BacnetObjectTypes.OBJECT_DEVICE ? oid.instance == deviceId : PresentValues.ContainsKey(oid);
                    var answers = new List<KeyValuePair<uint, BacnetValue?>>();
                    // Property all yields only object identifier, name and present value, not a
                    // real device's full property list.
                    if (prop == (uint)BacnetPropertyIds.PROP_ALL && known)
                    {
                        answers.Add(new KeyValuePair<uint, BacnetValue?>((uint)BacnetPropertyIds.PROP_OBJECT_IDENTIFIER, new BacnetValue(oid)));
                        answers.Add(new KeyValuePair<uint, BacnetValue?>((uint)BacnetPropertyIds.PROP_OBJECT_NAME, new BacnetValue(oid.ToString())));
                        if (PresentValues.ContainsKey(oid))
                            answers.Add(new KeyValuePair<uint, BacnetValue?>((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, PresentValues[oid]));
                    }
                    else if (prop == (uint)BacnetPropertyIds.PROP_PRESENT_VALUE && PresentValues.ContainsKey(oid))
                        answers.Add(new KeyValuePair<uint, BacnetValue?>(prop, PresentValues[oid]));
                    else
                        answers.Add(new KeyValuePair<uint, BacnetValue?>(prop, null));
                    foreach (var a in answers)
                    {
                        ack.AddRange(Codec.Tag(2, true, Codec.Unsigned(a.Key)));
                        if (a.Value.HasValue)
                        {
                            ack.Add(0x4E);
                            ack.AddRange(Codec.EncodeApplication(a.Value.Value));
                            ack.Add(0x4F);
                        }
                        else
                        {
                            // error class object (1) or property (2), code unknown-object (31) or unknown-property (32)
                            ack.Add(0x5E);
                            ack.AddRange(new byte[] { 0x91, (byte)(known ? 2 : 1), 0x91, (byte)(known ? 32 : 31) });
                            ack.Add(0x5F);
                        }
                    }
                }
                pos++;
                ack.Add(0x1F);
            }
            return ack;
        }

        public void Dispose()
        {
            udp.Close();
        }
    }
}
