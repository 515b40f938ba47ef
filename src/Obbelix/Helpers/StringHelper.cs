namespace Obbelix.Helpers {
    public static class StringHelper {
        /// <summary>
        /// Индекс первого символа начиная со start, входящего в charset, иначе -1.
        /// </summary>
        public static int CharsetWaitFor(string data, string charset, int start) {
            for (var i = start; i < data.Length; i++) {
                if (charset.IndexOf(data[i]) >= 0) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Индекс последнего символа непрерывной серии из charset, начинающейся со start.
        /// </summary>
        public static int CharsetWaitWhile(string data, string charset, int start) {
            var i = start;
            while (i < data.Length && charset.IndexOf(data[i]) >= 0) {
                i++;
            }
            return i - 1;
        }
    }
}
