using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;

namespace Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess
{
    /// <summary>
    /// Reads the activation records of a key; Get and the other single-row calls come from the
    /// generic base.
    /// </summary>
    public sealed class ActivationInformationDatabaseAccess : DatabaseAccess<ActivationInformation, ActivationInformationDto>
    {
        /// <summary>Initializes a new instance of the <see cref="ActivationInformationDatabaseAccess"></see> class.</summary>
        public ActivationInformationDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize)
            : base(connectionPool, deserialize, serialize)
        {
        }

        /// <summary>Gets the activation information of key.</summary>
        /// <param name="activationKey">The activation key.</param>
        /// <returns>Activation information for key.</returns>
        public List<ActivationInformation> GetActivationInformationOfKey(ActivationKey activationKey)
        {
            // Passing a null key throws when its Id is read; the Guid overload does the query.
            List<ActivationInformation> result = GetActivationInformationOfKey(activationKey.Id);
            return result;
        }

        /// <summary>Gets the activation information of key.</summary>
        /// <param name="activationKeyId">The activation key identifier.</param>
        /// <returns>Activation information for key.</returns>
        public List<ActivationInformation> GetActivationInformationOfKey(Guid activationKeyId)
        {
            // Builds one equality filter on the key column; the value goes in as a named
            // parameter, not into the SQL text.
            string query = new SqlQueryBuilder().Select<ActivationInformationDto>().Where((StringResolver.Resolve(962793458), ConditionMode.Equal)).ToString();
            List<ActivationInformationDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793420), (object)activationKeyId));
            // Returns an empty list when the key has no activations; it never returns null.
            List<ActivationInformation> result = dtos.Select(DeserializeForKey).ToList();
            return result;
        }

        /// <summary>Gets the activation information of key identifier.</summary>
        /// <param name="activationKeyId">The activation key identifier.</param>
        /// <returns>Activation information for key.</returns>
        public List<ActivationInformation> GetActivationInformationOfKeyID(Guid activationKeyId)
        {
            // Runs the same query as GetActivationInformationOfKey and gives the same result,
            // differing only in which private deserializer wraps the delegate.
            string query = new SqlQueryBuilder().Select<ActivationInformationDto>().Where((StringResolver.Resolve(962793458), ConditionMode.Equal)).ToString();
            List<ActivationInformationDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793420), (object)activationKeyId));
            List<ActivationInformation> result = dtos.Select(DeserializeForKeyId).ToList();
            return result;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Информация об авторизации по ключу.</returns>
        private ActivationInformation DeserializeForKey(ActivationInformationDto dto)
        {
            // Just passes through to the delegate given at construction.
            ActivationInformation entity = deserialize(dto);
            return entity;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Информация об авторизации по ключу.</returns>
        private ActivationInformation DeserializeForKeyId(ActivationInformationDto dto)
        {
            ActivationInformation entity = deserialize(dto);
            return entity;
        }
    }
}
