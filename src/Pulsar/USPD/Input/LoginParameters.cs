using Newtonsoft.Json;

namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Represents input data for login method.
    /// </summary>
    public sealed class LoginParameters
    {        
        /// <summary>
        /// A login (case insensitive).
        /// </summary>
        [JsonProperty("Login", Required = Required.Always)]
        public string UserName { get; set; }

        /// <summary>
        /// A password.
        /// </summary>
        [JsonProperty("Password", Required = Required.Always)]
        public string Password { get; set; }
    }
}
