namespace Calmeria.Cargo
{
    /// <summary>
    /// Only the first two values are explicit; the rest count on from 1, e.g.
    /// RequestedPlannedAbsence is 2 and ShiftPublished 21, so inserting a member renumbers all that
    /// follow.
    /// </summary>
    public enum NotificationTypeEnum
    {
        AbsenceWarning = 0,  //Violations regarding the absence rules in WinTid
        CategoryWarning = 1,  //Traffic light violations
        RequestedPlannedAbsence,
        AXIntegrationNotification,
        NotificationOnSaveAbsence,
        SickLeaveCheckpoints,
        Birthday,
        AMLSMSWarning,
        ManagerHasWarnings,  //Emails to managers if employee beaks some traffic lights
        EmployeeDeadlineNotifReminder,
        EmployeeDeadlineEmailReminder,
        ManagerDeadlineNotifReminder,
        ManagerDeadlineEmailReminder,
        VacationTransferRequestNotification,
        VacationTransferRequestEmail,
        PlannedAbsenceDeclined,
        PlannedAbsenceApproved,
        PlannedAbsenceApprovalRemoved,
        UserDefinedNotification,  //User defined notifications in the notification archive
        ShiftUnassigned,
        ShiftAssigned,
        ShiftPublished
    }
}
