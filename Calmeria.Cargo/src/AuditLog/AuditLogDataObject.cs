/*
 * Holds an audit key with untyped before (original) and after (current) values. The parameterless
 * constructor leaves all three properties at their defaults, to be set afterwards.
 */
namespace Calmeria.Cargo.AuditLog
{
    public class AuditLogDataObject
    {
        public AuditLogDataKey Key { get; set; }
        public object BeforeObjectData { get; set; }
        public object AfterObjectData { get; set; }

        public AuditLogDataObject() { }

        public AuditLogDataObject(AuditLogDataKey key, object original, object current)
        {
            Key = key;
            BeforeObjectData = original;
            AfterObjectData = current;
        }
    }
}
