/*
 * Defines the numeric codes and display texts shared by the report generator: archive kinds, the
 * ways a report cell gets its value, report kinds, formula aggregations and months-back offsets,
 * plus constant separators and SQL markers. Most enum members carry a DescriptionAttribute from
 * System.ComponentModel holding Russian display text, while a few members have none. Most members
 * have explicit values, so a stored number keeps its meaning however the declarations are
 * reordered.
 */
using System.ComponentModel;

namespace ReportGenetrator
{
    /// <summary>
    /// Declaration order differs from numeric order (Hourly is 1, Daily 2, Monthly 3, HalfHourly
    /// 4); Enum.GetValues returns members sorted by value, so any list built from it shows NotSet,
    /// Hourly, Daily, Monthly, HalfHourly, Variant rather than the order written here.
    /// </summary>
    public enum ArchiveType
    {
        /// <summary>
        /// NotSet is the zero member, so default(ArchiveType) and an uninitialized field of this
        /// type both mean NotSet.
        /// </summary>
        [Description("")]
        NotSet = 0,
        [Description("Суточный")]
        Daily = 2,
        [Description("Получасовой")]
        HalfHourly = 4,
        [Description("Часовой")]
        Hourly = 1,
        [Description("Месячный")]
        Monthly = 3,
        [Description("Произвольный")]
        Variant = 5,
    };
    /// <summary>
    /// Each Description starts with the member's own number and a dot, for example Avg = 6 reads
    /// "6. ...", so changing a value means changing its text prefix too; no member has the value 5,
    /// so a cast of 5 gives an unnamed value and Enum.IsDefined returns false for it.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// FormulaValue and data_null are the only negative members; because Enum.GetValues sorts
        /// by unsigned magnitude, both come after all non-negative members in such a list.
        /// </summary>
        [Description("-1. Результат вычисления формулы")]
        FormulaValue = -1,
        [Description("0. Непосредственно значение соответствующей чейки")]
        Value = 0,
        [Description("1. Разность показаний конечной и начальной записей")]
        MaxSubMin = 1,
        [Description("2. Cумма значений с начальной по конечную дату")]
        Sum = 2,
        [Description("3. Значение свойства первичного прибора")]
        SensorProperty = 3,
        [Description("4. Значение свойства вторичного прибора")]
        DeviceProperty = 4,
        [Description("6. Среднее значение по всем записям")]
        Avg = 6,
        [Description("7. Имя объекта учёта вместе с типом")]
        PlaceName = 7,
        [Description("8. Свойство объекта учёта")]
        PlaceProperty = 8,
        [Description("9. Дата и время данных")]
        DateTime = 9,
        [Description("10. Порядковый номер строки")]
        RowNumber = 10,
        [Description("11. Среднее значение для параметров с нарастающим итогом для")]
        AvgForGrowUp = 11,
        [Description("12. Порядковый номер объекта")]
        ObjectNumber = 12,
        [Description("13. Пустая ячейка")]
        Empty = 13,
        [Description("14. Разница текущей и предыдущей строк отчета")]
        CurrSubPrev = 14,
        [Description("15. Разница текущей и следующей строк отчета")]
        CurrSubNext = 15,
        [Description("16. Значение предыдущей строки")]
        PrevValue = 16,
        [Description("17. Значение следующей строки")]
        NextValue = 17,
        [Description("18. Значение на начало интервала")]
        StartIntervalValue = 18,
        [Description("19. Значение на конец интервала")]
        EndIntervalValue = 19,
        [Description("20. Значение сетевого номера прибора")]
        DeviceNumber = 20,
        [Description("21. Значение текущих показаний прибора")]
        CurrentValue = 21,
        [Description("22. Код ошибки чтения данных с прибора")]
        ErrorCode = 22,
        [Description("23. Среднее значение по всем записям для следующей даты")]
        PrevAvg = 23,
        [Description("24. Среднее значение по всем записям для предыдущей даты")]
        NextAvg = 24,
        [Description("25. Количество записей участвовавших в агрегации")]
        Count = 25,
        [Description("26. Имя первичного прибора")]
        SensorName = 26,
        [Description("27. Дата начала интервала")]
        StartDate = 27,
        [Description("28. Дата конца интервала")]
        EndDate = 28,
        [Description("29. Имя вторичного прибора")]
        DeviceName = 29,
        [Description("30. Дата начала данных")]
        DataStartDate = 30,
        [Description("31. Дата конца данных")]
        DataEndDate = 31,
        [Description("32. Только имя объекта учёта без типа")]
        PlaceNameOnly = 32,
        [Description("33. Только имя объекта учёта без типа, для родительского места")]
        PlaceNameOnlyChild = 33,
        [Description("34. Значение за дату конец интервала+1 , при построении сут. по часовому")]
        EndIntervalValueInc = 34,
        [Description("35. Запись за 23 час, при построении сут. по часовому")]
        HourValue = 35,
        [Description("36. Запись за 23 час следующих суток, при построении сут. по часовому")]
        HourValueNextDay = 36,
        [Description("37. Количество записей существующих для интервала")]
        DataExistCount = 37,
        [Description("38. Cумма значений с начальной - 1 по конечную дату - 1")]
        PrevSum = 38,
        [Description("39. Cумма значений с начальной + 1 по конечную дату + 1")]
        NextSum = 39,
        [Description("40. Комментарий первичного прибора")]
        CommentFirstSensor = 40,
        [Description("41. Первое значение в интервале")]
        FirstValueInterval = 41,
        [Description("42. Последнее значение в интервале")]
        LastValueInteval = 42,
        [Description("43. Код НС для параметра")]
        CodNS = 43,
        [Description("44. Комментарий НС для параметра")]
        CommentNS = 44,
        [Description("45. Все коды НС для прибора")]
        CodsNS = 45,
        [Description("46. Комментарий вторичного прибора")]
        Commentdevice = 46,
        [Description("47. Строка в ячейке")]
        StringInClell = 47,
        [Description("48. id точки")]
        Point_id = 48,
        [Description("49. Свойство конфигурации соединения")]
        PropertyConfig = 49,
        [Description("50. Параметр вторичного прибора")]
        ParametrSecondory = 50,
        [Description("51. Вес импульса (коэф. \"B\" )")]
        SensorKof_B = 51,
        [Description("52. Значение на начало интервала-1")]
        StartIntervalValue_Prev = 52,
        [Description("53. Значение на конец интервала-1")]
        EndIntervalValue_Prev = 53,
        [Description("54. Значение на начало интервала+1")]
        StartIntervalValue_Next = 54,
        [Description("55. Значение на конец интервала+1")]
        EndIntervalValue_Next = 55,
        [Description("56. Дней до поверки первичного прибора")]
        CountDayVerificFistSensor = 56,
        [Description("57. Дней до поверки вторичного прибора")]
        CountDayVerificSecondDevice = 57,
        [Description("58. Коментарий НС по значению параметра")]
        CommentNSParametr = 58,
        [Description("59. Адрес Объекта")]
        AddressObject = 59,
        [Description("60. Предыдущее значение не НД")]
        LastNotND = 60,
        [Description("61. Дата предыдущего не НД")]
        LastNotNDDate = 61,
        [Description("62. Количество ошибок по коду")]
        CountNDCOD = 62,
        [Description("63. Дата получения пакета от IoT прибора ")]
        LastDateRecive = 63,
        // Виды значений редактора шаблонов (ConfigRep): колонка-флаг (формула без переменных),
        // значения за прошлые месяцы (дополнительное свойство - enPastMounts) и "вид не задан".
        FlagFunction = 64,
        /// <summary>
        /// ForPeriod and ExElementPeriod, like FlagFunction and PastMounts, carry no
        /// DescriptionAttribute, so code that reads descriptions gets none for values 64 to 67.
        /// </summary>
        ForPeriod = 65,
        PastMounts = 66,
        ExElementPeriod = 67,
        /// <summary>
        /// data_null lies far outside the -1 to 67 range of the other members and has no
        /// Description either.
        /// </summary>
        data_null = -100,
    };

    /// <summary>
    /// All values are negative and there is no zero member, so default(SpecialReportType) is 0,
    /// which names nothing here; the negative range keeps these numbers apart from the 0 to 15
    /// values of ReportType.
    /// </summary>
    public enum SpecialReportType
    {
        ViewData = -1,
        DifferencesDeviceDateTime = -2,
        GeneralDifferencesDevicesDateTime = -3,
        CurrentsViewData = -4,
    };

    /// <summary>
    /// Members 1 to 14 have Descriptions prefixed with their own number, as in ParameterType;
    /// Default, the zero member, is what an unset field of this type holds.
    /// </summary>
    public enum ReportType
    {
        [Description("Не задан")]
        Default = 0,
        [Description("1. Сводный отчет для дочерних мест с агрегацией по дням")]
        DailySummedReport = 1,
        [Description("2. Сводный отчет для дочерних мест с агрегацией по выбраному интервалу")]
        SummedReport = 2,
        [Description("3. Отчет для выбраного места с агрегацией по дням")]
        DailySummedObjectReport = 3,
        [Description("4. Простой отчет по ресурсам выбраного места")]
        SimpleReport = 4,
        [Description("5. Сводный отчет для всех мест с агрегацией по выбраному интервалу")]
        GlobalSummedReport = 5,
        [Description("6. Шаблон текущих для выбраного места")]
        CurrentObjectReport = 6,
        [Description("7. Шаблон текущих для дочерних мест")]
        CurrentReport = 7,
        [Description("8. Шаблон ошибок для дочерних мест")]
        ErrorReport = 8,
        [Description("9. Простой шаблон ошибок для дочерних мест (начало дня в 9:00)")]
        ErrorSimpleReport = 9,
        [Description("10. Сложный отчет, должен содержать подотчеты для парвильной работы")]
        ComplexReport = 10,
        [Description("11. Сводный отчет по отсутствующим данным")]
        NoDataReport = 11,
        [Description("12. Детализированнй отчет для дочерних мест за выбраный интервал")]
        DetailedReport = 12,
        [Description("13. Глобальный сводный отчет  по отсутствующим данным")]
        NoDataGlobalReport = 13,
        [Description("14. Сводный по заканчивающимся поверкам")]
        VerefyReport = 14,
        // Вид отчета редактора шаблонов (ConfigRep): "Час окончания рабочего дня" хранит константу отопления.
        SpecRef = 15,

    };
    /// <summary>
    /// Values run 0 to 3 in declaration order, and only Summm lacks an XML summary.
    /// </summary>
    public enum ReportFormulaValueType
    {
        /// <summary>
        /// Разность последней и первой строк
        /// </summary>
        [Description("Разность последней и первой строк")]
        MinSubMax = 0,
        /// <summary>
        /// Сумма всех строк
        /// </summary>
        [Description("Сумма строк")]
        Sum = 1,
        /// <summary>
        /// Первая строка,
        /// </summary>
        [Description("Первая строка")]
        First = 2,
        [Description("Сумма")]
        Summm = 3,
    };

    /// <summary>
    /// Being const, each separator is copied into every assembly that uses it at compile time, so
    /// changing one takes effect there only after that assembly is rebuilt.
    /// </summary>
    public static class Separator
    {
        public const char Parameter = '-';
        /// <summary>
        /// Resource and SemiColumn are both ';', so splitting text on either gives the same pieces
        /// and the two cannot be told apart in a string.
        /// </summary>
        public const char Resource = ';';
        public const char Comma = ',';
        public const char Dot = '.';
        public const char SemiColumn = ';';
        public const char Equal = '=';
    };

    /// <summary>
    /// Members have implicit values 0 to 12, so each member's number equals its count of months
    /// back; for example (enPastMounts)3 is Month3, and a cast of 13 gives an unnamed value.
    /// </summary>
    public enum enPastMounts
    {
        [Description("0 Месяцев назад")]
        Month0,
        [Description("1 Месяц назад")]
        Month1,
        [Description("2 Месяца назад")]
        Month2,
        [Description("3 Месяца назад")]
        Month3,
        [Description("4 Месяца назад")]
        Month4,
        [Description("5 Месяцев назад")]
        Month5,
        [Description("6 Месяцев назад")]
        Month6,
        [Description("7 Месяцев назад")]
        Month7,
        [Description("8 Месяцев назад")]
        Month8,
        [Description("9 Месяцев назад")]
        Month9,
        [Description("10 Месяцев назад")]
        Month10,
        [Description("11 Месяцев назад")]
        Month11,
        [Description("12 Месяцев назад")]
        Month12,
    };
    /// <summary>
    /// Implicit values make FirstInterval 0 and EndInterval 1, so FirstInterval is what an unset
    /// field of this type holds.
    /// </summary>
    public enum enLastNotND_Addition1
    {
        [Description("Относительно начала интервала")]
        FirstInterval,
        [Description("Относительно конца интервала")]
        EndInterval
    };

    /// <summary>
    /// Each marker is a fixed literal in the form &lt;!NAME&gt;; as constants they are compiled
    /// into callers like the Separator values, so edits need a rebuild of every assembly that uses
    /// them.
    /// </summary>
    public static class SqlPatterns
    {
        public const string CommentSeparator = "<!SQL>";
        public const string DateStart = "<!DATE_S>";
        public const string DateEnd = "<!DATE_E>";
        public const string Place = "<!PLACE>";
        public const string TypeArchive = "<!TYPE_A>";
    }
}
