/*
 * Eight kinds numbered implicitly, from Alle at 0 up to Godkjenning at 7.
 */
namespace Calmeria.Cargo
{
    public enum VarslingTypeEnum
    {
        Alle = 0,
        FravaerNatt,
        FravaerSiste,
        Korreksjoner,
        GlemtUt,
        GlemtUtInn,
        Kategori,
        Godkjenning
    }
}
