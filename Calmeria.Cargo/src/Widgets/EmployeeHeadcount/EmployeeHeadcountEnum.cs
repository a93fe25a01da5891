namespace Calmeria.Cargo.Widgets.EmployeeHeadcount
{
    /// <summary>
    /// Widgets type for the Headcount.
    /// </summary>
    public enum EmployeeHeadcountEnum
    {
        /// <summary>
        /// Shows only the joined team members
        /// </summary>
        Joined,
        /// <summary>
        /// Shows only team members who recently resigned
        /// </summary>
        Left,
        /// <summary>
        /// Shows total team members.
        /// </summary>
        Total
    }
}
