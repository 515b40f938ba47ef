/*
 * Reads universal license records by activation key or by invoice. Each query builds a SELECT over
 * the UniversalLicenseInfoDto columns with one equality condition and runs it through the
 * inherited repository with one named parameter. It then turns every returned DTO into an entity
 * with the deserialize delegate given at construction. The ActivationKey overload only forwards
 * the key's Id to the Guid overload.
 */
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess
{
    public sealed class UniversalLicenseInfoDatabaseAccess
    :
        DatabaseAccess<UniversalLicenseInfo, UniversalLicenseInfoDto>
    {
        /// <summary>
        /// The deserialize delegate passed here is what turns query rows into entities below.
        /// </summary>
        public UniversalLicenseInfoDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {
        }

        public List<UniversalLicenseInfo> GetUniversalLicenseInfoForKey(ActivationKey activationKey)
        {
            List<UniversalLicenseInfo> personalLicenseInfos = GetUniversalLicenseInfoForKey(activationKey.Id);

            return personalLicenseInfos;
        }

        public List<UniversalLicenseInfo> GetUniversalLicenseInfoForKey(Guid activationKeyId) 
        {
            ISqlQuery selectAdditionalInfoQuery = new SqlQueryBuilder()
                .Select<UniversalLicenseInfoDto>()
                .Where(("activationKeyId", ConditionMode.Equal));

            // The parameter name is the Where column with an @ prefix.
            List<UniversalLicenseInfoDto> personaLicenseInfoDtos = repository.ExecuteReader(selectAdditionalInfoQuery.ToString(), ("@activationKeyId", (object)activationKeyId));

            // Deserializing each DTO also loads its ActivationKey and Invoice, so n rows cost 2n
            // further lookups.
            List<UniversalLicenseInfo> personalLicenseInfos = personaLicenseInfoDtos.Select(dto => deserialize(dto)).ToList();

            return personalLicenseInfos;
        }

        /// <summary>
        /// Same query shape as the key lookup, filtered on invoiceId; invoice.Id is read before
        /// querying, so a null invoice throws.
        /// </summary>
        public List<UniversalLicenseInfo> GetUniversalLicenseInfoForInvoice(Customers.Invoice invoice)
        {
            ISqlQuery selectAdditionalInfoQuery = new SqlQueryBuilder()
                .Select<UniversalLicenseInfoDto>()
                .Where(("invoiceId", ConditionMode.Equal));

            List<UniversalLicenseInfoDto> personaLicenseInfoDtos =
                repository.ExecuteReader(selectAdditionalInfoQuery.ToString(), ("@invoiceId", (object)invoice.Id));

            List<UniversalLicenseInfo> personalLicenseInfos = personaLicenseInfoDtos.Select(dto => deserialize(dto))
                .ToList();

            return personalLicenseInfos;
        }
    }
}
