/*
 * Holds one reminder target for a position: employee id, position id, email and language code,
 * copied unchanged by the constructor and settable later.
 */
namespace Calmeria.Cargo.Reminders
{
    public class PositionReminderInfoCargo
    {
        public PositionReminderInfoCargo(int employeeId, long positionId, string email, string languageCode)
		{
			EmployeeId = employeeId;
			PositionId = positionId;
			Email = email;
			LanguageCode = languageCode;
		}

        public int EmployeeId { get; set; }

        public long PositionId { get; set; }

        public string Email { get; set; }

        public string LanguageCode { get; set; }
    }
}
