/*
 * Lends PostgreSQL connections from a shared list, creating new ones on demand up to a fixed
 * maximum and reusing ones that were handed back. CaptureConnection marks an item as taken and
 * opens it, and ReleaseConnection closes it and clears the mark, so each capture must be paired
 * with a release. Access to the list and to the flags is serialized by locking the list itself.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pulsar.Database.Connections
{
    public sealed class ConnectionPool
    {
        private readonly string connectionString;
        private readonly int maxConnectionsCount;
        private readonly List<ConnectionItem> connections;
        /// <summary>
        /// The default cap is 5. A cap of 0 makes every capture throw, and a negative cap makes the
        /// list constructor throw.
        /// </summary>
        public ConnectionPool(string connectionString, int maxConnectionsCount = 5)
        {
            this.connectionString = connectionString;
            this.maxConnectionsCount = maxConnectionsCount;

            connections = new List<ConnectionItem>(maxConnectionsCount);
        }

        public NpgsqlConnection CaptureConnection()
        {
            lock (connections)
            {
                var connection = connections.FirstOrDefault(c => !c.Captured);

                if (connection is null)
                {
                    // Reached only when every existing item is taken; with the default cap, a
                    // sixth simultaneous capture lands here.
                    if (connections.Count == maxConnectionsCount)
                        throw new ArgumentOutOfRangeException(nameof(connections.Count), "Превышено допустимое число подключений к БД");

                    connection = new ConnectionItem(connectionString);

                    connections.Add(connection);
                }

                connection.Captured = true;

                var found = connection.Connection;

                // The open runs inside the lock, so a slow open holds up other callers. A failed
                // open frees the item again but leaves it in the list for reuse.
                if (found.State == System.Data.ConnectionState.Closed)
                {
                    try
                    {
                        found.Open();
                    }
                    catch
                    {
                        connection.Captured = false;
                        throw;
                    }
                }

                return found;
            }
        }

        public void ReleaseConnection(NpgsqlConnection connection)
        {
            connection.Close();

            lock (connections)
            {
                // Matched by reference, so only a connection object this pool handed out is
                // accepted.
                var item = connections.FirstOrDefault(i => i.Connection == connection);

                if (item is null) throw new ArgumentOutOfRangeException(nameof(connection), "Подключение к БД не относится к пулу подключений.");

                item.Captured = false;
            }
        }

        public void ReleaseConnections()
        {
            lock (connections)
            {
                foreach (var connection in connections)
                {
                    connection.Connection.Close();

                    connection.Captured = false;
                }
            }
        }
    }
}
