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
        Utgaatt = 4,
        ActiveAndFuture = 5,
        Aktiv = 6,
        AktivIkkeSpesifisert = 7,
        Arbeidsstart = 8,
        Avbrutt = 9,
        Avsluttet = 10,
        AvsluttetOgSperret = 11,
        AvsluttetUtenUtstempling = 12,
        DelvisFerdig = 13,
        Fremtid = 14,
        Godkjent = 15,
        Ledig = 16,
        None = 17,
        Ok = 18,
        Pagaar = 19,
        PauseFase = 20,
        SperretMenIkkeAvsluttet = 21,
        Stengt = 22,
        StoppetKlar = 23,
        Ubehandlet = 24,
    }
}
