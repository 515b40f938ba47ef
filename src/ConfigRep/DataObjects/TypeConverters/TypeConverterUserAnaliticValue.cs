/*
 * Contract analytic converter variant whose drop-down lists only rows of the User analytic type.
 */
using ReportGenetrator;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class TypeConverterUserAnaliticValue : TypeConverterContractAnaliticValue
    {
        public TypeConverterUserAnaliticValue() : base()
        {
            typAnalitic = (int)AnaliticPattern.ArnalitycTypes.User;
        }
    }
}
