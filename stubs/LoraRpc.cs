// Replacement for the Pulsar.LoraRpc ChirpStack REST client (the maker's library, not in the
// repository): the members RadioLinkConnectRead calls. It keeps the endpoint and reports no
// session, so the reader retries and writes nothing; the REST exchange is left to the radio-link
// issue.
using System.Collections.Generic;
using System.Net;

namespace Pulsar.LoraRpc
{
    public class LoraClient
    {
        public class QueueItem
        {
            public string data;
        }

        private readonly string endpoint;

        public LoraClient(string endpoint)
        {
            this.endpoint = endpoint;
        }

        public HttpStatusCode Status { get; private set; } = HttpStatusCode.Unauthorized;

        public bool CreateSession(string login, string password)
        {
            return false;
        }

        public int GetApplicationID(string name)
        {
            return -1;
        }

        public Dictionary<string, string> Get_devEUIs(int applicationId)
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// EUI устройства с заводским номером factoryNo; не найдено - пустая строка
        /// </summary>
        public string SearchPulsarEUI(Dictionary<string, string> devEUIs, string factoryNo)
        {
            foreach (var pair in devEUIs)
                if (pair.Value == factoryNo)
                    return pair.Key;
            return string.Empty;
        }

        public int SetQueue(string devEUI, byte[] data)
        {
            return 0;
        }

        public IEnumerable<QueueItem> GetQueue(string devEUI)
        {
            return new QueueItem[0];
        }
    }
}
