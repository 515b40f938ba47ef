/*
 * Invoice entity and its mapping to InvoiceDto. The DTO stores CustomerId and WorkerId, which
 * Deserialize expands into full Customer and Worker objects through their static database
 * accesses. Serialize reduces them back to ids. Reading an invoice therefore needs Login, Customer
 * and Worker access initialised first, because loading a customer also loads its login.
 */
using Pulsar.Complex.Licensing.Database.Dto.Customers;
using Pulsar.Complex.Licensing.Database.Dto.Workers;
using Pulsar.Complex.Licensing.Database.Model.Customers.DatabaseAccess;
using Pulsar.Complex.Licensing.Database.Model.Workers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using System;
using static System.String;

namespace Pulsar.Complex.Licensing.Database.Model.Customers
{
    public sealed class Invoice : Pulsar.Database.Entity
    {
        #region Constructors

        public Invoice()
        {
        }

        #endregion

        #region Members

        #region DateTime

        public DateTime DateTime { get; set; }

        #endregion

        #region Number

        public string Number { get; set; }

        #endregion

        #region Customer

        public Customer Customer { get; set; }

        #endregion

        #region Worker

        public Worker Worker { get; set; }

        #endregion

        #region Description

        public string Description { get; set; }

        #endregion

        #region Database

        public static InvoiceDatabaseAccess Database;

        /// <summary>
        /// Formats as "{Number} - {DateTime}". Number "A-7" gives "A-7 - " followed by the
        /// DateTime's default text. A null Number formats as empty.
        /// </summary>
        public override string ToString()
        {
            string toString = Format("{0} - {1}", Number, DateTime);

            return toString;
        }

        /// <summary>
        /// Each invoice triggers a Customer.Database.Get, which itself calls Login.Database.Get,
        /// plus a Worker lookup. Worker.Database is cast to DatabaseAccess&lt;Worker, WorkerDto&gt;
        /// so that Get is called through that base type.
        /// </summary>
        private static Invoice Deserialize(InvoiceDto obj)
        {
            Invoice invoice = new Invoice()
            {
                Id = obj.Id,
                DateTime = obj.DateTime,
                Number = obj.Number,
                Customer = Customer.Database.Get(obj.CustomerId),
                Worker = ((DatabaseAccess<Worker, WorkerDto>)Worker.Database).Get(obj.WorkerId),
                Description = obj.Description
            };

            return invoice;
        }

        /// <summary>
        /// Both Customer and Worker must be set. A null in either throws a NullReferenceException
        /// when its Id is read.
        /// </summary>
        private static InvoiceDto Serialize(Invoice obj)
        {
            InvoiceDto invoice = new InvoiceDto()
            {
                Id = obj.Id,
                DateTime = obj.DateTime,
                Number = obj.Number,
                CustomerId = obj.Customer.Id,
                WorkerId = obj.Worker.Id,
                Description = obj.Description
            };

            return invoice;
        }

        /// <summary>
        /// Must run before InvoiceDatabaseAccess queries are used, since they rely on the delegates
        /// wired here.
        /// </summary>
        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new InvoiceDatabaseAccess(connectionPool, Deserialize, Serialize);
        }

        #endregion

        #endregion
    }
}
