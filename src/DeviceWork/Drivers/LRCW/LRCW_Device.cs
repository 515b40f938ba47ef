/*
 * Decodes one raw packet, which must be supplied with SetPack before GetArhPars. Bytes 2–3 hold a
 * packed date and bytes 4–7 a big-endian counter. Byte 1 holds flag bits, and from byte 8 come
 * 13-bit signed hourly deltas. Daily requests get one value stamped the day after the packet date.
 * Hourly K1 requests rebuild each hour by subtracting deltas back from the counter.
 */
using System;
using System.Linq;
using System.IO.Ports;
using DeviceWork;
using SerialTepl;
using System.Collections;

using DalteLix;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;


namespace DeviceWork.Drivers.LRCW
{
    public class LRCW_Device : DeviceBase
    {

        protected Byte[] _data;
        protected String _device_indefener;



        public LRCW_Device() { Model = 471; }

        public void SetPack(byte[] b) { _data = b; }
        public String device_indefiner { get { return _device_indefener; } }

   
        /// <summary>
        /// Month comes from bits 0–3 and day from bits 8–12. The year is bits 13–15 as its low
        /// three bits plus bits 4–7 as bits 3–6, added to 2000. For example, 0xF125 gives month 5,
        /// day 17, year 2000+23.
        /// </summary>
        protected DateTime DecodeDate(byte[] b_date, int index_start)
        {
            byte[] b = new byte[2];
            Array.Copy(b_date, index_start, b, 0, 2);
            Array.Reverse(b);
            UInt16 v_date = BitConverter.ToUInt16(b, 0);
            int m = (v_date & 0xF);
            int d = (v_date & 0x1F00) >> 8;
            int y = ((v_date & 0xF0) >> 1 | (v_date & 0xE000) >> 13) + 2000;
            return new DateTime(y, m, d);
        }

        public override void GetArhPars(ParamValArh[] PVs)
        {

            DateTime date_unit = DecodeDate(_data, 2);
            // Reverses bytes 4–7 inside _data itself, not a copy, so BitConverter reads the
            // counter in big-endian order.
            Array.Reverse(_data, 4, 4);
            UInt32 kW_month = BitConverter.ToUInt32(_data, 4);


            foreach (ParamValArh pv in PVs)
            {
                // Codes other than 1 and 2 leave pv.vals unchanged.
                switch (int.Parse(pv.NameP3))
                {
                    case (2):
                        ArrayList vs = new ArrayList();
                   
                        // Adds nothing if the stamp falls before DateStart. T and E come from bits
                        // 3 and 4 of byte 1. Any other NameP2 gets an entry with no Value.
                        if ((date_unit.AddDays(1)) >= pv.DateStart)
                        {
                            ParametrValue o = new ParametrValue() { Time = date_unit.AddDays(1) };
                            if (pv.NameP2 == "K1") { o.Value = kW_month / 1000.0; }
                            if (pv.NameP2 == "T") { if ((_data[1] & 0x8) > 0) o.Value = 1; else o.Value = 0; }
                            if (pv.NameP2 == "E") { if ((_data[1] & 0x10) > 0) o.Value = 1; else o.Value = 0; }
                            o.Qualit = 0xC0;
                            vs.Add(o);
                            
                        }

                        pv.vals = vs;
                        break;
                    case (0x1)://HЧАС
                        vs = new ArrayList();
                        // Only K1 is decoded here; other names receive an empty list.
                        if (pv.NameP2 == "K1")
                        {
                            UInt32 curr_kW = kW_month;
                            DateTime d = date_unit.AddHours(23);
                            // Hours run from 23 down to 1, so 23 values are produced. Each hour
                            // reads a 13-bit field at bit 13*(23-h) past byte 8. For h=22 that is
                            // byte 9, shifted by 5.
                            for (int h = 23; h > 0; h--)
                            {
                                int sh = 0;
                                int offset = Math.DivRem(13 * (23 - h), 8, out sh) + 2 + 2 + 4;
                                byte[] b = new byte[4]; Array.Copy(_data, offset, b, 0, 4); Array.Reverse(b);
                                // After the shift, the mask keeps the top 13 bits. Bit 31 is the
                                // sign and bits 19–30 the magnitude.
                                UInt32 v = BitConverter.ToUInt32(b, 0); v <<= sh; v &= 0xFFF80000;
                                Int16 ds = (Int16)((v & 0x7FF80000) >> 19); if ((v & 0x80000000) != 0) ds = (Int16)(-ds);
                                // Widening to Int64 lets a negative delta add to the counter
                                // before it is cast back.
                                curr_kW = (UInt32)((Int64)curr_kW - ds);

                                if (d >= pv.DateStart)
                                {
                                    ParametrValue s = new ParametrValue() { Time = d, Value = curr_kW / 1000.0, Qualit = 0xC0 };
                                    // Inserting at the front keeps the list in ascending time
                                    // order while walking backwards.
                                    vs.Insert(0, s);
                                }

                                d = d.AddHours(-1);
                            }
                            if ((date_unit.AddDays(1)) >= pv.DateStart)
                            {
                                ParametrValue szze = new ParametrValue() { Time = date_unit.AddDays(1), Value = kW_month / 1000.0, Qualit = 0xC0 };
                                vs.Add(szze);
                            }

                        }
                        pv.vals = vs;
                        break;
                }
            }
        }

       
    }
}
