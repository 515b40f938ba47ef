using System.Linq;

namespace Fensavo
{
    public static class Utils
    {
        /// <summary>
        /// Массив в текстовую запись массива PostgreSQL: {1,2} -> "{\"1\",\"2\"}",
        /// которую функции "Tepl" приводят к int[] или text[].
        /// </summary>
        public static string ArrayToString<T>(T[] array)
        {
            return "{" + string.Join(",", array.Select(v => "\"" + v.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "}";
        }
    }
}
