namespace Calmeria.Cargo
{
    /// <summary>
    /// Starts at 1; no member has the value 0, the default.
    /// </summary>
    public enum DeadlineMessageVariableEnum
    {
        DeadlineDate = 1,
        ApprovalPeriod = 2,
        DeadlineType = 3,
        ApprovalPeriodType = 4,
        DATO = DeadlineDate,
        Deadline_ApprovalPeriodOfDeadline = ApprovalPeriod,
        Deadline_DateOfTheDeadline = DeadlineDate,
        Deadline_DeadlineType = DeadlineType,
        FRIST_TYPE = DeadlineType,
        PERIODE = ApprovalPeriod,
        PERIODE_TYPE = ApprovalPeriodType,
        Deadline_NameOfPeriodThatIsApproved = 5,
    }
}
