/*
 * Database row shape for universal license info under the Keys scheme. It matches
 * AdditionalLicenseInfoDto except that it has no DeviceTypeId field.
 */
using Pulsar.Sql;
using System;

namespace Pulsar.Complex.Licensing.Database.Dto.Keys
{
    [DbTable("UniversalLicenseInfo")]
    public sealed class UniversalLicenseInfoDto : KeysDto
    {
        #region Constructors

        public UniversalLicenseInfoDto()
        {
        }

        #endregion

        #region Members

        #region DevicesCount

        /// <summary>
        /// The field name follows the property name through nameof, so renaming this property
        /// renames the mapped field.
        /// </summary>
        [DbField(nameof(DevicesCount))]
        public int DevicesCount { get; set; }

        #endregion

        #region ActivationKeyId

        [DbField(nameof(ActivationKeyId))]
        public Guid ActivationKeyId { get; set; }

        #endregion

        #region InvoiceId

        [DbField(nameof(InvoiceId))]
        public Guid InvoiceId { get; set; }

        #endregion

        #endregion
    }
}
