/*
 * Holds the connection pool that typed repositories borrow their connections from.
 */
using Pulsar.Database.Connections;

namespace Pulsar.Database.Repositories {
    public abstract class Repository {
        protected Repository(ConnectionPool connectionPool) => ConnectionPool = connectionPool;

        protected ConnectionPool ConnectionPool { get; }
    }
}
