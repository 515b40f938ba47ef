/*
 * Adds worker lookups by user type, personnel number and login to the generic database access.
 * Each method builds a SELECT of WorkerDto columns with one equality condition and passes the
 * value as a named parameter to the inherited repository. It then deserializes every row, which
 * also loads the worker's Login.
 */
using Pulsar.Complex.Licensing.Database.Dto.Workers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Sql;
using Pulsar.Sql.Types;
using System.Collections.Generic;
using System.Linq;
using Pulsar.Complex.Licensing.Database.Model.Authentication;

namespace Pulsar.Complex.Licensing.Database.Model.Workers.DatabaseAccess
{
    public sealed class WorkerDatabaseAccess : DatabaseAccess<Worker, WorkerDto>
    {
        public WorkerDatabaseAccess(ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize) : base(connectionPool, deserialize, serialize)
        {
        }

        public List<Worker> Get(UserType userType)
        {
            ISqlQuery selectWorkerQuery = new SqlQueryBuilder()
                .Select<WorkerDto>()
                .Where(("userType", ConditionMode.Equal));

            // The enum is sent as its int, as Worker.Serialize stores it; for example SalesManager
            // goes as 2.
            List<WorkerDto> workerDtos = repository.ExecuteReader(selectWorkerQuery.ToString(), ("@userType", (object)(int)userType));
            List<Worker> workers = workerDtos.Select(dto => deserialize(dto)).ToList();

            return workers;
        }

        public Worker GetByPersonalNumber(string personnelNumber)
        {
            ISqlQuery selectWorkerQuery = new SqlQueryBuilder()
                .Select<WorkerDto>()
                .Where(("personnelNumber", ConditionMode.Equal));

            List<WorkerDto> workerDtos = repository.ExecuteReader(selectWorkerQuery.ToString(), ("@personnelNumber", (object)personnelNumber));

            // SingleOrDefault returns null when no worker matches and throws
            // InvalidOperationException when more than one does; every row is deserialized first.
            Worker worker = workerDtos.Select(dto => deserialize(dto)).SingleOrDefault();

            return worker;
        }

        public Worker GetByLogin(Login login)
        {
            ISqlQuery selectWorkerQuery = new SqlQueryBuilder()
                .Select<WorkerDto>()
                .Where(("loginId", ConditionMode.Equal));

            // login.Id is read before querying, so a null login throws.
            List<WorkerDto> workerDtos = repository.ExecuteReader(selectWorkerQuery.ToString(), ("@loginId", (object)login.Id));

            Worker worker = workerDtos.Select(dto => deserialize(dto)).SingleOrDefault();

            return worker;
        }
    }
}
