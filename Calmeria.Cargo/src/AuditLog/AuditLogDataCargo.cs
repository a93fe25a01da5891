/*
 * A flat record of one data value from an audit entry, identified by log id, data key and suffix.
 * Values under the password key are masked when the record is constructed.
 */
using System.Runtime.Serialization;

namespace Calmeria.Cargo.AuditLog
{
	using Cargo.AuditLog;
	[DataContract]
	public class AuditLogDataCargo
	{
		private const string AnonymousDataString = "**********";

		public AuditLogDataCargo() {}

		/// <param name="keySuffix">The suffix added to the AuditLogDataKey. This suffix must not contain the character specified in <see cref="AuditLogCargo.DataKeySuffixSeparator"/> </param>
		public AuditLogDataCargo(long logId, AuditLogDataKey key, string dataBefore, string dataAfter, string keySuffix = null)
		{
			LogId = logId;
			Key = key;
			// A masked value only shows whether a value existed: null or empty becomes empty, and
			// anything else becomes the fixed asterisk string.
			if (IsAnonymousData(key)) {
				DataBefore = string.IsNullOrEmpty(dataBefore) ? string.Empty : AnonymousDataString;
				DataAfter = string.IsNullOrEmpty(dataAfter) ? string.Empty : AnonymousDataString;
			}
			else {
				DataBefore = dataBefore;
				DataAfter = dataAfter;
			}

			// A null or empty suffix becomes "_", the same default the cargo data classes use.
			KeySuffix = string.IsNullOrEmpty(keySuffix) ? AuditLogCargo.DataKeySuffixSeparator.ToString() : keySuffix;
		}

		[DataMember]
		public long LogId { get; set; }
		[DataMember]
		public string KeySuffix {get; set;}
		[DataMember]
		public AuditLogDataKey Key { get; set; }
		[DataMember]
		public string DataBefore { get; set; }
		[DataMember]
		public string DataAfter { get; set; }

		public static bool IsAnonymousData(AuditLogDataKey key) {
			return key == AuditLogDataKey.Password;
		}
	}
}
