namespace DeviceWork.Gui
{
    /// <summary>
    /// Коды ошибок опроса (качество значения)
    /// </summary>
    public static class ErrorTable
    {
        public enum ERRORS
        {
            /// <summary>
            /// Нет связи с сервером (BAD: Нет связи)
            /// </summary>
            NOTCONNECTSERVER = 0x200000
        }
    }
}
