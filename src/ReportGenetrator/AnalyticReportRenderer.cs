/*
 * Adds analytic data to header and body cells before handing them to the abstract analytic hooks
 * that subclasses implement. OnBeginRender caches the report's AnalyticData table once, and the
 * sealed cell overrides read it. A header cell gets the integer _DL_Range values of the rows whose
 * ParamID matches its column id. A body cell gets three ids parsed from the three columns that
 * follow its field column.
 */
using ELW.Library.Math;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace ReportGenetrator
{
    public abstract class AnalyticReportRenderer : ReportRenderer
    {
        #region Data

        /// <summary>
        /// Stays null until OnBeginRender runs, so header cells rendered before that get null
        /// Ranges.
        /// </summary>
        private DataTable analyticData = null;

        protected sealed class RenderAnalyticHeaderCellEventArgs : ReportRenderer.RenderHeaderCellEventArgs
        {
            /// <summary>
            /// Null when the column or the table is missing, and an empty array when no row matches
            /// or none parses.
            /// </summary>
            public readonly int[] Ranges;

            public RenderAnalyticHeaderCellEventArgs(ReportRenderer.RenderHeaderCellEventArgs baseArgs, int[] ranges = null) :
                base(baseArgs, 
                    baseArgs.ColumnSpan, baseArgs.RowSpan, baseArgs.Style, baseArgs.Text, baseArgs.Column, baseArgs.GroupId, 
                    baseArgs.ParentId, baseArgs.CellIndex, baseArgs.CellData, baseArgs.ReportColumnIndex)
            {
                this.Ranges = ranges;
            }
        }

        protected sealed class RenderAnalyticBodyCellEventArgs : RenderBodyCellEventArgs
        {
            /// <summary>
            /// All three ids are set together, or all stay null when the lookup or parsing fails.
            /// </summary>
            public readonly int? AnalyticContractId;
            public readonly int? AnalyticUserLimitId;
            public readonly int? AnalyticMetrologLimiId;

            public RenderAnalyticBodyCellEventArgs(RenderBodyCellEventArgs baseArgs, int? cid = null, int? uid = null, int? mid = null) :
                base(baseArgs, baseArgs.ColumnIndex, baseArgs.CellData, baseArgs.Column, baseArgs.RawColumnIndex, baseArgs.ReportColumnIndex)
            {
                this.AnalyticContractId = cid;
                this.AnalyticUserLimitId = uid;
                this.AnalyticMetrologLimiId = mid;
            }
        }

        protected abstract void OnRenderAnalyticHeaderCell(RenderAnalyticHeaderCellEventArgs e);
        protected abstract void OnRenderAnalyticBodyCell(RenderAnalyticBodyCellEventArgs e);

        #endregion

        #region Constructors

        public AnalyticReportRenderer(CustomReport report) : base(report)
        {
        }

        #endregion

        #region CellRender

        protected sealed override void OnRenderHeaderCell(RenderHeaderCellEventArgs e)
        {
            if (e.Column is null || analyticData == null)
            {
                OnRenderAnalyticHeaderCell(new RenderAnalyticHeaderCellEventArgs(e));
                return;
            }
                
            var ranges = new List<int>();
            // For column id 7 the filter is "ParamID=7". Rows whose _DL_Range is not an integer
            // are skipped.
            foreach (DataRow analyticRow in analyticData.Select(string.Format("ParamID={0}", e.Column.id)))
                if (int.TryParse(analyticRow["_DL_Range"].ToString(), out int i))
                    ranges.Add(i);
            OnRenderAnalyticHeaderCell(new RenderAnalyticHeaderCellEventArgs(e, ranges.ToArray()));
        }

        protected sealed override void OnRenderBodyCell(RenderBodyCellEventArgs e)
        {
            // IndexOf returns -1 when the row's table has no column with this field name.
            int i =  e.RowData.Table.Columns.IndexOf($"{e.Column.FieldNameDB}");

            if(i >= 0)
            {
                try
                {
                    // For a field at index 4, columns 5, 6 and 7 give the contract, user limit and
                    // metrolog limit ids. The catch also covers exceptions thrown by the hook
                    // itself, which is then called again without ids.
                    OnRenderAnalyticBodyCell(new RenderAnalyticBodyCellEventArgs(e,
                        cid: int.Parse(e.RowData[i + 1].ToString()), uid: int.Parse(e.RowData[i + 2].ToString()),
                        mid: int.Parse(e.RowData[i + 3].ToString())));
                    return;
                }
                catch
                {
                    Logger.Error($"Неверная структура данных в аналитическом запросе. Конфигурация отчёта '{this.report.Id}'");
                }
            }

            OnRenderAnalyticBodyCell(new RenderAnalyticBodyCellEventArgs(e));
        }

        #endregion

        #region RenderBase Methods

        /// <summary>
        /// The table is loaded only once, so later renders keep the first table.
        /// </summary>
        protected override void OnBeginRender(RenderEventArgs e)
        {
            if (analyticData == null)
                analyticData = this.report.AnalyticData;
        }

        #endregion
    }
}
