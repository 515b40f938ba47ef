/*
 * Typed data access for DeviceType entities stored as DeviceDto rows. All behaviour comes from the
 * DatabaseAccess base, using delegates supplied by DeviceType.
 */
using Pulsar.Complex.Licensing.Database.Dto.Dictionary;
using Pulsar.Database;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Dictionary.DatabaseAccess
{
    public sealed class DeviceTypeDatabaseAccess : DatabaseAccess<DeviceType, DeviceDto>
    {
        #region Constructors

        public DeviceTypeDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {

        }

        #endregion
    }
}
