/*
 * Holds one universal license entry: a device count tied to an activation key and an invoice. The
 * private Deserialize and Serialize convert between the entity and its DTO, which stores the key
 * and invoice only as ids. InitDatabaseAccess hands both to a new
 * UniversalLicenseInfoDatabaseAccess kept in the static Database field, which stays null until it
 * runs, as ModelLayer.InitializeDatabaseAccess does.
 */
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess;

namespace Pulsar.Complex.Licensing.Database.Model.Keys
{
    public sealed class UniversalLicenseInfo : Entity
    {
        public int DevicesCount { get; set; }

        public ActivationKey ActivationKey { get; set; }

        public Customers.Invoice Invoice { get; set; }

        public static UniversalLicenseInfoDatabaseAccess Database;

        public UniversalLicenseInfo()
        {
        }

        private static UniversalLicenseInfo Deserialize(UniversalLicenseInfoDto dto)
        {
            UniversalLicenseInfo universalLicenseInfo = new UniversalLicenseInfo()
            {
                Id = dto.Id,
                DevicesCount = dto.DevicesCount,
                ActivationKey = ActivationKey.Database.Get(dto.ActivationKeyId),
                Invoice = Customers.Invoice.Database.Get(dto.InvoiceId)
            };

            return universalLicenseInfo;
        }

        private static UniversalLicenseInfoDto Serialize(UniversalLicenseInfo entity)
        {
            UniversalLicenseInfoDto universalLicenseInfoDto = new UniversalLicenseInfoDto()
            {
                Id = entity.Id,
                DevicesCount = entity.DevicesCount,
                ActivationKeyId = entity.ActivationKey.Id,
                InvoiceId = entity.Invoice.Id
            };

            return universalLicenseInfoDto;
        }

        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new UniversalLicenseInfoDatabaseAccess(connectionPool, Deserialize, Serialize);
        }
    }
}
