namespace Pulsar.JsonRpc {
    /// <summary>
    /// Делегирует методы для вызова
    /// </summary>
    public interface IJsonRpcClient {
        /// <summary>    
        /// Делегирует вызов метода на сервер
        /// </summary>
        /// <param name="methodName">Имя вызываемого метода</param>
        /// <returns>Экземпляр класса</returns>
        IRpcMethod Method(string methodName);
    }
}
