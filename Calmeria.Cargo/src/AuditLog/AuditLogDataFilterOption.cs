/*
 * A string key/value pair with data-contract attributes; the constructor sets both, and nothing
 * here checks them for null.
 */
using System.Runtime.Serialization;

namespace Calmeria.Cargo.AuditLog
{
    [DataContract]
    public class AuditLogDataFilterOption
    {
        public AuditLogDataFilterOption(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
