/*
 * Six groupings numbered 1 to 6, with None last at 6; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum FravaerStatistsikkGrupperingEnum
    {
        Avdelingsvis = 1,
        HeltidDeltid = 2,
        Alder = 3,
        StillingsKategori = 4,
        ByFirm = 5,
        None = 6,
    }
}
