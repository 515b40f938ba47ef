// Replacement for TeplClientOPC_UA, the maker's wrapper over the OPC Foundation UA stack (the
// stack is not served by the package feed): the members OPCUAConnectRead calls. Without a stack
// the client never connects and reads nothing (null), which the reader records as a failed read.
using System;

namespace TeplClientOPC_UA
{
    public class OPCUAClient
    {
        public OPCUAClient(string url, string username, string password)
        {
            Url = url;
        }

        public string Url { get; }

        public bool Connected { get; private set; }

        public bool Connect()
        {
            return Connected = false;
        }

        public void Disconnect()
        {
            Connected = false;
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
