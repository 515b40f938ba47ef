namespace Pulsar.JsonRpc {
    /// <summary>
    /// Представляет ответ на запрос
    /// </summary>
    public interface IRpcResponse<T> {
        /// <summary>
        /// Информация о наличии ошибок в запросе
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Результат вызова
        /// </summary>
        T Result { get; }

        /// <summary>
        /// Информация об ошибке
        /// </summary>
        IRpcError Error { get; }
    }
}
