/*
 * Pairs one Npgsql connection with a flag the pool sets while that connection is lent out.
 */
using Npgsql;

namespace Pulsar.Database.Connections
{
    class ConnectionItem
    {
        public ConnectionItem(string connectionString) => Connection = new NpgsqlConnection(connectionString);

        public NpgsqlConnection Connection { get; }

        public bool Captured { get; set; }
    }
}
