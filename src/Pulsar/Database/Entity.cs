/*
 * Base for domain objects; an empty Guid Id marks one not yet saved.
 */
using System;

namespace Pulsar.Database
{
    public abstract class Entity
    {
        public Guid Id { get; set; }
    }
}
