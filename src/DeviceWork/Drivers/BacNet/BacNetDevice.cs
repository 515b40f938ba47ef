/*
 * Reads BACnet present values through a BacNetUDP connector and turns each reply into a
 * timestamped ParametrValue with a quality code. Archive requests are answered only for two analog
 * inputs with NameP3 equal to 3. They get one value-less placeholder per past month and then a
 * live present-value read for the current month. Every other archive request gets a single value
 * with quality 0x4.
 */
using SerialTepl;
using System;
using System.Collections;

namespace DeviceWork.Drivers.BacNet
{
    public class BacNetDevice : DeviceBase
    {
        /// <summary>
        /// Set only through ComPort. Because of the `as` cast, a connector of any other type leaves
        /// this null.
        /// </summary>
        BacNetUDP SerialBaNet = null;

        override public IConnectorSerial ComPort
        {
            set { SerialBaNet = value as BacNetUDP; }
            get { return SerialBaNet; }
        }
        /// <summary>
        /// Every entry uses the device id parsed from the first entry's NameP1. If that parse
        /// fails, all entries get quality 0x4 and nothing is read. Otherwise all NameP2 object
        /// names are read in one batch, and result i belongs to PVs[i].
        /// </summary>
        override public void GetCurrPars(ParamVal[] PVs)
        {
            uint dev_id=0;
            try { dev_id = uint.Parse(PVs[0].NameP1); }
            catch
            {
                  foreach (ParamVal pv in PVs)
                    pv.val = new ParametrValue { Time = DateTime.Now, Value = null, Qualit = 0x4 };
                return;
            }
            string[] its_to_read = new string[PVs.Length]; for (int i=0;i<PVs.Length;i++) its_to_read[i] = PVs[i].NameP2;
            string[] vals = SerialBaNet.get_present_value(dev_id, its_to_read);
             for (int i = 0; i < PVs.Length; i++)
                {
                // An empty reply gives quality 0x0C, the error-tag string gives 0x4, and any other
                // string is stored as the value with 0xC0.
                if (vals[i] == "")
                    PVs[i].val = new ParametrValue { Time = DateTime.Now, Value = null, Qualit = 0x0C };
                else if (vals[i] == "BACNET_APPLICATION_TAG_ERROR") PVs[i].val = new ParametrValue { Time = DateTime.Now, Value = null, Qualit = 0x4 };
                else PVs[i].val = new ParametrValue {  Time = DateTime.Now, Value = vals[i], Qualit = 0xC0 };
            }
        }

        const string AC_Baseline_kWh = "OBJECT_ANALOG_INPUT:" + "5";
        public override void GetArhPars(ParamValArh[] PVs)
        {
            foreach (ParamValArh d in PVs)
            {
                if (d.NameP2 == AC_Baseline_kWh || d.NameP2 == "OBJECT_ANALOG_INPUT:7")
                {
                    // int.Parse throws if NameP3 is not numeric.
                    if (int.Parse(d.NameP3)==0x3)
                    {
                        ArrayList ays = new ArrayList(); d.vals = ays;
                        ParametrValue pv;
                        DateTime next_month;
                        DateTime month_start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        // Steps one month at a time from DateStart while still before both the
                        // first of the current month and DateEnd. For example, with DateStart on
                        // the first of a month three months back, this adds three entries with
                        // quality 20000.
                        for (next_month = d.DateStart; next_month < month_start && next_month < d.DateEnd; next_month=next_month.AddMonths(1))
                        {
                            pv = new ParametrValue { Time = next_month, Qualit=20000 };
                            ays.Add(pv);
                        }
                        // This is true when the loop stopped at the current month start rather
                        // than at DateEnd. If the range ends before this month, control falls to
                        // the quality-0x4 value below instead.
                        if (next_month <= d.DateEnd)
                        {
                            // The current month is filled from a live present-value read of the
                            // requested analog input, stamped at the first
                            // of the month.
                            ParamVal[] ps = new ParamVal[1]; ps[0] = new ParamVal { NameP1 = d.NameP1, NameP2 = d.NameP2 };
                            GetCurrPars(ps);
                            ps[0].val.Time = month_start;
                            ays.Add(ps[0].val);
                            // Skips the assignment below, which would replace the list just built.
                            continue;
                        }
                    }
                    d.vals = new ParametrValue { Time = DateTime.Now, Qualit = 0x4 };

                 }
                else d.vals = new ParametrValue { Time = DateTime.Now, Qualit = 0x4 };
            }
            
        }


    }
}
