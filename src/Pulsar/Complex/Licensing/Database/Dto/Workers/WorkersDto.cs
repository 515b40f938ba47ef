/*
 * Abstract base that places every derived DTO under the Workers scheme.
 */
using Pulsar.Database;
using Pulsar.Sql;

namespace Pulsar.Complex.Licensing.Database.Dto.Workers
{
    [DbScheme("Workers")]
    public abstract class WorkersDto : Pulsar.Database.Dto
    {
        #region Constructors

        protected WorkersDto()
        {
        }

        #endregion
    }
}
