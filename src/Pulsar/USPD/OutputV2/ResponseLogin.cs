/*
 * Parses the login reply and keeps only the session token, which the client turns into a bearer
 * header.
 */
using Newtonsoft.Json;

namespace Pulsar.USPD.OutputV2
{
    class ResponseLogin
    {
        public string session { get; set; }
        public static ResponseLogin DeserializeJSON(string json_string)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseLogin>(json_string);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }
    }
}
