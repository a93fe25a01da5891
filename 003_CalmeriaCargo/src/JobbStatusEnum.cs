namespace Calmeria.Cargo
{
    /// <summary>
    /// Values span -20 to 4; Arbeid is 0 and so the default.
    /// </summary>
    public enum JobbStatusEnum
    {
        FerdigTotaltFerdigUtGaatt = -20,
        Alle = -10,
        Planlagt = -1,
        Arbeid = 0,
        Stoppet = 1,
        Ferdig = 2,
        TotaltFerdige = 3,
        Utgaatt = 4
    }
}
