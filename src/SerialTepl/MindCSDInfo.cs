using System;
using System.ComponentModel;

namespace SerialTepl
{
    /// <summary>
    /// Параметры GSM-вызова модуля Mind CSD и его прозрачного канала: номер канала CAN, скорость,
    /// биты данных и стоп-биты на стороне прибора, пароль модуля.
    /// </summary>
    [Serializable]
    public class MindCSDInfo : GSMInfo
    {
        [DisplayName("Пароль модуля")]
        public string PasswordMind { get; set; } = "00000000";

        [DisplayName("Канал")]
        public int CAN { get; set; } = 1;

        [DisplayName("Скорость канала")]
        public int SpeedCAN { get; set; } = 9600;

        [DisplayName("Биты данных канала")]
        public int DatabitCAN { get; set; } = 8;

        [DisplayName("Стоп биты канала")]
        public int StopbitCAN { get; set; } = 1;
    }
}
