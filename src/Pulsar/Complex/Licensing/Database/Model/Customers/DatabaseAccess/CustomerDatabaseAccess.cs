/*
 * Adds a lookup of a customer by its login to the generic customer data access. It builds a
 * parameterised select on CustomerDto and turns each returned row into a Customer through the
 * deserialize delegate that Customer supplies.
 */
using System.Linq;
using Pulsar.Complex.Licensing.Database.Dto.Customers;
using Pulsar.Complex.Licensing.Database.Model.Authentication;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using static System.String;

namespace Pulsar.Complex.Licensing.Database.Model.Customers.DatabaseAccess
{
    public sealed class CustomerDatabaseAccess : DatabaseAccess<Customer, CustomerDto>
    {
        #region Constructors

        public CustomerDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// The same "loginId".RevivePascalCase() value names both the WHERE condition and the bound
        /// parameter, so the two must stay identical. SingleOrDefault returns null when no customer
        /// matches and throws if more than one does. login.Id is dereferenced, so login must not be
        /// null.
        /// </summary>
        public Customer GetCustomerByLogin(Login login)
        {
            ISqlQuery query = new SqlQueryBuilder()
                .Select<CustomerDto>()
                .Where(("loginId".RevivePascalCase(), ConditionMode.Equal));

            return repository.ExecuteReader(query.ToString(), ("loginId".RevivePascalCase(), login.Id))
                .Select(f => deserialize(f))
                .SingleOrDefault();
        }

        #endregion
    }
}
