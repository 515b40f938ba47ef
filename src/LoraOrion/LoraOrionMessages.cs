/*
 * Defines the JSON messages exchanged with a LoRa Orion WebSocket server, built on
 * Newtonsoft.Json. Every message derives from LoraOrion_Base, so its ToString gives the wire JSON
 * of its public fields. Requests such as LoraOrion_GetData are filled in and sent as that text.
 * Server replies are parsed with DeserializeJSON into LoraOrion_DataResponse or
 * LoraOrion_Response_connected, which gives null instead of throwing when the text has the wrong
 * form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Сообщения WebSocket-сервера LoRa Orion (JSON), которыми обменивается LoraOrionConnectRead.
namespace LoraOrion
{
    public class LoraOrion_Base
    {
        /// <summary>
        /// Разбор ответа; текст не того вида - null
        /// </summary>
        public static T DeserializeJSON<T>(string json) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                // Only JsonException becomes null; an exception of any other type still reaches
                // the caller.
                return null;
            }
        }

        public override string ToString()
        {
            // Serializes the runtime type, so a derived message includes its own fields, such as
            // cmd and devEui.
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Параметры строки подключения (JWT приложения)
    /// </summary>
    public static class LoraOrion_AuthentificationJWT
    {
        public const string ParametrsLabel = "?";
        public const string AppId = "appid";
    }

    /// <summary>
    /// Запрос данных устройства за интервал
    /// </summary>
    public class LoraOrion_GetData : LoraOrion_Base
    {
        public LoraOrion_GetData(DateTime from, DateTime validTo)
        {
            date_from = from;
            date_to = validTo;
        }

        /// <summary>
        /// The cmd field is serialized like the other fields, so every request carries
        /// "get_data_req" as its command name.
        /// </summary>
        public string cmd = "get_data_req";
        public string devEui;
        public string appId;
        public DateTime date_from;
        public DateTime date_to;
    }

    public class LoraOrion_DataResponse : LoraOrion_Base
    {
        public int status;
        public List<LoraOrion_DataResposeItem> dataList = new List<LoraOrion_DataResposeItem>();

        public class LoraOrion_DataResposeItem
        {
            public int mtype;
            public string data;
            public DateTime time;
        }
    }

    public class LoraOrion_Response_connected : LoraOrion_Base
    {
        public enum Response_ErrorStatus
        {
            Good,
            Error
        }

        public enum Response_error_code
        {
            General,
            Authentication_Failed
        }

        public int status;
        public int error_code;
    }
}
