/*
 * Device type dictionary entity and its mapping to DeviceDto. InitDatabaseAccess wires Serialize
 * and Deserialize into a shared static DeviceTypeDatabaseAccess. The two mapping methods copy the
 * same four fields in both directions, and no other entity is loaded.
 */
using Pulsar.Complex.Licensing.Database.Dto.Dictionary;
using Pulsar.Complex.Licensing.Database.Model.Dictionary.DatabaseAccess;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Dictionary
{
    public sealed class DeviceType : Pulsar.Database.Entity
    {
        #region Constructors

        public DeviceType()
        {
        }

        #endregion

        #region Members

        #region Index

        /// <summary>
        /// Kept as a plain int and copied unchanged to and from the DTO's Index.
        /// </summary>
        public int Index { get; set; }

        #endregion

        #region Name

        public string Name { get; set; }

        #endregion

        #region Description

        public string Description { get; set; }

        #endregion

        #region Database

        /// <summary>
        /// Null until InitDatabaseAccess runs. Any use before that throws a NullReferenceException.
        /// </summary>
        public static DeviceTypeDatabaseAccess Database;

        /// <summary>
        /// Unlike Customer.ToString, this returns Name unchanged, so it can return null when Name
        /// is unset.
        /// </summary>
        public override string ToString()
        {
            string name = Name;

            return name;
        }

        /// <summary>
        /// Direct field copy with no lookups, so this is cheap compared with the Customer and
        /// Invoice mappings.
        /// </summary>
        private static DeviceType Deserialize(DeviceDto obj)
        {
            DeviceType deviceType = new DeviceType()
            {
                Id = obj.Id,
                Index = obj.Index,
                Name = obj.Name,
                Description = obj.Description
            };

            return deviceType;
        }

        /// <summary>
        /// Mirror of Deserialize. Fields must be kept in step in both methods to round-trip.
        /// </summary>
        private static DeviceDto Serialize(DeviceType obj)
        {
            DeviceDto deviceType = new DeviceDto()
            {
                Id = obj.Id,
                Index = obj.Index,
                Name = obj.Name,
                Description = obj.Description
            };

            return deviceType;
        }

        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new DeviceTypeDatabaseAccess(connectionPool, Deserialize, Serialize);
        }

        #endregion

        #endregion
    }
}
