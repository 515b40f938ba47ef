namespace SerialTepl
{
    /// <summary>
    /// Ошибки окончания приема пакета
    /// </summary>
    public class ErrorFindEnd
    {
        /// <summary>
        /// Нет ошибок
        /// </summary>
        public const int NoError = 0;
        /// <summary>
        /// Нет окончания пакета
        /// </summary>
        public const int NoEnd = 1;
        /// <summary>
        /// Ошибка контрольной суммы
        /// </summary>
        public const int CrcError = 2;
    }
}
