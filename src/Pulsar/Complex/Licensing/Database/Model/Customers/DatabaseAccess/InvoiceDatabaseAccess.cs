/*
 * Adds invoice queries on top of the generic DatabaseAccess. Invoices can be looked up by number,
 * by customer or by worker. Each query builds a select over InvoiceDto with one equality condition
 * and binds a single parameter under the same name. Rows are then passed through the deserialize
 * delegate supplied by Invoice, which in turn loads the customer and worker for each row.
 */
using Pulsar.Complex.Licensing.Database.Dto.Customers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Pulsar.Complex.Licensing.Database.Model.Workers;
using static System.String;

namespace Pulsar.Complex.Licensing.Database.Model.Customers.DatabaseAccess
{
    public sealed class InvoiceDatabaseAccess : DatabaseAccess<Invoice, InvoiceDto>
    {
        #region Constructors

        public InvoiceDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {

        }

        #endregion

        #region Methods

        #region GetInvoicesOfCustomer

        /// <summary>
        /// Convenience overload that passes customer.Id to the Guid overload. customer must not be
        /// null.
        /// </summary>
        public List<Invoice> GetInvoicesOfCustomer(Customer customer)
        {
            return GetInvoicesOfCustomer(customer.Id);
        }

        #endregion

        #region GetInvoiceByNumber

        /// <summary>
        /// Expects at most one invoice per number. It returns null when none matches and throws
        /// InvalidOperationException from SingleOrDefault when two or more rows share the number.
        /// </summary>
        public Invoice GetInvoiceByNumber(string number)
        {
            ISqlQuery query = new SqlQueryBuilder()
                .Select<InvoiceDto>()
                .Where(("number".RevivePascalCase(), ConditionMode.Equal));

            return repository.ExecuteReader(query.ToString(), ("number".RevivePascalCase(), number))
                .Select(f => deserialize(f))
                .SingleOrDefault();
        }

        #endregion

        #region GetInvoicesOfCustomer

        /// <summary>
        /// ToList runs the query at once and returns an empty list, never null, when the customer
        /// has no invoices. Every row still costs separate customer and worker lookups during
        /// deserialization.
        /// </summary>
        public List<Invoice> GetInvoicesOfCustomer(Guid customerId)
        {
            ISqlQuery query = new SqlQueryBuilder()
                .Select<InvoiceDto>()
                .Where(("customerId".RevivePascalCase(), ConditionMode.Equal));

            return repository.ExecuteReader(query.ToString(), ("customerId".RevivePascalCase(), customerId))
                .Select(f => deserialize(f))
                .ToList();
        }

        #endregion

        #region GetInvoicesByWorker

        /// <summary>
        /// Delegates to the Guid overload using worker.Id, so worker must not be null.
        /// </summary>
        public List<Invoice> GetInvoicesByWorker(Worker worker)
        {
            return GetInvoicesByWorker(worker.Id);
        }

        /// <summary>
        /// Same pattern as the customer query, filtered on the worker's id. It yields an empty list
        /// when nothing matches.
        /// </summary>
        public List<Invoice> GetInvoicesByWorker(Guid workerId)
        {
            ISqlQuery query = new SqlQueryBuilder()
                .Select<InvoiceDto>()
                .Where(("workerId".RevivePascalCase(), ConditionMode.Equal));

            return repository.ExecuteReader(query.ToString(), ("workerId".RevivePascalCase(), workerId))
                .Select(f => deserialize(f))
                .ToList();
        }

        #endregion

        #endregion
    }
}
