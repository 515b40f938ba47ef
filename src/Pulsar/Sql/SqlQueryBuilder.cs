using Pulsar.Sql.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pulsar.Sql
{
    /// <summary>
    /// Builds SQL for a DTO type from its DbScheme, DbTable and DbField attributes. Identifiers are
    /// double-quoted; the parameter of a column is @ and the column name in lower case with '-'
    /// changed to '_', the form in which Repository passes the values.
    /// </summary>
    public class SqlQueryBuilder
    {
        public ISqlQuery Select<T>() => new SqlQuery(typeof(T), $"SELECT * FROM {Table(typeof(T))}");

        public ISqlQuery Insert<T>()
        {
            var columns = Columns(typeof(T));

            return new SqlQuery(typeof(T), $"INSERT INTO {Table(typeof(T))} ({string.Join(", ", columns.Select(Quote))}) VALUES ({string.Join(", ", columns.Select(Parameter))})");
        }

        public ISqlQuery Update<T>(string[] columns) =>
            new SqlQuery(typeof(T), $"UPDATE {Table(typeof(T))} SET {string.Join(", ", columns.Select(c => $"{Quote(c)} = {Parameter(c)}"))}");

        public ISqlQuery Delete<T>() => new SqlQuery(typeof(T), $"DELETE FROM {Table(typeof(T))}");

        private static string Table(Type type) =>
            $"{Quote(type.GetCustomAttribute<DbSchemeAttribute>(true).Name)}.{Quote(type.GetCustomAttribute<DbTableAttribute>(true).Name)}";

        private static List<string> Columns(Type type) =>
            type.GetProperties().Select(p => p.GetCustomAttribute<DbFieldAttribute>()?.Name).Where(n => n != null).ToList();

        private static string Quote(string name) => $"\"{name}\"";

        private static string Parameter(string column) => "@" + column.ToLower().Replace('-', '_');

        private sealed class SqlQuery : ISqlQuery
        {
            private readonly Type type;
            private readonly string text;
            private readonly List<string> conditions = new List<string>();

            public SqlQuery(Type type, string text)
            {
                this.type = type;
                this.text = text;
            }

            /// <summary>
            /// The field may be given in another case ("loginId"); it is matched to the DbField
            /// column of the type, and used as given when no column matches.
            /// </summary>
            public ISqlQuery Where((string field, ConditionMode mode) condition)
            {
                var column = Columns(type).FirstOrDefault(c => string.Equals(c, condition.field, StringComparison.OrdinalIgnoreCase)) ?? condition.field;

                conditions.Add($"{Quote(column)} = {Parameter(column)}");

                return this;
            }

            public override string ToString() => conditions.Count == 0 ? text : $"{text} WHERE {string.Join(" AND ", conditions)}";
        }
    }
}
