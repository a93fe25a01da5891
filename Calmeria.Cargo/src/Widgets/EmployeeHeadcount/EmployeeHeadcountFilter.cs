namespace Calmeria.Cargo.Widgets.EmployeeHeadcount
{
    /// <summary>
    /// Widgets filter for Headcount.
    /// </summary>
    public enum EmployeeHeadcountFilter
    {
        /// <summary>
        /// To show only team/person who has recently joined.
        /// </summary>
        ShowJoined,
        /// <summary>
        /// To show only team/person who has recently resigned.
        /// </summary>
        ShowResigned,
        /// <summary>
        /// To show all team/person
        /// </summary>
        ShowTotal,
    }
}
