namespace Calculator
{
    /// <summary>
    /// Overtime result categories, numbered as the calculator's comments give them: 4 is overtime
    /// without extra pay, 11 to 14 are the paid overtime categories (CalculatorConstants
    /// Category11 to Category14).
    /// </summary>
    public enum OvertidsTyper
    {
        OtUtenTillegg = 4,
        Ot11 = 11,
        Ot12 = 12,
        Ot13 = 13,
        Ot14 = 14
    }

    /// <summary>
    /// Result categories the overtime rounding and transfer use. Ot1Lonn to Ot4Lonn are the
    /// time-off counterparts of Ot11 to Ot14 (CalculatorConstants.TimeOffCategoryOffset below
    /// them); 21 and 22 are the modified-time categories. No caller or comment gives the numbers
    /// of Satslonn, VakttidFerie and UtbetalersOvertidEkstra; they take numbers that no other
    /// category of the calculator uses.
    /// </summary>
    public enum Kategorier
    {
        Ot1Lonn = 5,
        Ot2Lonn = 6,
        Ot3Lonn = 7,
        Ot4Lonn = 8,
        Modifisert = 21,
        ModifisertIkkeOvertid = 22,
        Satslonn = 30,
        VakttidFerie = 31,
        UtbetalersOvertidEkstra = 32
    }

    /// <summary>
    /// Categories the min/max overtime rules step through: overtid (10) counts as normal time,
    /// and an excess moves from one overtime category to the next (11 to 12 to 13).
    /// </summary>
    public enum SystemOTKategoriKode
    {
        normaltid = 1,
        overtid = 10,
        overtid1 = 11,
        overtid2 = 12,
        overtid3 = 13
    }

    /// <summary>
    /// Cost-centre row types of a position (AnsattKostnadsStedCargo.KstedType): 0 is the
    /// position's own, fixed cost centre.
    /// </summary>
    public enum KostnadStyper
    {
        Arbeidssted = 0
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

    /// <summary>
    /// Result categories the break rules read: normal time, and flex, where break flex is booked.
    /// </summary>
    public static class RangeConfig
    {
        public enum TimesType
        {
            RegularHours = 1,
            BreakFlextime = 2
        }
    }
}
