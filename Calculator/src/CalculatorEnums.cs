namespace Calculator
{
    /// <summary>
    /// Result categories the overtime rounding and transfer use that CalculatorConstants does not
    /// hold. No caller or comment gives the numbers of Satslonn, VakttidFerie and
    /// UtbetalersOvertidEkstra; they take numbers that no other category of the calculator uses.
    /// </summary>
    public enum Kategorier
    {
        Satslonn = 30,
        VakttidFerie = 31,
        UtbetalersOvertidEkstra = 32
    }

    /// <summary>
    /// The first of the codes 10 to 13 the min/max overtime rules step through: overtid (10) counts
    /// as normal time (CalculatorConstants.Category1_NormalTime); 11 to 13 are the overtime
    /// categories, where an excess moves from one to the next.
    /// </summary>
    public enum SystemOTKategoriKode
    {
        overtid = 10
    }

    /// <summary>
    /// How an attendance code without a fixed category is booked (OvertidsKodeCargo.SoneKat): 0
    /// follows the zones of the day, 1 books all on the zone the attendance starts in.
    /// </summary>
    public enum EnumOvertimekode
    {
        LOpsoner = 0,
        STartsone = 1
    }
}
