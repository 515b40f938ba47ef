using System;

namespace Pulsar.Sql
{
    /// <summary>
    /// Names the schema; it is put on an abstract base class and read from the derived DTO.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DbSchemeAttribute : Attribute
    {
        public DbSchemeAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
