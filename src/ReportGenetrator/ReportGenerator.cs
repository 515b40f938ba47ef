/*
 * Builds one SQL batch for a report definition, runs it, and evaluates the report's formulas;
 * TRACE is defined so the Trace calls here are compiled in. Prepare loads the definition and its
 * sub-reports from Db, adjusts the period bounds for the report kind and archive type, and turns
 * each column into a select expression plus join text through AddColumnAdress, collecting
 * everything in FullSql. AddColumnAdress and AddSummColumns also record, in shared lists and
 * flags, which parameter ids and sensor data the query needs, and TimerRefreshIfCommandExecuting
 * reads those to rebuild cache tables. Execute, reached through RequestData, prepares lazily,
 * rebuilds the cache, runs FullSql or a query kept in the report comment, then filters rows in
 * PrepareResult. RequestFormulas computes formula results, starting nested generators with
 * startLevelData set to fetch data for other levels.
 */
#define TRACE
using System;
using System.Collections;
using System.Data;
using System.Text;
using Fensavo;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using ReportDataSet = ReportGenetrator.Ds;

namespace ReportGenetrator
{

    /// <summary>
    /// Отчет
    /// </summary>
    public sealed class ReportGenerator : CustomReport
    {
        /// <summary>
        /// Паттерн форматирования типа DateTime к строке,
        /// совместимый с настройками СУБД.
        /// </summary>
        public const string DbDatePattern = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Тип архива
        /// </summary>
        private int ReportType_;

        /// <summary>
        /// Working start of the period. Prepare shifts it by the end-of-day hour, moves it back a
        /// day for DailySummedObjectReport and snaps it to the first of the month for archive type
        /// 3, so after Prepare it no longer equals the constructor argument.
        /// </summary>
        private DateTime StartDate_;
        /// <summary>
        /// Working end of the period; Prepare shifts it like StartDate_ and may also push it to
        /// 23:00 of the last day for the daily kinds.
        /// </summary>
        private DateTime EndDate_;
        /// <summary>
        /// Hour offset added to both bounds when ReportType_ is 1 or 4, read from the definition's
        /// endOfDayHour, or 0 when that is null. While it is positive, GetPeriodName counts days
        /// instead of using the archive type.
        /// </summary>
        private int EndOfDayHour;

        /// <summary>
        /// Параметры отчета
        /// </summary>
        ReportDataSet.PaternRep_cntRow ReportParametrs;

        /// <summary>
        /// Подотчеты
        /// </summary>
        ReportDataSet.PaternRep_cntRow[] ReportData;

        /// <summary>
        /// Columns of the first sub-report only; assigned once while still null. PrepareResult,
        /// RequestColumns and the cache rebuild read this list, while columns of later sub-reports
        /// only feed the SQL text.
        /// </summary>
        public ReportColumn[] reportColumnList;

        /// <summary>
        /// Запрос отчета подготовлен
        /// </summary>
        bool initialized;

        /// <summary>
        /// Сводный режим с группировкой строк
        /// </summary>
        private bool equalsRow;

        /// <summary>
        /// Set by the daily summed kinds and SimpleReport. It switches DateTime and CurrSubNext
        /// columns to their day-based mappings and, together with equalsRow, makes Prepare demand a
        /// DateTime column for row numbering.
        /// </summary>
        bool dailySummedObjectReport;

        /// <summary>
        /// постояннная нумерация строк
        /// </summary>
        bool constRowNumberingLocalSql;

        /// <summary>
        /// Chooses the place template: DetailedReport versus NotDetailedReport in Prepare and
        /// LastValueForGlobalReport2 versus LastValueForGlobalReport in the cache rebuild.
        /// globalReport is tested first and wins over this flag.
        /// </summary>
        bool detailedReport;

        /// <summary>
        /// Set by GlobalSummedReport and NoDataGlobalReport; makes Prepare and the cache rebuild
        /// use the place-independent templates with 0 in place of Place.
        /// </summary>
        bool globalReport;

        /// <summary>
        /// Set by both error kinds; Prepare then leaves out the date WHERE clause, and DateTime
        /// columns map to ValueMin17 whatever other flags say.
        /// </summary>
        bool errorReport;

        /// <summary>
        /// Начиная с какой даты производим свертку
        /// </summary>
        DateTime startDateForRound;

        /// <summary>
        /// Start date captured on the first Prepare only, before any shift. Sensor-data windows,
        /// StartIntervalValue joins and the sub-generators created in RequestFormulas use it
        /// instead of the shifted StartDate_.
        /// </summary>
        private DateTime StartDateLog;

        /// <summary>
        /// В отчете есть столбец с номером строки
        /// </summary>
        bool rowNumberUsed;

        /// <summary>
        /// В отчете есть столбец с номером объекта
        /// </summary>
        bool objectNumberUsed;

        /// <summary>
        /// Look-back depth in days for LastNotND columns. AddColumnAdress raises it to the largest
        /// integer found in such a column's Formula, and the cache rebuild sets it to 5 if it is
        /// still 0; for formulas "3" and "10" it becomes 10.
        /// </summary>
        int LastNotNDDays;

        /// <summary>
        /// Set by AddColumnAdress for DataStartDate and FirstValueInterval columns; makes the cache
        /// rebuild add the first sensor column and value sets.
        /// </summary>
        bool existFirstSensorData;

        /// <summary>
        /// Set by AddColumnAdress for DataEndDate and LastValueInteval columns; makes the cache
        /// rebuild add the second sensor column and value sets.
        /// </summary>
        bool existSecondSensorData;

        /// <summary>
        /// Period name for the final ReportType_, recomputed at the end of Prepare's date
        /// adjustment. The WHERE clause uses it for every kind except the two daily summed ones,
        /// which always filter with the hourly name.
        /// </summary>
        string dataPeriodName;

        /// <summary>
        /// Number of periods in the range, written as a side effect of each GetPeriodName call.
        /// PrepareResult treats a no-data column equal to it as a row with no data at all.
        /// </summary>
        int rangeDaysCount;

        /// <summary>
        /// Collects notes written by AddColumnAdress for verification columns of VerefyReport,
        /// blocks separated by a blank line. Prepare appends it after the final statement of
        /// FullSql.
        /// </summary>
        string errorMessage = string.Empty;

        /// <summary>
        /// Report kind from the definition's pat_type, SimpleReport when null. It is separate from
        /// ReportType_, the numeric archive type that chooses period length and date windows.
        /// </summary>
        ReportType reportType;

        /// <summary>
        /// Period name passed to the prev/next and average join templates. The daily kinds force
        /// the day name even though they set ReportType_ to 1, so joins step by day while data is
        /// read per hour.
        /// </summary>
        string rowPeriodName = Resources.Default.DayDataTypeCount;

        /// <summary>
        /// Reset at the start of Prepare; the cache rebuild records the cache-clearing statement
        /// here.
        /// </summary>
        ArrayList PrepareReportSqlList = new ArrayList();

        /// <summary>
        /// Empty until RequestFormulas loads the report formulas. Prepare adds hidden columns only
        /// for formulas already in this array, and sub-generators are handed this same array.
        /// </summary>
        ReportFormula[] ReportFormulas = new ReportFormula[0];

        /// <summary>
        /// Результат выполнения отчета
        /// </summary>
        DataTable tableParamResAll=new DataTable();

        /// <summary>
        /// -1 for a top-level generator. RequestFormulas gives sub-generators the level of a
        /// formula value; such a generator keeps only the first sub-report, also selects resolved
        /// columns, skips the place filter and ordering, and maps formula columns to ValueScript.
        /// </summary>
        int startLevelData = -1;

        /// <summary>
        /// Field name of the RowNumber column. When rowNumberUsed is set, the prefix statement
        /// built at the end of Prepare orders by this field descending.
        /// </summary>
        string rowNumberingColumnName = string.Empty;

        /// <summary>
        /// Name of the ObjectNumber column: AddColumnAdress stores the column's display name, and
        /// Prepare then replaces it with the column's FieldNameDB. The object-numbering update uses
        /// it.
        /// </summary>
        string objectNumberingColumnName = string.Empty;

        /// <summary>
        /// Field of the DateTime column. Daily summed row numbering, object numbering and the final
        /// period filter depend on it, and Prepare throws when one of the first two needs it while
        /// it is empty.
        /// </summary>
        string rowCellDate = string.Empty;

        /// <summary>
        /// Field of the PlaceName or PlaceNameOnly column; when set, Prepare adds a place-name
        /// condition to the final filter statement.
        /// </summary>
        string plcPropFilterPreparedStatement = string.Empty;

        /// <summary>
        /// Field of the PlaceNameOnlyChild column; when set, its null-check condition is placed
        /// first in the final filter statement.
        /// </summary>
        string plcPropFilterPreparedStatement2 = string.Empty;

        /// <summary>
        /// Сборка запроса с замененными паттернами
        /// </summary>
        StringBuilder FullSql = new StringBuilder();

        /// <summary>
        /// Join and group text of the sub-report being built. Prepare recreates it for each
        /// sub-report, AddColumnAdress appends to it, and it is copied into FullSql after the WHERE
        /// and place-filter parts.
        /// </summary>
        StringBuilder sbColumnGroupBy = new StringBuilder();

        /// <summary>
        /// Идентификаторы параметров, участвующих в отчете
        /// </summary>
        ArrayList cellIDList = new ArrayList();

        /// <summary>
        /// Parameter ids of LastNotND and LastNotNDDate columns with AdditionProp 0; the cache
        /// rebuild fills a look-back table for them that ends at StartDate_.
        /// </summary>
        ArrayList alLastNotND = new ArrayList();

        /// <summary>
        /// Parameter ids of LastNotND and LastNotNDDate columns with AdditionProp 1; the cache
        /// rebuild fills a second look-back table for them that ends at EndDate_.
        /// </summary>
        ArrayList alLastNotND2 = new ArrayList();

        /// <summary>
        /// Strings joined with Comma into a FROM addition in the cache rebuild and in
        /// FillDateTimeDataPeriod, but only when the list has entries and startLevelData is at most
        /// 0.
        /// </summary>
        ArrayList alSecondDeviceParam = new ArrayList();

        /// <summary>
        /// Keeps private copies of the bounds and archive type because Prepare changes them.
        /// EndOfDayHour is still 0 here, so the initial period name and rangeDaysCount come from
        /// the archive-type switch.
        /// </summary>
        public ReportGenerator(ReportPostGR1 db, int reportId, int placeId, int archiveType
            ,DateTime startDate, DateTime endDate )
            : base(db, reportId, placeId,archiveType,startDate, endDate)
        {
            this.StartDate_ = startDate;
            this.EndDate_ = endDate;
            this.ReportType_ = archiveType;
            errorMessage = string.Empty;
            dataPeriodName = GetPeriodName();
        }

        /// <summary>
        /// Определение типа периода выборки и количества периодов в интервале отчета
        /// </summary>
        string GetPeriodName()
        {
            // Returns the period name and sets rangeDaysCount as a side effect. A positive
            // EndOfDayHour takes priority and counts whole days inclusively: a span of 2 days 6
            // hours gives (int)2.25 + 1 = 3.
            if(EndOfDayHour>0)
            {
                rangeDaysCount = (int)(EndDate_ - StartDate_).TotalDays + 1;

                return Resources.Default.DayDataTypeCount;
            }
            switch (ReportType_)
            {
                case 1:

                    // Hours, counted inclusively: a 5-hour span gives 5 + 1 = 6 periods.
                    rangeDaysCount = (int)(EndDate_ - StartDate_).TotalHours + 1;

                    return Resources.Default.HourDataTypeCount;

                case 2:

                    // Days, counted inclusively; a fractional day is truncated by the cast before
                    // adding 1.
                    rangeDaysCount = (int)(EndDate_ - StartDate_).TotalDays + 1;

                    return Resources.Default.DayDataTypeCount;

                case 3:

                    // Calendar months, counted inclusively and ignoring the day of month: from
                    // month 11 of one year to month 2 of the next gives 12*1 + 2 - 11 + 1 = 4.
                    rangeDaysCount = ((12* (EndDate_.Year
                        - StartDate_.Year)) + EndDate_.Month) - StartDate_.Month + 1;

                    return Resources.Default.MonthDataTypeCount;

                case 4:

                    // Half-hours, counted inclusively: a 3-hour span gives 180 / 30 + 1 = 7.
                    rangeDaysCount = (int)((EndDate_ - StartDate_).TotalMinutes / 30) + 1;

                    return Resources.Default.HalfHourDataTypeCount;

                // Codes 0 and 5 use the same half-hour rule as 4; Prepare stores an archive type
                // of 5 from the definition as 0, so it reaches this case.
                case 0:
                case 5:
                    rangeDaysCount = (int)((EndDate_ - StartDate_).TotalMinutes / 30) + 1;

                    return Resources.Default.HalfHourDataTypeCount;

                default:
                    // Any other archive type is rejected here, so a bad archive type fails in the
                    // constructor rather than later in the SQL.
                    throw new InvalidOperationException(Resources.Default.ErrorProcessReportParamType + ReportType_);
            }
        }

