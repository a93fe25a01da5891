namespace Calmeria.Cargo
{
    #region Enums

    /// <summary>
    /// AbsenceState
    /// </summary>
    public enum AbsenceApprovalStatus
    {
        /// <summary>
        /// Absence has not yet been Approved or Declined
        /// </summary>
        NotApproved = 0,
        /// <summary>
        /// Absence isApproved
        /// </summary>
        Approved = 1,
        /// <summary>
        /// Absence has been Declined
        /// </summary>
        Declined = 2
    }

    /// <summary>
    /// Denied is the outcome that goes with AbsenceCheckException, which carries the result to the
    /// caller; a planned absence that is Denied stops its save and the user may save anyway.
    /// Passed is the default of a new result.
    /// </summary>
    public enum AbsenceCheckReturnValue
    {
        Passed = 0,             //Absence IS approved
        PassedWithMessage = 1,  //Absence IS approved - warning is send to user.
        Denied = 2              //Absence is NOT approved AbsenceCheckException is throwm
    }

    public enum AbsenceCodeFlexitimeUpdateTypeEnum
    {
        FlexPresent = 0,
        FlexNotPlussTime = 1,
        AbsenceRemovesFlexTime = 2,
    }

    public enum AbsenceCheckTypeEnum
    {
        NoAbsenceCheck = 0,
        CheckSickChild = 1,
        CheckSelfDeclared = 2,
        CheckDoctor = 3,
        CheckVacation = 4,
        CheckVacationWithoutPay = 5
    }

    /// <summary>
    /// The numeric values are not in severity order (Ok is 1, OkButShowMessage is 0), so compare by
    /// name rather than by number.
    /// </summary>
    public enum AbsenceCheckEnum
    {
        OkButShowMessage = 0,
        Ok = 1,
        MaximumReached = 2,
        MaximumExceeded = 3,
        SickLeaveOrChildSick = 4,
        SecondLast = 5
    }

    #endregion Enums
}
