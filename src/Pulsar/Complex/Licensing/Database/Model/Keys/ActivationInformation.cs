/*
 * Holds one recorded activation of an activation key: its time and a set of hash strings,
 * converted to and from ActivationInformationDto for storage. InitDatabaseAccess builds the shared
 * static Database object and hands it the private Deserialize and Serialize methods, so loading
 * and saving these records goes through that object. Deserialize resolves the stored key id
 * through ActivationKey.Database, so ActivationKey.InitDatabaseAccess has to run before any record
 * is loaded. Serialize reads the key's Id, so ActivationKey must be set before saving.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess;
using Pulsar.Database;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Keys
{
    /// <summary>
    /// Entity supplies the Id copied in both conversions below. Every other property is a plain
    /// field-backed value with no checks, so null hashes and any DateTime are stored as given.
    /// </summary>
    public sealed class ActivationInformation : Entity
    {
        /// <summary>
        /// The backing fields are hidden from the debugger's variable windows, so only the matching
        /// public properties show when an instance is inspected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ActivationKey activationKey;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime dateTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string totalWorkplaceHash;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string operatingSystemHash;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string centralProcessorHash;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string hardDiskDrivesHash;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string memoryHash;

        /// <summary>
        /// Null until InitDatabaseAccess runs. The field is public and writable, so whatever
        /// assigns it last is the object every caller uses.
        /// </summary>
        public static ActivationInformationDatabaseAccess Database;

        /// <summary>Initializes a new instance of the <see cref="T:Pulsar.Complex.Licensing.Database.Model.Keys.ActivationInformation" /> class.</summary>
        public ActivationInformation()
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

        /// <summary>Gets or sets the date time.</summary>
        public DateTime DateTime
        {
            get
            {
                return dateTime;
            }
            set
            {
                dateTime = value;
            }
        }

        /// <summary>Общее железо.</summary>
        public string TotalWorkplaceHash
        {
            get
            {
                return totalWorkplaceHash;
            }
            set
            {
                totalWorkplaceHash = value;
            }
        }

        /// <summary>Gets or sets the operating system hash.</summary>
        public string OperatingSystemHash
        {
            get
            {
                return operatingSystemHash;
            }
            set
            {
                operatingSystemHash = value;
            }
        }

        /// <summary>Gets or sets the central processor hash.</summary>
        public string CentralProcessorHash
        {
            get
            {
                return centralProcessorHash;
            }
            set
            {
                centralProcessorHash = value;
            }
        }

        /// <summary>Gets or sets the hard disk drives hash.</summary>
        public string HardDiskDrivesHash
        {
            get
            {
                return hardDiskDrivesHash;
            }
            set
            {
                hardDiskDrivesHash = value;
            }
        }

        /// <summary>Gets or sets the memory hash.</summary>
        public string MemoryHash
        {
            get
            {
                return memoryHash;
            }
            set
            {
                memoryHash = value;
            }
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Информация об авторизации по ключу.</returns>
        private static ActivationInformation Deserialize(ActivationInformationDto dto)
        {
            ActivationInformation entity = new ActivationInformation();
            entity.Id = dto.Id;
            // The row stores only the key id. The full ActivationKey is fetched here, one lookup
            // per loaded row, through ActivationKey.Database, which must already be initialized or
            // this line throws NullReferenceException.
            entity.ActivationKey = ActivationKey.Database.Get(dto.ActivationKeyId);
            // The DateTime is copied unchanged in both directions, with no time zone conversion.
            entity.DateTime = dto.DateTime;
            entity.TotalWorkplaceHash = dto.TotalWorkplaceHash;
            entity.OperatingSystemHash = dto.OperatingSystemHash;
            entity.CentralProcessorHash = dto.CentralProcessorHash;
            entity.HardDiskDrivesHash = dto.HardDiskDrivesHash;
            entity.MemoryHash = dto.MemoryHash;
            return entity;
        }

        /// <summary>Сериализует.</summary>
        /// <param name="entity">The entity.</param>
        /// <returns>Dto для объекта информации об авторизации по ключу.</returns>
        private static ActivationInformationDto Serialize(ActivationInformation entity)
        {
            ActivationInformationDto dto = new ActivationInformationDto();
            dto.Id = entity.Id;
            // This is the reverse of the lookup in Deserialize: only the key's Id is written, so a
            // record with no ActivationKey set throws NullReferenceException here.
            dto.ActivationKeyId = entity.ActivationKey.Id;
            dto.DateTime = entity.DateTime;
            dto.TotalWorkplaceHash = entity.TotalWorkplaceHash;
            dto.OperatingSystemHash = entity.OperatingSystemHash;
            dto.CentralProcessorHash = entity.CentralProcessorHash;
            dto.HardDiskDrivesHash = entity.HardDiskDrivesHash;
            dto.MemoryHash = entity.MemoryHash;
            return dto;
        }

        /// <summary>Представляет объекты информации об авторизации по ключу в базе данных.</summary>
        /// <param name="connectionPool">The connection pool.</param>
        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            // The database access object cannot call these private conversions directly. Passing
            // them in as delegates lets it turn rows into entities and back without knowing the
            // fields.
            Database = new ActivationInformationDatabaseAccess(connectionPool, Deserialize, Serialize);
        }
    }
}
