/*
 * Maps domain entities to and from DTOs through caller-supplied delegates, and forwards reads,
 * saves and deletes to a repository built on the given connection pool.
 */
using Pulsar.Database.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pulsar.Database
{
    public class DatabaseAccess<ENTITY, DTO> where ENTITY : Entity where DTO : Dto
    {
        public delegate DTO SerializeDelegate(ENTITY value);
        public delegate ENTITY DeserializeDelegate(DTO value);

        protected readonly Repository<DTO> repository;
        protected readonly DeserializeDelegate deserialize;
        protected readonly SerializeDelegate serialize;

        public DatabaseAccess(Connections.ConnectionPool connectionPool, DeserializeDelegate deserialize, SerializeDelegate serialize)
        {
            // Builds exactly Repository<DTO> by reflection, passing the pool to its public
            // constructor.
            repository = (Repository<DTO>)Activator.CreateInstance(typeof(Repository<DTO>), new object[] { connectionPool });

            this.deserialize = deserialize;
            this.serialize = serialize;
        }

        public ENTITY Get(Guid id)
        {
            var dto = repository.Get(id);

            return dto is null ? null : deserialize(dto);
        }

        public List<ENTITY> Get() => repository.GetAll().Select(item => deserialize(item)).ToList();


        public ENTITY Save(ENTITY item)
        {
            var dto = serialize(item);
            repository.Save(dto);

            // The repository inserts when the DTO's Id is empty and then stores the new key on the
            // DTO. Copying it back gives a new entity its key.
            if (item.Id == Guid.Empty)
                item.Id = dto.Id;

            return item;
        }

        public void Delete(ENTITY item) => repository.Delete(serialize(item));
    }
}
