/*
 * Login entity plus its mapping to LoginDto. InitDatabaseAccess wires the private Serialize and
 * Deserialize methods into a shared static LoginDatabaseAccess. Other models read logins through
 * that static access, so it must be initialised before them.
 */
using Pulsar.Complex.Licensing.Database.Dto.Authentication;
using Pulsar.Complex.Licensing.Database.Model.Authentication.DatabaseAccess;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Authentication
{
    public sealed class Login : Pulsar.Database.Entity
    {
        #region Constructors

        public Login()
        {
        }

        #endregion

        #region Members

        #region Username

        public string Username { get; set; }

        #endregion

        #region Salt

        public string Salt { get; set; }

        #endregion

        #region Verifier

        public string Verifier { get; set; }

        #endregion

        #region Banned

        public bool Banned { get; set; }

        #endregion

        #region Database

        /// <summary>
        /// Static and public, this field stays null until InitDatabaseAccess runs.
        /// Customer.Deserialize calls Login.Database.Get, so reading customers before this is set
        /// throws a NullReferenceException.
        /// </summary>
        public static LoginDatabaseAccess Database;

        /// <summary>
        /// Copies each column one to one. Banned is the only non-text field besides Id.
        /// </summary>
        private static Login Deserialize(LoginDto obj)
        {
            Login login = new Login()
            {
                Id = obj.Id,
                Username = obj.Username,
                Salt = obj.Salt,
                Verifier = obj.Verifier,
                Banned = obj.Banned
            };

            return login;
        }

        /// <summary>
        /// Mirror of Deserialize. A field added to one method must be added to the other, or it
        /// will not round-trip.
        /// </summary>
        private static LoginDto Serialize(Login obj)
        {
            LoginDto login = new LoginDto()
            {
                Id = obj.Id,
                Username = obj.Username,
                Salt = obj.Salt,
                Verifier = obj.Verifier,
                Banned = obj.Banned
            };

            return login;
        }

        /// <summary>
        /// Calling this again replaces the shared instance for every caller.
        /// </summary>
        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new LoginDatabaseAccess(connectionPool, Deserialize, Serialize);
        }

        #endregion

        #endregion
    }
}
