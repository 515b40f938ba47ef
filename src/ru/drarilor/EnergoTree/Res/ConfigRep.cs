/*
 * Holds the user-facing texts of the report template editor as compile-time string constants.
 * Callers in other assemblies get the values copied in at build time, so changing a text needs
 * those assemblies rebuilt.
 */
namespace ru.drarilor.EnergoTree.Res
{
    /// <summary>
    /// Тексты сообщений и диалогов редактора шаблонов отчетов (fmEditorRep).
    /// </summary>
    public static class ConfigRep
    {
        public const string fmEditorRep_Store_changed = "Шаблон изменен. Сохранить изменения?";
        public const string fmEditorRep_Attention = "Внимание";
        public const string fmEditorRep_Question_Delete_Pattern = "Удалить выбранный шаблон вместе с дочерними шаблонами?";
        public const string fmEditorRep_Question_delete_rep = "Удаление шаблона";
        public const string fmEditorRep_NEW_PATTERN_RR = "Новый шаблон";
        /// <summary>
        /// Uses the file-dialog filter format of description|pattern pairs, all separated by '|':
        /// XML files first, then all files.
        /// </summary>
        public const string fmEditorRep_XML_File_Filter = "XML файлы (*.xml)|*.xml|Все файлы (*.*)|*.*";
        public const string fmEditorRep_XML_File_Extention = ".xml";
        public const string fmEditorRep_DialogConfirmation_Delete_all_schemes = "Все шаблоны будут удалены из базы перед импортом. Продолжить?";
        public const string fmEditorRep_Confirmation = "Подтверждение";
        public const string fmEditorRep_ThereAreNoChildNodes = "Схема шаблона пуста";
        public const string fmEditorRep_TreesNodesDoNotExist = "В схеме отчета нет дочерних узлов";
        /// <summary>
        /// Built by concatenating two ConstField constants, which compiles only while both stay
        /// const. The message shows their values in quotes.
        /// </summary>
        public const string fmEditorRep_TheTypeOfNodesIsWrongOrEmpty = "В схеме отчета должна быть одна группа \"" + BDConfigTepl.ConstField.cnstTreeInstRep
            + "\" или \"" + BDConfigTepl.ConstField.cnstNewParameterGroup + "\"";
    }
}
