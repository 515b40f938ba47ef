namespace BDConfigTepl
{
    /// <summary>
    /// Тексты узлов редактора шаблонов отчетов (ConfigRep)
    /// </summary>
    public static class ConstField
    {
        public const string cnstFiltersText = "Все";
        public const string cnstTreeInstRep = "Схема отчета";
        public const string cnstTreeFlagFun = "Формулы";
        public const string cnstNewParameterGroup = "Новая группа";
        public const string cnstNewParameter = "Новый параметр";
        public const string cnstDraftCopy = "Черновая копия ";
    }

    /// <summary>
    /// Имена свойств объектов редактора (PropertyDescriptor.Name) и колонок свойств объектов учета
    /// </summary>
    public static class Props
    {
        public const string cnstp_Name = "Name";
        public const string cnstp_NameId = "Name_id";
        public const string cnstp_TypeData = "type_data";
        public const string pcnst_Typ_Report = "pat_type";
        public const string pcnst_PlaceType = "PlaceType";
        public const string pcnst_TreeNodeName = "TreeNodeName";
        public const string pcnst_Prop_id = "prop_id";
    }

    /// <summary>
    /// Колонки аналитических параметров шаблона отчета
    /// </summary>
    public static class AnaliticParameter
    {
        public const string prrep_id = "prrep_id";
        public const string type = "type";
        public const string range_id = "range_id";
    }

    /// <summary>
    /// Вид аналитического диапазона параметра (колонка type)
    /// </summary>
    public enum TypeAnalyticParameter
    {
        Contract,
        Users,
        Metrolog
    }
}
