namespace Calmeria.Cargo.Enhet
{
    using Calmeria.Cargo.Person;

    /// <summary>
    /// Milestone widget kinds; numbering starts at 1, so a default 0 is not a valid kind.
    /// </summary>
    public enum MilestoneWidgetType
    {
        /// <summary>
        /// Display the current birthdays for all employees (for the department selected)
        /// </summary>
        Birthday = 1,
        /// <summary>
        /// Display the work anniversary for all employees (for the department selected)
        /// </summary>
        WorkAnniversary = 2,
        /// <summary>
        /// Display the new hires for the day (for all employees in the department selected)
        /// </summary>
        NewHires = 3,
        /// <summary>
        /// Display the resignations (for all employees in the department selected)
        /// </summary>
        Resignations = 4

    }
}
