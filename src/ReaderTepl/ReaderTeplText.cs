/*
 * Static properties that hand message texts to the LoRa, Pulsar and archive readers and to the USB
 * radio channel, for the log and the connection history. Each property returns the same literal on
 * every call. Texts with {n} placeholders are meant for string.Format. Texts ending in ": " or a
 * trailing space are prefixes that the caller completes with a detail or an address.
 */
namespace ReaderTepl
{
    /// <summary>
    /// Тексты сообщений считывателей (журнал и история соединения)
    /// </summary>
    internal static class ReaderTeplText
    {
        /// <summary>
        /// The prefixes for data format errors, sent and received data and the link target end in
        /// ": " or a space, so the payload or address goes right after them.
        /// </summary>
        public static string WebSocket_FormatError { get { return "Неверный формат данных WebSocket: "; } }
        public static string Log_LoraWebsocketSend { get { return "LoRa WebSocket, отправлено: "; } }
        public static string Log_LoraWebsocketRecv { get { return "LoRa WebSocket, получено: "; } }
        public static string Log_LoraWebsocketLinkStart { get { return "LoRa WebSocket, подключение к "; } }
        public static string Log_LoraPulsarMarkerTime { get { return "В маркере Пульсар нет времени передачи"; } }
        public static string Log_PulsarParceError { get { return "Ошибка разбора маркера Пульсар"; } }
        /// <summary>
        /// Takes two arguments: {0} is the device and {1} is the marker version for which no
        /// description exists.
        /// </summary>
        public static string Log_LoraPulsarMarkerPrototype { get { return "Устройство {0}: нет описания маркера версии {1}"; } }
        public static string Log_LoraPulsarMarkerPrototypeParam { get { return "Параметра {0} нет в маркере (архив {1})"; } }
        /// <summary>
        /// {0} is the device and {1} is the model named in the marker; it takes the same
        /// two-argument form as the prototype messages above.
        /// </summary>
        public static string Log_LoraOrionPulsarMarkerModel { get { return "Устройство {0}: маркер другой модели ({1})"; } }
        public static string Format_LogConnectLoraOrionPulsarMark { get { return "Маркер {0} от устройства {1}"; } }
        /// <summary>
        /// {0} is the number of values written. The error text that follows is a prefix for the
        /// exception message.
        /// </summary>
        public static string Log_ArchiveWrite { get { return "Записано значений архива: {0}"; } }
        public static string Log_ArchiveWriteError { get { return "Ошибка записи архива: "; } }
        public static string Log_LoraMessage { get { return "Сообщение сервера LoRa: "; } }
        public static string Log_LoraConnectionEstablished { get { return "Соединение с сервером LoRa установлено: "; } }
        public static string Log_LoraConnectionGeneralError { get { return "Ошибка соединения с сервером LoRa: "; } }
        public static string Log_LoraConnectionErrorToken { get { return "Сервер LoRa не принял токен авторизации"; } }
        /// <summary>
        /// Not a log line: it is the media type string for the body of an HTTP POST, so changing it
        /// changes what the server is told it receives.
        /// </summary>
        public static string Converter_HttpPostHead { get { return "application/json"; } }
    }

    /// <summary>
    /// Тексты радиоканала USB
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// {0} is the number of archive values read over the radio channel.
        /// </summary>
        public static string QtyArhsStatus { get { return "Прочитано значений архива: {0}"; } }
        public static string ErrorRead { get { return "Ошибка чтения"; } }
    }
}
