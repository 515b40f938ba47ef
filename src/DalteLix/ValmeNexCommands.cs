/*
 * Holds fixed command strings as compile-time constants, so code in this assembly shares one
 * spelling of each command instead of repeating literals.
 */
namespace DalteLix
{
    internal class ValmeNexCommands
    {
        public const string CALL = "CALL";
        public const string END = "END";

        public const string DATE = "DATE";
        public const string TIME = "TIME";

        public const string COUNTER = "/MON G";
        public const string CURRENT = "/MON C";

        /// <summary>
        /// These three share the prefix "/ARC/DLD" and differ only in their trailing token.
        /// </summary>
        public const string ARC_HEADER = "/ARC/DLD H";
        public const string SET_ARC_REC = "/ARC/DLD SET";
        public const string GET_REC_PREP_NEXT = "/ARC/DLD +";

        public const string SET_CUR_VIRT_DEV = "VDN";
    }                                     
}
