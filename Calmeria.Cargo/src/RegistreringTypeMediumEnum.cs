namespace Calmeria.Cargo
{
    /// <summary>
    /// Each value carries a two-letter code in its comment; keep both in step when editing.
    /// </summary>
    public enum RegistreringTypeMediumEnum
    {
        WebOnline = 0,  //WM = WebMobil online terminal
        WindowsOnline = 1,  //OC = online windows klient
        Terminal = 2,  //ST = Stempel Terminal
        HaandTerminal = 3,  //HT = Håndstempelterminal
        Korreksjon = 4,  //ME = Korreksjon
        OnlineOppmoeteKorreksjon = 5,  //OO = Korreksjon frå online terminal av registrering, utført av WTKorreksjoner.exe 
        EksterntSystem = 6,  //ES = Stempling kommer frå eksterne system
        Mobile = 7,  //MO = Mobile device stemplings
        Samtaleterminal = 8,  //no code: saved as delivered, with no job handling or checks
        System = 9,  //no code: not implemented
        Tidsparing = 10,  //no code: not implemented
        manboxApp = 11,  //no code: not implemented for attendance codes
        ponstidwfKlokke = 12,  //no code: not implemented for attendance codes
    }
}
