/*
 * Same analytic drop-down as the contract converter, but its list is filtered to the Metrologic
 * analytic type.
 */
namespace ConfigRep.DataObjects.TypeConverters
{   
    /// <summary>
    /// Метрологические аналитики
    /// </summary>
    public class TypeConverterMetrologicalAnaliticValue : TypeConverterContractAnaliticValue
    {
        public TypeConverterMetrologicalAnaliticValue()
        {
            typAnalitic = (int)AnaliticPattern.ArnalitycTypes.Metrologic;
        }
    }
}
