/*
 * Same numbers 0 to 3 as KorreksjonTypeEnum, without its -1 member.
 */
namespace Calmeria.Cargo
{
    public enum ResultatRegistreringKorreksjonTypeEnum
    {
        IngenKorreksjon = 0,
        SettResultatTilVerdi = 1,
        LeggTilVerdiPåResultater = 2,
        SettUtResultatTilVerdi = 3,
    }
}
