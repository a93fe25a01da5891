/*
 * One position to notify, with its employee and department ids, optional scheme number, message
 * day count and language code.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Notification
{
    public class NotificationModel
    {
        public int EmployeeId { get; set; }

        public long ExternalEmployeeId { get; set; }

        public long PositionId { get; set; }

        public int DepartmentId { get; set; }

        public int? SchemeNr { get; set; }

        public int DaysForMsgs { get; set; }

        public string LanguageCode { get; set; }
    }
}
