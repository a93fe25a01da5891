namespace Calmeria.Cargo.DataCollection
{
    /// <summary>
    /// Reply kinds a terminal can request; the numeric values are the codes exchanged, so existing
    /// members must keep their numbers.
    /// </summary>
    public enum OnlineReplyTypeEnum
    {
		/// <summary>
		/// FixedText, True/False or int value. 1 = Yes, -1 = No
		/// </summary>
		FixedText = 0,
		/// <summary>
		/// GID MA 1100 NA 0
		/// </summary>
		EmployeeName = 1,
		/// <summary>
		/// GID MA 1100 TI 0
		/// </summary>
		EmployeeNameAndBalance = 2,
		/// <summary>
		/// GID MA 0000 TI 0
		/// </summary>
		Balance = 3,
		/// <summary>
		/// DayRegStatus MA 1100 NA 0
		/// </summary>
		OnlineCalculation = 4,
		/// <summary>
		/// Value 5 is held as a placeholder so the members after it keep their codes.
		/// </summary>
		NotInUse = 5,
		/// <summary>
		/// AbsenceCode.abbreviation
		/// </summary>
		AbsenseCodeText = 6,
		/// <summary>
		/// OverTimeCode.abbreviation
		/// </summary>
		OverTimeCodeText = 7,
        /// <summary>
        /// is a Cargo. (normally SalaryList and DailyResultsList).
        /// </summary>
        Balances = 8,
        /// <summary>
        /// JobName
        /// </summary>
        JobName = 9,
        /// <summary>
        /// Project field 1
        /// </summary>
        Pfield1 = 10,
        /// <summary>
        /// Project field 2
        /// </summary>
        Pfield2 = 11,
        /// <summary>
        /// Project field 3
        /// </summary>
        Pfield3 = 12,
        /// <summary>
        /// Project field 4
        /// </summary>
        Pfield4 = 13,
        /// <summary>
        /// Project field 5
        /// </summary>
        Pfield5 = 14,
        /// <summary>
        /// Employee name and Salary Group balance
        /// </summary>
        EmployeeNameAndBalanceForCategoryInSalaryGroup = 15,
        /// <summary>
        /// Job Cost Center Name
        /// </summary>
        CostCenterName = 16,
        /// <summary>
        /// Combined Job Name, Job No and Defects
        /// </summary>
        JobNameWithNumbersAndDefects = 17

    }
}
