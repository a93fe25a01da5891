/*
 * Maps an audit event type to display text: two types use fixed WinTid entries, and any other
 * looks up a resource named after the enum member, falling back to a "Missing: " marker.
 */
using Calmeria.Resources;

namespace Calmeria.Cargo.AuditLog
{
    public static class AuditEventTypeHelper
    {
        public static string GetEventTypeTranslation(AuditEventType eventType)
        {
            switch (eventType)
            {
                case AuditEventType.EmployeeCalendarAssignment:
                    return WinTid.EmployeeCalendar;
                case AuditEventType.EmployeeWagegroupAssignment:
                    return WinTid.EmployeeWageGroup;
            }
            
            // ToString gives the member name, or the number for a value with no named member.
            var value = WinTid.ResourceManager.GetString(eventType.ToString());
            
            return value ?? $"Missing: {eventType}";
        }
    }
}
