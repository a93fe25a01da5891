namespace Calmeria.Cargo
{
    /// <summary>
    /// Alle and UtenEgendefinerteTillegg are negative, outside the 0 to 5 range.
    /// </summary>
    public enum KategoriTypeEnum
    {
        Alle = -10,
        UtenEgendefinerteTillegg = -9,
        fleksitid = 0,
        normaltid = 1,
        overtid = 2,
        tillegg = 3,
        fravaer = 4,
        UtenFravaer = 5,
        AbsenceRegistrationCategories = 6,
        CustomAllowanceCategories = 7,
        Lønnart = 11,
        None = 12,
        Pluss = 13,
        Reisetid = 14,
        SMART = 15,
        SumKategori = 16,
        VisningsModus = 20,
    }
}
