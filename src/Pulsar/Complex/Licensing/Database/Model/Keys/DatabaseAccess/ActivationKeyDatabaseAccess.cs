/*
 * Adds key-specific queries on top of the generic DatabaseAccess for activation keys: keys matched
 * by a customer id, and a single key matched by both its id and a customer id. Each query builds a
 * SELECT over ActivationKeyDto with equality conditions and passes the id values as named
 * parameters. Each returned row is turned into an ActivationKey through the inherited deserialize
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Pulsar.Complex.Licensing.Database.Dto.Keys;
using Pulsar.Complex.Licensing.Database.Model.Customers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;

namespace Pulsar.Complex.Licensing.Database.Model.Keys.DatabaseAccess
{
    /// <summary>
    /// ActivationKey.InitDatabaseAccess constructs this, and the conversion delegates it supplies
    /// go straight to the base.
    /// </summary>
    public sealed class ActivationKeyDatabaseAccess : DatabaseAccess<ActivationKey, ActivationKeyDto>
    {
        /// <summary>Initializes a new instance of the <see cref="ActivationKeyDatabaseAccess"></see> class.</summary>
        public ActivationKeyDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize)
            : base(connectionPool, deserialize, serialize)
        {
        }

        /// <summary>Gets the keys for customer.</summary>
        /// <param name="customer">The customer.</param>
        /// <returns>Ключи клиента.</returns>
        public List<ActivationKey> GetKeysForCustomer(Customer customer)
        {
            // This overload only extracts customer.Id, so a null customer throws
            // NullReferenceException.
            List<ActivationKey> result = GetKeysForCustomer(customer.Id);
            return result;
        }

        /// <summary>Gets the keys for customer.</summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Ключи клиента.</returns>
        public List<ActivationKey> GetKeysForCustomer(Guid customerId)
        {
            // The condition and parameter names come from StringResolver. The customer id is bound
            // as a parameter rather than written into the SQL text.
            string query = new SqlQueryBuilder().Select<ActivationKeyDto>().Where((StringResolver.Resolve(962792573), ConditionMode.Equal)).ToString();
            List<ActivationKeyDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962792522), (object)customerId));
            List<ActivationKey> result = dtos.Select(DeserializeForCustomer).ToList();
            return result;
        }

        /// <summary>Gets the key owned by customer by key identifier.</summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="keyId">The key identifier.</param>
        /// <returns>Ключ активации.</returns>
        public ActivationKey GetKeyOwnedByCustomerByKeyId(Guid customerId, Guid keyId)
        {
            // The query has two equality conditions. The customer condition and parameter names
            // are the same as in GetKeysForCustomer, and one more pair covers the key id. The
            // parameters are passed key id first, then customer id.
            string query = new SqlQueryBuilder().Select<ActivationKeyDto>().Where((StringResolver.Resolve(962793382), ConditionMode.Equal)).Where((StringResolver.Resolve(962792573), ConditionMode.Equal)).ToString();
            List<ActivationKeyDto> dtos = repository.ExecuteReader(query, ValueTuple.Create(StringResolver.Resolve(962793391), (object)keyId), ValueTuple.Create(StringResolver.Resolve(962792522), (object)customerId));
            // ToList first deserializes every returned row. SingleOrDefault then returns null when
            // no row matches and throws InvalidOperationException if more than one does.
            ActivationKey result = dtos.Select(DeserializeOwnedKey).ToList().SingleOrDefault();
            return result;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Ключ активации.</returns>
        private ActivationKey DeserializeForCustomer(ActivationKeyDto dto)
        {
            // Both private helpers just forward to the inherited deserialize delegate. Results
            // from either query are therefore built exactly like any other ActivationKey load.
            ActivationKey entity = deserialize(dto);
            return entity;
        }

        /// <summary>Десериализует.</summary>
        /// <param name="dto">The dto.</param>
        /// <returns>Ключ активации.</returns>
        private ActivationKey DeserializeOwnedKey(ActivationKeyDto dto)
        {
            ActivationKey entity = deserialize(dto);
            return entity;
        }
    }
}
