namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Enumerator with criterions of performing a sort. The sort happens in the export file.
    /// </summary>
    public enum ExportSetupSortingCriteriaEnum
    {
        /// <summary>
        /// Field used for sorting rows in the export file.
        /// </summary>
        ExternalEmployeeId = 0,
        Pfield1 = 1,
        Pfield2 = 2,
        Pfield3 = 3,
        Pfield4 = 4,
        Pfield5 = 5,
        EmployeePositionId = 6
    }
}
