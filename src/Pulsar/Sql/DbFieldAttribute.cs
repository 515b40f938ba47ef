using System;

namespace Pulsar.Sql
{
    /// <summary>
    /// Names the column a property is stored in; properties without it are not stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DbFieldAttribute : Attribute
    {
        public DbFieldAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
