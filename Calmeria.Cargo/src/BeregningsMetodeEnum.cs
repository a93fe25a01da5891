namespace Calmeria.Cargo
{
    /// <summary>
    /// Starts at 1; the default 0 matches none of the three methods.
    /// </summary>
    public enum BeregningsMetodeEnum
    {
        Resultat = 1,  //Kun resultat registreringer legges i resultattabellen
        Saldo = 2,  //Kun saldo registreringer legges i saldotabellen
        Antall = 3,  //Kun antall registreringer legges i antalltabellen
    }
}
