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
        Alle_bunnverdier_pfeltill_hov_et_tilgitt_system = 6,
        PfelterMedJobbOppretting = 7,
    }
}
