namespace Pulsar.JsonRpc {
    /// <summary>
    /// Code and message are always set when an error package was read; data may be null.
    /// </summary>
    public interface IRpcError {
        /// <summary>
        /// Код ошибки
        /// </summary>
        int Code { get; }

        /// <summary>
        /// Сообщение ошибки
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Дополнительная информация об ошибке
        /// </summary>
        object Data { get; }
    }
}
