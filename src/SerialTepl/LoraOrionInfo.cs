/*
 * Serializable LoraOrion server settings: access point, login, password and application name. Only
 * Ip_Point has a public property with a display name and description; the other three live only in
 * private fields set by the constructors.
 */
using System;
using System.ComponentModel;

namespace SerialTepl
{
    [Serializable]
    public class LoraOrionInfo
    {
        [DisplayName("Точка доступа")]
        [Description("Точка доступа к серверу LoraOrion")]
        public string Ip_Point
        {
            get
            {
                return _ip_pint;
            }
            set
            {
                _ip_pint = value;
            }
        }
        private string _ip_pint;
        private string _login;
        private string _pasword;
        private string _application;

        public LoraOrionInfo(string ip_pint, string login, string pasword, string application )
        {            
            _ip_pint = ip_pint;
            _login = login;
            _pasword = pasword;
            _application = application;
        }
        /// <summary>
        /// Defaults to an empty access point and preset login, password and application values.
        /// </summary>
        public LoraOrionInfo(): this("", "loraclient", "<password>", "app") { }

    }
}
