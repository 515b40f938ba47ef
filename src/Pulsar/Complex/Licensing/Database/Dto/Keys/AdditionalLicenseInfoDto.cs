/*
 * Declares the database row shape for additional license info, placed under the Keys scheme
 * through KeysDto. Each property carries a DbField attribute.
 */
using Pulsar.Sql;
using System;

namespace Pulsar.Complex.Licensing.Database.Dto.Keys
{
    /// <summary>
    /// The table name comes from this attribute. The scheme is inherited from the KeysDto base
    /// class.
    /// </summary>
    [DbTable("AdditionalLicenseInfo")]
    public sealed class AdditionalLicenseInfoDto : KeysDto
    {
        #region Constructors

        public AdditionalLicenseInfoDto()
        {
        }

        #endregion

        #region Members

        #region ActivationKeyId

        /// <summary>
        /// nameof passes the property's own name as the field name, so renaming a property also
        /// changes the name given to DbField.
        /// </summary>
        [DbField(nameof(ActivationKeyId))]
        public Guid ActivationKeyId { get; set; }

        #endregion

        #region DeviceTypeId

        [DbField(nameof(DeviceTypeId))]
        public Guid DeviceTypeId { get; set; }

        #endregion

        #region DevicesCount

        [DbField(nameof(DevicesCount))]
        public int DevicesCount { get; set; }

        #endregion

        #region InvoiceId

        [DbField(nameof(InvoiceId))]
        public Guid InvoiceId { get; set; }

        #endregion

        #endregion
    }
}
