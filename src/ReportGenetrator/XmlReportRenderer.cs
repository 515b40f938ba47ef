/*
 * Builds an XML document of channels for the report period in memory and saves it to FileName when
 * rendering ends. OnBeginRender creates the root with the start date's month and year, and each
 * body row adds an archive entry. A new channel element starts whenever the row's third value
 * differs from the previous row's, so rows sharing that value must be adjacent to land in one
 * channel. Header and body cell hooks do nothing, since every value is read from the row data.
 */
using System;
using System.Xml;

namespace ReportGenetrator
{
    public sealed class XmlReportRenderer : FileReportRenderer
    {
        public enum DataFormat
        {
            XML
        }

        private XmlDocument xml;
        private XmlElement xml_tech;
        /// <summary>
        /// Grouping value of the last row, compared against each new row to decide whether a
        /// channel starts.
        /// </summary>
        string sys_str = string.Empty;
        /// <summary>
        /// Archive list of the current channel; new archive entries are appended to it.
        /// </summary>
        XmlElement arch_el;
        private DateTime startDate;
        private DateTime endDate;

        public readonly DataFormat Format;

        internal XmlReportRenderer(CustomReport report, string filename, DataFormat format)
            : base(report, filename)
        {
            FileName = filename;
            if (!(report.SupportTextExport)) throw new ArgumentException("Этот шаблон не поддерживает экспорт в текстовые форматы");
            Format = format;
            // Both dates are captured once and written into every archive interval.
            startDate = report.StartDate;
            endDate = report.EndDate;
        }

        private string GetDatabaseTechToFileName(CustomReport report)
        {
            // The name uses the current date rather than the report period: 7000_ followed by
            // yyyy-MM-dd and .xml.
            return string.Format(@"7000_{0:yyyy-MM-dd}.xml", DateTime.Now);
        }

        public override string OverrideFriendlyFileName(CustomReport report)
        {
            switch (Format)
            {
                case DataFormat.XML:
                    return GetDatabaseTechToFileName(report);
            }

            return base.OverrideFriendlyFileName(report);
        }

        protected override void OnBeginRender(RenderEventArgs e)
        {
            xml = new XmlDocument();
            xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
            xml_tech = (XmlElement)xml.AppendChild(xml.CreateElement("channels"));
            xml_tech.SetAttribute("Month", startDate.Month.ToString());
            xml_tech.SetAttribute("Year", startDate.Year.ToString());
            // Grouping state is reset so a repeated render starts a fresh channel.
            arch_el = null;
            sys_str = string.Empty;
        }

        protected override void OnEndRender(RenderEventArgs e)
        {
            xml.Save(FileName);
        }

        protected override void OnRenderHeaderCell(RenderHeaderCellEventArgs e)
        {

        }

        protected override void OnBeginRenderBodyRow(RenderBodyRowEventArgs e)
        {
            string temp_str = Convert.ToString(e.RowData[2]);
            int srvid = 0;
            // A non-numeric value leaves srvid at 0, which becomes the metering channel text.
            int.TryParse(temp_str, out srvid);
            if (sys_str != temp_str)
            {
                sys_str = temp_str;

                XmlElement chl_el = (XmlElement)xml_tech.AppendChild(xml.CreateElement("channel"));
                // A channel takes its name from the fourth row value and its non_crm type from the
                // first.
                chl_el.SetAttribute("name", Convert.ToString(e.RowData[3]));
                chl_el.AppendChild(xml.CreateElement("type")).AppendChild(xml.CreateElement("non_crm")).InnerText = Convert.ToString(e.RowData[0]);
                chl_el.AppendChild(xml.CreateElement("metering_type")).AppendChild(xml.CreateElement("channel")).InnerText = srvid.ToString();
                arch_el = (XmlElement)chl_el.AppendChild(xml.CreateElement("archieves"));
                arch_el.SetAttribute("type", "static");
            }
            XmlElement p = (XmlElement)arch_el.AppendChild(xml.CreateElement("archieve"));
            p.SetAttribute("unit", "1");
            p.AppendChild(xml.CreateElement("notions")).InnerText = Convert.ToString(e.RowData[4]);
            p.AppendChild(xml.CreateElement("daily_volume")).InnerText = Convert.ToString(e.RowData[5]);
            XmlElement per = (XmlElement)p.AppendChild(xml.CreateElement("invervals"));
            per.SetAttribute("type", "day");

            per.AppendChild(xml.CreateElement("start_date")).InnerText = startDate.ToString("dd.MM.yyyy");
            per.AppendChild(xml.CreateElement("end_date")).InnerText = endDate.ToString("dd.MM.yyyy");
            // A DBNull connection count is written as 0. Otherwise the value must be a boxed
            // double, and it is written with a dot decimal mark.
            per.AppendChild(xml.CreateElement("head_connections")).InnerText = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", (e.RowData[6] is DBNull) ? 0 : (double)e.RowData[6]);
        }

        protected override void OnRenderBodyCell(RenderBodyCellEventArgs e)
        {

        }
    }
}
