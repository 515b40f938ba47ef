/*
 * Builds a one-day XML message from the Tepl archive table. It reads every row of one archive type
 * inside the day window, with each parameter's name, and writes a header with class, version 2,
 * number and dates. Under area it writes one measuringpoint per prp_id, each with a single channel
 * 01 and one period per row. Parameters with no rows in the window do not appear at all. The
 * connection is given once to the constructor and used under a lock on it, and the result pairs
 * the document with a file name built from class, day and number.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using BDConfigTepl;
using Npgsql;

namespace TeplXmlExport
{
    /// <summary>
    /// Выгрузка архивов базы в XML-макеты 80020, 80022, 80004 и показаний за дату: по точке
    /// учета (measuringpoint) на каждый параметр, у которого за сутки есть архив нужного типа.
    /// </summary>
    public class ElectroExporter
    {
        /// <summary>
        /// Класс макета (атрибут class сообщения)
        /// </summary>
        public enum ElectroExportDocumentClass
        {
            ElectroStar80020,
            ElectroStar80022,
            ElectroStar80004,
            CurrentStar
        }

        /// <summary>
        /// Готовый макет и имя его файла
        /// </summary>
        public class ElectroExportDocument
        {
            public XmlDocument Document;
            public string FileName;
        }

        private readonly ConnectBDConfig connect;

        public ElectroExporter(ConnectBDConfig connect)
        {
            // A null connection is rejected here, so GetElectroExport never meets a missing one.
            this.connect = connect ?? throw new ArgumentNullException(nameof(connect));
        }

        /// <summary>
        /// Макет за сутки date из архива typeArhiv (1 часовой, 2 суточный, 4 получасовой);
        /// devno - номер макета.
        /// </summary>
        public ElectroExportDocument GetElectroExport(ElectroExportDocumentClass docClass, DateTime date, ushort devno, int typeArhiv)
        {
            // Substring drops the 11-character "ElectroStar" prefix, so ElectroStar80022 gives
            // "80022". CurrentStar lacks that prefix, which is why it is tested first and mapped
            // to "current". The same value goes into the class attribute and the file name.
            string cls = docClass == ElectroExportDocumentClass.CurrentStar ? "current" : docClass.ToString().Substring("ElectroStar".Length);
            DateTime day = date.Date;
            var values = new DataTable();
            // The LEFT JOIN keeps parameters that have no ResPlc row, and coalesce names them by
            // their prp_id text. Ordering by prp_id and then DateValue keeps each point's rows
            // together and writes its periods in time order.
            var cmd = new NpgsqlCommand("SELECT a.prp_id, coalesce(r.\"NameParametr\", a.prp_id::text) AS name, a.\"DateValue\", a.\"DataValue\", a.\"QuwalValue\" " +
                "FROM \"Tepl\".\"DataArchiveTable\" a LEFT JOIN \"Tepl\".\"ResPlc\" r ON r.prp_id = a.prp_id " +
                "WHERE a.typ_arh = @p0 AND a.\"DateValue\" > @p1 AND a.\"DateValue\" <= @p2 ORDER BY a.prp_id, a.\"DateValue\"", connect.Connection);
            cmd.Parameters.AddWithValue("p0", typeArhiv);
            // Значение архива стоит на конце своего интервала: сутки - это (00:00, 24:00].
            cmd.Parameters.AddWithValue("p1", typeArhiv == 2 ? day.AddDays(-1) : day);
            // For day D, the daily archive (2) reads DateValue in (D−1, D]. The hourly and
            // half-hourly archives read (D 00:00, D+1 00:00], so hourly gives the records stamped
            // 01:00 through the next midnight, 24 in all.
            cmd.Parameters.AddWithValue("p2", typeArhiv == 2 ? day : day.AddDays(1));
            // Fill runs under a lock on the ConnectBDConfig instance, so other code that locks the
            // same object does not use the connection at the same moment.
            lock (connect)
                new NpgsqlDataAdapter(cmd).Fill(values);

            var doc = new XmlDocument();
            // XmlDocument.Save to a file or stream writes in the encoding that this declaration
            // names.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "windows-1251", null));
            XmlElement message = Add(doc, doc, "message");
            message.SetAttribute("class", cls);
            message.SetAttribute("version", "2");
            message.SetAttribute("number", devno.ToString(CultureInfo.InvariantCulture));
            XmlElement dt = Add(doc, message, "datetime");
            // The timestamp is the local time of export; day is the requested date.
            Add(doc, dt, "timestamp").InnerText = DateTime.Now.ToString("yyyyMMddHHmmss");
            Add(doc, dt, "daylightsavingtime").InnerText = "0";
            Add(doc, dt, "day").InnerText = day.ToString("yyyyMMdd");
            XmlElement area = Add(doc, message, "area");

            // Archive type 4 gives 30 minutes and 2 gives one day. Any other value, including 1,
            // gives one hour.
            TimeSpan step = typeArhiv == 4 ? TimeSpan.FromMinutes(30) : typeArhiv == 2 ? TimeSpan.FromDays(1) : TimeSpan.FromHours(1);
            // GroupBy keeps groups in first-appearance order, which the query's ORDER BY makes
            // ascending prp_id.
            foreach (var point in values.Rows.Cast<DataRow>().GroupBy(r => (int)r["prp_id"]))
            {
                XmlElement mp = Add(doc, area, "measuringpoint");
                mp.SetAttribute("code", point.Key.ToString(CultureInfo.InvariantCulture));
                mp.SetAttribute("name", (string)point.First()["name"]);
                XmlElement channel = Add(doc, mp, "measuringchannel");
                channel.SetAttribute("code", "01");
                foreach (DataRow row in point)
                {
                    var end = (DateTime)row["DateValue"];
                    XmlElement period = Add(doc, channel, "period");
                    // Start is end minus one step. Daily steps print yyyyMMdd, shorter steps print
                    // HHmm. An hourly row at 01:00 gives start 0000 and end 0100, and the
                    // next-midnight row gives 2300 to 0000.
                    period.SetAttribute("start", (end - step).ToString(step.TotalDays >= 1 ? "yyyyMMdd" : "HHmm"));
                    period.SetAttribute("end", end.ToString(step.TotalDays >= 1 ? "yyyyMMdd" : "HHmm"));
                    XmlElement value = Add(doc, period, "value");
                    // Статус 0 - достоверное значение, 1 - недостоверное.
                    value.SetAttribute("status", (int)row["QuwalValue"] == 192 ? "0" : "1");
                    // The invariant culture writes a dot as the decimal separator whatever the
                    // machine's regional settings.
                    value.InnerText = Convert.ToDouble(row["DataValue"]).ToString(CultureInfo.InvariantCulture);
                }
            }
            // The name is class, day as yyyyMMdd and devno joined by underscores, for example
            // "80020_<yyyyMMdd>_7.xml" for devno 7.
            return new ElectroExportDocument { Document = doc, FileName = string.Format("{0}_{1:yyyyMMdd}_{2}.xml", cls, day, devno) };
        }

        private static XmlElement Add(XmlDocument doc, XmlNode parent, string name)
        {
            // Returns the new element already appended to parent, so callers can set attributes or
            // text on it in one expression.
            return (XmlElement)parent.AppendChild(doc.CreateElement(name));
        }
    }
}
