using System;
using Fensavo;

namespace ReportGenetrator
{
    public abstract partial class CustomReport
    {
        /// <summary>
        /// Описывает тип доступного формата экспорта.
        /// </summary>
        public sealed class ExportFormatType
        {
            /// <summary>
            /// Код для экспорта отчета в Excel.
            /// </summary>
            public const string KEY_XLSM = "xlsm";

            /// <summary>
            /// Код для экспорта отчета в Excel.
            /// </summary>
            public const string KEY_XLSX = "xlsx";

            /// <summary>
            /// Код для экспорта отчета как текста в DBF.
            /// </summary>
            public const string KEY_DBF = "dbf";

            /// <summary>
            /// Код для экспорта отчета как текста в CSV.
            /// </summary>
            public const string KEY_CSV = "csv";

            /// <summary>
            /// Код для экспорта отчета как текста в ASQ.
            /// </summary>
            public const string KEY_ASQ = "asq";

            /// <summary>
            /// Код для экспорта отчета как текста в XML.
            /// </summary>
            public const string KEY_KVARTIRA_PRO = "xml";

            /// <summary>
            /// Код для экспорта отчета как текста в HTML.
            /// </summary>
            public const string KEY_HTML = "html";



            /// <summary>
            /// Название формата экспорта данных.
            /// </summary>
            public readonly string Name;

            /// <summary>
            /// Расширение для файла.
            /// </summary>
            public readonly string Extension;



            /// <summary>
            /// Инициализирует новый экземпляр класса <see cref="ExportFormatType"/>.
            /// </summary>
            /// <param name="name">Название формата экспорта данных.</param>
            /// <param name="extension">Расширение для файла.</param>
            internal ExportFormatType(string name, string extension)
            {
                // The extension argument takes one of the KEY_ constants or a literal such as
                // "rstv", so Extension doubles as the format key. Name is only the display label.
                // The constructor is internal, so the export format list is built only inside this
                // assembly. Both values are stored as given, without null checks.
                Name = name;
                Extension = extension;
            }
        }


        /// <summary>
        /// Кеширует значени
        /// </summary>
        private sealed class UpdateCacheAttribute : Attribute { }
    }
}
