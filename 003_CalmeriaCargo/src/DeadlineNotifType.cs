namespace Calmeria.Cargo
{
    /// <summary>
    /// Numbered from 1; the default 0 is not a valid kind.
    /// </summary>
    public enum DeadlineNotifType
    {
        DaysBeforeDeadline = 1,
        DaysAfterDeadline = 2,
        DaysAfterDeadlineRepeating = 3,
        Information = 4,
        RelativtTilAntMinutterEtterGodkjenningsperiode = 5,
        RelativtTilDeadlineDatoen = 6,
        RelativtTilGodkjenningsperiode = 7,
        Reminder = 8,
        Warning = 9,
    }
}
