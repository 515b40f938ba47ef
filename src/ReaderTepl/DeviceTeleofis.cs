/*
 * Answers archive parameter requests from the readings held in a Teleofis_data object. For each
 * request, it picks the records with one of two timestamp patterns and returns one value per
 * record.
 */
using DeviceWork;
using PulsarWork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fensavo;
using System;
using System.Collections;
namespace ReaderTepl
{
    public class DeviceTeleofis : DeviceBase
    {
        Teleofis_data data;
        public DeviceTeleofis(Teleofis_data datainfo)
        {
            data = datainfo;
            // Sorted once here using the elements' own comparison, so every later request walks
            // the records in that order.
            this.data.Sparad_Data.Sort();
        }
        /// <summary>
        /// Each PV receives a fresh list. It stays empty when there are no records or when NameP3
        /// is neither 1 nor 2.
        /// </summary>
        public override void GetArhPars(ParamValArh[] PVs)
        {
            foreach (var PV in PVs)

            {
                ArrayList Vals = new ArrayList();

                if (data.Sparad_Data.Count == 0) { PV.vals = Vals; continue; }

                // NameP2 carries a one-character prefix before a 1-based column number, so "P3"
                // reads Data[2].
                int param = int.Parse(PV.NameP2.Substring(1));//параметр
                int end = int.Parse(PV.NameP3);//период
                ParametrValue pv;
                pv = null;
                // Period 1 keeps readings stamped exactly on the hour, such as 14:00:00. Period 2
                // keeps only midnight readings.
                switch (end)
                {
                    case 1:
                        {
                            foreach (var item in data.Sparad_Data)
                            {
                                // Records earlier than DateStart are skipped, and there is no
                                // upper time bound.
                                if (item.Datedata < PV.DateStart) continue;
                                if (item.Datedata.Minute == 0 && item.Datedata.Second == 0)
                                {
                                    pv = new ParametrValue();
                                    pv.Time = item.Datedata;
                                    pv.Value = item.Data[param - 1];
                                    // Every value is given quality code 192.
                                    pv.Qualit = 192;
                                    Vals.Add(pv);
                                }
                            }
                            break;
                        }
                    case 2:
                        {
                            foreach (var item in data.Sparad_Data)
                            {
                                if (item.Datedata < PV.DateStart) continue;
                                if ((item.Datedata.Hour == 0 && item.Datedata.Minute == 0) && item.Datedata.Second == 0)
                                {
                                    pv = new ParametrValue();
                                    pv.Time = item.Datedata;
                                    pv.Value = item.Data[param - 1];
                                    pv.Qualit = 192;
                                    Vals.Add(pv);
                                }
                            }
                            break;
                        }
                }

               
                PV.vals = Vals;
            }

        }

    }
}
