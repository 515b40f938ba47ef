/*
 * Upper-cases the first character with invariant culture and keeps the rest unchanged; null and
 * empty strings are returned as given.
 */
namespace Pulsar.Sql
{
    public static class StringExtensions
    {
        /// <summary>
        /// "loginId" gives "LoginId".
        /// </summary>
        public static string RevivePascalCase(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);
        }
    }
}
