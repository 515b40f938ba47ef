// Plain stand-in for TeplClientOPC_UA, the maker's wrapper over the OPC Foundation UA stack (the
// stack is not served by the package feed): the members OPCUAConnectRead calls. It opens the TCP link
// to the server of the opc.tcp:// address (connected while the server takes it); without a stack it
// reads no history (null), which the reader records as a failed read.
using System;
using System.Net.Sockets;

namespace TeplClientOPC_UA
{
    public class OPCUAClient
    {
        private TcpClient link;

        public OPCUAClient(string url, string username, string password)
        {
            Url = url;
        }

        public string Url { get; }

        public bool Connected => link != null && link.Connected;

        public bool Connect()
        {
            Disconnect();
            try
            {
                var uri = new Uri(Url);
                link = new TcpClient();
                link.Connect(uri.Host, uri.Port);
            }
            catch (Exception e)
            {
                Logging.Logger.Warn(e, "OPC UA: нет связи с " + Url);
                Disconnect();
            }
            return Connected;
        }

        public void Disconnect()
        {
            link?.Close();
            link = null;
        }

        public object ReadArhiv(string tag, DateTime from, DateTime to, int archiveType)
        {
            return null;
        }

        public void CanсelAllTasks()
        {
        }
    }

    /// <summary>
    /// Типы архивов OPC UA
    /// </summary>
    public static class ST_ArhivData
    {
        public const int SH_BASE = 0;
        public const int SH_HOUR = 1;
        public const int SH_DAY = 2;
        public const int SH_MONTH = 3;
        public const int SH_30_MIN = 4;
        public const int SH_1_MIN = 5;
    }
}
