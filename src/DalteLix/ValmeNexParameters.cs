/*
 * Defines parameter name strings as public constants, so code outside this assembly can reference
 * them too; because each is a const, its text is copied into any calling assembly when that
 * assembly is built.
 */
namespace DalteLix
{
    public class ValmeNexParameters
    {
        // Электросчетчик
        public const string D = "D";
        public const string V1 = "V1";
        public const string V2 = "V2";
        public const string V3 = "V3";
        public const string G1 = "G1";
        public const string G2 = "G2";
        public const string G3 = "G3";
        public const string tnar = "tnar";

        // Тепловычислитель
        public const string Q = "Q";

        // Часовой архив Электросчетчика
        public const string E_hour = "E.hour";
        public const string V1_hour = "V1.hour";
        public const string V2_hour = "V2.hour";
        public const string V3_hour = "V3.hour";
        public const string G1_hour = "G1.hour";
        public const string G2_hour = "G2.hour";
        public const string G3_hour = "G3.hour";


        // Часовой архив Тепловычислителя
        public const string T1_hour = "T1.hour";
        public const string T2_hour = "T2.hour";
        public const string T3_hour = "T3.hour";
        public const string Tokr_hour = "Tokr.hour";
        public const string P1_hour = "P1.hour";
        public const string P2_hour = "P2.hour";
        public const string P3_hour = "P3.hour";
        public const string Q_hour = "Q.hour";
        /// <summary>
        /// These four strings start with a lowercase letter even though the constant names start
        /// with an uppercase T.
        /// </summary>
        public const string Tmin_hour = "tmin.hour";
        public const string Tmax_hour = "tmax.hour";
        public const string TdT_hour = "tdT.hour";
        public const string Tpow_hour = "tpow.hour";
    }
}
