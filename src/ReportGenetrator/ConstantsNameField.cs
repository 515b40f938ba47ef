using System;

namespace ReportGenetrator
{
    /// <summary>
    /// Имена колонок таблиц отчета: дерево заголовка (LabelTree), данные специальных отчетов,
    /// сведения о параметрах прибора.
    /// </summary>
    public static class ConstantsNameField
    {
        /// <summary>
        /// Идентификатор узла дерева заголовка.
        /// </summary>
        public const string Id = CustomReportTreeAttr.id;
        /// <summary>
        /// Колонка даты в данных специальных отчетов.
        /// </summary>
        public const string TimeColumn = "Time";
        /// <summary>
        /// Префикс имен колонок данных специальных отчетов (за ним следует индекс).
        /// </summary>
        public const string ColumnIndexNamePattern = "FIELD";

        /// <summary>
        /// Колонки дерева заголовка: родитель и порядок.
        /// </summary>
        public static class m1_grouptree
        {
            public const string m1 = CustomReportTreeAttr.m1;
            public const string priority = CustomReportTreeAttr.priority;
        }

        /// <summary>
        /// Колонки дерева заголовка (их пишет CustomReport.InsertRowToHeader).
        /// </summary>
        public static class CustomReportTreeAttr
        {
            public const string id = "GroupID";
            public const string name = "FieldText";
            public const string m1 = "FieldParent";
            public const string style = "FieldStyle";
            public const string id_col = "PropertyID";
            public const string priority = "Sort";
        }

        /// <summary>
        /// Колонки ReportPostGR1.GetDeviceParametrInfo.
        /// </summary>
        public static class GetParametrDeviceInfo
        {
            public const string prp_id = "prp_id";
            public const string SupportData = "SupportData";
        }
    }

    /// <summary>
    /// Имена свойств стиля колонки.
    /// </summary>
    public static class StyleLableNames
    {
        /// <summary>
        /// Формат вывода значения (как его пишет редактор шаблонов: FormatValue=...).
        /// </summary>
        public const string numberformat = "FormatValue";
    }

    /// <summary>
    /// Типы колонок (ParameterType), которые отчет различает при итогах и текстовом экспорте.
    /// </summary>
    public enum TypeForAnalitic
    {
        /// <summary>
        /// Дата и время данных.
        /// </summary>
        Date = ParameterType.DateTime,
        /// <summary>
        /// Имя объекта учета: в эту текстовую ячейку строка итогов пишет подпись "Итого".
        /// </summary>
        Time = ParameterType.PlaceName,
    }

    public static class CommonMethod
    {
        /// <summary>
        /// Число знаков после запятой при выводе значений.
        /// </summary>
        public const int Accuracy = 3;

        /// <summary>
        /// Убирает незначащие нули дробной части: "2.500000" - "2.5", "3.000000" - "3".
        /// </summary>
        public static string ApplyAccuracy(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            char sep = value.IndexOf('.') >= 0 ? '.' : (value.IndexOf(',') >= 0 ? ',' : '\0');
            if (sep == '\0')
                return value;
            return value.TrimEnd('0').TrimEnd(sep);
        }

        /// <summary>
        /// Значение с округлением до Accuracy знаков после запятой.
        /// </summary>
        public static string ValueToString(double value)
        {
            return ApplyAccuracy(Math.Round(value, Accuracy).ToString("F" + Accuracy));
        }
    }

    public static class ReportColumnExtensions
    {
        /// <summary>
        /// Индекс колонки с заданным id или -1.
        /// </summary>
        public static int IndexOfId(this ReportColumn[] columns, int id)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i].id == id)
                    return i;
            }
            return -1;
        }
    }
}
