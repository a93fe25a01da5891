/*
 * Basic data lists numbered 0 to 22 without gaps, so a new list takes 23. Several values are
 * variants of another list: category lists narrowed by kind, a job list that adds finished and
 * expired jobs, and a second department list.
 */
namespace Calmeria.Cargo
{
    public enum GrunndataListeEnum
    {
        Fravaerkodeliste = 0,
        Overtidskodeliste = 1,
        Jobbliste = 2,
        Kostnadsstedliste = 3,
        Registreringstypeliste = 4,
        VariabeltTilleggliste = 5,
        KategoriListe = 6,
        KategoriListeUtenEgendefinerteTillegg = 7,
        BrukerListe = 8,
        Beregningsskjema = 9,
        SumTimerKategorier = 10,
        SumOvertidKategorier = 11,
        JobblisteMedFerdigeTotaltFerdigeUtgaatteJobber = 12,
        KategoriListeOvertid = 13,
        KategoriListeTillegg = 14,
        AvdelingListe = 15,
        FirmaListe = 16,
        CalenderSeriesList = 17,
        SchemaSeriesList = 18,
        KategoriListeUtenFravaer = 19,
        KategoriListeFravaer = 20,
        AvdelingListeAlfa = 21,
        ShiftPlanList = 22,
    }
}
