using System;
using System.Data;
using Fensavo;
using Npgsql;

namespace BDConfigTepl
{
    /// <summary>
    /// Доступ к базе (схема "Tepl") по строке подключения: соединения, приборы и параметры объекта учета
    /// для выгрузки распределителей. Соединение объекта - конфигурация "Conf_id" приборов, которые
    /// опрашивают параметры самого объекта или его дочерних объектов.
    /// </summary>
    public class BDConnectPostGre1 : ConnectBDConfig
    {
        /// <summary>
        /// Кэширование таблиц; запросы этого класса всегда идут в базу
        /// </summary>
        public bool IsCachTable { get; set; }

        public StorageResponce Connect(string connectionString)
        {
            try
            {
                Connection.ConnectionString = connectionString;
                Connection.Open();
                return StorageResponce.ALLRIGHT;
            }
            catch (Exception)
            {
                return StorageResponce.DATA_ACCESS_FAIL;
            }
        }

        private T Fill<T>(T table, string sql, params object[] values) where T : DataTable
        {
            var cmd = new NpgsqlCommand(sql, Connection);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i]);
            new NpgsqlDataAdapter(cmd).Fill(table);
            return table;
        }

        /// <summary>
        /// Точки опроса: dev_id, prp_id
        /// </summary>
        public DataTable GetPointReadAll()
        {
            return Fill(new DataTable(), "SELECT dev_id, prp_id FROM \"Tepl\".\"PointRead\" ORDER BY prp_id");
        }

        /// <summary>
        /// Соединения объекта учета: id
        /// </summary>
        public DataTable GetConnect(int plc_id)
        {
            return Fill(new DataTable(), "SELECT DISTINCT d.\"Conf_id\" AS id FROM \"Tepl\".\"Device_cnt\" d " +
                "JOIN \"Tepl\".\"PointRead\" p ON p.dev_id = d.dev_id " +
                "JOIN \"Tepl\".\"ParamResPlc_cnt\" prp ON prp.prp_id = p.prp_id " +
                "JOIN \"Tepl\".\"Places_cnt\" pl ON pl.plc_id = prp.plc_id " +
                "WHERE d.\"Conf_id\" IS NOT NULL AND (pl.plc_id = @p0 OR pl.place_id = @p0) ORDER BY 1", plc_id);
        }

        public DSPlacePostGr.PlaceInfoDataTable GetAssessmentPlace(int plc_id)
        {
            return GetPlaceInfo(plc_id).PlaceInfo;
        }

        public DSPlacePostGr.PlaceInfoDataTable GetAssessmentChildPlace(int plc_id)
        {
            return GetChildPlc(plc_id).PlaceInfo;
        }

        public DSResPlc.ResPlcDataTable GetAssessmentParameters(int plc_id)
        {
            return GetPlcResPar(plc_id).ResPlc;
        }

        /// <summary>
        /// Параметры ресурсов, которые опрашиваются через соединение
        /// </summary>
        public DSResPlc.ResPlcDataTable GetConfigConnect(int conf_id)
        {
            return Fill(new DSResPlc().ResPlc, "SELECT r.prp_id, r.res_id, r.\"NameResourse\", r.\"NameParametr\" FROM \"Tepl\".\"ResPlc\" r " +
                "JOIN \"Tepl\".\"PointRead\" p ON p.prp_id = r.prp_id " +
                "JOIN \"Tepl\".\"Device_cnt\" d ON d.dev_id = p.dev_id WHERE d.\"Conf_id\" = @p0 ORDER BY r.prp_id", conf_id);
        }

        /// <summary>
        /// Приборы ресурса на объекте учета и его дочерних объектах
        /// </summary>
        public DSDevice.DeviceDataTable GetDevice(int plc_id, int res_id)
        {
            return Fill(new DSDevice().Device, "SELECT DISTINCT d.dev_id, d.dev_typ_id, d.\"Numbe\" FROM \"Tepl\".\"Device_cnt\" d " +
                "JOIN \"Tepl\".\"PointRead\" p ON p.dev_id = d.dev_id " +
                "JOIN \"Tepl\".\"ResPlc\" r ON r.prp_id = p.prp_id " +
                "JOIN \"Tepl\".\"Places_cnt\" pl ON pl.plc_id = r.plc_id " +
                "WHERE r.res_id = @p1 AND (pl.plc_id = @p0 OR pl.place_id = @p0) ORDER BY d.dev_id", plc_id, res_id);
        }
    }
}
