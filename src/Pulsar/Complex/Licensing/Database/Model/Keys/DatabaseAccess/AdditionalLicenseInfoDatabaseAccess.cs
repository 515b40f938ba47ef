using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Dictionary;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;

namespace Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess
{
    /// <summary>
    /// Reads additional licences by key, invoice or device type.
    /// </summary>
    public sealed class AdditionalLicenseInfoDatabaseAccess : DatabaseAccess<AdditionalLicenseInfo, AdditionalLicenseInfoDto>
    {
        /// <summary>Initializes a new instance of the <see cref="AdditionalLicenseInfoDatabaseAccess"></see> class.</summary>
        public AdditionalLicenseInfoDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize)
            : base(connectionPool, deserialize, serialize)
        {
        }

        /// <summary>Gets the additional license information for key.</summary>
        /// <param name="activationKey">The activation key.</param>
        /// <returns>Additional license info for key.</returns>
        public List<AdditionalLicenseInfo> GetAdditionalLicenseInfoForKey(ActivationKey activationKey)
        {
            // Passing a null key throws when its Id is read.
            List<AdditionalLicenseInfo> result = GetAdditionalLicenseInfoForKey(activationKey.Id);
            return result;
        }

        /// <summary>Gets the additional license information for key.</summary>
        /// <param name="activationKeyId">The activation key identifier.</param>
        /// <returns>Additional license info for key.</returns>
        public List<AdditionalLicenseInfo> GetAdditionalLicenseInfoForKey(Guid activationKeyId)
        {
            // Uses the same key column and parameter names as the activation information query; an
            // empty list means the key has no extra licences.
            string query = new SqlQueryBuilder().Select<AdditionalLicenseInfoDto>().Where((StringResolver.Resolve(962793458), ConditionMode.Equal)).ToString();
            List<AdditionalLicenseInfoDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793420), (object)activationKeyId));
            List<AdditionalLicenseInfo> result = dtos.Select(DeserializeForKey).ToList();
            return result;
        }

        /// <summary>Gets the additional license information for invoice.</summary>
        /// <param name="invoice">The invoice.</param>
        /// <returns>List of additional License info.</returns>
        public List<AdditionalLicenseInfo> GetAdditionalLicenseInfoForInvoice(Invoice invoice)
        {
            // Filters by invoice alone, so the licences returned may span several keys; passing a
            // null invoice throws when its Id is read.
            string query = new SqlQueryBuilder().Select<AdditionalLicenseInfoDto>().Where((StringResolver.Resolve(962793396), ConditionMode.Equal)).ToString();
            List<AdditionalLicenseInfoDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793348), (object)invoice.Id));
            List<AdditionalLicenseInfo> result = dtos.Select(DeserializeForInvoice).ToList();
            return result;
        }

        /// <summary>Gets the licenses of device.</summary>
        /// <param name="device">The device.</param>
        /// <returns>Additional License infos.</returns>
        public List<AdditionalLicenseInfo> GetLicensesOfDevice(DeviceType device)
        {
            // Returns every licence of this device type across all keys and invoices; passing a
            // null device throws.
            string query = new SqlQueryBuilder().Select<AdditionalLicenseInfoDto>().Where((StringResolver.Resolve(962793364), ConditionMode.Equal)).ToString();
            List<AdditionalLicenseInfoDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793315), (object)device.Id));
            // Each row starts its own key, device and invoice lookups, so with a common device
            // type this may issue many queries.
            List<AdditionalLicenseInfo> result = dtos.Select(DeserializeForDevice).ToList();
            return result;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Доп инфа по лицензии.</returns>
        private AdditionalLicenseInfo DeserializeForKey(AdditionalLicenseInfoDto dto)
        {
            // The three private deserializers do the same work and differ only by name.
            AdditionalLicenseInfo entity = deserialize(dto);
            return entity;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Доп инфа по лицензии.</returns>
        private AdditionalLicenseInfo DeserializeForInvoice(AdditionalLicenseInfoDto dto)
        {
            AdditionalLicenseInfo entity = deserialize(dto);
            return entity;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Доп инфа по лицензии.</returns>
        private AdditionalLicenseInfo DeserializeForDevice(AdditionalLicenseInfoDto dto)
        {
            AdditionalLicenseInfo entity = deserialize(dto);
            return entity;
        }
    }
}
