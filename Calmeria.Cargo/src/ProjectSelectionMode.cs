namespace Calmeria.Cargo
{
    /// <summary>
    /// Value 4 is unused; PfieldAddition is 5.
    /// </summary>
    public enum ProjectSelectionMode
    {
        Dropdown = 0,
        Autocomplete = 1,
        PfieldSearch = 2,
        AbsenceAndCategoryWageTypeDropdowns = 3,
        PfieldAddition = 5,
    }
}
