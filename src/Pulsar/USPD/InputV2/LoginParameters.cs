using Newtonsoft.Json;

namespace Pulsar.USPD.InputV2
{
    /// <summary>
    /// Параметры для запроса.
    /// </summary>
    public sealed class LoginParameters
    {
        /// <summary>
        /// Префикс для запроса.
        /// </summary>
        [JsonIgnore]
        public string Prefix { get; private set; }
        /// <summary>
        /// Имя пользователя.
        /// </summary>
        [JsonProperty("username", Required = Required.Always)]
        public string Username { get; set; }
        /// <summary>
        /// Пароль пользователя.
        /// </summary>
        [JsonProperty("password", Required = Required.Always)]
        public string Password { get; set; }
        /// <summary>
        /// Конструктор.
        /// </summary>
        public LoginParameters()
        {
            // Instance property set in the constructor and marked JsonIgnore, so it never appears
            // in the login body.
            Prefix = "/api/v1/login";
        }
        /// <summary>
        /// Получить строку.
        /// </summary>
        /// <returns> Имя пользователя и пароль. </returns>
        public override string ToString()
        {
            // The body carries the password in plain JSON; both fields are required and
            // serializing throws if either one is null.
            return JsonConvert.SerializeObject(this);
        }
    }
}
