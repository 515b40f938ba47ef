/*
 * Reads and writes one DTO type against PostgreSQL, mapping properties marked with DbField to
 * columns by reflection. Save inserts or updates depending on whether Id is empty, and Get and
 * Delete filter on Id. All of them build SQL with SqlQueryBuilder and run it through
 * ExecuteNonQuery or ExecuteReader. Those two borrow a pooled connection for a single command,
 * optionally inside a transaction, and give it back to the pool when they finish.
 */
using Npgsql;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace Pulsar.Database.Repositories
{
    public class Repository<T> : Repository where T : Dto
    {
        public Repository(Connections.ConnectionPool connectionPool) : base(connectionPool) {}

        public delegate T ParseFunction(NpgsqlDataReader reader);

        /// <summary>
        /// Creates T with its parameterless constructor and fills each DbField property from the
        /// column with the same name. Every such column has to be present in the result set, and a
        /// database NULL becomes null.
        /// </summary>
        protected virtual T ParseReader(NpgsqlDataReader reader)
        {
            var ofT = typeof(T);
            var item = (T)Activator.CreateInstance(ofT);
            
            foreach (var prop in ofT.GetProperties())
            {
                var attribute = prop.GetCustomAttribute<DbFieldAttribute>();

                if (attribute == null)
                {
                    continue;
                }

                var value = reader.GetValue(reader.GetOrdinal(attribute.Name));

                prop.SetValue(item, value is DBNull ? null : value);
            }

            return item;
        }

        /// <summary>
        /// Parameter keys must match the placeholders in sql once hyphens are turned into
        /// underscores, and null values are sent as database NULL.
        /// </summary>
        protected void ExecuteNonQuery(string sql, bool useTransaction, params (string key, object value)[] parameters)
        {
            var connection = ConnectionPool.CaptureConnection();
            var transaction = useTransaction ? connection.BeginTransaction() : null;

            try
            {
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    foreach (var (key, value) in parameters)
                    {
                        command.Parameters.AddWithValue(key.Replace('-', '_'), value ?? DBNull.Value);
                    }

                    command.ExecuteNonQuery();
                }

                transaction?.Commit();
            }
            catch (Exception)
            {
                // On any failure the transaction is rolled back before the exception is rethrown.
                // The finally block then returns the connection whether or not the command
                // succeeded.
                transaction?.Rollback();

                throw;
            }
            finally
            {
                ConnectionPool.ReleaseConnection(connection);
            }
        }

        protected List<T> ExecuteReader(string sql, bool useTransaction, ParseFunction parseReaderFunction, params (string key, object value)[] parameters)
        {
            var items = new List<T>();

            var connection = ConnectionPool.CaptureConnection();
            var transaction = useTransaction ? connection.BeginTransaction() : null;

            try
            {
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    foreach (var (key, value) in parameters)
                    {
                        command.Parameters.AddWithValue(key.Replace('-', '_'), value ?? DBNull.Value);
                    }

                    var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // A parse function may return null to drop a row from the result.
                        var item = parseReaderFunction(reader);

                        if (item != null)
                        {
                            items.Add(item);
                        }
                    }

                    // Closed before the commit, because the connection cannot run other statements
                    // while a reader is still open on it.
                    reader.Close();
                }

                transaction?.Commit();
            }
            catch
            {
                transaction?.Rollback();

                throw;
            }
            finally
            {
                ConnectionPool.ReleaseConnection(connection);
            }

            return items;
        }

        protected List<T> ExecuteReader(string sql, bool useTransaction, ParseFunction parseReaderFunction) => ExecuteReader(sql, useTransaction, parseReaderFunction, new (string key, object value)[] { });

        public List<T> ExecuteReader(string sql, bool useTransaction = false) => ExecuteReader(sql, useTransaction, ParseReader);

        public List<T> ExecuteReader(string sql, bool useTransaction, params (string key, object value)[] parameters) => ExecuteReader(sql, useTransaction, ParseReader, parameters);

        public List<T> ExecuteReader(string sql, params (string key, object value)[] parameters) => ExecuteReader(sql, false, ParseReader, parameters);

        /// <summary>
        /// Generates the key on the client and substitutes it for the id parameter. For a DTO with
        /// Id and Name, the parameters become (id, new guid) and (name, Name).
        /// </summary>
        protected virtual void CreateItem(T item)
        {
            var guid = Guid.NewGuid();

            List<(string key, object value)> parameters = new List<(string key, object value)>();

            foreach (var prop in item.GetType().GetProperties())
            {
                var attribute = prop.GetCustomAttribute<DbFieldAttribute>();

                if (attribute == null)
                {
                    continue;
                }

                var attributeName = attribute.Name.ToLower();

                var value = attributeName.Equals("id") ? guid : prop.GetValue(item);

                parameters.Add((attributeName, value));
            }

            var query = new SqlQueryBuilder()
                                .Insert<T>();
            
            ExecuteNonQuery(query.ToString(), true, parameters.ToArray());

            // Set only after the insert succeeds, so a failed insert leaves Id empty and the next
            // Save tries to insert again.
            item.Id = guid;
        }

        protected virtual void UpdateItem(T item)
        {
            var updated = new List<string>();

            List<(string key, object value)> parameters = new List<(string key, object value)>();

            foreach (var prop in item.GetType().GetProperties())
            {
                var attribute = prop.GetCustomAttribute<DbFieldAttribute>();

                if (attribute == null)
                {
                    continue;
                }

                var attributeName = attribute.Name.ToLower();
                var value = prop.GetValue(item);

                // Column names keep their declared case for the SET list, while parameter keys are
                // lowercased. Id appears in both lists, which supplies the value for the WHERE
                // filter.
                updated.Add(attribute.Name);
                parameters.Add((attributeName, value));
            }

            var query = new SqlQueryBuilder()
                                .Update<T>(updated.ToArray())
                                .Where(
                                    ("Id", ConditionMode.Equal));

            ExecuteNonQuery(query.ToString(), true, parameters.ToArray());
        }

        protected virtual void DeleteItem(T item)
        {
            var query = new SqlQueryBuilder()
                                .Delete<T>()
                                .Where(
                                    ("Id", ConditionMode.Equal));
            
            ExecuteNonQuery(query.ToString(), true, ("id", item.Id));
        }

        public virtual T Get(Guid id)
        {
            var query = new SqlQueryBuilder()
                                .Select<T>()
                                .Where(
                                    ("Id", ConditionMode.Equal));

            // Yields null when no row has that Id.
            return ExecuteReader(query.ToString(), ("id".ToLower(), id)).FirstOrDefault();
        }

        public virtual List<T> GetAll()
        {
            var query = new SqlQueryBuilder().Select<T>();

            return ExecuteReader(query.ToString());
        }

        public virtual void Save(T item)
        {
            // An empty Id means the row does not exist yet.
            if (item.Id == Guid.Empty) CreateItem(item); else UpdateItem(item);
        }

        public virtual void Delete(T item)
        {
            DeleteItem(item);
        }
    }
}
