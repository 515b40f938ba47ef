/*
 * Acts as a report with no header, data, type or columns: requesting any of these throws
 * NotSupportedException. Formulas come back as an empty array, the export type as an empty string
 * and the analytic data as null. The template file name is whatever was assigned to
 * TemplateFileName.
 */
using System;
using System.Data;

using Npgsql;

namespace ReportGenetrator
{
    public sealed class ReportEmpty : CustomReport
    {
        public ReportEmpty(ReportPostGR1 db, int reportId, int placeId, int archiveType, DateTime startDate, DateTime endDate)
            : base(db, reportId, placeId, archiveType, startDate, endDate)
        {
        }

        string templateFileName;

        public string TemplateFileName
        {
            get
            {
                return templateFileName;
            }
            set
            {
                templateFileName = value;
            }
        }

        protected override DataTable RequestHeader()
        {
            throw new NotSupportedException();
        }

        protected override DataTable RequestData()
        {
            throw new NotSupportedException();
        }

        protected override ReportType? RequestType()
        {
            throw new NotSupportedException();
        }

        protected override ReportColumn[] RequestColumns()
        {
            throw new NotSupportedException();
        }

        protected override ReportFormula[] RequestFormulas()
        {
            // Returns an empty array instead of throwing, so code that loops over formulas simply
            // gets no items.
            return new ReportFormula[0];
        }

        protected override string RequestExportType()
        {
            return string.Empty;
        }

        public override DataTable AnalyticData
        {
            get { return null; }
        }

        public override string GetTemplateFileName()
        {
            // Returns null until a name has been assigned.
            return TemplateFileName;
        }
    }
}
