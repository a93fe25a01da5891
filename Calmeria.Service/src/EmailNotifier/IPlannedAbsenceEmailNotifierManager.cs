/*
 * Contract for planned-absence emails sent on saving, updating, approval changes and approval with
 * a calendar appointment. Saving and updating take the same parameters: the acting employee and
 * position id, the absence list, a link, the absence code and the date type. The approval methods
 * instead take one absence, an id and the manager's name.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kalender;

namespace Calmeria.Service.EmailNotifier {
    public interface IPlannedAbsenceEmailNotifierManager {
        void SendEmailOnSavingPlannedAbsence(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId, List<FravaersPlanCargo> absences, string linkToRequestedPlannedAbsence, FravaerskodeCargo absenceCodeCargo, AbsenceDateType absenceType);
        void SendEmailOnUpdatingPlannedAbsence(EmployeeCargo loggedOnEmployee, long loggedOnUserPositionId, List<FravaersPlanCargo> absences, string linkToRequestedPlannedAbsence, FravaerskodeCargo absenceCodeCargo, AbsenceDateType absenceType);

        /// <summary>
        /// Only the first five arguments are required. originalAbsence, absenceCodeCargo and
        /// recurrenceModel default to null and wholeRecurrence to false, while
        /// includeCalendarInvite defaults to true, so callers that leave it out pass true.
        /// </summary>
        void SendOutEmailNotificationForNewAbsenceWithOutlookCalendarAppointment(string method, EmployeeCargo employee, Guid id,
            FravaersPlanCargo editedAbsence, FravaersPlanCargo originalAbsence = null, FravaerskodeCargo absenceCodeCargo = null, CalendarRecurrenceModel recurrenceModel = null, bool wholeRecurrence = false, bool includeCalendarInvite = true);

        void SendEmailOnChangingPlannedAbsenceApproval(EmployeeCargo employee, Guid id, string managerName, FravaersPlanCargo absence, string linkToAbsencePlan, FravaerskodeCargo absenceCodeCargo = null, bool sendOnlyAfterMnagerApproval = false);

        void SendEmailOnApprovingPlannedAbsenceWithOutlookAppointment(EmployeeCargo employee, Guid id, string managerName, FravaersPlanCargo absence, string linkToAbsencePlan, FravaerskodeCargo absenceCodeCargo = null);
    }
}
