/*
 * Sixteen keys with explicit values 0 to 15 and no gaps.
 */
namespace Calmeria.Cargo
{
    public enum TilleggRegistreringerRapportEnum
    {
        ansatt_nr = 0,
        dato = 1,
        jobb_nr = 2,
        del_nr = 3,
        deler_registrert = 4,
        deler_uttak_antall = 5,
        deler_merk = 6,
        deler_uttak_bruker_id = 7,
        deler_uttak_tasmed = 8,
        deler_uttak_belastes = 9,
        deler_uttak_monstr = 10,
        /// <summary>
        /// The date and clock keys continue at 11 to 15, after the deler_ keys end at 10.
        /// </summary>
        FraDato = 11,
        TilDato = 12,
        Generelt = 13,
        frakl = 14,
        tilkl = 15
    }
}