        /// <summary>
        /// Replace pattern constructions of the column formula with their SQL mappings
        /// </summary>
        /// <param name="formulaTemplate">
        /// Column parameter specification.
        /// </param>
        /// <param name="replacePatterns"></param>
        /// <returns>Transformed column parameter specification</returns>
        string FormatMath(string formulaTemplate, Hashtable replacePatterns)
        {
            // A column without a formula gets an empty ResolvedName, which AddColumnAdress then
            // ignores.
            if (formulaTemplate == null || formulaTemplate == string.Empty)
            {
                return string.Empty;
            }
            // The resource regex finds candidate tokens, while the ELW parser lists the variable
            // names the expression really uses; only tokens that appear in both are substituted.
            Regex regExp = new Regex(Resources.Default.ConstructionParserSpecification);
            int i;
            MatchCollection matches = regExp.Matches(formulaTemplate);
            ArrayList ALValuesName = new ArrayList((ICollection)new ELW.Library.Math.Tools.Parser(
                   new ELW.Library.Math.OperationsRegistry()).Parse( formulaTemplate).GetValuesName());
            // Walks the matches from last to first so that Remove and Insert at a later position
            // never shift the Index of a match still waiting to be processed.
            for (i = matches.Count - 1; i >= 0; i--)
            {
                // Recomputed on each pass from the partly substituted text, so a mapping inserted
                // for a later token that contains one of these words also turns on the CONTRIB
                // replacement for the earlier tokens.
                bool fullReplace = (formulaTemplate.IndexOf( "Max") >= 0) 
                                   || (formulaTemplate.IndexOf( "Min") >= 0) 
                                   || (formulaTemplate.IndexOf( "Prev") >= 0)
                                   || (formulaTemplate.IndexOf( Resources.Default.Next) >= 0); 
                // Tokens the parser does not list as variables, such as function names, stay
                // unchanged.
                if (ALValuesName.Contains(matches[i].Value))
                {
                    if (replacePatterns.Contains(matches[i].Value))
                    {
                        formulaTemplate = formulaTemplate.Remove(matches[i].Index, matches[i].Length);
                        // Compares the template with the current token removed against four exact
                        // words; any other surrounding text leaves fullRep false.
                        bool fullRep = formulaTemplate == "Sum" || formulaTemplate == "Avg" 
                            || formulaTemplate == "MaxSubMin" ||formulaTemplate=="Count";
                            
                        string replacementString = (string)replacePatterns[matches[i].Value];
                        
                        if (fullReplace)
                        {
                            // Inside formulas that use Max, Min, Prev or Next, the mapping's
                            // CONTRIB text is swapped for ScriptValue before insertion.
                            replacementString = replacementString.Replace(Resources.Default.CONTRIB,Resources.Default.ScriptValue);
                        }
                        if (fullRep)
                        {
                            int index;
                            // Removes every TIME occurrence, three characters at each position
                            // found, repeating until IndexOf returns -1.
                            do
                            {
                                index = replacementString.IndexOf(Resources.Default.TIME);
                                if (index >= 0)
                                {
                                    replacementString = replacementString.Remove(index, 3);
                                }
                            }
                            while (index >= 0);
                        }
                        // The mapping goes in at the removed token's position; since later matches
                        // are already done, no stored index goes stale.
                        formulaTemplate = formulaTemplate.Insert(matches[i].Index, replacementString);
                    }
                    else
                    {
                        // A variable with no mapping stops the build; the message carries the
                        // token and the formula as substituted so far.
                        throw new Exception(
                            string.Format(
                            Resources.Default.ExceptionFormulaParameterNotFound,
                            matches[i].Value, formulaTemplate));
                    }
                }
            }
            return formulaTemplate;
        }
        /// <summary>
        /// Подготовка отчета к генерации
        /// </summary>
        public void Prepare()
        {
            // Prepare can run more than once, since Execute, RequestType, RequestColumns and
            // RequestExportType each call it while initialized is false. Only these two are reset
            // here; FullSql, the flags and reportColumnList keep what earlier calls put there.
            errorMessage = string.Empty;
            PrepareReportSqlList = new ArrayList();

            // Definition of the report itself; its pat_type, typ_arh, endOfDayHour, Comment and
            // txt_export drive the rest of the class.
            ReportParametrs = Db.LoadReport(Id);
            reportType = ReportType.SimpleReport;
            if (!ReportParametrs.Ispat_typeNull())
            {
                reportType = (ReportType)ReportParametrs.pat_type;
            }

            // Period name from the constructor bounds; several kinds below replace it with the day
            // name.
            rowPeriodName = GetPeriodName();

            // StartDateLog is taken only on the first call, so it keeps the start before any shift
            // even if Prepare runs again after StartDate_ has moved.
            if (!initialized)
            {
                StartDateLog = StartDate_;
            }

            // Maps the report kind to flags. equalsRow asks for grouped rows with aggregate
            // mappings. The daily kinds force ReportType_ to 1 so hourly data is read while
            // rowPeriodName stays the day name.
            switch (reportType)
            {
                case ReportType.DailySummedReport:

                    dailySummedObjectReport = true;

                    equalsRow = true;

                    // For day or month archives the end moves to 23:00 of the last day, so the
                    // hourly read that follows includes that whole day.
                    if (ReportType_ == 2 || ReportType_ == 3)
                    {
                        EndDate_ = EndDate_.AddHours(23);
                    }
                    
                    ReportType_ = 1;

                    rowPeriodName = Resources.Default.DayDataTypeCount;
                    break;
                case ReportType.SummedReport:
                    equalsRow = true;
                    break;
                case ReportType.VerefyReport:
                    equalsRow = true;
                    break;

                case ReportType.DailySummedObjectReport:
                    detailedReport = true;

                    dailySummedObjectReport = true;

                    equalsRow = true;

                    ReportType_ = 1;

                    rowPeriodName = Resources.Default.DayDataTypeCount;
                    break;
                case ReportType.SimpleReport:
                    // SimpleReport uses constant row numbering in the cache tables and a plain
                    // DateTime mapping; EndOfDayHour set here is replaced again below when the
                    // archive type is 1 or 4.
                    constRowNumberingLocalSql = true;

                    EndOfDayHour = 0;

                    equalsRow = false;

                    detailedReport = true;

                    dailySummedObjectReport = true;
                    break;
                case ReportType.GlobalSummedReport:
                    globalReport = true;

                    equalsRow = true;
                    break;
                case ReportType.CurrentObjectReport:

                    detailedReport = true;

                    equalsRow = true;
                    break;
                case ReportType.CurrentReport:

                    equalsRow = true;
                    break;
                case ReportType.ErrorReport:

                    dailySummedObjectReport = false;

                    equalsRow = false;

                    errorReport = true;

                    ReportType_ = 1;

                    break;

                case ReportType.ErrorSimpleReport:

                    dailySummedObjectReport = false;

                    equalsRow = false;

                    errorReport = true;

                    ReportType_ = 1;

                    // Both bounds become 09:00 of the current day. ReportType_ is set to 1 and
                    // then to 2, so the day archive type is the one that stays.
                    StartDate_ = DateTime.Now.Date.AddHours(9);
                    EndDate_ = DateTime.Now.Date.AddHours(9);

                    ReportType_ = 2;

                    rowPeriodName = Resources.Default.DayDataTypeCount;
                    break;
                case ReportType.NoDataReport:
                    equalsRow = true;
                    break;
                case ReportType.NoDataGlobalReport:
                    equalsRow = true;
                    globalReport = true;
                    break;
                case ReportType.DetailedReport:
                    // Ungrouped and not detailed, so the NotDetailedReport place template is used
                    // unless globalReport is set.
                    equalsRow = false;
                    detailedReport = false;
                    break;
            }
            // A positive archive type in the definition overrides everything above, including the
            // 1 forced by the daily kinds. The value 5 is stored as 0, which GetPeriodName treats
            // as half-hours like 5.
            if (!ReportParametrs.Istyp_arhNull() && ReportParametrs.typ_arh>0)
            {
                if (ReportParametrs.typ_arh == 5)
                {
                    ReportType_ = 0;
                }
                else
                {
                    ReportType_ = ReportParametrs.typ_arh;
                }
            }
            // Rounding start without the one-day back shift below, but with the end-of-day hour
            // added when that applies; object numbering groups from it.
            startDateForRound = StartDate_;

            // Hourly and half-hour archives are shifted by the end-of-day hour, so a day runs from
            // that hour to the same hour the next day.
            if (ReportType_ == 1 || ReportType_ == 4)
            {
                if (!ReportParametrs.IsendOfDayHourNull())
                {
                    EndOfDayHour = ReportParametrs.endOfDayHour;
                } 
                else 
                { 
                    EndOfDayHour = 0; 
                }

                startDateForRound = StartDate_;
                // DailySummedObjectReport moves both bounds back one day plus one hour. With a
                // start at 00:00 of day D, an end at 00:00 of day D+2 and EndOfDayHour 0, the end
                // first becomes 23:00 of D+2, then the bounds become 01:00 of D-1 and 00:00 of
                // D+2.
                if (reportType == ReportType.DailySummedObjectReport)
                {
                    if (EndDate_.Hour == 0)
                    {
                        EndDate_ = EndDate_.AddHours(23);                       
                    }
                    StartDate_ = StartDate_.AddDays(-1).AddHours(1);
                    EndDate_ = EndDate_.AddDays(-1).AddHours(1);
                }
                startDateForRound = startDateForRound.AddHours(EndOfDayHour);
                StartDate_ = StartDate_.AddHours(EndOfDayHour);
                EndDate_ = EndDate_.AddHours(EndOfDayHour);
            }
            if (ReportType_ == 3)
            {
                // Month archives read whole months, so both bounds snap to the first day of their
                // month.
                StartDate_ = new DateTime(StartDate_.Year, StartDate_.Month, 1);
                EndDate_ = new DateTime(EndDate_.Year, EndDate_.Month, 1);
            }
            // Recomputed after the shifts, so rangeDaysCount used in PrepareResult matches the
            // bounds that reach the SQL.
            dataPeriodName = GetPeriodName();

            // Loaded once and shared with RequestHeader, which may have filled it already.
            if (ReportData == null)
            {
                ReportData = Db.LoadSubReportList(Id);
            }

            if (ReportData.Length == 0)
            {
                // A report without sub-reports is treated as its own single sub-report.
                ReportData = new ReportDataSet.PaternRep_cntRow[] { ReportParametrs };
            }

            if (startLevelData > 0 && ReportData.Length != 0)
            {
                // A sub-generator started for formula values reads only the first sub-report.
                ReportData = new ReportDataSet.PaternRep_cntRow[] { ReportData[0] };
            }

            plcPropFilterPreparedStatement = string.Empty;
            rowCellDate = string.Empty;
            rowNumberingColumnName = string.Empty;
            // Each sub-report adds its own SELECT ... INTO statement to FullSql, separated by
            // commas after the first.
            foreach (ReportDataSet.PaternRep_cntRow report in ReportData)
            {
                ReportColumn[] currReportColumnList = Db.GetReportColumns(report);
 
                // Only the first sub-report's columns become reportColumnList.
                if (reportColumnList == null)
                {
                    reportColumnList = currReportColumnList;
                }
                bool fullPrep=false;
                string propFilter = string.Empty;
                string plcPr = null;

                // The filter text before the Next marker is the place property code; the rest,
                // starting one character after the marker begins, becomes the extra filter passed
                // to PropertyIDPatternName.
                if (!report.IsPlcPropFilterNull())
                {
                    plcPr = report.PlcPropFilter;
                    int includeId = plcPr.IndexOf(Resources.Default.Next);
                    if (includeId >= 0)
                    {
                        propFilter = plcPr.Substring(includeId + 1);
                        plcPr = plcPr.Substring(0, includeId);
                    }
                }

                // A code with ';' is split and formatted from its first two parts; fullPrep then
                // makes the sub-report order by it instead of filtering with CheckIsLast.
                if (plcPr != null && plcPr != string.Empty && plcPr.IndexOf(';') != -1)
                {
                    fullPrep = true;

                    string[] SplitPropCode = plcPr.Split(new char[] { ';' });

                    plcPr = string.Format(Resources.Default.PropertyIDPatternName
                        , SplitPropCode[0],  SplitPropCode[1],propFilter);

                }

                sbColumnGroupBy = new StringBuilder();
                // Working copy of the columns, so the hidden columns added for formulas extend
                // this list without changing currReportColumnList.
                ArrayList customReportColumn = new ArrayList(currReportColumnList);
                for (int i = 0; i < currReportColumnList.Length; i++)
                {
                    ReportColumn reportColumn = currReportColumnList[i];
                    // A column styled as a sum column gets its formula nodes appended as hidden
                    // columns, and is marked calculable so the select step adds the four extra
                    // aggregate columns for it in grouped reports.
                    if (reportColumn.styleAttributes.IndexOf(Resources.Default.SummColumnStyle) != -1)
                    {
                        AddSummColumns(report.pat_id, customReportColumn, reportColumn);
                        reportColumn.calculable = true;
                    }

                    if (reportType == ReportType.NoDataReport ||
                        reportType == ReportType.NoDataGlobalReport)
                    {
                        // In the two no-data kinds, every column for which OnColumnNoData is true
                        // becomes type 37, loses the sum style and its formula, so AddSummColumns
                        // has already run for it but its mapping now follows the type-37 rule.
                        if (OnColumnNoData(reportColumn.type_data))
                        {
                            reportColumn.type_data = 37;
                            reportColumn.styleAttributes = reportColumn.styleAttributes.Replace(
                                Resources.Default.SummColumnStyle, string.Empty);
                            reportColumn.Formula = string.Empty;
                        }
                    }
                }
                // Each formula already loaded adds a hidden column per value of this generator's
                // level; on the first Prepare of a top-level generator the array is still empty.
                for (int j = 0; j < ReportFormulas.Length; j++)
                {
                    ReportFormula formula = ReportFormulas[j];
                    AddSummColumns(customReportColumn, formula);
                }
                if (FullSql.Length > 0)
                {
                    FullSql.Append(",");
                }

                FullSql.Append(Resources.Default.SelectFrom);

                bool isFirst = true;
                int paramCount=0;

                for (int i = 0; i < customReportColumn.Count; i++)
                {
                    ReportColumn reportColumn = (ReportColumn)customReportColumn[i];

                    // Called for every column, selected or not, and before FieldNameDB is set, so
                    // it registers parameter ids and join text for hidden formula columns too, and
                    // any field name it records uses the FIELD plus id form.
                    string sqlMapping = AddColumnAdress(reportColumn, i, sbColumnGroupBy);

                    // Field names follow paramCount, not the column index: a grouped
                    // non-calculable Value column at index 0 takes FIELD0 and pushes paramCount to
                    // 5, so the next selected column becomes FIELD5.
                    reportColumn.FieldNameDB = Resources.Default.FIELD + paramCount.ToString();
                    paramCount++;

                    ParameterType cellType = (ParameterType)reportColumn.type_data;
                    // RowNumber and ObjectNumber columns add no select expression; only their
                    // field names are kept, replacing the values AddColumnAdress stored.
                    switch (cellType)
                    {
                        case ParameterType.RowNumber:
                            rowNumberingColumnName = reportColumn.FieldNameDB;
                            continue;

                        case ParameterType.ObjectNumber:
                            objectNumberingColumnName = reportColumn.FieldNameDB;
                            continue;
                    }
                    // A top-level generator selects only unresolved columns. A sub-generator also
                    // selects resolved columns, but only those whose ResolvedName is empty.
                    if (startLevelData >= 0 || !reportColumn.IsResolved)
                    {
                        if (!reportColumn.IsResolved ||
                            !(reportColumn.ResolvedName != string.Empty))
                        {
                            if (isFirst)
                            {
                                isFirst = false;
                            }
                            else
                            {
                                FullSql.Append(",");
                            }
                            cellType = (ParameterType)reportColumn.type_data;
                            // Records the field names of place and date columns for the final
                            // filter statement and the row numbering, replacing the values
                            // AddColumnAdress stored.
                            switch (cellType)
                            {
                                case ParameterType.PlaceName:

                                case ParameterType.PlaceNameOnly:

                                    plcPropFilterPreparedStatement = reportColumn.FieldNameDB;
                                    break;

                                case ParameterType.PlaceNameOnlyChild:

                                    plcPropFilterPreparedStatement2 = reportColumn.FieldNameDB;
                                    break;

                                case ParameterType.DateTime:

                                    rowCellDate = reportColumn.FieldNameDB;
                                    break;

                            }
                            FullSql.AppendFormat(Resources.Default.FieldTemplate, sqlMapping,
                                reportColumn.FieldNameDB);
                            string calculableParameterAddition = String.Empty;
                            // In grouped reports a calculable column gets four more select columns
                            // named by its id plus the Max, Min, Prev and Next suffixes;
                            // paramCount advances by 4 so later field numbers stay aligned.
                            if (equalsRow && reportColumn.calculable)
                            {
                                FullSql.AppendFormat(Resources.Default.MaxValueColumnTemplate
                                    , reportColumn.id.ToString() + Resources.Default.MaxValueColumnNameSuffix
                                    , Resources.Default.FIELD);
                                FullSql.AppendFormat(Resources.Default.MaxValueColumnTemplate
                                    , reportColumn.id.ToString() + Resources.Default.MinValueColumnNameSuffix
                                    , Resources.Default.FIELD);
                                FullSql.AppendFormat(Resources.Default.MaxValueColumnTemplate
                                    , reportColumn.id.ToString() + Resources.Default.PrevValueColumnNameSuffix
                                    , Resources.Default.FIELD);
                                FullSql.AppendFormat(Resources.Default.MaxValueColumnTemplate
                                    , reportColumn.id.ToString() + Resources.Default.NextValueColumnNameSuffix
                                    , Resources.Default.FIELD);
                                paramCount+=4;
                            }
                            // A non-calculable value-like column in a grouped report gets its own
                            // Max, Min, Prev and Next columns with the TIME addition, and six
                            // group-by templates indexed by the column position.
                            if (equalsRow && !reportColumn.calculable)
                            {
                                calculableParameterAddition = Resources.Default.TIME; 

                                cellType = (ParameterType)reportColumn.type_data;

                                switch (cellType)
                                {
                                    case ParameterType.Value:
                                    case ParameterType.MaxSubMin:
                                    case ParameterType.Sum:
                                    case ParameterType.Avg:
                                    case ParameterType.AvgForGrowUp:
                                    case ParameterType.CurrSubPrev:
                                    case ParameterType.CurrSubNext:
                                    case ParameterType.StartIntervalValue:
                                    case ParameterType.EndIntervalValue:
                                    case ParameterType.PrevAvg:
                                    case ParameterType.EndIntervalValueInc:
                                    case ParameterType.PrevSum:
                                    case ParameterType.NextSum:
                                    case ParameterType.FirstValueInterval:
                                    case ParameterType.LastValueInteval:
                                    case ParameterType.CodNS:
                                    case ParameterType.LastNotND:
                                        {
                                            FullSql.AppendFormat( 
                                                   Resources.Default.MaxValueColumnTemplate2 
                                                   , i,  reportColumn.id.ToString() + Resources.Default.MaxValueColumnNameSuffix
                                                   , calculableParameterAddition,  Resources.Default.FIELD);
                                            paramCount++;
                                            FullSql.AppendFormat(
                                                   Resources.Default.MinValueColumnTemplate2
                                                   , i, reportColumn.id.ToString() + Resources.Default.MinValueColumnNameSuffix
                                                   , calculableParameterAddition,  Resources.Default.FIELD);
                                            paramCount++;
                                            FullSql.AppendFormat(
                                                   Resources.Default.PrevValueColumnTemplate1
                                                   , i, reportColumn.id.ToString() + Resources.Default.PrevValueColumnNameSuffix
                                                   , calculableParameterAddition,  Resources.Default.FIELD);
                                            paramCount++;
                                            FullSql.AppendFormat(
                                                   Resources.Default.NextValueColumnTemplate1
                                                   , i, reportColumn.id.ToString() + Resources.Default.NextValueColumnNameSuffix
                                                   , calculableParameterAddition,  Resources.Default.FIELD);
                                            paramCount++;

                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplate1, i);
                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplate2, i);
                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplate3, i);
                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplate4, i);
                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplateForCellResult5, i);
                                            sbColumnGroupBy.AppendFormat(Resources.Default.ColumnTemplateForCellResult6, i);

                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                // Closes the sub-report: SELECT INTO a table named after pat_id, followed by the
                // fixed second, fourth and fifth parts.
                FullSql.Append(Resources.Default.SelectInto);
                FullSql.Append(report.pat_id);
                FullSql.Append(Resources.Default.SqlSecondPart);
                FullSql.Append(Resources.Default.SemiColon);
                FullSql.AppendFormat(Resources.Default.SqlFourthPart);
                FullSql.Append(Resources.Default.SqlFifthPart);

                // In grouped reports, the NoRecordsFound part is added once if any column of this
                // sub-report has AdditionProp2 equal to 1.
                if (equalsRow)
                {
                    foreach (ReportColumn reportColumnau in currReportColumnList)
                    {
                        if (reportColumnau.AdditionProp2 == 1)
                        {
                            FullSql.AppendFormat(Resources.Default.NoRecordsFound);
                            break;
                        }
                    }
                }

                if (!errorReport)
                {
                    // && binds tighter than ||, so the date WHERE clause is added when the kind is
                    // none of GlobalSummed, Summed and Verefy, or when ReportType_ is non-zero.
                    if (reportType != ReportType.GlobalSummedReport && 
                        reportType != ReportType.SummedReport
                        && reportType != ReportType.VerefyReport || ReportType_ != 0) 
                    {
                        
                        // The daily summed kinds always filter with the hourly period name;
                        // every other kind uses dataPeriodName.
                        if (reportType == ReportType.DailySummedObjectReport 
                            || reportType == ReportType.DailySummedReport)
                        {
                            FullSql.AppendFormat(Resources.Default.WhereTmpl
                                , StartDate_.ToString(DbDatePattern), EndDate_.ToString(DbDatePattern), Resources.Default.HourDataTypeCount);
                        }
                        else
                        {
                            FullSql.AppendFormat(Resources.Default.WhereTmpl
                                , StartDate_.ToString(DbDatePattern), EndDate_.ToString(DbDatePattern), dataPeriodName);
                        }
                        
                    }
                }

                // A plain place property filter applies only to top-level generators and only when
                // the code had no ';'.
                if (!string.IsNullOrEmpty(plcPr) && !fullPrep
                    && startLevelData<=0)
                {
                    FullSql.AppendFormat(Resources.Default.CheckIsLast, plcPr);
                }

                // Join and group text gathered by AddColumnAdress for this sub-report goes after
                // the WHERE and place filter parts.
                FullSql.Append(sbColumnGroupBy);

                // globalReport is checked first and uses 0, so it wins over detailedReport; the
                // other two branches pass the report's Place.
                if (globalReport)
                {
                    FullSql.AppendFormat(Resources.Default.CalcNextPeriod, 0);
                }
                else if (!detailedReport)
                {
                    FullSql.AppendFormat(Resources.Default.NotDetailedReport
                        , this.Place);
                }
                else
                {
                    FullSql.AppendFormat(Resources.Default.DetailedReport
                        , this.Place); 
                }
                // A split property code orders this sub-report's rows by the formatted property
                // expression.
                if (fullPrep && startLevelData<=0)
                {
                    FullSql.Append(Resources.Default.OrderByTable);
                    FullSql.Append(plcPr);
                }
                if (equalsRow)
                {
                    FullSql.Append(Resources.Default.TablelName);
                    // Grouped daily reports number rows from the DateTime field; without a
                    // DateTime column the build stops with an exception instead of producing SQL
                    // that cannot number rows.
                    if (dailySummedObjectReport)
                    {
                        if (rowCellDate != string.Empty)
                        {
                            FullSql.AppendFormat(Resources.Default.DecodeRowNumbering, rowCellDate);
                        }
                        else
                        {
                            throw new Exception(Resources.Default.DecodeRowNumberingException);
                        }
                    }
                }
                FullSql.Append(Resources.Default.SemiColon);
            }


            // After all sub-reports, one filter statement is added when a place-name field or a
            // date field exists; the child place condition comes first and AndNa joins the
            // conditions.
            if (plcPropFilterPreparedStatement != string.Empty || rowCellDate != string.Empty)
            {
                FullSql.Append(Resources.Default.InitResultOfPlaceNameAttribute);
                if (plcPropFilterPreparedStatement2 != string.Empty)
                {
                    FullSql.AppendFormat(Resources.Default.ResultTemplateForPlaceName_NullPlcPropFilterPreparedStatement2
                        , plcPropFilterPreparedStatement2);
                    if (plcPropFilterPreparedStatement != string.Empty || rowCellDate != string.Empty)
                    {
                        FullSql.Append(Resources.Default.AndNa);
                    }
                }
                if (plcPropFilterPreparedStatement != string.Empty)
                {
                    FullSql.AppendFormat(Resources.Default.PlaceProprName, plcPropFilterPreparedStatement);
                }
                if (plcPropFilterPreparedStatement != string.Empty && rowCellDate != string.Empty)
                {
                    FullSql.Append(Resources.Default.AndNa);
                }
                if (rowCellDate != string.Empty)
                {
                    FullSql.AppendFormat(Resources.Default.PeriodValue, rowCellDate);
                }
                FullSql.Append(Resources.Default.SemiColon);
            }

            // Prefix statement that goes in front of all sub-report statements; it carries the row
            // numbering order and the object numbering update.
            StringBuilder sbInit = new StringBuilder(Resources.Default.SelectFrom);

            if (rowNumberUsed && rowNumberingColumnName != string.Empty)
            {
                sbInit.AppendFormat(Resources.Default.OrderByDesc,  rowNumberingColumnName);
            }

            if (objectNumberUsed)
            {
                // Object numbering groups by the date field starting from startDateForRound, so a
                // report with an ObjectNumber column but no DateTime column is rejected.
                if (rowCellDate == string.Empty)
                {
                    throw new Exception(Resources.Default.FirstEntry);
                }

                sbInit.AppendFormat(Resources.Default.TableLasttNotNDRep,rowCellDate);
               
                sbInit.AppendFormat(Resources.Default.GroupBy, startDateForRound.ToString(DbDatePattern));

                sbInit.AppendFormat(Resources.Default.HaveUpdateKey);

                sbInit.AppendFormat(Resources.Default.UpdateCase);

                sbInit.AppendFormat(Resources.Default.UpdateElse, objectNumberingColumnName);
            }

            sbInit.Append(Resources.Default.SelectFromEnd);
            sbInit.Append(Resources.Default.SelectFromSemiColon);

            // The prefix is inserted at position 0 only after every sub-report is built, because
            // it depends on flags and field names those steps set.
            FullSql.Insert(0,sbInit.ToString());
            FullSql.Append(Resources.Default.FinalStatement);

            // Verification notes from AddColumnAdress are appended after the final statement, so
            // they travel with the SQL text.
            if (errorMessage != string.Empty)
            {
                FullSql.AppendLine(Resources.Default.ErrorMessageHeader);
                FullSql.AppendLine(errorMessage);
            }
            // From now on Execute and the Request* methods skip Prepare.
            initialized = true;

        }       
      
        /// <summary>
        /// Резервируем адреса под столбцы со значениями формул
        /// </summary>
        /// <param name="columnList">
        /// Список столбцов, к которому будут добавлены новые столбцы
        /// </param>
        /// <param name="formula">формула</param>
        private void AddSummColumns( ArrayList columnList, ReportFormula formula)
        {
            // Adds one hidden column per formula value of this generator's level, skipping values
            // that refer to other formulas (type_data -1). The column is stored in
            // relation.fakeColumn, which GetValueFromColumn later reads to find the field.
            // FieldNameDB is set from the list count here, and Prepare sets it again in its
            // numbering loop.
            for (int j = 0; j < formula.ReportFormulaValues.Length; j++)
            {
                ReportFormulaValue relation = formula.ReportFormulaValues[j];
                if (relation.LevelData == startLevelData && relation.type_data != -1)
                {
                    ReportColumn currColumn = new ReportColumn();
                    currColumn.id = relation.value_id;
                    currColumn.name = formula.Name_id + ". " + relation.Name;
                    currColumn.FieldNameDB = Resources.Default.FIELD + columnList.Count.ToString();
                    currColumn.IsResolved = true;
                    currColumn.ParamRes_id = relation.data_id;
                    currColumn.type_data = relation.type_data;
                    currColumn.Level_Data = relation.LevelData;
                    currColumn.AdditionProp = relation.AdditionProp;
                    currColumn.AdditionProp2 = relation.AdditionProp2;
                    relation.fakeColumn = currColumn;
                    columnList.Add(currColumn);
                }
            }
        }

        /// <summary>
        /// Добавление столбцов, участвующих в расчете столбца с формулой.
        /// </summary>
        /// <param name="paternId"></param>
        /// <param name="columnList">
        /// Список столбцов, к которому будут добавлены новые столбцы
        /// </param>
        /// <param name="reportColumn">столбец</param>
        private void AddSummColumns(int paternId, ArrayList columnList, ReportColumn reportColumn)
        {
            // Nodes of this column's formula, plus the place bindings of the pattern used to find
            // each node's parameter id.
            ReportDataSet.FormulValueNodeRow[] formulaNodeList = Db.GetFormulValueNodeList(paternId, reportColumn.id);
            ReportDataSet.ParamResPlcRep_cntRow[] resParamsPlcRepDataTable = Db.GetReportParamResPlc(paternId);

            ReportColumn currColumn;

            Hashtable replacePatterns = new Hashtable();

            StringBuilder NonMaxMinColumn = new StringBuilder();

            for (int i = 0; i < formulaNodeList.Length; i++)
            {
                ReportDataSet.FormulValueNodeRow formulaNode = formulaNodeList[i];
                // Each node becomes a resolved hidden column named after the parent column and the
                // node, with type and additional properties taken from the node when present.
                currColumn = new ReportColumn();
                currColumn.id = formulaNode.prrep_id;
                currColumn.name = reportColumn.name + ". " + formulaNode.Name;
                currColumn.IsResolved = true;
                if (!formulaNode.IsAdditionPropNull())
                {
                    currColumn.AdditionProp = formulaNode.AdditionProp;
                }
                if (!formulaNode.IsAdditionProp2Null())
                {
                    currColumn.AdditionProp2 = formulaNode.AdditionProp2;
                }
                if (!formulaNode.Istype_dataNull())
                {
                    currColumn.type_data = formulaNode.type_data;
                }
                // The first binding whose prp_id equals the node's pr_id gives the parameter id;
                // for SensorProperty and DeviceProperty nodes that id is also copied into
                // AdditionProp2.
                foreach (ReportDataSet.ParamResPlcRep_cntRow row in resParamsPlcRepDataTable)
                {
                    if (row.prp_id == formulaNode.pr_id)
                    {
                        currColumn.ParamRes_id = row.ParamRes_id;

                        ParameterType localParameterType = (ParameterType)currColumn.type_data;

                        if (localParameterType != ParameterType.SensorProperty
                            && localParameterType != ParameterType.DeviceProperty )
                        {
                            break;
                        }

                        currColumn.AdditionProp2 = row.ParamRes_id;
                        break;
                    }
                }

                columnList.Add(currColumn);

                int colInd = columnList.Count - 1;

                // AddColumnAdress reads equalsRow to decide on aggregate mappings. For a parent
                // column with non-zero type_data it is cleared during the call, so the node's
                // mapping is per row, and then restored.
                bool tmp = equalsRow;

                if (reportColumn.type_data != 0)
                {
                    equalsRow = false;
                }

                // Join text for the node goes to the local NonMaxMinColumn builder, while
                // parameter ids and flags are still recorded in the shared lists.
                string sqlMapping = AddColumnAdress(currColumn, colInd, NonMaxMinColumn);

                if (reportColumn.type_data != 0)
                {
                    equalsRow = tmp;
                }

                bool wrapMapping;
                ParameterType cellType = (ParameterType)currColumn.type_data;
                // Value-like node types are wrapped in Bracers so the mapping stays one operand
                // when it is spliced into an arithmetic formula.
                switch (cellType)
                {   
                    case ParameterType.FormulaValue:
                    case ParameterType.Value:
                    case ParameterType.MaxSubMin:
                    case ParameterType.Sum:
                    case ParameterType.SensorProperty:
                    case ParameterType.DeviceProperty:
                    case ParameterType.Avg:
                    case ParameterType.PlaceProperty:
                    case ParameterType.ObjectNumber:
                    case ParameterType.CurrSubPrev:
                    case ParameterType.CurrSubNext:
                    case ParameterType.PrevValue:
                    case ParameterType.NextValue:
                    case ParameterType.StartIntervalValue:
                    case ParameterType.EndIntervalValue:
                    case ParameterType.PrevAvg:
                    case ParameterType.NextAvg:
                    case ParameterType.Count:
                    case ParameterType.EndIntervalValueInc:
                    case ParameterType.PrevSum:
                    case ParameterType.NextSum:
                    case ParameterType.FirstValueInterval:
                    case ParameterType.LastValueInteval:
                    case ParameterType.LastNotND:
                        wrapMapping = true;
                        break;

                    default:
                        wrapMapping = false;
                        break;
                }
                if (wrapMapping)
                {
                    sqlMapping = string.Format(Resources.Default.Bracers, sqlMapping);

                    if (!formulaNode.IsAdditionPropNull())
                    {
                        currColumn.AdditionProp = formulaNode.AdditionProp;
                    }
                }
                // Hashtable.Add throws ArgumentException if two nodes of one formula share a name.
                replacePatterns.Add(formulaNode.Name, sqlMapping);
            }

            // Formulas already calculated are available in column formulas under their Name_id, as
            // the text of their Result.
            foreach (ReportFormula formula in ReportFormulas)
            {
                if (formula.Calculated)
                {
                    replacePatterns.Add(formula.Name_id, formula.Result.ToString());
                }
            }

            // A top-level generator substitutes the node mappings into the formula; a
            // sub-generator gives the column ValueScript instead.
            if (startLevelData < 0)
            {
                reportColumn.ResolvedName = FormatMath(reportColumn.Formula, replacePatterns); 
            }
            else
            {
                reportColumn.ResolvedName = Resources.Default.ValueScript;
            }
        }

        /// <summary>
        /// Rebuilds the parameter cache tables the report query reads, using cellIDList, the sensor
        /// flags and the LastNotND lists that Prepare filled through AddColumnAdress, so it must
        /// run after Prepare. Nothing happens when no parameter id was registered. The whole
        /// rebuild runs under lock(this).
        /// </summary>
        void TimerRefreshIfCommandExecuting()
        {
            lock (this)
            {
                if (cellIDList.Count > 0)
                {

                    // The cache is cleared first, and the same statement is recorded in
                    // PrepareReportSqlList.
                    Db.ExecuteNonQuery(Resources.Default.ClearCahe);                 
                    PrepareReportSqlList.Add(Resources.Default.ClearCahe);      

                    StringBuilder recreateCurrentTasksCacheBuilder;
                    // Drop statement for the cache table, executed by itself before the create
                    // statement is built.
                    recreateCurrentTasksCacheBuilder = new StringBuilder(Resources.Default.DropTable);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheWithParametrido);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.Distinct);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.ParameterResourcePlaceDevice);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.ParameterResourcePlaceDevice2);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.Id);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.Device);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheSemiColon);
                    Db.ExecuteNonQuery(recreateCurrentTasksCacheBuilder.ToString());

                    recreateCurrentTasksCacheBuilder = new StringBuilder(Resources.Default.Create);

                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.Table);

                    // The same choice as in FillDateTimeDataPeriod: constant numbering for
                    // SimpleReport, grouped numbering otherwise.
                    if (constRowNumberingLocalSql)
                    {
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheWithParametrid);
                    }
                    else
                    {
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheWithParametridGrouped);
                    }
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheColumns1);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheColumns2);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheColumns3);
                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheColumns4);

                    // Same place logic as Prepare: global with 0, not detailed with Place,
                    // detailed with Place plus LastValueForGlobalReport3 for grouped reports that
                    // have a column with AdditionProp2 equal to 1.
                    if (globalReport)
                    {
                        recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.LastValue, 0);
                    }
                    else if (!detailedReport)
                    {
                        recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.LastValueForGlobalReport, this.Place);
                    }
                    else
                    {
                        recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.LastValueForGlobalReport2
                                                                ,  Place);
                        if (equalsRow)
                        {
                            // Only reportColumnList, the first sub-report's columns, is checked
                            // here, while Prepare checks each sub-report's own columns.
                            foreach (ReportColumn reportColumnau in this.reportColumnList)
                            {
                                if (reportColumnau.AdditionProp2 == 1)
                                {
                                    recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.LastValueForGlobalReport3, this.Place);
                                    break;
                                }
                            }
                        }
                    }

                    if (alSecondDeviceParam.Count > 0 && startLevelData <= 0)
                    {
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.FROM);
                        recreateCurrentTasksCacheBuilder.Append(string.Join(Resources.Default.Comma, (string[])alSecondDeviceParam.ToArray(typeof(string))));
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.CacheSemiColon);
                    }

                    // Parameter ids are kept as invariant-culture strings, so they join without
                    // culture-specific formatting.
                    recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.SelectparamResid,
                    string.Join(Resources.Default.ParamIdSeparator, (string[])cellIDList.ToArray(typeof(string))));

                    recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.Condition, ReportType_);

                    // Largest AdditionProp among qualifying formula values; 0 leaves the extra
                    // date condition out.
                    int calendarLen = FindMaxCellBeggin(ParameterType.CurrSubNext);

                    string addingCondition = string.Format(Resources.Default.AddingCondition, calendarLen);
                    string dateInterval = calendarLen != 0 ? addingCondition : string.Empty;

                    // The cache window is wider than the report period so prev/next joins find
                    // neighbouring values. For types 0, 1 and 4 it starts one day and one hour
                    // early; for type 2 it spans one extra day each side, for type 3 one extra
                    // month.
                    switch (ReportType_)
                    {
                        case 0:
                        case 1:
                        case 4:
                            if (reportType == ReportType.DailySummedObjectReport || reportType == ReportType.DailySummedReport)
                            {
                                // For the daily kinds the end also moves one day plus one hour
                                // later, because their bounds were shifted back a day in Prepare.
                                recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.DateIntervalCondition,
                                    StartDate_.AddDays(-1).AddHours(-1).ToString(DbDatePattern),
                                    EndDate_.AddDays(1).AddHours(1).ToString(DbDatePattern), dateInterval);
                            }
                            else
                            {
                                recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.DateIntervalCondition,
                                    StartDate_.AddDays(-1).AddHours(-1).ToString(DbDatePattern),
                                    EndDate_.AddHours(1).ToString(DbDatePattern), dateInterval);
                            }
                            break;
                        case 2:
                            recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.DateIntervalCondition,
                                StartDate_.AddDays(-1).ToString(DbDatePattern),
                                EndDate_.AddDays(1).ToString(DbDatePattern), dateInterval);
                            break;
                        case 3:
                            recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.DateIntervalCondition,
                                StartDate_.AddMonths(-1).ToString(DbDatePattern),
                                EndDate_.AddMonths(1).ToString(DbDatePattern), dateInterval);
                            break;
                        default:
                            recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.DateIntervalCondition,
                                StartDate_.AddDays(-1).ToString(DbDatePattern),
                                EndDate_.AddDays(1).ToString(DbDatePattern), dateInterval);
                            break;
                    }

                    recreateCurrentTasksCacheBuilder.Append(Resources.Default.UnionAll);

                    string sensorColumns = string.Empty;
                    string sensorValues = string.Empty;
                    // Sensor data is copied only when a column asked for it; the column and value
                    // sets of the first and second sensor are concatenated when both are needed.
                    if (existFirstSensorData || existSecondSensorData)
                    {
                        if (existFirstSensorData)
                        {
                            sensorColumns += Resources.Default.FirstSensorColumns;
                            sensorValues += Resources.Default.FirstSensorValues;
                        }
                        if (existSecondSensorData)
                        {
                            sensorColumns += Resources.Default.SecondSensorColumns;
                            sensorValues += Resources.Default.SecondSensorValues;
                        }
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.SensorDataInsert1);
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.SensorDataInsert2);
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.SensorDataInsert3);
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.HaveDateBetweenResult);
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.SensorDataInsert4);
                        recreateCurrentTasksCacheBuilder.Append(Resources.Default.SensorDataInsert5);
                        recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.SensorDataColumns, sensorColumns);
                        recreateCurrentTasksCacheBuilder.AppendFormat(Resources.Default.SensorDataCondition, sensorValues,
                            StartDateLog.ToString(DbDatePattern), EndDate_.ToString(DbDatePattern));
                    }

                    // Default look-back of 5 days when no LastNotND column gave a positive integer
                    // Formula.
                    if (LastNotNDDays == 0)
                    {
                        LastNotNDDays = 5;
                    }

                    if (alLastNotND.Count > 0)
                    {
                        // Look-back table for AdditionProp 0 columns, ending at StartDate_.
                        string lastNotNDSql = FillDateTimeDataPeriod(Resources.Default.LastNotNDTable,
                            Resources.Default.LastNotNDDateField, StartDate_, LastNotNDDays, alLastNotND);
                        recreateCurrentTasksCacheBuilder.Append(lastNotNDSql);
                    }

                    if (alLastNotND2.Count > 0)
                    {
                        // Look-back table for AdditionProp 1 columns, ending at EndDate_.
                        string lastNotNDSql2 = FillDateTimeDataPeriod(Resources.Default.LastNotNDTable2,
                            Resources.Default.LastNotNDDateField2, EndDate_, LastNotNDDays, alLastNotND2);
                        recreateCurrentTasksCacheBuilder.Append(lastNotNDSql2);
                    }

                    // The full rebuild text is traced before it runs, so it can be inspected when
                    // the statement fails.
                    System.Diagnostics.Trace.Write(recreateCurrentTasksCacheBuilder.ToString());

                    Db.ExecuteNonQuery(recreateCurrentTasksCacheBuilder.ToString());
                }
            }
        }
 
        /// <summary>
        /// Максимальная глубина выборки по значениям формул
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private int FindMaxCellBeggin(ParameterType type)
        {
            // Returns the largest AdditionProp among formula values that are at this generator's
            // level or whose type_data is not -1; 0 when there are no formulas or no positive
            // value. Qualifying values 2 and 7 give 7.
            int ret = 0;
            foreach (ReportFormula formula in ReportFormulas)
            {
                foreach (ReportFormulaValue reportFormulaValue in formula.ReportFormulaValues)
                {
                    if (reportFormulaValue.LevelData == startLevelData ||
                        reportFormulaValue.type_data != -1 || reportFormulaValue.type_data == (int)type)
                    {
                        if (ret < reportFormulaValue.AdditionProp)
                        {
                            ret = reportFormulaValue.AdditionProp;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the SQL for one look-back table: named by addingCondition3 with date field
        /// dataFieldName, holding the ids in sameIntervalValue over calendarLen days that end at
        /// beginDate. The table creation mirrors the cache rebuild, including the place templates
        /// and constant or grouped numbering.
        /// </summary>
        private string FillDateTimeDataPeriod(string addingCondition3, string dataFieldName, DateTime beginDate, int calendarLen, ArrayList sameIntervalValue)
        {
            StringBuilder sqlQuery = new StringBuilder();

            sqlQuery.AppendFormat(Resources.Default.DateBeginEnd, addingCondition3);

            sqlQuery.AppendFormat(Resources.Default.InsertInto, addingCondition3);

            sqlQuery.Append(Resources.Default.CacheWithParametrido);
            sqlQuery.Append(Resources.Default.Distinct);
            sqlQuery.Append(Resources.Default.ParameterResourcePlaceDevice);
            sqlQuery.Append(Resources.Default.ParameterResourcePlaceDevice2);
            sqlQuery.Append(Resources.Default.PrepareReportString);
            sqlQuery.Append(Resources.Default.BuildReportFormula);
            sqlQuery.AppendFormat(Resources.Default.CreateResultTable, addingCondition3);
            sqlQuery.Append(Resources.Default.CreateGroupBy);

            if (constRowNumberingLocalSql)
            {
                sqlQuery.Append(Resources.Default.CacheWithParametrid);
            }
            else
            {
                sqlQuery.Append(Resources.Default.CacheWithParametridGrouped);
            }
            sqlQuery.Append(Resources.Default.CacheColumns1);
            sqlQuery.Append(Resources.Default.CacheColumns2);
            sqlQuery.Append(Resources.Default.CacheColumns3);
            sqlQuery.Append(Resources.Default.CacheColumns4);

            if (globalReport)
            {
                sqlQuery.AppendFormat(Resources.Default.LastValue, 0);
            }
            else if (!detailedReport)
            {
                sqlQuery.AppendFormat(Resources.Default.LastValueForGlobalReport, Place);
            }
            else
            {
                sqlQuery.AppendFormat(Resources.Default.LastValueForGlobalReport2, Place);
            }

            if (alSecondDeviceParam.Count > 0 && startLevelData <= 0)
            {
                sqlQuery.Append(Resources.Default.FROM);
                sqlQuery.Append(string.Join(Resources.Default.Comma, (string[])alSecondDeviceParam.ToArray(typeof(string))));
                sqlQuery.Append(Resources.Default.CacheSemiColon);
            }
            // The id list is turned into an int array, so only int ids may be added to alLastNotND
            // and alLastNotND2.
            sqlQuery.AppendFormat(Resources.Default.SelectparamResid, string.Join<int>(Resources.Default.ParamIdSeparator, (int[])sameIntervalValue.ToArray(typeof(int))));
            sqlQuery.AppendFormat(Resources.Default.Condition, ReportType_);
            // Window from beginDate minus calendarLen days up to beginDate; with the default of 5
            // it covers the five days before the bound.
            sqlQuery.AppendFormat(Resources.Default.AddingCondition4,
                        beginDate.AddDays(-calendarLen).ToString(DbDatePattern),
                       beginDate.ToString(DbDatePattern));
            sqlQuery.Append(Resources.Default.UnionAll);
            sqlQuery.AppendFormat(Resources.Default.DateBeginEnd, dataFieldName);
            sqlQuery.AppendFormat(Resources.Default.InsertIntoValues, dataFieldName);
            sqlQuery.Append(Resources.Default.UniqueValue);
            sqlQuery.Append(Resources.Default.HaveDateBetweenResult);
            sqlQuery.Append(Resources.Default.ExecuteReport);
            sqlQuery.AppendFormat(Resources.Default.SelectQueryParam, dataFieldName);
            sqlQuery.AppendFormat(Resources.Default.JoinDateField, addingCondition3);
            sqlQuery.Append(Resources.Default.ExecuteCommand);
            return sqlQuery.ToString();
        }

        /// <summary>
        /// Clears the cache after the report query, under the same condition as the rebuild.
        /// </summary>
        private void RefreshParamResCache()
        {
            if (cellIDList.Count > 0)
            {
                Db.ExecuteNonQuery(Resources.Default.ClearCahe);
            }
        }
        /// <summary>
        /// Adds and fills helper columns on the result tables before the query runs, one pair of
        /// statements for row numbering and one for object numbering.
        /// </summary>
        private void ExecuteTempTableAdditionProcedures()
        {
            if (rowNumberUsed)
            {
                Db.ExecuteNonQuery(Resources.Default.AlterTableMaxDate);
                Db.ExecuteNonQuery(Resources.Default.UpdateMaxDate);
            }
            if (objectNumberUsed)
            {
                Db.ExecuteNonQuery(Resources.Default.AlterTableGetNumber);
                Db.ExecuteNonQuery(Resources.Default.UpdateGetNumber);
            }
        }
        /// <summary>
        /// Runs after the query when row or object numbering was used.
        /// </summary>
        private void ExecuteTempTableDeleteProcedures()
        {
            if (rowNumberUsed)
            {
                Db.ExecuteNonQuery(Resources.Default.AlterTableMaxDate);
            }
            if (objectNumberUsed)
            {
                Db.ExecuteNonQuery(Resources.Default.AlterTableMaxDate);
            }
        }

#region SQLGenerator
        /// <summary>
        /// Returns the SQL expression that selects this column's value and appends the joins it
        /// needs to sqlBuilder. It also registers what the cache rebuild must load: parameter ids
        /// in cellIDList, LastNotND ids and depth, sensor flags, and place, date, row and object
        /// field names. Most mappings are wrapped in ValueMin4 or another aggregate template when
        /// aggregate is true, and in Bracers when tmpBool ends true. columnCounter is the position
        /// in the column list and names the joined aliases.
        /// </summary>
        private string AddColumnAdress(ReportColumn reportColumn, int columnCounter, StringBuilder sqlBuilder)
        {
            string ret;

            bool tmpBool;

            string dbFieldName;

            bool aggregate;

            int nn;

            ParameterType cellType = (ParameterType)reportColumn.type_data;

            switch (cellType)
            {
                case ParameterType.LastNotND:
                case ParameterType.LastNotNDDate:
                    nn = 0; 
 
                    // AdditionProp picks the look-back table: 1 ends at EndDate_, 0 ends at
                    // StartDate_; other values join neither list. These two types are not added to
                    // cellIDList.
                    if (reportColumn.AdditionProp == 1 && !alLastNotND2.Contains(reportColumn.ParamRes_id))
                    {
                        alLastNotND2.Add(reportColumn.ParamRes_id);
                    }

                    if (reportColumn.AdditionProp == 0 && !alLastNotND.Contains(reportColumn.ParamRes_id))
                    {
                        alLastNotND.Add(reportColumn.ParamRes_id);
                    }
                    // A LastNotND column's Formula can hold a day count; only a parsed value
                    // larger than the current depth raises LastNotNDDays.
                    if (Int32.TryParse( reportColumn.Formula,out nn))
                    {
                        if(nn>LastNotNDDays)
                            LastNotNDDays=nn;
                    }

                    break;
                case ParameterType.DataStartDate:
                case ParameterType.FirstValueInterval:
                    existFirstSensorData = true;
                    // Start-of-data columns also need the first sensor data block in the cache
                    // rebuild, in addition to their parameter id.
                    if (!cellIDList.Contains(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture)))
                    {
                        cellIDList.Add(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture));
                    }
                    break;

                case ParameterType.DataEndDate:
                case ParameterType.LastValueInteval:
                    existSecondSensorData = true;
                    if (!cellIDList.Contains(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture)))
                    {
                        cellIDList.Add(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture));
                    }
                    break;
                default:
                    if (!cellIDList.Contains(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture)))
                    {
                        cellIDList.Add(reportColumn.ParamRes_id.ToString(CultureInfo.InvariantCulture));
                    }
                    break;

            }
            // Every column first gets a ColumnGroup part with its name, type and id.
            sqlBuilder.AppendFormat(Resources.Default.ColumnGroup, reportColumn.name
                , reportColumn.type_data, reportColumn.id);

            ret = Resources.Default.ValueName;
            tmpBool = false;

            // Non-calculable value-like columns join the parameter cache and the archive value;
            // AdditionProp2 equal to 1 selects the days-count variant of the parameter join.
            if (!reportColumn.calculable)
            {
                cellType = (ParameterType)reportColumn.type_data;
                switch (cellType)
                {
                    case ParameterType.Value:
                    case ParameterType.MaxSubMin:
                    case ParameterType.Sum:
                    case ParameterType.Avg:
                    case ParameterType.AvgForGrowUp:
                    case ParameterType.Count:

                    case ParameterType.DataExistCount:

                        if (reportColumn.AdditionProp2 == 1)
                        {
                            sqlBuilder.AppendFormat(Resources.Default.HaveParameterIdDaysCount, columnCounter, reportColumn.ParamRes_id);
                        }
                        else
                        {
                            sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        }

                        if (reportType == ReportType.GlobalSummedReport || reportType == ReportType.SummedReport || reportType == ReportType.VerefyReport)
                        {
                            // The three summed kinds at archive type 0 use ValueMin2 instead of
                            // ValueMin.
                            if (ReportType_ == 0)
                            {
                                sqlBuilder.AppendFormat(Resources.Default.ValueMin2, columnCounter, ReportType_);
                                tmpBool = true;
                                break;
                            }
                        }
                        sqlBuilder.AppendFormat(Resources.Default.ValueMin, columnCounter, ReportType_);
                        tmpBool = true;
                        break;
                }
            }

            // Default value field for this column's join alias; a ResolvedName replaces it below.
            dbFieldName = string.Format(Resources.Default.ValueMin3, columnCounter);
            aggregate = equalsRow;

            cellType = (ParameterType)reportColumn.type_data;
            // A resolved formula expression becomes the field. With type_data 0 it is treated as a
            // plain Value and not aggregated, since its parts were already mapped.
            if(!string.IsNullOrEmpty(reportColumn.ResolvedName))
            {
                dbFieldName = reportColumn.ResolvedName;
                if (reportColumn.type_data == 0)
                {
                    aggregate = false;
                    cellType = ParameterType.Value;
                }
            }
            // Unresolved columns of a definition with pat_type 1 have the field wrapped by
            // ValueText.
            if (!reportColumn.IsResolved && ReportParametrs.pat_type == 1)
            {
                dbFieldName = string.Format(Resources.Default.ValueText, dbFieldName);
            }

            switch (cellType)
            {
                case ParameterType.Value:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    tmpBool = true;
                    break;

                case ParameterType.MaxSubMin:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin5, dbFieldName);
                    }
                    break;

                case ParameterType.Sum:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin6, dbFieldName);
                    }
                    break;

                case ParameterType.SensorProperty:
                    ret = string.Format(Resources.Default.SensorPropertyCellMapping, columnCounter);
                    // AdditionProp 1, 2 and 3 add the SensorPropertyCellMapping2 wrapper; other
                    // values use the raw property mapping.
                    switch (reportColumn.AdditionProp)
                    {
                        case 1:
                        case 2:
                        case 3:
                            ret = string.Format(Resources.Default.SensorPropertyCellMapping2, ret);
                            break;
                    }

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    // Resolved columns at level 1 in grouped reports join through the sensor id;
                    // all others join through the parameter id. Most types below repeat this
                    // choice.
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.SensorProperty, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.SensorPropertyTemplate, columnCounter, reportColumn.AdditionProp);
                    break;

                case ParameterType.DeviceProperty:
                    ret = string.Format(Resources.Default.DeviceProperty, columnCounter);
                    switch (reportColumn.AdditionProp)
                    {
                        case 1:
                        case 2:
                        case 3:
                            ret = string.Format(Resources.Default.SensorPropertyCellMapping2, ret);
                            break;
                    }

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty3, columnCounter, reportColumn.AdditionProp);
                    break;

                case ParameterType.Avg:
                    ret = aggregate ? string.Format(Resources.Default.ValueMin7, dbFieldName) : dbFieldName;
                    break;

                case ParameterType.PlaceName:
                    ret = Resources.Default.ValueMin8;
                    // One nested join per place level: with AdditionProp 3, i runs 1 to 3 and each
                    // prefix goes in front, so the result reads ValueMin9(3), ValueMin9(2),
                    // ValueMin9(1), then ValueMin8. ValueMin10 links level i to level i-1, empty
                    // for i = 1. With AdditionProp 0 or less no join is added.
                    for (int i = 1; i <= reportColumn.AdditionProp; i++)
                    {
                        ret = string.Format(Resources.Default.ValueMin9, i) + ret;
                        sqlBuilder.AppendFormat(Resources.Default.ValueDDDD);
                        sqlBuilder.AppendFormat(Resources.Default.ValueMin10,
                            i, i != 1 ? (i - 1).ToString(CultureInfo.InvariantCulture) : string.Empty);
                        sqlBuilder.AppendFormat(Resources.Default.ValueMin11, i);
                    }
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    // Records FIELD plus id as the place field only if no earlier column set one;
                    // Prepare replaces it with FieldNameDB when the column is selected.
                    if (plcPropFilterPreparedStatement == string.Empty)
                    {
                        plcPropFilterPreparedStatement = Resources.Default.FIELD + reportColumn.id.ToString();
                    }
                    break;

                case ParameterType.PlaceProperty:
                    ret = string.Format(Resources.Default.ValueMin12, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.ValueMin13, columnCounter, reportColumn.AdditionProp);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.ValueMin14, columnCounter, reportColumn.AdditionProp);
                    }

                    break;

                case ParameterType.DateTime:
                    ret = Resources.Default.ValueMin15;
                    // SimpleReport keeps the plain date; otherwise daily reports round by
                    // EndOfDayHour and grouped reports aggregate. Error reports override all of
                    // these.
                    if (constRowNumberingLocalSql) ret = Resources.Default.ValueMin15;
                    else if (dailySummedObjectReport)
                    {
                        ret = string.Format(Resources.Default.ValueMin16, EndOfDayHour);
                    }
                    else if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (rowCellDate == string.Empty)
                    {
                        rowCellDate = Resources.Default.FIELD + reportColumn.id.ToString();
                    }
                    if (errorReport)
                    {
                        ret = Resources.Default.ValueMin17;
                    }
                    break;

                case ParameterType.RowNumber:
                    // Row and object numbers must be the first column, because Prepare's numbering
                    // statements are built around field 0.
                    if (columnCounter > 0)
                    {
                        throw new Exception(Resources.Default.SchemeRoutingException);
                    }
                    rowNumberUsed = true;
                    if (rowNumberingColumnName == string.Empty)
                    {
                        rowNumberingColumnName = Resources.Default.FIELD + reportColumn.id.ToString();
                    }
                    break;

                case ParameterType.AvgForGrowUp:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin18, columnCounter);
                    }
                    break;

                case ParameterType.ObjectNumber:
                    if (columnCounter > 0)
                    {
                        throw new Exception(Resources.Default.ForColumnsExpression);
                    }
                    objectNumberUsed = true;
                    objectNumberingColumnName = reportColumn.name;
                    break;
                case ParameterType.Empty:

                    ret = Resources.Default.ValueName;
                    tmpBool = false;
                    break;

                case ParameterType.CurrSubPrev:
                    // Previous-period difference joins the earlier value with LEFTJOINPREVPATTERN1
                    // and 2, stepping by rowPeriodName, then the current value.
                    ret = string.Format("prev_{0}.value", columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin20, columnCounter);
                    }
                    sqlBuilder.AppendFormat(
                                Resources.Default.LEFTJOINPREVPATTERN1
                                , columnCounter, reportColumn.ParamRes_id);

                    sqlBuilder.AppendFormat(
                          Resources.Default.LEFTJOINPREVPATTERN2
                          , columnCounter, ReportType_, rowPeriodName);

                    sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    sqlBuilder.AppendFormat(Resources.Default.ValueMin, columnCounter, ReportType_);
                    tmpBool = true;

                    break;

                case ParameterType.CurrSubNext:
                    ret = string.Format("next_{0}.value", columnCounter);

                    // select is NO_NDS either way; only anotherTime changes, gaining a date
                    // condition built from AdditionProp when that is non-zero.
                    string select = Resources.Default.NO_NDS;

                    string anotherTime = Resources.Default.ValueMin15;
                    if (reportColumn.AdditionProp != 0)
                    {
                        select = Resources.Default.NO_NDS;
                        anotherTime += string.Format(Resources.Default.ANDdatestampBETWEEN,reportColumn.AdditionProp);
                    }

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.VALUEMIN4200,columnCounter);
                    }

                    // Daily reports without constant numbering use VALUEMIN100, replacing the
                    // aggregate form chosen above.
                    if (dailySummedObjectReport && !constRowNumberingLocalSql)
                    {
                        ret = string.Format(Resources.Default.VALUEMIN100, columnCounter);
                    }

                    if (reportColumn.AdditionProp2 == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.SELECT41,columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.SELECT40, columnCounter, reportColumn.ParamRes_id);
                    }

                    // The next-value join gets the archive type, the period name, the end-of-day
                    // hour and the two conditions; the current-value join follows with the same
                    // conditions.
                    sqlBuilder.AppendFormat(Resources.Default.SELECT3037,
                        columnCounter, ReportType_, rowPeriodName, EndOfDayHour, select, anotherTime);
                    
                    if (reportColumn.AdditionProp2 == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterIdDaysCount, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.SELECT29, columnCounter, ReportType_,
                        EndOfDayHour, select, anotherTime);

                    tmpBool = true;               
                    break;

                case ParameterType.PrevValue:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.AdditionProp2 == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterIdDaysCount, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINPREVVALUE, columnCounter, ReportType_, rowPeriodName);
                    tmpBool = true;
                    break;

                case ParameterType.NextValue:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.AdditionProp2 == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterIdDaysCount, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNEXTVALUE, columnCounter, ReportType_, rowPeriodName);
                    tmpBool = true;
                    break;

                case ParameterType.StartIntervalValue:
                    // Start-of-interval value is read at the unshifted StartDateLog. Only the else
                    // branch sets tmpBool, so the level-1 resolved form is not wrapped in Bracers.
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINSTARTINTERVALVALUE2, columnCounter,ReportType_,StartDateLog.ToString(DbDatePattern));
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINSTARTINTERVALVALUE2, columnCounter,ReportType_,StartDateLog.ToString(DbDatePattern));
                        tmpBool = true;
                    }
                    break;

                case ParameterType.EndIntervalValue:
                    // End-of-interval value is read at the working EndDate_, with the same Bracers
                    // rule as the start case.
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINSTARTINTERVALVALUE2, columnCounter, ReportType_, EndDate_.ToString(DbDatePattern));
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINSTARTINTERVALVALUE2, columnCounter, ReportType_, EndDate_.ToString(DbDatePattern));
                        tmpBool = true;
                    }
                    break;

                case ParameterType.DeviceNumber:
                    ret = string.Format(Resources.Default.ValueMin21, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_CURSMommLeft, columnCounter);
                    break;

                case ParameterType.CurrentValue:
                    ret = string.Format(Resources.Default.LEFTJOIN_CURSMommRArchival, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    break;

                case ParameterType.ErrorCode:
                    ret = string.Format(Resources.Default.CurrT, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_Qual_T_V, columnCounter);
                    // Error codes are limited to the working period bounds.
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_Qual_T_VConditionif, columnCounter, StartDate_.ToString(DbDatePattern), EndDate_.ToString(DbDatePattern));
                    break;

                case ParameterType.PrevAvg:
                    ret = dbFieldName;
                    // DailySummedObjectReport averages even when aggregate is false;
                    // DailySummedReport uses LEFTJOINPREVAVERAGE and every other kind
                    // LEFTJOINPREVAVERAGE2.
                    if (aggregate || reportType == ReportType.DailySummedObjectReport)
                    {
                        ret = string.Format(Resources.Default.ValueMin7, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    if (reportType == ReportType.DailySummedReport)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINPREVAVERAGE, columnCounter, ReportType_, rowPeriodName);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINPREVAVERAGE2, columnCounter, ReportType_, rowPeriodName);
                    }
                    tmpBool = true;
                    break;

                case ParameterType.NextAvg:
                    ret = dbFieldName;
                    // Same rules as PrevAvg, with the next-period templates.
                    if (aggregate || reportType == ReportType.DailySummedObjectReport)
                    {
                        ret = string.Format(Resources.Default.ValueMin7, dbFieldName);
                    }
                    
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    if (reportType == ReportType.DailySummedReport)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNEXTAVERAGE, columnCounter, ReportType_, rowPeriodName);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNEXTAVERAGE2, columnCounter, ReportType_, rowPeriodName);
                    }
                    tmpBool = true;
                    break;

                case ParameterType.Count:
                    // Count is computed inside the expression over the working bounds and
                    // rowPeriodName; grouped reports use COUNTValue on the field instead.
                    ret = string.Format(Resources.Default.COUNTsensorarchive, StartDate_.ToString(DbDatePattern), EndDate_.ToString(DbDatePattern), rowPeriodName);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.COUNTValue, dbFieldName);
                    }
                    tmpBool = false;
                    break;

                case ParameterType.SensorName:
                    ret = string.Format(Resources.Default.TittleMomment, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.AdditionProp2);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.AdditionProp2);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.SensorProperty, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINREPLACENAME100, columnCounter);
                    break;

                case ParameterType.StartDate:
                    // Start and end date columns are fixed expressions of the bound, the day
                    // period name and AdditionProp; they add no join.
                    ret = string.Format(Resources.Default.CASTTO100,
                        StartDate_.ToString(DbDatePattern), Resources.Default.DayDataTypeCount
                      , reportColumn.AdditionProp);
                    break;

                case ParameterType.EndDate:
                    ret = string.Format(Resources.Default.CASTTO100, EndDate_.ToString(DbDatePattern), Resources.Default.DayDataTypeCount
                        , reportColumn.AdditionProp);
                    break;

                case ParameterType.DeviceName:
                    ret = string.Format(Resources.Default.TittleMomment2, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_CURSMommLeft, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINREPLACENAME3100, columnCounter);
                    break;

                case ParameterType.DataStartDate:
                    ret = string.Format(Resources.Default.CREATETEMPTABLE100, columnCounter);

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.HOURDAYEndOfDayHourMINarh100, columnCounter);
                    break;

                case ParameterType.DataEndDate:
                    ret = string.Format(Resources.Default.CREATETEMPTABLE2100, columnCounter);

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.HOURDAYEndOfDayHourMINarh100, columnCounter);
                    break;
                case ParameterType.PlaceNameOnly:
                    ret = Resources.Default.PlaceNameOnly;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (plcPropFilterPreparedStatement == string.Empty)
                    {
                        plcPropFilterPreparedStatement = Resources.Default.FIELD + reportColumn.id.ToString( );
                    }
                    break;
                case ParameterType.PlaceNameOnlyChild:
                    ret = Resources.Default.PlaceNameOnlyChild;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    plcPropFilterPreparedStatement2 = Resources.Default.FIELD + reportColumn.id.ToString();
                    break;

                case ParameterType.EndIntervalValueInc:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }

                    DateTime incendDate;

                    // The inclusive end moves one day later for types 1 and 2 and one month for
                    // type 3; other types use EndDate_ itself.
                    switch (ReportType_)
                    {
                        case 1:
                            incendDate = EndDate_.AddDays(1);
                            break;
                        case 2:
                            incendDate = EndDate_.AddDays(1);
                            break;
                        case 3:
                            incendDate = EndDate_.AddMonths(1);
                            break;
                        default:
                            incendDate = EndDate_;
                            break;
                    }

                    sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    sqlBuilder.AppendFormat(
                      Resources.Default.LEFTJOINSTARTINTERVALVALUE2, columnCounter, ReportType_, incendDate.ToString(DbDatePattern));

                    tmpBool = true;
                    break;

                case ParameterType.HourValue:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    // Hour value of the same day uses OTHERTIME; HourValueNextDay below differs
                    // only by OTHERTIME2.
                    string str = Resources.Default.OTHERTIME;

                    sqlBuilder.AppendFormat(
                           Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    
                    sqlBuilder.AppendFormat(
                          Resources.Default.LEFTJOINIOURVALUE,
                          columnCounter, ReportType_, str);

                    tmpBool = true;
                    break;

                case ParameterType.HourValueNextDay:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }

                    string strNextDay = Resources.Default.OTHERTIME2;

                    sqlBuilder.AppendFormat(
                           Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);

                    sqlBuilder.AppendFormat(
                          Resources.Default.LEFTJOINIOURVALUE,
                          columnCounter, ReportType_, strNextDay);
                    tmpBool = true;
                    break;

                case ParameterType.DataExistCount:
                    // Data-exist count always counts the field, even when aggregate is false.
                    ret = string.Format(Resources.Default.COUNTValue2, dbFieldName);
                    break;

                case ParameterType.PrevSum:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin6, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINPREVVALUE, columnCounter, ReportType_, rowPeriodName);
                    tmpBool = true;
                    break;

                case ParameterType.NextSum:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin6, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNEXTVALUE, columnCounter, ReportType_, rowPeriodName);
                    tmpBool = true;
                    break;

                case ParameterType.CommentFirstSensor:
                    ret = string.Format(Resources.Default.SettingCommentsPoEvent, columnCounter);
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.SensorProperty, columnCounter);

                    break;

                case ParameterType.FirstValueInterval:
                    ret = dbFieldName;

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.HOURDAYEndOfDayHourMINarh100, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINIOUR, columnCounter, ReportType_);

                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINIOURLESS,
                       columnCounter);

                    tmpBool = true;
                    break;

                case ParameterType.LastValueInteval:
                    ret = dbFieldName;

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.HOURDAYEndOfDayHourMINarh100, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINIOUR, columnCounter, ReportType_);

                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINIOURLESS100,
                        columnCounter);
                    tmpBool = true;
                    break;
                case ParameterType.CodNS:
                    // Error code cell: joins the code table, applies the archive type and limits
                    // codes to the interval. It is not wrapped in Bracers.
                    tmpBool = false;

                    ret = string.Format(Resources.Default.HourDataTypeCount11,
                        columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);

                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_Qual_T_Vv,
                        columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.HaveCodeElseNULL,
                        columnCounter, ReportType_);

                    sqlBuilder.AppendFormat(Resources.Default.end_tstampIntervalBegIntervalStartInterval,
                        columnCounter, ReportType_);

                    break;
                case ParameterType.CommentNS:
                    tmpBool = false;

                    // Comment text is assembled from three fragments, all indexed by
                    // columnCounter, before the aggregate wrap.
                    StringBuilder SbComment = new StringBuilder();

                    SbComment.AppendFormat(Resources.Default.CASEBEGIN,
                        columnCounter);

                    SbComment.AppendFormat(Resources.Default.Cod_NS100, columnCounter);

                    SbComment.AppendFormat(Resources.Default.ErrorValues100000,
                       columnCounter);

                    ret = SbComment.ToString();

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_Qual_T_Vv,
                        columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINQtNtVCOUNTCOD,
                       columnCounter, ReportType_);

                    sqlBuilder.AppendFormat(Resources.Default.HaveCodeElseNULL18,
                        columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.hasErrorValue20,
                       columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.QualtVnullAndQ,
                        columnCounter);

                    break;
                case ParameterType.FormulaValue:

                    ret = dbFieldName;
                    tmpBool = true;

                    break;
                case ParameterType.Commentdevice:
                    ret = string.Format(Resources.Default.ParameterdeviceTX, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_CURSMommLeft, columnCounter);
                    break;

                case ParameterType.StringInClell:

                    // A fixed string column: the column's Formula text is placed into the UnNamed
                    // template as it is, with no join.
                    ret = string.Format(Resources.Default.UnNamed, reportColumn.Formula);
                    tmpBool = false;

                    break;
                case ParameterType.Point_id:
                    ret = string.Format(Resources.Default.MomentValue, columnCounter);

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    break;
                case ParameterType.PropertyConfig:
                    ret = string.Format(Resources.Default.StructFieldsValue, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_CURSMommLeft, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN____99100, columnCounter, reportColumn.AdditionProp);
                    break;
                case ParameterType.ParametrSecondory:
                    ret = string.Format(Resources.Default.FROM100, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN___NULL100100, columnCounter);

                    break;
                case ParameterType.SensorKof_B:
                    ret = string.Format(Resources.Default.B_Kofic, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LeftjOIN_B_Kofic, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINB_Kofic2, columnCounter);

                    break;

                case ParameterType.StartIntervalValue_Prev:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvalueprev,
                            columnCounter, ReportType_, StartDateLog.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvalueprev,
                            columnCounter, ReportType_, StartDateLog.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    break;

                case ParameterType.EndIntervalValue_Prev:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINENDNterrvalvaldprev,
                            columnCounter, ReportType_, EndDate_.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINENDNterrvalvaldprev,
                            columnCounter, ReportType_, EndDate_.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    break;

                case ParameterType.StartIntervalValue_Next:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvaluenextandprev5000,
                            columnCounter, ReportType_, StartDateLog.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvaluenextandprev5000,
                            columnCounter, ReportType_, StartDateLog.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    break;

                case ParameterType.EndIntervalValue_Next:
                    ret = dbFieldName;
                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvaluenextandprev5000,
                            columnCounter, ReportType_, EndDate_.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINStartintervalvaluenextandprev5000,
                                columnCounter, ReportType_, EndDate_.ToString(DbDatePattern), rowPeriodName);
                        tmpBool = true;
                    }
                    break;

                case ParameterType.CountDayVerificFistSensor:
                    // Verification day count for the first sensor. For VerefyReport a note with
                    // the column index and the definition's endOfDayHour is added to errorMessage,
                    // which Prepare appends to FullSql.
                    ret = string.Format(Resources.Default.SensorPropertyCellMapping3, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.SensorProperty, columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.HaveDateBetweenResult, columnCounter);

                    if (reportType == ReportType.VerefyReport)
                    {
                        if (errorMessage != string.Empty)
                        {
                            errorMessage += "\r\n\r\n"; 
                        }
                        errorMessage += string.Format(
                            Resources.Default.ParameterColumnCountDAyVerificFistSensorRows,
                            columnCounter, this.ReportParametrs.endOfDayHour);
                    }
                    tmpBool = false;
                    break;

                case ParameterType.CountDayVerificSecondDevice:
                    // Same as the first-sensor case, but joined through the device and noted with
                    // the second-device text.
                    ret = string.Format(Resources.Default.SensorPropertyCounttDayVerific, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }

                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.CountDAyVerefy, columnCounter);
                    if (reportType == ReportType.VerefyReport)
                    {
                        if (errorMessage != string.Empty)
                        {
                            errorMessage += "\r\n\r\n";
                        }
                        errorMessage += string.Format(Resources.Default.ParameterColumnCountDayVerificSecondDeviceRows,
                            columnCounter, this.ReportParametrs.endOfDayHour);
                    }
                    tmpBool = false;
                    break;
                case ParameterType.CommentNSParametr:
                    tmpBool = false;

                    StringBuilder SbCommentParam = new StringBuilder();

                    SbCommentParam.AppendFormat(Resources.Default.CASEBEGIN,
                        columnCounter);

                    SbCommentParam.AppendFormat(Resources.Default.Cod_NS100222, columnCounter);

                    SbCommentParam.AppendFormat(Resources.Default.ErrorValues100000,
                       columnCounter);

                    ret = SbCommentParam.ToString();

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINQtNtVCommentParam, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOINQtNtVCOUNTCOD, columnCounter,ReportType_);
                    sqlBuilder.AppendFormat(Resources.Default.HaveCodeElseNULL19,
                        columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.hasErrorValue20,
                       columnCounter);

                    sqlBuilder.AppendFormat(Resources.Default.QualtVnullAndQ,
                        columnCounter);

                    break;
                case ParameterType.AddressObject:
                    tmpBool = false;

                    ret = string.Format(Resources.Default.LengthLongName,
                        10);

                    break;
                case ParameterType.LastNotND:
                    ret = dbFieldName;

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, dbFieldName);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    // AdditionProp 0 reads the look-back table ending at StartDate_, any other
                    // value the one ending at EndDate_; both then join the count of no-sensor
                    // codes.
                    if (reportColumn.AdditionProp == 0)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_not_nullValue_SensorRecordRes_id100,
                                    columnCounter);

                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINLastNotND,
                      columnCounter, ReportType_);

                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNOTNULLValueiouray200,
                            columnCounter);
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINLastNotNDrrr,
                          columnCounter, ReportType_);
                        
                    }
                     sqlBuilder.AppendFormat(Resources.Default.LEFTJOINCOUNTNOSENSKOD200,
                            columnCounter);

                    tmpBool = true;
                    
                    break;

                case ParameterType.LastNotNDDate:


                    // Date of the last value; the same AdditionProp choice as LastNotND picks the
                    // table, with no count join and no Bracers.
                    ret = string.Format(Resources.Default.CASTINTOSENSOR,
                        columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }

                    if (reportColumn.IsResolved && equalsRow && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    if (reportColumn.AdditionProp == 0)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_not_nullValue_SensorRecordRes_id100,
                                    columnCounter);


                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.LEFTJOINNOTNULLValueiouray200,
                            columnCounter);
                       
                    }
                
                    tmpBool = false;
                    
                    break;
                case ParameterType.CountNDCOD:

                    // Not-available code count uses AdditionProp inside the expression and only
                    // the parameter join.
                    ret = string.Format(Resources.Default.CountDayNDCOD,
                        columnCounter,reportColumn.AdditionProp);

                        sqlBuilder.AppendFormat(
                            Resources.Default.HaveParameterId,
                            columnCounter, reportColumn.ParamRes_id);
                   
                    tmpBool = true;
                    break;

                case ParameterType.LastDateRecive:
                    ret = string.Format(Resources.Default.LEFTJOIN__KAL_T__C_0_P__TX, columnCounter);

                    if (aggregate)
                    {
                        ret = string.Format(Resources.Default.ValueMin4, ret);
                    }
                    // The sensor-id join is chosen by aggregate here instead of equalsRow.
                    if (reportColumn.IsResolved && aggregate && reportColumn.Level_Data == 1)
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveSensorPrmID, columnCounter, reportColumn.ParamRes_id);
                    }
                    else
                    {
                        sqlBuilder.AppendFormat(Resources.Default.HaveParameterId, columnCounter, reportColumn.ParamRes_id);
                    }
                    sqlBuilder.AppendFormat(Resources.Default.DeviceProperty2, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN_CURSMommLeft, columnCounter);
                    sqlBuilder.AppendFormat(Resources.Default.LEFTJOIN__KAL_T__C_0_P__TXS_id1, columnCounter, Resources.Default.HourDataTypeCount1);
                    break;
                default:

                    // Unknown types map to ValueName and add no join beyond the column group part.
                    ret = Resources.Default.ValueName;

                    break;
            }
            
            // Bracers keep a multi-part expression as one operand when it is used inside a formula
            // or select list.
            if (tmpBool)
            {
                ret = string.Format(Resources.Default.Bracers, ret);
            }

            
            return ret;
        }
