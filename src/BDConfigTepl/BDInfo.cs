using System;
using Fensavo;

namespace BDConfigTepl
{
    /// <summary>
    /// Сведения о базе данных программы
    /// </summary>
    [Serializable]
    public class BDInfo
    {
        public BDInfo()
        {
            ConnectBase = new ConnectBase();
        }

        /// <summary>
        /// Параметры подключения к серверу БД
        /// </summary>
        public ConnectBase ConnectBase { get; set; }
    }

    /// <summary>
    /// Параметры подключения к серверу БД (ключи запуска -DBName, -DBHost, -DBPort, -DBLoginAdm, -DBPasswordAdm)
    /// </summary>
    [Serializable]
    public class ConnectBase
    {
        public string BDName = "TeplExchDB";
        public string Host = "localhost";
        public int Port = 5432;
        public string LoginAdmin = "webtep";
        public string PasswordAdm = "123";

        /// <summary>
        /// Те же параметры в виде, который принимает Fensavo.PostGR1.Connect
        /// </summary>
        public InfoConnectPostGr ToFensavo()
        {
            return new InfoConnectPostGr { UserName = LoginAdmin, Password = PasswordAdm, HostName = Host, Port = Port, BDName = BDName };
        }
    }
}
