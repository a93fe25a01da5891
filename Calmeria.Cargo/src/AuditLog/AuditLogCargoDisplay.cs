/*
 * Extends an audit entry with fields used only for display: translated event type text and display
 * forms of the subject, target and data details. FromBaseCargo copies a stored entry's values,
 * sharing its Data dictionary and identity objects rather than cloning them.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Calmeria.Cargo.AuditLog
{
	using Cargo.AuditLog;
	using Resources;
	[DataContract]
	public class AuditLogCargoDisplay : AuditLogCargo
	{
		public string EventTypeString => AuditEventTypeHelper.GetEventTypeTranslation(EventType);

	    public AuditIdentityDisplay SubjectDisplay { get; set; }
		public AuditIdentityDisplay TargetDisplay { get; set; }
		public DataDetailsModel DetailsDisplay { get; set; }
		
        public static AuditLogCargoDisplay FromBaseCargo(AuditLogCargo baseCargo)
		{
			var displayCargo = new AuditLogCargoDisplay
			{
				Data = baseCargo.Data,
				AuditDateTime = baseCargo.AuditDateTime,
				EventAppliesTo = baseCargo.EventAppliesTo,
				EventType = baseCargo.EventType,
				LogId = baseCargo.LogId,
				Subject = baseCargo.Subject,
				Target = baseCargo.Target,
				DataCount = baseCargo.DataCount,
			};
            // OriginalSubject has a private setter, so it cannot go in the object initializer and
            // is copied through this method.
            displayCargo.SetOriginalSubjectNameFromExplicitly(baseCargo.OriginalSubject);
			return displayCargo;
		}
	}
}
