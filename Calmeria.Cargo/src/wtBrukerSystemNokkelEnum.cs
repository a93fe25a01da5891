/*
 * Holds one key, ber_kal_utvalg, at 0, which is also the default.
 */
namespace Calmeria.Cargo
{
    public enum wtBrukerSystemNokkelenum
    {
        ber_kal_utvalg = 0,
    }
}
