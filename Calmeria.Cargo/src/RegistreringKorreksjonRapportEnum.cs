/*
 * Report columns numbered 0 to 43 without gaps. The gm_ fields at 6 to 21 and the ny_ fields at 22
 * to 37 list the same sixteen items in the same order, so each ny_ value is its gm_ partner plus
 * 16, as gm_tid 6 to ny_tid 22. The pairs added at 40 to 43 alternate gm_ and ny_ instead.
 */
namespace Calmeria.Cargo
{
    public enum RegistreringKorreksjonRapportEnum
    {
        korr_sekvensnummer = 0,
        bruker_id = 1,
        forrige_korr_nr = 2,
        korr_type = 3,
        korr_ansatt_nr = 4,
        korr_dato = 5,
        gm_tid = 6,
        gm_stempling_type = 7,
        gm_stemp_kode = 8,
        gm_stemp_fravaerskode = 9,
        gm_stemp_ot_kode = 10,
        gm_stemp_jobb_nr = 11,
        gm_stemp_pfelt1 = 12,
        gm_stemp_pfelt2 = 13,
        gm_stemp_pfelt3 = 14,
        gm_stemp_pfelt4 = 15,
        gm_stemp_pfelt5 = 16,
        gm_stemp_antall = 17,
        gm_stemp_vrak = 18,
        gm_stemp_skift_nr = 19,
        gm_stemp_retur_dato = 20,
        gm_stemp_retur_tid = 21,
        ny_tid = 22,
        ny_stempling_type = 23,
        ny_stemp_kode = 24,
        ny_stemp_fravaerskode = 25,
        ny_stemp_ot_kode = 26,
        ny_stemp_jobb_nr = 27,
        ny_stemp_pfelt1 = 28,
        ny_stemp_pfelt2 = 29,
        ny_stemp_pfelt3 = 30,
        ny_stemp_pfelt4 = 31,
        ny_stemp_pfelt5 = 32,
        ny_stemp_antall = 33,
        ny_stemp_vrak = 34,
        ny_stemp_skift_nr = 35,
        ny_stemp_retur_dato = 36,
        ny_stemp_retur_tid = 37,
        korr_opprettet = 38,
        aarsak = 39,
        gm_var_tillegg = 40,
        ny_var_tillegg = 41,
        gm_vt_antall = 42,
        ny_vt_antall = 43,
    }
}
