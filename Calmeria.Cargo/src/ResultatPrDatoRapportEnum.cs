/*
 * Six report fields numbered 0 to 5 in declaration order.
 */
namespace Calmeria.Cargo
{
    public enum ResultatPrDatoRapportEnum
    {
        ansatt_nr = 0,
        dato = 1,
        resultat_timer = 2,
        resultat_dager = 3,
        kategori_navn = 4,
        kategori_nr = 5,
    }
}
