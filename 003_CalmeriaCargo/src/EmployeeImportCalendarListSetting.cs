namespace Calmeria.Cargo
{
    /// <summary>
    /// Default is 0 both by name and by value.
    /// </summary>
    public enum EmployeeImportCalendarListSetting
    {
        Default,
        Ignore,
        Overwrite,
        Correct = 3,
        Delete = 4,
        ImportSettingColumnFalse = 5,
        ImportSettingColumnTure = 6,
        RejectConflict = 9,
        UpdateIfConflict = 11,
    }
}
