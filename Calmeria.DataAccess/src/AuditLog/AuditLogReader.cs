/*
 * Exposes the current row of an audit log result set as typed properties. The enum lists the
 * columns read, and each property finds its column through indexArray at the member's ordinal,
 * then converts the raw value with a DataHelper call. Event type and data key names pass through
 * AuditLogLegacyNameMapper first, so rows stored under a legacy spelling still map to the current
 * enum members.
 */
using System;
using System.Data;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.AuditLog
{
	public class AuditLogReader : DataReaderWrapper
	{
		private enum AuditLogReaderEnum
		{
			log_id,
			audit_date_time,
			subject_type,
			subject_employee_id,
			subject_position_id,
			subject_system_name,
			subject_bruker_id,
			event_type,
			target_type,
			target_employee_id,
			target_position_id,
			target_system_name,
			target_bruker_id,
			event_applies_to_date,
			data_before,
			data_after,
			data_key,
			data_key_suffix,
			original_subject,
		}

		/// <summary>
		/// The enum type is handed to the base, and the properties below index indexArray by this
		/// enum's ordinals, so a new column needs both a new member and a new property.
		/// </summary>
		public AuditLogReader(IDataReader reader) : base(reader, typeof(AuditLogReaderEnum))
		{
		}

		public long LogId => DataHelper.Null2LongMin(dataReader[indexArray[(int)AuditLogReaderEnum.log_id]]);

		public DateTime AuditDateTime => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AuditLogReaderEnum.audit_date_time]]);

		public DateTime? EventAppliesToDate => DataHelper.Object2NullableDateTime(dataReader[indexArray[(int)AuditLogReaderEnum.event_applies_to_date]]);

		/// <summary>
		/// A stored UserProgramFunction is rewritten to UserMenuAccess before parsing; an empty or
		/// unrecognised name makes Enum.Parse throw ArgumentException.
		/// </summary>
		public AuditEventType EventType =>
			(AuditEventType)Enum.Parse(
				typeof(AuditEventType),
				AuditLogLegacyNameMapper.GetCurrentEventTypeName(
					DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuditLogReaderEnum.event_type]])));

		/// <summary>
		/// SubjectType and TargetType also parse strictly, so an empty or unknown identity type
		/// throws instead of giving a default.
		/// </summary>
		public IdentityType SubjectType =>
			(IdentityType)Enum.Parse(typeof(IdentityType), DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuditLogReaderEnum.subject_type]]));

		public IdentityType TargetType =>
			(IdentityType)Enum.Parse(typeof(IdentityType), DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuditLogReaderEnum.target_type]]));

		public AuditLogDataKey? DataKey
		{
			get
			{
				// TryParse is used instead of Parse, so a missing or unknown key yields null
				// rather than an exception; numeric text still parses even when no member has that
				// value.
				var parsedDataKey = Enum.TryParse(
					AuditLogLegacyNameMapper.GetCurrentDataKeyName(
						DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.data_key]])),
					out AuditLogDataKey dataKey);

				if (parsedDataKey)
				{
					return dataKey;
				}

				return null;
			}
		}

		public int? SubjectEmployeeId => DataHelper.Object2NullableInt(dataReader[indexArray[(int)AuditLogReaderEnum.subject_employee_id]]);

		public int? TargetEmployeeId => DataHelper.Object2NullableInt(dataReader[indexArray[(int)AuditLogReaderEnum.target_employee_id]]);

		public long? SubjectPositionId => DataHelper.Object2NullableLong(dataReader[indexArray[(int)AuditLogReaderEnum.subject_position_id]]);

		public long? TargetPositionId => DataHelper.Object2NullableLong(dataReader[indexArray[(int)AuditLogReaderEnum.target_position_id]]);

		public string SubjectSystemName => DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.subject_system_name]]);

		public string TargetSystemName => DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.target_system_name]]);

		public string SubjectBrukerId => DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.subject_bruker_id]]);

		public string TargetBrukerId => DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.target_bruker_id]]);

		public string DataBefore => DataHelper.NullOrEmpty2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.data_before]]);

		public string DataAfter => DataHelper.Null2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.data_after]]);

		public string OriginalSubject => DataHelper.Null2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.original_subject]]);

		public string DataKeySuffix => DataHelper.Null2NullString(dataReader[indexArray[(int)AuditLogReaderEnum.data_key_suffix]]);
	}
}
