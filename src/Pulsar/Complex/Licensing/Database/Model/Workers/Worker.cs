/*
 * Represents an employee account with name, personnel number, role, ban flag and linked Login.
 * Deserialize and Serialize map between the entity and WorkerDto, storing the Login as its id and
 * the role as an int. InitDatabaseAccess puts a WorkerDatabaseAccess built with them into the
 * static Database field used for worker queries.
 */
using Pulsar.Complex.Licensing.Database.Dto.Workers;
using Pulsar.Database;
using Pulsar.Database.Connections;
using Pulsar.Complex.Licensing.Database.Model.Authentication;
using Pulsar.Complex.Licensing.Database.Model.Workers.DatabaseAccess;

namespace Pulsar.Complex.Licensing.Database.Model.Workers
{
    public sealed class Worker : Entity
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string PersonnelNumber { get; set; }

        public Login Login { get; set; }

        public UserType UserType { get; set; }

        public bool Banned { get; set; }

        public static WorkerDatabaseAccess Database;

        /// <summary>
        /// Gives last name first: LastName "B" and FirstName "A" yield "B A"; a null part becomes
        /// empty.
        /// </summary>
        public override string ToString()
        {
            string name = LastName + " " + FirstName;

            return name;
        }

        private static Worker Deserialize(WorkerDto dto)
        {
            Worker worker = new Worker()
            {
                Id = dto.Id,
                FirstName = dto.FirstName,
                LastName = dto.LastName,
                PersonnelNumber = dto.PersonnelNumber,
                Login = Login.Database.Get(dto.LoginId),
                UserType = (UserType)dto.UserType,
                Banned = dto.Banned
            };

            return worker;
        }

        private static WorkerDto Serialize(Worker entity)
        {
            WorkerDto workerDto = new WorkerDto()
            {
                Id = entity.Id,
                FirstName = entity.FirstName,
                LastName = entity.LastName,
                PersonnelNumber = entity.PersonnelNumber,
                LoginId = entity.Login.Id,
                UserType = (int)entity.UserType,
                Banned = entity.Banned
            };

            return workerDto;
        }

        public static void InitDatabaseAccess(ConnectionPool connectionPool)
        {
            Database = new WorkerDatabaseAccess(connectionPool, Deserialize, Serialize);
        }
    }
}