#endregion

        /// <summary>
        /// Закидывает в лог строку запроса
        /// </summary>
        /// <param name="sqlCommandString">Текст SQL-запроса</param>
        private void WriteLog(string sqlCommandString)
        {
            // Trace output only; nothing is written when no listener is attached.
            System.Diagnostics.Trace.Write(sqlCommandString);
        }

        /// <summary>
        /// Runs the report: prepares on first use, rebuilds the cache, adds helper columns,
        /// executes the query, filters rows, then drops helpers and clears the cache. The order
        /// matters because the cache rebuild reads the lists Prepare filled.
        /// </summary>
        private DataTable Execute()
        {
            if (!initialized)
            {
                Prepare();
            }

            TimerRefreshIfCommandExecuting();

            ExecuteTempTableAdditionProcedures();

            // The database execution log is traced before the report query, so cache statements
            // appear first.
            WriteLog(Db.ExecutionLog);

            string query = FullSql.ToString();

            WriteLog(Resources.Default.SQLQueryBefore);
            WriteLog(query);

            // The definition's Comment can carry its own SQL after a DoubleEnterSpecs separator.
            // When that part is not blank it replaces the generated query, with the date, place
            // and archive-type placeholders filled in.
            string[] parts = ReportParametrs.Comment.Split(
                new string[] { Resources.Default.DoubleEnterSpecs }, StringSplitOptions.None);

            if (parts.Length >= 2 && parts[1].Trim() != string.Empty)
            {
                query = parts[1].Replace(Resources.Default.COMMENTDB, Resources.Default.SharpCommentDB + StartDate_.ToString(DbDatePattern) + Resources.Default.SharpCommentDB)
                    .Replace(Resources.Default.COMMENTDB2, Resources.Default.SharpCommentDB + EndDate_.ToString(DbDatePattern) + Resources.Default.SharpCommentDB)
                    .Replace(Resources.Default.PlaceIdRepalce, Convert.ToString(Place))
                    .Replace(Resources.Default.ReportTypeR,Convert.ToString(ReportType_));

                WriteLog(Resources.Default.SqlComentBefore);
                WriteLog(query);
            }

            // The result is kept in tableParamResAll, which RequestFormulas reads from
            // sub-generators.
            tableParamResAll = Db.ExecuteDataTable(query);

            tableParamResAll = PrepareResult(tableParamResAll);

            ExecuteTempTableDeleteProcedures();

            RefreshParamResCache();
            return tableParamResAll;
        }

        /// <summary>
        /// Returns false for the type codes listed and true for all others. Prepare uses it to
        /// strip no-data columns, and PrepareResult to compare them against rangeDaysCount.
        /// </summary>
        public static bool OnColumnNoData(int type_data)
        {
            return !(type_data == 7 ||
                   type_data == 9 || type_data == 40
                || type_data == 29
                || type_data == 20
                || type_data == 4
                || type_data == 12
                || type_data == 32
                || type_data == 33
                || type_data == 8
                || type_data == 10
                || type_data == 26
                   || type_data == 3
                               || type_data == 31
                || type_data == 30 || type_data == 41 || type_data == 42);
        }

        /// <summary>
        /// Removes rows that the columns' skipNull rules or the no-data check mark as empty, and
        /// for pat_type 11 and 13 rewrites full-range counts in the rows kept. Removal decrements
        /// index so the row that moves into the freed slot is still checked.
        /// </summary>
        DataTable PrepareResult(DataTable table)
        {
            for (int index = 0; index < table.Rows.Count; ++index)
            {
                DataRow dataRow = table.Rows[index];

                int lastCheck = 0;

                int testData = 0;

                int notTest = 0;

                foreach (ReportColumn reportColumn in
                       new ArrayList(this.reportColumnList))
                {
                    // skipNull is compared in lower case with the ALL and BUTFIRST resource
                    // values.
                    string empty = reportColumn.skipNull.ToLower();

                    // An ALL column that is null removes the row on its own.
                    if (empty == Resources.Default.ALL && DBNull.Value.Equals(dataRow[reportColumn.FieldNameDB]))
                    {
                        notTest++;
                    }
                    // BUTFIRST columns only count together: the row goes only when every checked
                    // column is null. Two such columns both null give lastCheck 2 and testData 2,
                    // and the row is removed; one null keeps it.
                    if (empty == Resources.Default.BUTFIRST)
                    {
                        lastCheck++;
                        if (DBNull.Value.Equals(dataRow[reportColumn.FieldNameDB]))
                        {
                            testData++;
                        }
                    }

                    // For pat_type 11 and 13 each no-data column also counts as checked, and as
                    // empty when its value equals rangeDaysCount, so a row is dropped when all of
                    // them report the full range.
                    if (ReportParametrs.pat_type == 11 || ReportParametrs.pat_type == 13)
                    {
                        if (OnColumnNoData(reportColumn.type_data))
                        {
                            lastCheck++;
                            if (!DBNull.Value.Equals(dataRow[reportColumn.FieldNameDB]) 
                                && Convert.ToDouble(dataRow[reportColumn.FieldNameDB]) == rangeDaysCount)
                            {
                                testData++;
                            }
                        }
                    }
                }
                
                if (notTest > 0 || (lastCheck > 0 
                        && testData == lastCheck))
                {
                    table.Rows.RemoveAt(index);
                    --index;
                }
                else if (ReportParametrs.pat_type == 11 || ReportParametrs.pat_type == 13)
                {
                    foreach (ReportColumn reportColumn in
                        new ArrayList(this.reportColumnList))
                    {
                        if (OnColumnNoData(reportColumn.type_data))
                        {
                            if (!DBNull.Value.Equals(dataRow[reportColumn.FieldNameDB]))
                            {
                                if (Convert.ToDouble(dataRow[reportColumn.FieldNameDB]) == rangeDaysCount)
                                {
                                    // In rows that are kept, a value equal to the full range is
                                    // replaced by the largest value of the column's type.
                                    dataRow[reportColumn.FieldNameDB] = table.Columns[reportColumn.FieldNameDB].DataType.GetField("MaxValue").GetValue(null);
                                }
                            }
                        }
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Tries the current culture, then the culture named by InvariantCultureName, then
        /// CultureInfo.InvariantCulture, all with NumberStyles.Any; returns false and defaultValue
        /// only when all three fail.
        /// </summary>
        public static bool GetDouble(string value, double defaultValue, out double parsed)
        {
            double result;
            if(!double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture,out result))
            {
               if (!double.TryParse(value, NumberStyles.Any, CultureInfo.GetCultureInfo(Resources.Default.InvariantCultureName), out result))
               {
                   if (!double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                   {
                       parsed = defaultValue;
                       return false;
                   }
                   
               }
            }
            parsed = result;
            return true;
        }

        /// <summary>
        /// Reduces one hidden formula column of a sub-generator's result to a single value. The
        /// column comes from fakeColumn, set when the sub-generator's Prepare ran AddSummColumns
        /// for this formula value.
        /// </summary>
        private object GetValueFromColumn(DataTable table, ReportFormula relationFormula, 
            ReportFormulaValue reportFormulaValue)
        {
            string colName = reportFormulaValue.fakeColumn.FieldNameDB;
            object value = string.Empty;
            double convertValue;
            // Type 0 is the spread of the parseable values: 5, 12 and 9 give 12 - 5 = 7. Because
            // maxValue starts at 0, no values, all zeros or only negative values give 0.0.
            if (reportFormulaValue.type == 0)
            {
                double minValue = double.MaxValue;
                double maxValue = 0;

                for (int rowCounter = 0; rowCounter < table.Rows.Count; rowCounter++)
                {
                    if (table.Rows[rowCounter][colName] != null 
                        && table.Rows[rowCounter][colName] != DBNull.Value 
                        && double.TryParse(table.Rows[rowCounter][colName].ToString(), out convertValue))
                    {
                        value = convertValue;
                        
                        if (minValue > convertValue)
                        {
                            minValue = convertValue;
                        }
                        if (maxValue < convertValue)
                        {
                            maxValue = convertValue;
                        }
                    }
                }
                if (maxValue == 0 || minValue == double.MaxValue) 
                { 
                    value = 0.0;
                }
                else
                {
                    value = maxValue - minValue;
                }
            }
            else if (reportFormulaValue.type == 1 || reportFormulaValue.type == 3)
            {
                value = 0.0;
                
                for (int rowCounter = 0; rowCounter < table.Rows.Count; rowCounter++)
                {
                    if (table.Rows[rowCounter][colName] != null 
                        && table.Rows[rowCounter][colName] != DBNull.Value 
                        && GetDouble( table.Rows[rowCounter][colName].ToString(),0, out convertValue))
                    {
                        value = (double)value + convertValue;
                    }
                }
            }
            else if (reportFormulaValue.type == 2)
            {
                if (table.Rows.Count > 0 && table.Rows[0][colName] != null && table.Rows[0][colName] != DBNull.Value)
                {

                    if (Double.TryParse(table.Rows[0][colName].ToString( ), out convertValue))
                    {
                        value = convertValue;
                    }
                    else
                    {
                        value = table.Rows[0][colName].ToString();
                    }
                }
            }
            return value;
        }

        private int CheckRowCount(int paternId)
        {
            // Runs SqlRowOfCount with the id appended and returns the first cell as an int.
            // RequestFormulas feeds each result back in as the next place id.
            return Convert.ToInt32(Db.ExecuteDataTable(Resources.Default.SqlRowOfCount + paternId.ToString())
                .Rows[0][0]);
        }

        /// <summary>
        /// Header rows come from the first sub-report when there is one, otherwise from the report
        /// itself; ReportData loaded here is reused by Prepare.
        /// </summary>
        protected override DataTable RequestHeader()
        {
            int headerId = Id;

            if (ReportData == null)
            {
                ReportData = Db.LoadSubReportList(Id);
            }

            if (ReportData.Length != 0)
            {
                headerId = ReportData[0].pat_id;
            }

            Fensavo.DSReportHeaderInfo.ReportHeaderInfoDataTable headerList =
                Db.GetReportHeaderInfo(headerId).ReportHeaderInfo;

            // A SimpleReport needs a column named like the Place resource; its id becomes the
            // address of an extra header row, and a report without it is rejected.
            if (Type == ReportType.SimpleReport)
            {
                int placeNameAdr = -1;
                foreach (ReportColumn reportColumn in Columns)
                {
                    if (reportColumn.name == Resources.Default.Place)
                    {
                        placeNameAdr = reportColumn.id;
                        break;
                    }
                }
                if (placeNameAdr < 0)
                {
                    throw new InvalidOperationException(Resources.Default.CannotFindTheColumn);
                }
                InsertRowToHeader(headerList, -1, Resources.Default.Place, 0, null, 
                    placeNameAdr, -1);
            }
            return headerList;
        }

        protected override DataTable RequestData()
        {
            // Each call runs the full Execute sequence, including the cache rebuild.
            return Execute();
        }

        protected override ReportType? RequestType()
        {
            // Prepare is what reads pat_type, so the kind is only known after it has run.
            if (!initialized)
            {
                Prepare();
            }
            return reportType;

        }

        /// <summary>
        /// Prepare fills reportColumnList, so it must run first.
        /// </summary>
        protected override ReportColumn[] RequestColumns()
        {
            if (!initialized)
            {
                Prepare();
            }
            int maxId;
            // Only the first column with a negative id is renumbered, to one above the largest id:
            // with ids 3, 8 and -1 the last becomes 9; if no id is positive it becomes 1.
            foreach (ReportColumn reportColumn in reportColumnList)
            {
                if (reportColumn.id < 0)
                {
                    maxId = 0;
                    foreach (ReportColumn column in reportColumnList)
                    {
                        if (column.id > maxId)
                        {
                            maxId = column.id;
                        }
                    }
                    reportColumn.id = ++maxId;
                    break;
                }
            }
            return this.reportColumnList;
        }

        /// <summary>
        /// Расчет формул отчета
        /// </summary>
        /// <returns></returns>
        protected override ReportFormula[] RequestFormulas()
        {
            // Computes every formula not yet calculated, using the ELW parser, compiler and
            // calculator. Values of type_data -1 take another formula's result; values with
            // LevelData 0 or more take an aggregate of a sub-generator's result for that level.
            // Results are stored on the formula objects, which Prepare later uses for hidden
            // columns and replacement values.
            ELW.Library.Math.OperationsRegistry registry = new ELW.Library.Math.OperationsRegistry();
            ELW.Library.Math.Tools.Parser parser = new ELW.Library.Math.Tools.Parser(registry);
            ELW.Library.Math.Tools.Compiler compiller = new ELW.Library.Math.Tools.Compiler(registry);
            ELW.Library.Math.Tools.Calculator calculator = new ELW.Library.Math.Tools.Calculator(registry);

            Hashtable hash = new Hashtable();

            // Formulas are reloaded on every call, so Calculated and Result start from what Db
            // returns.
            ReportFormulas = Db.GetReportFormulas(Id);
            // Formulas are handled in array order. A formula referenced through type_data -1 must
            // come earlier, or its Result is not yet a boxed double and NaN is passed instead.
            foreach (ReportFormula relationFormula in ReportFormulas)
            {
                if (!relationFormula.Calculated)
                {
                    ELW.Library.Math.ArrayListType variableValues = 
                        new ELW.Library.Math.ArrayListType(typeof
                        (ELW.Library.Math.Tools.VariableValue));
                    
                    bool needRecalc = false;
                    for (int j = 0; j < relationFormula.ReportFormulaValues.Length; j++)
                    {
                        ReportFormulaValue reportFormulaValue = relationFormula.ReportFormulaValues[j];
                        // The referenced formula is found by id_form equal to data_id; if none is
                        // found, or its Result is not a double, NaN is passed to the calculator.
                        if (reportFormulaValue.type_data == -1)
                        {
                            double value = double.NaN;
                            for (int relCounter = 0; relCounter < ReportFormulas.Length; relCounter++)
                            {
                                if (ReportFormulas[relCounter].id_form == reportFormulaValue.data_id)
                                {
                                    if (ReportFormulas[relCounter].Result is double)
                                    {
                                        value = (double)ReportFormulas[relCounter].Result;
                                    }
                                    break;
                                }
                            }
                            variableValues.Add(new ELW.Library.Math.Tools.VariableValue(value, 
                                reportFormulaValue.Name));
                        }
                        else if (reportFormulaValue.LevelData >= 0)
                        {
                            int currPlace = Place;
                            // The place is walked LevelData - 1 times through CheckRowCount:
                            // levels 0 and 1 use Place itself, level 3 applies it twice.
                            for (int levelCount = 0; levelCount < reportFormulaValue.LevelData - 1; levelCount++)
                            {
                                currPlace = CheckRowCount(currPlace);
                            }
                            // One sub-generator runs per level; its result table is cached in hash
                            // and shared by all formula values of that level.
                            if (hash[reportFormulaValue.LevelData] == null)
                            {
                                // The sub-generator starts from the unshifted StartDateLog and the
                                // current EndDate_, reads only the first sub-report and shares
                                // this ReportFormulas array, so its Prepare assigns the fakeColumn
                                // read next.
                                ReportGenerator subGen = new ReportGenerator(this.Db, this.Id, currPlace, ReportType_, StartDateLog, EndDate_)
                                {
                                    startLevelData = reportFormulaValue.LevelData,
                                    ReportFormulas = this.ReportFormulas
                                };
                                subGen.Execute();
                                hash[reportFormulaValue.LevelData] = subGen.tableParamResAll;
                            }
                            DataTable data = (DataTable)hash[reportFormulaValue.LevelData];
                            object value;
                            value = GetValueFromColumn(data, relationFormula, 
                                reportFormulaValue);
                            // Only double values reach the calculator; text values appear in
                            // Result only.
                            if (value is double)
                            {
                                variableValues.Add(new ELW.Library.Math.Tools.VariableValue((double)value, 
                                    reportFormulaValue.Name));
                            }
                            // Result also collects the raw values as text: a null Result becomes
                            // the first value, and each later value is added after AndNa. A
                            // successful calculation then replaces this text.
                            if (relationFormula.Result != null && relationFormula.Result is string)
                            {
                                relationFormula.Result = (relationFormula.Result as string) + Resources.Default.AndNa;
                            }
                            relationFormula.Result = relationFormula.Result + value.ToString();
                        }
                    }

                    if (!needRecalc)
                    {
                        // Parsing and compiling sit outside the try, so a formula that cannot be
                        // parsed ends the whole method with an exception.
                        ELW.Library.Math.Expressions.PreparedExpression preparedExpression = 
                            parser.Parse(relationFormula.Formula);
                        ELW.Library.Math.Expressions.CompiledExpression compiledExpression = 
                            compiller.Compile(preparedExpression);
                        try
                        {
                            relationFormula.Result = calculator.Calculate(compiledExpression, variableValues);
                            
                            relationFormula.Calculated = true;
                        }
                        catch (Exception ex)
                        {
                            // A failed calculation is traced and the formula stays uncalculated;
                            // an empty text Result becomes QuestionExclamOrQuot, and any other
                            // Result is kept.
                            Trace.WriteLine(ex.ToString());
                            if (relationFormula.Result is string && 
                                string.IsNullOrEmpty((string)relationFormula.Result))
                            {
                                relationFormula.Result = Resources.Default.QuestionExclamOrQuot;
                            }
                        }
                    }
                }
            }
            return this.ReportFormulas;
        }

        protected override string RequestExportType()
        {
            if (!initialized)
            {
                Prepare();
            }
            // The definition is read by Prepare; a null txt_export gives an empty export type.
            if (this.ReportParametrs.Istxt_exportNull())
            {
                return string.Empty;
            }
            return this.ReportParametrs.txt_export??string.Empty;
        }

        public override DataTable AnalyticData
        {
            get
            {
                // Read from Db on every access by report id; Prepare is not involved.
                return Db.GetAnaliticPaternRep(this.Id);
            }
        }
    }
}
