/*
 * Holds one auto-report task from "Tepl"."AutoReportTask" as plain public fields, with its report
 * template kept as a user pattern item.
 */
using System;
using BDConfigTepl.Assessment;

namespace BDConfigTepl.AutoReports
{
    /// <summary>
    /// Задание автоотчета ("Tepl"."AutoReportTask")
    /// </summary>
    public class AutoReportTask
    {
        public int id;
        public Node.UserPatternItems.Item report;
        public int type_arhiv;
        public string directory;
        public string emails;
        public bool aktiv_tsk;
        public DateTime date_start;
        public int plc_id;
        public DateTime first_date;
        public DateTime last_date;
        public DateTime do_date;
        public string Sending_period;
    }
}
