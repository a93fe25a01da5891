using System;

namespace SupportLibrary.Data
{
    /// <summary>
    /// The column name in PostgreSQL of a reader's column-name enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PostgresNameAttribute : Attribute
    {
        public PostgresNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
