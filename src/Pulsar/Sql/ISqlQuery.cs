using Pulsar.Sql.Types;

namespace Pulsar.Sql
{
    /// <summary>
    /// A query under construction; ToString gives the SQL text.
    /// </summary>
    public interface ISqlQuery
    {
        /// <summary>
        /// Adds a condition "field" = @field; several conditions are joined with AND.
        /// </summary>
        ISqlQuery Where((string field, ConditionMode mode) condition);
    }
}
