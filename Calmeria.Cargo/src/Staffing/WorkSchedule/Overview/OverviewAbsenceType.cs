namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public enum OverviewAbsenceType
    {
        /// <summary>
        /// Source of an absence shown in the overview.
        /// </summary>
        Registration = 0,           //absence registration
        Planned = 1,                //planned absence
        SickLeave = 2               //sick leave
    }
}
