namespace Calmeria.Cargo
{
    /// <summary>
    /// Values span -30 to 4; Arbeid is 0 and so the default. The negative values below -1 are
    /// list modes, never stored as a job status.
    /// </summary>
    public enum JobbStatusEnum
    {
        ActiveAndFuture = -30,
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
