using System;

namespace Pulsar.Sql
{
    /// <summary>
    /// Names the table of a DTO class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DbTableAttribute : Attribute
    {
        public DbTableAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
