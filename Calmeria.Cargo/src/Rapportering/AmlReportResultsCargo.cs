using System;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// AML rapporten resultater
    /// Befolkes på database laget, og kan returneres til web laget for visning.
    /// </summary>
    [Serializable]
    public class AmlReportResultsCargo
    {
        /// <summary>
        /// Winded employee id from database (person_employment_id!)
        /// </summary>
        public Int32 EmployeeId { get; set; }

        /// <summary>
        /// Winded position Id from database (position_id)
        /// </summary>
        public Int64 PositionId { get; set; }

        /// <summary>
        /// Winded employee id for external systems. Imported from external systems and returned to them in integration API.
        /// </summary>
        public Int64 ExternalEmployeeId { get; set; }

        /// <summary>
        /// Dato winted in SetVariable_Aml_Max in database.
        /// </summary>
        public DateTime CalculatedDate { get; set; }

        /// <summary>
        /// Names are readonly and set only by the full constructor. The parameterless constructor
        /// leaves both null, so EmployeeName then reads ", ".
        /// </summary>
        private readonly string _firstName;
        private readonly string _lastName;

        /// <summary>
        /// Winded department id
        /// </summary>
        public Int32 DepartmentId { get; set; }

        /// <summary>
        /// Winted Department No in alphanumeric format
        /// </summary>
        public string DepartmentIdAlpha { get; set; }

        /// <summary>
        /// Winted department name
        /// </summary>
        public string DepartmentName { get; set; }

        /// <summary>
        /// Variable stating if drag jobs are included in calculation
        /// </summary>
        public bool IsFutureSum { get; set; }

        #region OvertimeRules

        /// <summary>
        /// Overtime Todday, returned in hours
        /// </summary>
        public Double OvertimeToday { get; set; }
        /// <summary>
        /// Overtime current week, returned in hours
        /// </summary>
        public Double OvertimeCurrentWeek { get; set; }
        /// <summary>
        /// Overtime during current week, valid after stipulated worktime conditions
        /// </summary>
        public Double OvertimeCurrentWeekStipulated { get; set; }
        /// <summary>
        /// Overtime 4 weeks
        /// </summary>
        public Double Overtime4Weeks { get; set; }
        /// <summary>
        /// Overtime 26 weeks
        /// </summary>
        public Double Overtime26Weeks { get; set; }
        /// <summary>
        /// Overtime 52 weeks
        /// </summary>
        public Double Overtime52Weeks { get; set; }

        /// <summary>
        /// Flag is over is there is a violation in OvertimeCurrentWeek
        /// </summary>
        public bool ViolationOvertime1Week{ get; set; }
        /// <summary>
        /// Flag is over is there is a violation in Overtime4Weeks
        /// </summary>
        public bool ViolationOvertime4Weeks { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in Overtime26Weeks
        /// </summary>
        public bool ViolationOvertime26Weeks { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in Overtime52Weeks
        /// </summary>
        public bool ViolationOvertime52Weeks { get; set; }


        #endregion OvertimeRules

        #region CollectiveAgreementWorktimeRules

        /// <summary>
        /// Collective agreement hours, today
        /// </summary>
        public Double WorkhoursToday { get; set; }
        /// <summary>
        /// Collective agreement hours, current week
        /// </summary>
        public Double WorkhoursCurrentWeek { get; set; }
        /// <summary>
        /// Collective agreement hours, actual 8 weeks average
        /// </summary>
        public Double Workhours8WeeksActual { get; set; }
        /// <summary>
        /// Collective agreement hours, stipulated 8 weeks average 
        /// </summary>
        public Double Workhours8WeeksStipulated { get; set; }

        /// <summary>
        /// Flag is over is there is a violation in WorkhoursToday
        /// </summary>
        public bool ViolationWorkhoursToday { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in WorkhoursCurrentWeek
        /// </summary>
        public bool ViolationWorkhoursWeek { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in stipulated work hours for the current week
        /// </summary>
        public bool ViolationWorkhoursWeekStipulated { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in WorkHoursToday 26 weeks average 
        /// </summary>
        public bool Violation26WeeksAverage { get; set; }
        /// <summary>
        /// Flag is over is there is a violation in WorkHoursToday 52 weeks average 
        /// </summary>
        public bool Violation52WeeksAverage { get; set; }

        /// <summary>
        /// Flag is over is there is a violation in work hours 8 weeks average 
        /// </summary>
        public bool ViolationWorkhours8WeekAvg { get; set; }

        #endregion CollectiveAgreementWorktimeRules

        #region CollectiveAgreementRestRules

        /// <summary>
        /// Flag is over is there is a violation in ViolationRestDay 
        /// </summary>
        public bool ViolationRestDay { get; set; }
        
        /// <summary>
        /// Winded time in hours for violation in RestDay
        /// </summary>
        public Double ViolationRestDayHours { get; set; }

         /// <summary>
        /// Flag is over is there is a violation in ViolationRestWeek 
        /// </summary>
        public bool ViolationRestWeek { get; set; }

        /// <summary>
        /// Winded time in hours for violation in RestWeek
        /// </summary>
        public Double ViolationRestWeekHours { get; set; }

        #endregion CollectiveAgreementRestRules


        /// <summary>
        /// Id from database table AML_Setup
        /// </summary>
        public int SetupId { get; set; }

        /// <summary>
        /// Employees fullname in format LastName, FirstName
        /// </summary>
        public String EmployeeName => _lastName + ", " + _firstName;

        /// <summary>
        /// Leaves the names unset and every value at its default. Used for serialization or partial
        /// filling.
        /// </summary>
        public AmlReportResultsCargo()
        {
        }

        /// <summary>
        /// Parameter order must match the data-layer call exactly. Many neighbouring parameters are
        /// bools or doubles of the same type, so a swapped pair still compiles but puts flags in
        /// the wrong columns.
        /// </summary>
        public AmlReportResultsCargo(int employeeId, long positionId, long externalEmployeeId, DateTime calculatedDate, string firstName, string lastName,
            int departmentId, string departmentIdAlpha, string departmentName, 
            bool isFutureSum, double overtimeToday, double overtimeCurrentWeek, double overtimeCurrentWeekStipulated, double overtime4Weeks, double overtime26Weeks, double overtime52Weeks, bool violationOvertime1Week, bool violationOvertime4Weeks, bool violationOvertime26Weeks, bool violationOvertime52Weeks,
            double workhoursToday, double workhoursCurrentWeek, double workhours8WeeksActual, double workhours8WeeksStipulated, bool violationWorkhoursToday, bool violationWorkhoursWeek, bool violationWorkhoursWeekStipulated, bool violation26WeeksAvg, bool violation52WeeksAvg,
            bool violationRestDay, double violationRestDayHours, bool violationRestWeek, double violationRestWeekHours, int setupId, string userComment, string handledByUserId, DateTime handledDateTime, DateTime? positionEndDate, bool violationWorkhours8WeekAvg)
        {
            EmployeeId = employeeId;
            PositionId = positionId;
            ExternalEmployeeId = externalEmployeeId;
            CalculatedDate = calculatedDate;
            _firstName = firstName;
            _lastName = lastName;
            DepartmentId = departmentId;
            DepartmentIdAlpha = departmentIdAlpha;
            DepartmentName = departmentName;
            IsFutureSum = isFutureSum;
            OvertimeToday = overtimeToday;
            OvertimeCurrentWeek = overtimeCurrentWeek;
            OvertimeCurrentWeekStipulated = overtimeCurrentWeekStipulated;
            Overtime4Weeks = overtime4Weeks;
            Overtime26Weeks = overtime26Weeks;
            Overtime52Weeks = overtime52Weeks;

            // Each violation flag is stored as given and is not worked out from the hour totals
            // above.
            ViolationOvertime1Week = violationOvertime1Week;
            ViolationOvertime4Weeks = violationOvertime4Weeks;
            ViolationOvertime26Weeks = violationOvertime26Weeks;
            ViolationOvertime52Weeks = violationOvertime52Weeks;

            WorkhoursToday = workhoursToday;
            WorkhoursCurrentWeek = workhoursCurrentWeek;
            Workhours8WeeksActual = workhours8WeeksActual;
            Workhours8WeeksStipulated = workhours8WeeksStipulated;
            ViolationWorkhoursToday = violationWorkhoursToday;
            ViolationWorkhoursWeek = violationWorkhoursWeek;
            ViolationWorkhoursWeekStipulated = violationWorkhoursWeekStipulated;
            // The constructor parameters are named ...Avg, but the properties they fill are named
            // ...Average.
            Violation26WeeksAverage = violation26WeeksAvg;
            Violation52WeeksAverage = violation52WeeksAvg;

            ViolationRestDay = violationRestDay;
            ViolationRestDayHours = violationRestDayHours;
            ViolationRestWeek = violationRestWeek; 
            ViolationRestWeekHours= violationRestWeekHours;

            SetupId = setupId;

            // The comment-handling fields are declared after the constructor. They are still part
            // of this same object.
            UserComment = userComment;
            HandledByUserId = handledByUserId;
            HandledDateTime = handledDateTime;
            // Null means the position has no end date; callers must handle the null case.
            PositionEndDate = positionEndDate;
            // This last parameter fills the 8-week average flag that is declared inside the
            // worktime region.
            ViolationWorkhours8WeekAvg = violationWorkhours8WeekAvg;
        }

        /// <summary>
        /// User comment
        /// </summary>
        public string UserComment { get; set; }
        /// <summary>
        /// Id on the user making the user comment
        /// </summary>
        public string HandledByUserId { get; set; }
        /// <summary>
        /// Date and time for the comment 
        /// </summary>
        public DateTime HandledDateTime { get; set; }

        /// <summary>
        /// Position end date, used to check sorting for future AML jobs. Also used for decisions regarding ADMIN updated future jobs
        /// </summary>
        public DateTime? PositionEndDate { get; set; }
    }


}
