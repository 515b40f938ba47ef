/*
 * Lists the comparison kinds used by ISqlQuery.Where; Equal is the only member.
 */
namespace Pulsar.Sql.Types
{
    public enum ConditionMode
    {
        Equal
    }
}
