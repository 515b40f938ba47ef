/*
 * Base for database rows, mapping Id to the column named Id.
 */
using Pulsar.Sql;
using System;

namespace Pulsar.Database
{
    public abstract class Dto
    {
        [DbField("Id")]
        public Guid Id { get; set; }
    }
}
