/*
 * Builds the dictionary branch of the configuration tree. The constructor creates the device-type
 * node and attaches it as a child. That node loads the device-type table once from the database
 * and then answers name lookups from memory.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BDConfigTepl.Dictionary
{
    /// <summary>
    /// Справочники базы
    /// </summary>
    [Serializable]
    public class DictionariesNode : NodeConfig
    {
        public DictionariesNode(ConnectBDConfig connect)
        {
            TypesDevice = new TypesDeviceNode(connect);
            AddChild(TypesDevice);
        }

        public TypesDeviceNode TypesDevice { get; }
    }

    /// <summary>
    /// Типы приборов ("Tepl"."TypeDevices")
    /// </summary>
    [Serializable]
    public class TypesDeviceNode : NodeConfig
    {
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public TypesDeviceNode(ConnectBDConfig connect)
        {
            // Rows are read only here. A repeated dev_typ_id overwrites the earlier entry, so the
            // last row wins. A Name that is not a string, such as DBNull, is stored as null.
            foreach (DataRow row in connect.GetTypeDevices().Rows)
                names[(int)row["dev_typ_id"]] = row["Name"] as string;
        }

        /// <summary>
        /// Имя типа прибора; неизвестный тип - его номер
        /// </summary>
        public string GetDevName(int devTypeId)
        {
            // An id absent from the table returns its digits, so 7 gives "7". A present id whose
            // name was stored as null returns null.
            return names.TryGetValue(devTypeId, out var name) ? name : devTypeId.ToString();
        }
    }
}
