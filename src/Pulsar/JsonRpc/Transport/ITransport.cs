using System.Text;

namespace Pulsar.JsonRpc.Transport {
    /// <summary>
    /// Делегирует методы для последовательной работы с данными 
    /// </summary>
    public interface ITransport {
        /// <summary>
        /// Отправляет письмо на сервер по указанному адресу в кодировке UTF-8
        /// </summary>
        /// <param name="data">Текст запроса</param>
        /// <returns>Сообщение ответа</returns>
        string SendRequest(string data);

        /// <summary>
        /// Отправляет письмо на сервер по указанному адресу закодированное согласно заданной кодировке
        /// </summary>
        /// <param name="data">Текст запроса</param>
        /// <param name="encoding">Кодировка сообщения</param>
        /// <returns>Сообщение ответа</returns>
        string SendRequest(string data, Encoding encoding);
    }
}
