namespace Calmeria.Cargo.Employee
{
    /// <summary>
    /// DataTyper for "position" som overstyres av klientapp.
    /// </summary>
    public enum PositionDataType
    {
        /// <summary>
        /// Alle stemplinger
        /// </summary>
        Registrations = 1,
        /// <summary>
        /// Ansatt dato og ansattperiode (maskindata)
        /// </summary>
        AnsattDato = 2,
        /// <summary>
        /// Jobb ansatt dato og ansattperiode (maskindata)
        /// </summary>
        AnsattDatoJobb = 3,
        /// <summary>
        /// Alle dagsberegninger
        /// </summary>
        DailyResults = 4,
        /// <summary>
        /// Vakt som etter offentliggjøring faktisk mottas av ansatt
        /// </summary>
        PublishedShift = 5,
        /// <summary>
        /// Values 6 to 18 are stored codes; keep their numbers when adding members.
        /// </summary>
        VariableExtras = 6,
        ResultsCorrections = 7,
        /// <summary>
        /// Avvik (planlagte fravær).
        /// </summary>
        DeviationsCalendars = 8,
        SickLeave = 9,
        CalculatedAbsence = 10,
        /// <summary>
        /// Vakt i reservelisten (for vikarsøkevisning).
        /// </summary>
        ShiftReserve = 11,
        /// <summary>
        /// Vakt der ansatt er melding på.
        /// </summary>
        ShiftRequest = 12,
        /// <summary>
        /// Project allocation codes 13 to 16 come in export and external pairs.
        /// </summary>
        ExportProjectAllocation = 13,
        ExportProjectAllocationDay = 14,
        ExternalProjectAllocationLog = 15,
        ExternalProjectAllocation = 16,
        PlannedAbsence = 17,
        DeviationsCalendarsHistory = 18,
        /// <summary>
        /// Work Schedule Overview filtered with Planned Days only.
        /// </summary>
        WorkScheduleOverviewDay = 19
    }
}
