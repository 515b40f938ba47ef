/*
 * Finds a BACnet device over UDP and reads present values of its objects as strings. Connect opens
 * a UDP transport and client, sends a Who-Is, waits AfteTime, then picks a device from the I-Am
 * replies that bc_OnIam collected in results_connet. BacNet_Connect holds the chosen reply and
 * decides Connected. get_present_value looks up a device by id among those replies and reads each
 * requested object through the chosen client. Transport traffic goes to WriteBytesEvent and
 * ReadBytesEvent, and Close clears the replies and disposes the client and transport.
 */
using System;
using System.Collections.Generic;
using System.IO.BACnet;
using System.Linq;
using System.Net;
using System.Threading;
namespace SerialTepl
{
    public class BacNetUDP : SerialPortBase
    {
        private BacNetUDPInfo info;
        /// <summary>
        /// True once Connect has stored a chosen I-Am reply; Close resets it to null.
        /// </summary>
        public override bool Connected => BacNet_Connect != null;
        private BacnetIpUdpProtocolTransport bc_transport = null;
        public override void Close()
        {
            // Does nothing when no device was chosen, so a second Close is harmless.
            if (BacNet_Connect == null) return;
            results_connet.Clear();
            BacNet_Connect.bc_client.Dispose();
            bc_transport.Dispose();
            BacNet_Connect = null;
        }


        /// <summary>
        /// The transport raises DataSend with the raw bytes as the sender, so they are cast back
        /// and forwarded; recivdata does the same for received bytes.
        /// </summary>
        private void senddata(object sender, EventArgs arg)
        {
            byte[] b = (byte[])sender;
            WriteBytesEvent(b);
        }
        private void recivdata(object sender, EventArgs arg)
        {

            byte[] b = (byte[])sender;
            ReadBytesEvent(b);
        }

        public override bool Connect(object ConInf)
        {
            bool ret;
            info = ConInf as BacNetUDPInfo;
            IPAddress ip = null;

            // An empty IpАdr means take the first device that answers; any other text must parse
            // as an IP address, or Connect returns false before opening a socket.
            if (info.IpАdr != "" && !IPAddress.TryParse(info.IpАdr, out ip))
                return false;
            bc_transport = new BacnetIpUdpProtocolTransport(info.port, false, false, 1472);
            bc_transport.DataReceived += recivdata;
            bc_transport.DataSend += senddata;
            var bc_client = new BacnetClient(bc_transport, 2000, 2);
            bc_client.ProposedWindowSize = 20;
            bc_client.Retries = 2;
            bc_client.Timeout = 2000;
            bc_client.MaxSegments = BacnetMaxSegments.MAX_SEG65;
            // bc_OnIam adds every I-Am reply to results_connet, which Connect inspects after the
            // wait.
            bc_client.OnIam += bc_OnIam;
            try
            {
                bc_client.Start();
                int IdMin = -1;
                int IdMax = -1;               
                // Who-Is goes out on a pool thread with both limits -1, while this thread sleeps
                // AfteTime so replies can arrive.
                ThreadPool.QueueUserWorkItem(o => bc_client.WhoIs(IdMin, IdMax));               

                Thread.Sleep(AfteTime);
                // With no address configured the first reply wins; if none came, the else branch
                // runs with ip null, matches nothing and returns false.
                if (info.IpАdr == "" && results_connet.Count > 0 )
                {
                    BacNet_Connect = results_connet[0];
                    ret = true;
                }
                else
                {
                    foreach (var res in results_connet)
                    {
                        // The first four bytes of a reply's address are read as an IPv4 address
                        // and compared with the configured one.
                        var adr1 = new IPAddress(res.adr.adr.Take(4).ToArray());
                        if (adr1.Equals(ip))
                        {
                            BacNet_Connect = res;
                            return true;
                        }
                    }
                    // When nothing matched, the client and transport are disposed and the
                    // collected replies dropped, leaving the object unconnected.
                    bc_client.Dispose();
                    bc_transport.Dispose();
                    results_connet.Clear();
                    ret = false;
                }
                return ret;
            }
            catch (Exception ex)
            {
                Logging.Logger.Debug("Ошибка запуска для " + info.ToString() + "  (" + ex.Message+")\r\n");
                return false;
            }

        }
        /// <summary>
        /// I-Am reply chosen by Connect; its client carries all later reads.
        /// </summary>
        BacNet_Iam_result BacNet_Connect=null;
        
        /// <summary>
        /// Every I-Am reply received, duplicates included, in arrival order; cleared by Close and
        /// by a failed Connect.
        /// </summary>
        List<BacNet_Iam_result> results_connet= new List<BacNet_Iam_result>();
        /// <summary>
        /// Applies nothing and only reports whether a device is connected.
        /// </summary>
        public override bool SetConfig(object ConfigInfo)
        {
            return Connected;
        }
        
