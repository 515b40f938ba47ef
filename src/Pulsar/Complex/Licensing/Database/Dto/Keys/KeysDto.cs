/*
 * Abstract base that places every derived DTO under the Keys scheme.
 */
using Pulsar.Database;
using Pulsar.Sql;

namespace Pulsar.Complex.Licensing.Database.Dto.Keys
{
    [DbScheme("Keys")]
    public abstract class KeysDto : Pulsar.Database.Dto
    {
        #region Constructors

        protected KeysDto()
        {
        }

        #endregion
    }
}
