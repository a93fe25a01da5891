namespace Calmeria.Cargo.DataMonitor
{
    /// <summary>
    /// Enumeration specifying the data types WinTid may use in
    /// a DataMonitor.
    /// </summary>
    public enum WinTidDataType
    {
        /// <summary>
        /// Data type Absence.
        /// </summary>
        Absence = 0,
        /// <summary>
        /// Data type SickLeave.
        /// </summary>
        SickLeave = 1,
        /// <summary>
        /// Data type ShiftPlan.
        /// </summary>
        ShiftPlan = 2,
        /// <summary>
        /// Data type Calendar.
        /// </summary>
        Calendar = 3,
		/// <summary>
		/// Data type DayScheme.
		/// </summary>
		DayScheme = 4,
        /// <summary>
        /// Data type StaffingShift.
        /// </summary>
        StaffingShift = 5,
        /// <summary>
        /// Data type Staffing Shift Request.
        /// </summary>
        StaffingShiftRequest = 6,
        /// <summary>
        /// Data type Approval.
        /// </summary>
        Approval = 7,
        /// <summary>
        /// Data type StaffingNote.
        /// </summary>
        StaffingNote = 8
    }
}
