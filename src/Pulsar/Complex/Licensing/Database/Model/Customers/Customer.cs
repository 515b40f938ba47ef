/*
 * Customer entity and its mapping to CustomerDto. The DTO holds only a LoginId, while the entity
 * holds a full Login object. Deserialize resolves that id through Login.Database, and Serialize
 * flattens it back to an id. The static Database field is set by InitDatabaseAccess, and Login's
 * access must already be initialised before customers are read.
 */
using Pulsar.Complex.Licensing.Database.Dto.Customers;
using Pulsar.Complex.Licensing.Database.Model.Authentication;
using Pulsar.Complex.Licensing.Database.Model.Customers.DatabaseAccess;
using Pulsar.Database.Connections;

namespace Pulsar.Complex.Licensing.Database.Model.Customers
{
    public sealed class Customer : Pulsar.Database.Entity
    {
        #region Constructors

        public Customer()
        {
        }

        #endregion

        #region Members

        #region Name

        public string Name { get; set; }

        #endregion

        #region Email

        public string Email { get; set; }

        #endregion

        #region Description

        public string Description { get; set; }

        #endregion

        #region Phone

        public string Phone { get; set; }

        #endregion

        #region Login

        /// <summary>
        /// Null is possible when Login.Database.Get finds no row. Serialize would then fail.
        /// </summary>
        public Login Login { get; set; }

        #endregion

        #region Database

        public static CustomerDatabaseAccess Database;

        /// <summary>
        /// Returns an empty string rather than null when Name is unset, so display code always gets
        /// a string.
        /// </summary>
        public override string ToString()
        {
            string name = Name ?? string.Empty;

            return name;
        }

        /// <summary>
        /// Makes one extra Login.Database.Get call per customer row to rebuild the Login object
        /// from LoginId.
        /// </summary>
        private static Customer Deserialize(CustomerDto obj)
        {
            Customer customer = new Customer()
            {
                Id = obj.Id,
                Name = obj.Name,
                Email = obj.Email,
                Description = obj.Description,
                Phone = obj.Phone,
                Login = Login.Database.Get(obj.LoginId)
            };

            return customer;
        }

        /// <summary>
        /// Reads obj.Login.Id, so a customer with a null Login throws a NullReferenceException
        /// here.
        /// </summary>
        private static CustomerDto Serialize(Customer obj)
        {
            CustomerDto customer = new CustomerDto()
            {
                Id = obj.Id,
                Name = obj.Name,
                Email = obj.Email,
                Description = obj.Description,
                Phone = obj.Phone,
                LoginId = obj.Login.Id
            };

            return customer;
        }

        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new CustomerDatabaseAccess(connectionPool, Deserialize, Serialize);
        }

        #endregion

        #endregion
    }
}
