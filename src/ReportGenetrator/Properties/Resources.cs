namespace ReportGenetrator.Properties
{
    /// <summary>
    /// Тексты сообщений отчетов.
    /// </summary>
    internal static class Resources
    {
        internal const string MsgExportIsNotSupported = "Этот шаблон не поддерживает экспорт в данный формат";
        /// <summary>
        /// {0} - дата формирования, {1} - имя файла шаблона без расширения.
        /// </summary>
        internal const string DisplayTextOfReport = "{1}_{0:yyyy-MM-dd_HHmmss}.html";
        internal const string MsgFileNotSpecified = "Не указан файл шаблона отчета";
        internal const string MsgFileNotFound = "Файл шаблона отчета не найден";
    }
}
