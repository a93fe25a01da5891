/*
 * String constants give one display name per scheduler program type. Each member is a const, so
 * the compiler copies its value into every assembly that uses it. A changed string therefore
 * reaches other assemblies only after they are rebuilt. Comparing with == or string.Equals without
 * options is ordinal and case-sensitive, so a value that differs only in case or in one letter is
 * a different name.
 */
namespace Calmeria.Cargo.WintidScheduler
{
    /// <summary>
    /// Constant strings defining the small programs and their names as they
    /// appear in the user interface.
    /// </summary>
    [System.Serializable()]
    public static class ProgramTypeConstants
    {
        /// <summary>
        /// Unlike enum members, these carry no numeric order, so adding or moving one changes no
        /// other member.
        /// </summary>
        public const string Calculation = "Beregningsprogram";
        public const string Absencecalculation = "Berfravaer";
        public const string Absencecheck = "fravsjekk";
        /// <summary>
        /// Several values contain non-ASCII letters such as Å and ø, so any storage or transfer of
        /// them must keep Unicode intact.
        /// </summary>
        public const string Makeyearcalendar = "Årskalender";
        public const string MakeMovableHolidays = "Helligdager";
        public const string Deleteyearcalendar = "Sletting av årskalender";
        public const string Deletemovablehollidays = "Sletting av helligdager";
        public const string Deleteindata = "Sletting av inndata";
        public const string Deletetimedata = "Sletting av tidsdata";
        public const string Deleteendedjobs = "Sletting av jobber";
        public const string DeleteEmployees = "Sletting av sluttede";
        public const string Wintersummertime = "Sommer/Vintertid";
        public const string Deleteperiods = "Sletting av perioder";
        public const string Deletecalendar = "Sletting av kalender";
        public const string Makecalendar = "Kalender";
        public const string DeleteLog = "Sletting av logg";
        public const string AbsenceTess = "TESS tilbakekomst";
        public const string SickLeaveFollowUp = "Sykeoppfølging";
        public const string CategoryWarning = "Kategorivarsler";
        /// <summary>
        /// From this member on, the display names are in English rather than Norwegian.
        /// </summary>
        public const string EmailNotificationsForUnapprovedDay = "Email notifications for unapproved days";
        public const string ShiftPlan = "ShiftPlan";
        public const string ExportToDataWareHouse = "ExportToDataWareHouse";
        public const string ArchiveTotals = "ArchiveTotals";
        public const string DeleteAtResignDate = "Delete at resign date";
        public const string AMLCalculation = "AML Calculation";
        public const string EmployeeDeadlineRemindersAndWarnings = "Employee Deadline Reminders and Warnings";
        public const string ManagerDeadlineRemindersAndWarnings = "Manager Deadline Reminders and Warnings";
        public const string NotifyManagersOfFailedExportTransactions = "Notify managers of failed export transactions";
        public const string ExportToApiResendUnconfirmedTransactions = "Export to api resend unconfirmed transactions";
        public const string SendAmlViolationWarnings = "Send WEA Violation Warnings";
        public const string MpsExport = "MPS Export";
    }
}
