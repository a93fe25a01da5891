/*
 * Exception type for a schema that cannot be found; each constructor only forwards its arguments
 * to the matching WinTidApplicationException base constructor.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;
    using System.Runtime.Serialization;
    using SupportLibrary.Exceptions;

    [Serializable]
    public class SchemaNotFoundException : WinTidApplicationException
    {
        public SchemaNotFoundException()
        {
        }

        public SchemaNotFoundException(Exception Inner) : base(Inner)
        {
        }

        public SchemaNotFoundException(string Message) : base(Message)
        {
        }

        public SchemaNotFoundException(string Message, Exception Inner) : base(Message, Inner)
        {
        }

        /// <summary>
        /// Serialization constructor, which a [Serializable] exception needs so that it can be
        /// rebuilt when deserialized.
        /// </summary>
        protected SchemaNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
