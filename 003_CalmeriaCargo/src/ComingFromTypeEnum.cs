namespace Calmeria.Cargo
{
    /// <summary>
    /// Explicit values 0 to 4; Corrections, as 0, is the default.
    /// </summary>
    public enum ComingFromTypeEnum
    {
        Corrections = 0,
        ShiftPlan = 1,
        Terminal = 2,
        WorkScheduleOverview = 3,
        ChangeCalculationSchemes = 4,
        AutoRegistrering = 5,
        BomStempling = 6,
        FROM_OVERVIEW_SCHEME_OVERRIDE = 7,
        Kalender = 8,
        NA = 9,
        NotSet = 10,
        Position = 11,
        ShiftTilordning = 12,
        Werktid = 13,
    }
}
