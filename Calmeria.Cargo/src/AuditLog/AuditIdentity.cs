/*
 * Describes who did or was affected by an audited action: a system name, an identity kind, and
 * optional employee id, user id and position id. Each static factory fills only the fields its
 * kind uses and leaves the rest null. FromAnsattIdentity converts a role-bearing identity by
 * delegating to FromSuperUser or FromEmployee. ToString renders the kind followed by whichever
 * fields are set.
 */
using System;
using System.Text;

namespace Calmeria.Cargo.AuditLog
{
	public class AuditIdentity
	{
	    /// <summary>
	    /// A fixed key name for the current thread's identity; nothing in this class reads or
	    /// writes it.
	    /// </summary>
	    public static string CurrentThreadAuditIdentityKey { get; } = "CurrentThread_AuditIdentity";

	    /// <summary>
	    /// Leaves every property at its default: null strings and ids, and the default IdentityType
	    /// value.
	    /// </summary>
	    public AuditIdentity()
	    {
	    }
        /// <summary>
        /// For use by all outer systems (ModulHRM, ModulProd, etc)
        /// </summary>
        public AuditIdentity(string systemName, IdentityType type, int? employeeId, string brukerId, long? positionId)
        {
			SystemName = systemName;
			Type = type;
            EmployeeId = employeeId;
            BrukerId = brukerId;
            PositionId = positionId;
        }

        public string SystemName { get; set; }
        public IdentityType Type { get; set; }
        public int? EmployeeId { get; set; }
        public string BrukerId { get; set; }
        public long?PositionId { get; set; }

        public static AuditIdentity ExternalSystemIdentity(string externalSystemName)
        {
            return new AuditIdentity(externalSystemName, IdentityType.External, null, null, null);
        }

        /// <summary>
        /// SystemName is the enum member's name as produced by ToString, and the default member is
        /// used when none is passed.
        /// </summary>
        public static AuditIdentity InternalSystemIdentity(InternalSystemEnum wintidSystem = InternalSystemEnum.MinWinTid)
        {
            return new AuditIdentity(wintidSystem.ToString(), IdentityType.Internal, null, null, null);
        }

        public static AuditIdentity FromEmployee(int employeeId)
        {
            return new AuditIdentity(null, IdentityType.Employee, employeeId, null, null);
        }

        /// <summary>
        /// A superuser identity whose BrukerId is the fixed text "user_resigned" instead of a real
        /// user id.
        /// </summary>
        public static AuditIdentity FromSuperuserDeleted()
        {
            return new AuditIdentity(null, IdentityType.Superuser, null, "user_resigned", null);
        }

        public static AuditIdentity FromEmployeeDeleted()
        {
            // An employee identity whose EmployeeId is the fixed value -999 instead of a real id.
            return new AuditIdentity(null, IdentityType.Employee, -999, null, null);
        }

        /// <summary>
        /// An employee-kind identity whose PositionId is the fixed value -999999, with the employee
        /// id kept if one is given.
        /// </summary>
        public static AuditIdentity FromPositionDeleted(int? employeeId = null)
        {
            return new AuditIdentity(null, IdentityType.Employee, employeeId, null, -999999);
        }

        /// <summary>
        /// Type is Employee even though the identity is keyed by position.
        /// </summary>
        public static AuditIdentity FromPosition(long positionId, int? employeeId = null)
        {
            return new AuditIdentity(null, IdentityType.Employee, employeeId, null, positionId);
        }

        public static AuditIdentity FromSuperUser(string brukerId)
        {
            return new AuditIdentity(null, IdentityType.Superuser, null, brukerId, null);
        }

        /// <summary>
        /// The manager role maps to a superuser identity under the user name, the employee role
        /// to an employee identity; any other value throws ArgumentException.
        /// </summary>
        public static AuditIdentity FromAnsattIdentity(AnsattIdentity ansattIdentity)
        {
            switch (ansattIdentity.ActiveRole)
            {
                case IdentityRole.Manager:
                    return FromSuperUser(ansattIdentity.Brukernavn);
                case IdentityRole.Employee:
                    var auditIdentity = FromEmployee(ansattIdentity.EmployeeId);
                    // long.MinValue is treated as "no position", so PositionId then stays null as
                    // FromEmployee left it. For example, PositionId 12 is copied, while
                    // long.MinValue is skipped.
                    if (ansattIdentity.PositionId!=long.MinValue)
                        auditIdentity.PositionId = ansattIdentity.PositionId;
                    return auditIdentity;
                default:
                    throw new ArgumentException("Unknown, illegal or unsupported AnsattIdentity passed in. Unable to convert to an AuditIdentity.", nameof(ansattIdentity));
            }
            
        }

        /// <summary>
        /// Each field that has a value is appended after the kind. For example, FromPosition(7, 5)
        /// gives "Employee: EmployeeId:5, PositionId:7, " and FromSuperUser("ab") gives "Superuser:
        /// BrukerId:ab".
        /// </summary>
        public override string ToString()
        {
	        var sb = new StringBuilder();
			sb.Append(Type.ToString() + ": ");
	        if (EmployeeId.HasValue)
		        sb.Append($"EmployeeId:{EmployeeId}, ");
	        if (PositionId.HasValue)
		        sb.Append($"PositionId:{PositionId}, ");
	        if (!String.IsNullOrEmpty(BrukerId))
				sb.Append("BrukerId:" + BrukerId);
	        if (!String.IsNullOrEmpty(SystemName))
		        sb.Append("System Name: " + SystemName);

			return sb.ToString();
        }
    }
}
