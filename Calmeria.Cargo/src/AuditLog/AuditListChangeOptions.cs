using System.Runtime.Serialization;

namespace Calmeria.Cargo.AuditLog
{
	/// <summary>
	/// Chooses which data key receives changed, created and deleted list items when a list change
	/// is logged.
	/// </summary>
	[DataContract]
	public class AuditListChangeOptions: AuditObjectChangeBase {
		[DataMember]
		public AuditLogDataKey ChangedKey { get; set; }
		[DataMember]
		public AuditLogDataKey CreatedKey { get; set; }
		[DataMember]
		public AuditLogDataKey DeletedKey { get; set; }

		public AuditListChangeOptions(AuditLogDataKey changedKey, AuditLogDataKey createdKey, AuditLogDataKey deletedKey) {
			ChangedKey = changedKey;
			CreatedKey = createdKey;
			DeletedKey = deletedKey;
		}

		/// <summary>
		/// This method creates an AuditListChangeOptions that will use the same key in the resulting cargo for all types of changing events.
		/// This can useful when an audit log is to be displayed, i.e. if there is a GUI that knows about a specific key,
		/// and which should get all changes to it.
		/// </summary>
		/// <param name="keyForAllChanges"></param>
		/// <returns></returns>
		public static AuditListChangeOptions ForSingleChange(AuditLogDataKey keyForAllChanges) {
			// All three events land under one key, so a reader of that key sees every change.
			return new AuditListChangeOptions(keyForAllChanges, keyForAllChanges, keyForAllChanges);
		}
	}
}
