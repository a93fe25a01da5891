/*
 * Four assignment scopes, explicit values 0 to 3; Ingen is the default.
 */
namespace Calmeria.Cargo
{
    public enum TildelingAvAnsatteEnum
    {
        Ingen = 0,
        AlleAnsatte = 1,
        Avdelingsvis = 2,
        KunSelvinnlagte = 3,
    }
}
