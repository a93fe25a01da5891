namespace Calmeria.Cargo
{
    /// <summary>
    /// Values 3 and 4 combine others: 3 shows Kostnadssted then Monstring, 4 shows JobbProduksjon
    /// then Monstring.
    /// </summary>
    public enum DayStartExtras
    {
        // Monstringstekst i tillegg til tid.   Eksempel:  '07:45 - Produksjon'
        Monstring = 0,
        // Kost/kan-sted i tillegg til tid.   Eksempel:  '07:45 - 11'
        Kostnadssted = 1,
        // Jobbnr/prod-kode i tillegg til tid.   Eksempel:  '07:45 - 10956'
        JobbProduksjon = 2,
        // Kost/kan-sted og monstringstekst i tillegg til tid.   Eksempel:  '07:45 - 11 - Produksjon'
        KostnadsstedOgMonstring = 3,
        // Jobbnr/prod-kode og monstringstekst i tillegg til tid.   Eksempel:  '07:45 - 10956 - Produksjon'
        JobbProduksjonOgMonstring = 4
    }
}
