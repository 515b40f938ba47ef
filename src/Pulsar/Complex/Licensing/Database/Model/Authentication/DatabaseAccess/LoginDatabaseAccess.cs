/*
 * Typed data access for Login entities backed by LoginDto rows. All behaviour comes from the
 * DatabaseAccess base, using the delegates Login supplies.
 */
using Pulsar.Complex.Licensing.Database.Dto.Authentication;
using Pulsar.Database;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Authentication.DatabaseAccess
{
    public sealed class LoginDatabaseAccess : DatabaseAccess<Login, LoginDto>
    {
        #region Constructors

        public LoginDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {
        }

        #endregion
    }
}
