using System;
using System.Collections.Generic;

namespace Pulsar.JsonRpc {
    /// <summary>
    /// Предоставляет методы для подготовки и выполнения вызова JSON-RPC метода
    /// </summary>
    public interface IRpcMethod {
        /// <summary>
        /// Имя вызываемого на сервере метода
        /// </summary>
        string MethodName { get; }

        /// <summary>
        /// Параметры вызываемого на сервере метода
        /// </summary>
        IEnumerable<object> Parameters { get; }

        /// <summary>
        /// Присваивает вызываемому метоу передаваемые параметры
        /// </summary>
        /// <param name="values">Вводимые параметры метода</param>
        /// <returns>Экземпляр класса</returns>
        IRpcMethod WithParameters(IEnumerable<object> values);

        /// <summary>
        /// Присваивает вызываемому метоу передаваемый параметр
        /// </summary>
        /// <param name="value">Вводимый параметр метода</param>
        /// <returns>Экземпляр класса</returns>
        IRpcMethod WithParameter(object value);

        /// <summary>
        /// Обеспечивает вызываемый метод информацией о сессии
        /// </summary>
        /// <param name="sessionInfo">Id сессии</param>
        /// <returns>Экземпляр класса</returns>
        IRpcMethod WithSession(object sessionInfo);

            /// <summary>
            /// Делегирует выполнение вызова метода на сервер
            /// </summary>
            /// <param name="id">Необязательное поле Id вызова</param>
            /// <returns>Результат выполнения джейсон-сообщения</returns>
            IRpcResponse<T> Execute<T>(int id = 0);

        /// <summary>
        /// Event arguments passed to both handlers are EvetArgsMetod instances holding the text in
        /// their data field.
        /// </summary>
        EventHandler log_request { get; set; }
        EventHandler log_response { get; set; }
    }
}
