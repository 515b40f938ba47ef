/*
 * Represents an activation key with its license type, owning customer, feature mask, ban and
 * backup flags and rollback counters, and converts it to and from ActivationKeyDto.
 * InitDatabaseAccess creates the static Database object with the private Deserialize and Serialize
 * methods. ActivationInformation and AdditionalLicenseInfo resolve their keys through that object.
 * Loading a key also loads its Customer through Customer.Database, so customer access must be
 * initialized before key access is used.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess;
using Pulsar.Database;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Keys
{
    public sealed class ActivationKey : Entity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LicenseType licenseType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Customer customer;

        /// <summary>
        /// The mask is copied whole in both conversions; no individual bit is read or checked here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int featuresMask;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool backupActivationFired;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool banned;

        /// <summary>
        /// RollbacksCount and LastRollbackDate are independent fields. Nothing here increments the
        /// count or sets the date, and a null date stays null through both conversions.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int rollbacksCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? lastRollbackDate;

        /// <summary>
        /// Null until InitDatabaseAccess assigns it; any Get through it before then throws
        /// NullReferenceException.
        /// </summary>
        public static ActivationKeyDatabaseAccess Database;

        /// <summary>Initializes a new instance of the <see cref="T:Pulsar.Complex.Licensing.Database.Model.Keys.ActivationKey" /> class.</summary>
        public ActivationKey()
        {
        }

        /// <summary>Gets or sets the type of the license.</summary>
        public LicenseType LicenseType
        {
            get
            {
                return licenseType;
            }
            set
            {
                licenseType = value;
            }
        }

        /// <summary>Gets or sets the customer.</summary>
        public Customer Customer
        {
            get
            {
                return customer;
            }
            set
            {
                customer = value;
            }
        }

        /// <summary>Маска включенных модулей.</summary>
        public int FeaturesMask
        {
            get
            {
                return featuresMask;
            }
            set
            {
                featuresMask = value;
            }
        }

        /// <summary>Признак того, что был генерирован ключ для бэкапа активации.</summary>
        public bool BackupActivationFired
        {
            get
            {
                return backupActivationFired;
            }
            set
            {
                backupActivationFired = value;
            }
        }

        /// <summary>Ключ заблокирован.</summary>
        public bool Banned
        {
            get
            {
                return banned;
            }
            set
            {
                banned = value;
            }
        }

        /// <summary>Количество бэкапов активации.</summary>
        public int RollbacksCount
        {
            get
            {
                return rollbacksCount;
            }
            set
            {
                rollbacksCount = value;
            }
        }

        /// <summary>Gets or sets the last rollback date.</summary>
        public DateTime? LastRollbackDate
        {
            get
            {
                return lastRollbackDate;
            }
            set
            {
                lastRollbackDate = value;
            }
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Ключ активации.</returns>
        private static ActivationKey Deserialize(ActivationKeyDto dto)
        {
            ActivationKey entity = new ActivationKey();
            entity.Id = dto.Id;
            // Casting an int to an enum does no range check. A stored value that matches no
            // LicenseType member still loads, holding that raw number.
            entity.LicenseType = (LicenseType)dto.LicenseType;
            // Every loaded key triggers a Customer lookup, so Customer.Database must be
            // initialized before this runs.
            entity.Customer = Customer.Database.Get(dto.CustomerId);
            entity.FeaturesMask = dto.FeaturesMask;
            entity.BackupActivationFired = dto.BackupActivationFired;
            entity.Banned = dto.Banned;
            entity.RollbacksCount = dto.RollbacksCount;
            entity.LastRollbackDate = dto.LastRollbackDate;
            return entity;
        }

        /// <summary>Сериализует.</summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Dto для объекта ключа активации.</returns>
        private static ActivationKeyDto Serialize(ActivationKey entity)
        {
            ActivationKeyDto dto = new ActivationKeyDto();
            dto.Id = entity.Id;
            // The enum is stored back as its underlying int, so the round trip with the cast in
            // Deserialize keeps the number: a stored 2 loads as (LicenseType)2 and saves as 2.
            dto.LicenseType = (int)entity.LicenseType;
            // A key without a Customer throws NullReferenceException here. Only the customer's Id
            // is stored.
            dto.CustomerId = entity.Customer.Id;
            dto.FeaturesMask = entity.FeaturesMask;
            dto.BackupActivationFired = entity.BackupActivationFired;
            dto.Banned = entity.Banned;
            dto.RollbacksCount = entity.RollbacksCount;
            dto.LastRollbackDate = entity.LastRollbackDate;
            return dto;
        }

        /// <summary>Представляет объекты ключа активации в базе данных.</summary>
        /// <param name="connectionPool">The connection pool.</param>
        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new ActivationKeyDatabaseAccess(connectionPool, Deserialize, Serialize);
        }
    }
}
