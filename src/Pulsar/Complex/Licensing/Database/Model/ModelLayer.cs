/*
 * Sets up each model's static database access from one connection pool. The _databases array lists
 * nine entities' InitDatabaseAccess methods, and InitializeDatabaseAccess calls them in array
 * order, so all their Database fields share the same pool. It must run before any entity's
 * Database is used, because deserializing one entity reads other entities' Database fields.
 */
using Pulsar.Database.Connections;
using System.Collections.Generic;
using Pulsar.Complex.Licensing.Database.Model.Authentication;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Dictionary;
using Pulsar.Complex.Licensing.Database.Model.Keys;
using Pulsar.Complex.Licensing.Database.Model.Workers;

namespace Pulsar.Complex.Licensing.Database.Model
{
    public sealed class ModelLayer
    {
        /// <summary>
        /// Matches the static InitDatabaseAccess(ConnectionPool) signature each listed entity
        /// exposes.
        /// </summary>
        private delegate void DatabaseAccessInitializer(ConnectionPool connectionPool);

        private static readonly IEnumerable<DatabaseAccessInitializer> _databases = new DatabaseAccessInitializer[]
        {
            Login.InitDatabaseAccess,
            Customer.InitDatabaseAccess,
            Invoice.InitDatabaseAccess,
            DeviceType.InitDatabaseAccess,
            ActivationInformation.InitDatabaseAccess,
            ActivationKey.InitDatabaseAccess,
            AdditionalLicenseInfo.InitDatabaseAccess,
            UniversalLicenseInfo.InitDatabaseAccess,
            Worker.InitDatabaseAccess
        };
        
        public static void InitializeDatabaseAccess(ConnectionPool connectionPool)
        {
            foreach (DatabaseAccessInitializer database in _databases)
            {
                database.Invoke(connectionPool);
            }
        }
    }
}
