/*
 * Data-contract shape for showing an audit identity: position, display name, external employee id
 * and position description.
 */
using System.Runtime.Serialization;
namespace Calmeria.Cargo.AuditLog
{
	[DataContract]
    public class AuditIdentityDisplay
    {
        [DataMember]
        public long? PositionId { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public long? ExternalEmpId { get; set; }

        [DataMember]
        public string PositionDescription { get; set; }
    }
}
