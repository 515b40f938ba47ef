using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Адрес REST API сервера ChirpStack ("хост:порт"), приложение и учётная запись.
    /// </summary>
    [Serializable]
    public class SerialChirpStackInfo
    {
        [DisplayName("Сервер ChirpStack")]
        public string Chirpstack_Point { get; set; }

        [DisplayName("Приложение")]
        public string Chirpstack_Application { get; set; }

        [DisplayName("Пользователь")]
        public string Chirpstack_Login { get; set; }

        [DisplayName("Пароль")]
        [PasswordPropertyText(true)]
        public string Chirpstack_Password { get; set; }
    }
}
