using System;

namespace Fensavo
{
    /// <summary>
    /// Результат операции с хранилищем. Успех пишется в коде по-разному
    /// (OPERATION_SUCCESS, OK, Ok, ALLRIGHT): все эти имена - одно значение.
    /// </summary>
    public enum StorageResponce
    {
        OPERATION_SUCCESS = 0,
        OK = OPERATION_SUCCESS,
        Ok = OPERATION_SUCCESS,
        ALLRIGHT = OPERATION_SUCCESS,
        OPERATION_FAILURE = 1,
        DATA_ACCESS_FAIL = 2
    }

    /// <summary>
    /// Значение параметра архива: время, значение, качество
    /// </summary>
    [Serializable]
    public struct StorageParametrValue
    {
        public DateTime Time;
        public double Data;
        public int Quality;
    }

    /// <summary>
    /// Параметры подключения к серверу БД PostgreSQL (PostGR1.Connect)
    /// </summary>
    [Serializable]
    public class InfoConnectPostGr
    {
        public string UserName;
        public string Password;
        public string HostName;
        public int Port = 5432;
        public string BDName;
    }
}
