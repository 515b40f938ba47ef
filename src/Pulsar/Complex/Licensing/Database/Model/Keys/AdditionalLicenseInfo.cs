/*
 * Links an activation key to a device type, a device count and an invoice, and converts that link
 * to and from AdditionalLicenseInfoDto. Deserialize turns the three stored ids back into objects
 * through ActivationKey.Database, DeviceType.Database and Invoice.Database, so all three must be
 * initialized before any row is loaded. Serialize needs all three references set.
 * InitDatabaseAccess wires the two private conversions into the shared static Database object.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Dictionary;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Dictionary;
using Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess;
using Pulsar.Database;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Keys
{
    public sealed class AdditionalLicenseInfo : Entity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ActivationKey activationKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DeviceType deviceType;

        /// <summary>
        /// DevicesCount is copied as is, with no range enforced, so zero or negative values pass
        /// through.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int devicesCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Invoice invoice;

        public static AdditionalLicenseInfoDatabaseAccess Database;

        /// <summary>Initializes a new instance of the <see cref="T:Pulsar.Complex.Licensing.Database.Model.Keys.AdditionalLicenseInfo" /> class.</summary>
        public AdditionalLicenseInfo()
        {
        }

        /// <summary>Gets or sets the activation key.</summary>
        public ActivationKey ActivationKey
        {
            get
            {
                return activationKey;
            }
            set
            {
                activationKey = value;
            }
        }

        /// <summary>Gets or sets the type of the device.</summary>
        public DeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
            }
        }

        /// <summary>Gets or sets the devices count.</summary>
        public int DevicesCount
        {
            get
            {
                return devicesCount;
            }
            set
            {
                devicesCount = value;
            }
        }

        /// <summary>Gets or sets the invoice.</summary>
        public Invoice Invoice
        {
            get
            {
                return invoice;
            }
            set
            {
                invoice = value;
            }
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Доп инфа по лицензии.</returns>
        private static AdditionalLicenseInfo Deserialize(AdditionalLicenseInfoDto dto)
        {
            AdditionalLicenseInfo entity = new AdditionalLicenseInfo();
            entity.Id = dto.Id;
            entity.ActivationKey = ActivationKey.Database.Get(dto.ActivationKeyId);
            // The explicit cast binds the call to Get as declared on DatabaseAccess<DeviceType,
            // DeviceDto>. If DeviceType.Database holds an object of an unrelated type, the cast
            // throws InvalidCastException.
            entity.DeviceType = ((DatabaseAccess<DeviceType, DeviceDto>)DeviceType.Database).Get(dto.DeviceTypeId);
            entity.DevicesCount = dto.DevicesCount;
            // Each row costs three lookups, in this order: key, device type, then invoice. An
            // exception in an earlier lookup stops the later ones, and no entity is returned.
            entity.Invoice = Invoice.Database.Get(dto.InvoiceId);
            return entity;
        }

        /// <summary>Сериализует.</summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Dto для объекта доп инфы по лицензии.</returns>
        private static AdditionalLicenseInfoDto Serialize(AdditionalLicenseInfo entity)
        {
            AdditionalLicenseInfoDto dto = new AdditionalLicenseInfoDto();
            dto.Id = entity.Id;
            dto.ActivationKeyId = entity.ActivationKey.Id;
            // Serialize dereferences ActivationKey, DeviceType and Invoice, so leaving any of them
            // null throws NullReferenceException before the dto is returned.
            dto.DeviceTypeId = entity.DeviceType.Id;
            dto.DevicesCount = entity.DevicesCount;
            dto.InvoiceId = entity.Invoice.Id;
            return dto;
        }

        /// <summary>Представляет объекты доп инфы по лицензии в базе данных.</summary>
        /// <param name="connectionPool">The connection pool.</param>
        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new AdditionalLicenseInfoDatabaseAccess(connectionPool, Deserialize, Serialize);
        }
    }
}
