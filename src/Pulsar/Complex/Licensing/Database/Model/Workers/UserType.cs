/*
 * Worker roles stored as their integers 0 to 2, so reordering changes stored meaning.
 */
namespace Pulsar.Complex.Licensing.Database.Model.Workers
{
    public enum UserType
    {
        Administrator,
        TechnicalSupport,
        SalesManager
    }
}