        /// <summary>
        /// One I-Am reply: the client that received it, the sender's address and its device
        /// instance.
        /// </summary>
        public class BacNet_Iam_result
        {
            public BacnetClient bc_client;
            public BacnetAddress adr;
            public uint device_id;
            public override string ToString() => bc_client.ToString() + ", " + adr.ToString() + ", " + device_id.ToString();
        }
        /// <summary>
        /// Returns one string per identifier of the form TYPE:instance, such as
        /// OBJECT_ANALOG_INPUT:3, in input order. Needs a prior successful Connect, since all reads
        /// use BacNet_Connect's client. Entries whose read request fails stay null.
        /// </summary>
        public string[] get_present_value(uint object_device, string[] prop_object_indefiner)
        {
            string[] ret = new string[prop_object_indefiner.Length];
            // Fills ret with empty strings and returns it when the device is unknown or
            // unreachable.
            string[] EmptyResult()
            {
                for (int i = 0; i < ret.Length; i++)
                    ret[i] = "";
                return ret;
            }
            //прочитать устройство объекта в списке
            BacNet_Iam_result bacNet_Iam_Result_Device = null;
            foreach(var res in results_connet)
            {
                if(res.device_id== object_device) 
                {
                    bacNet_Iam_Result_Device = res;
                    break;
                }
            }
            if (bacNet_Iam_Result_Device == null) 
                return EmptyResult();                
            var deviceid = new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, object_device);            
            var property = new[] { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_ALL, System.IO.BACnet.Serialize.ASN1.BACNET_ARRAY_ALL) };
            IList<BacnetReadAccessResult> values2 = null;
            // A read of all properties of the device object must succeed before any object is
            // read; on failure the device is removed from results_connet, so later calls for it
            // return empty strings.
            if (BacNet_Connect.bc_client.ReadPropertyMultipleRequest(bacNet_Iam_Result_Device.adr, deviceid, property, out values2))
            {
                for (int i = 0; i < prop_object_indefiner.Length; i++)
                {
                    // Enum.Parse and uint.Parse throw on a malformed identifier, and nothing here
                    // catches it.
                    var prop = prop_object_indefiner[i].Split(':');
                    var ots = (BacnetObjectTypes)Enum.Parse(typeof(BacnetObjectTypes), prop[0]);
                    var ois = uint.Parse(prop[1]);
                    var id = new BacnetObjectId(ots, ois);
                    BacnetValue oldvalue = new BacnetValue(id);                    
                    var property1 = new[] { new BacnetPropertyReference((uint)BacnetPropertyIds.PROP_PRESENT_VALUE, System.IO.BACnet.Serialize.ASN1.BACNET_ARRAY_ALL) };
                    var values1 = (IList<BacnetReadAccessResult>)null;
                    if (BacNet_Connect.bc_client.ReadPropertyMultipleRequest(bacNet_Iam_Result_Device.adr, id, property1, out values1))
                    {                        
                        // Only a reply with exactly one object, one property and one value is
                        // used; any other shape yields the error tag name.
                        if (values1.Count > 0 && values1[0].values.Count == 1 && values1[0].values[0].value.Count == 1)
                        {
                            if (values1[0].values[0].value[0].Tag == BacnetApplicationTags.BACNET_APPLICATION_TAG_ERROR)
                                ret[i] = BacnetApplicationTags.BACNET_APPLICATION_TAG_ERROR.ToString();
                            else
                            {
                                var sv = values1[0].values[0].value[0].Value.ToString();
                                switch (values1[0].values[0].value[0].Tag)
                                {
                                    case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL:
                                    case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE:
                                        // A decimal comma from the current culture becomes a dot,
                                        // so 21,5 is returned as 21.5.
                                        var r = sv.Replace(',', '.');
                                        ret[i] = r;
                                        break;
                                    default:
                                        ret[i] = sv;
                                        break;
                                }
                            }
                        }
                        else
                            ret[i] = BacnetApplicationTags.BACNET_APPLICATION_TAG_ERROR.ToString();
                    }
                }
            }
            else
            {
                results_connet.Remove(bacNet_Iam_Result_Device);
                return EmptyResult();
            }
            return ret;
        }
        
        /// <summary>
        /// Runs for each I-Am the client receives, including those after Connect, and appends a new
        /// entry each time.
        /// </summary>
        void bc_OnIam(BacnetClient sender, BacnetAddress adr, uint device_id, uint max_apdu, BacnetSegmentations segmentation, ushort vendor_id)
        {
            Logging.Logger.Debug($"DoReceiveIamImplementation BacnetAddress = {adr}, device_id = {device_id} ");
            BacNet_Iam_result bacNet_Iam_Result = new BacNet_Iam_result() { bc_client = sender, adr = adr, device_id = device_id };
            results_connet.Add(bacNet_Iam_Result);
        }
    }
}
