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
        Auto = 8,
        Beregning = 9,
        Lbs = 10,
        Office = 11,
        PcTerminalI = 12,
        Samtaleterminal = 13,
        Scannetterminal = 14,
        System = 15,
        Terminalbruker = 16,
        Tidsparing = 17,
        klokkeknapp = 18,
        manbox = 19,
        manboxApp = 20,
        ponstidwfKlokke = 21,
        wtvdotnet = 22,
        wtwebdotnet = 23,
    }
}
