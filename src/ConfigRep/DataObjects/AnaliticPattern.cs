namespace ConfigRep.DataObjects
{
    /// <summary>
    /// Виды аналитических диапазонов (колонка at_type диапазонов, те же коды, что BDConfigTepl.TypeAnalyticParameter).
    /// </summary>
    public static class AnaliticPattern
    {
        public enum ArnalitycTypes
        {
            Contract,
            User,
            Metrologic
        }
    }
}
