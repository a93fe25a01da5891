/*
 * Holds one audit log entry: when it was recorded, the date it applies to, the acting subject, the
 * affected target, the event type, and lists of before/after values grouped by data key. A LogId
 * of -1 marks an entry that has not been stored yet; IsNew checks for it, and the default
 * constructor and CreateNewEntry set it. AddData and AddDataForList append to the list under a key
 * and create that list on first use, so Data must be non-null before they are called.
 * OriginalSubject has a private setter and is changed only through the SetOriginalSubject methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.AuditLog
{
	[DataContract]
	public class AuditLogCargo
	{
		/// <summary>
		/// The default suffix that AuditLogCargoData and AuditLogDataCargo use when no suffix is
		/// given.
		/// </summary>
		public static char DataKeySuffixSeparator => '_';

	    public bool IsNew => (LogId == -1);

		public AuditLogCargo()
		{
			LogId = -1;
			// Local time, not UTC.
			AuditDateTime = DateTime.Now;
		}

	    public AuditLogCargo(long logId, DateTime auditDateTime, DateTime? eventAppliesTo, AuditIdentity subject,
		    AuditIdentity target, AuditEventType eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> data) :
		    this(logId, auditDateTime, eventAppliesTo, subject, target, eventType, data, null)
	    {
	    }

	    public AuditLogCargo(long logId, DateTime auditDateTime, DateTime? eventAppliesTo, AuditIdentity subject,
		    AuditIdentity target, AuditEventType eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> data, string originalSubject)
	    {
		    LogId = logId;
		    AuditDateTime = auditDateTime;
		    EventAppliesTo = eventAppliesTo;
		    Subject = subject;
		    Target = target;
		    EventType = eventType;
		    Data = data;
		    OriginalSubject = originalSubject;
			// Counts keys, not entries: two keys with three values each give 2, and null Data
			// gives 0. The count is set only here; the Add methods do not update it.
			DataCount = Data?.Count ?? 0;
	    }

	    [DataMember]
		public long LogId { get; set; }

		[DataMember]
		public DateTime AuditDateTime { get; set; }

		[DataMember]
		public DateTime? EventAppliesTo { get; set; }

		[DataMember]
		public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> Data { get; set; }

		[DataMember]
		public AuditIdentity Subject { get; set; }

		[DataMember]
		public AuditIdentity Target { get; set; }

		[DataMember]
		public AuditEventType EventType { get; set; }

		[DataMember]
		public int DataCount { get; set; }

		[DataMember]
		public string OriginalSubject { get; private set; }

		public static AuditLogCargo CreateNewEntry(AuditIdentity subject, AuditIdentity target, AuditEventType eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> data, DateTime? eventAppliesTo = null) {
			return new AuditLogCargo(-1, DateTime.Now, eventAppliesTo, subject, target, eventType, data);
		}

		/// <summary>
		/// A new entry without data yet; the data map starts empty so AddData can fill it.
		/// </summary>
		public static AuditLogCargo CreateNewEntry(AuditIdentity subject, AuditIdentity target, AuditEventType eventType) {
			return CreateNewEntry(subject, target, eventType, new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>());
		}

		public void AddDataForList(AuditLogDataKey key, int suffix, string beforeData, string afterData) {
			// The number becomes its decimal text, so suffix 3 is stored as "3".
			AddDataForList(key, suffix.ToString(), beforeData, afterData);
		}

		public void AddDataForList(AuditLogDataKey key, string suffix, string beforeData, string afterData) {
			if (!Data.ContainsKey(key)) {
				Data.Add(key, new List<AuditLogCargoData>());
			}

			// A null or empty suffix falls back to "_" inside AuditLogCargoData.
			Data[key].Add(new AuditLogCargoData(beforeData, afterData, suffix));
		}

		public void AddData(AuditLogDataKey key, AuditLogCargoData data) {
			if (!Data.ContainsKey(key)) {
				Data.Add(key, new List<AuditLogCargoData>());
			}

			Data[key].Add(data);
		}

		public void AddData(AuditLogDataKey key, string beforeData, string afterData) {
			if (!Data.ContainsKey(key)) {
				Data.Add(key, new List<AuditLogCargoData>());
			}

			// No suffix is passed, so this entry gets the "_" default.
			Data[key].Add(new AuditLogCargoData(beforeData, afterData));
		}

		/// <summary>
		/// This sets the OriginalSubject to the Subject.SystemName.
		/// </summary>
		public void SetOriginalSubjectNameForSystems() {
			// Subject must be non-null. Identities built by the employee and superuser factories
			// have a null SystemName, which is copied as is.
			OriginalSubject = Subject.SystemName;
		}

		public void SetOriginalSubjectNameForSuperuser(string usersName) {
			OriginalSubject = usersName;
		}

		public void SetOriginalSubjectNameForEmployee(string employeeName, long empExtId) {
			// For example, name "N" with external id 42 gives "N - 42".
			OriginalSubject = $"{employeeName} - {empExtId}";
		}

		public void SetOriginalSubjectNameFromExplicitly(string name) {
			OriginalSubject = name;
		}
	}
}
