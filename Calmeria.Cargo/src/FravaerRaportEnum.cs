/*
 * Ten report fields numbered 0 to 9 without gaps, so each value matches its position in
 * declaration order.
 */
namespace Calmeria.Cargo
{
    public enum FravaerRaportEnum
    {
        fravaerskodenr = 0,
        ansattnr = 1,
        fravaerfradato = 2,
        fravaerfratid = 3,
        fravaertildato = 4,
        fravaertiltid = 5,
        antallfravdager = 6,
        sumfravtid = 7,
        absencepercentage = 8,
        isalldayabsence = 9,
    }
}
