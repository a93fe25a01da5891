/*
 * A number and a name for each Pfield, 0 to 9: field n's number is 2(n-1) and its name 2(n-1)+1,
 * so Pfield3Nr is 4 and Pfield3Name is 5.
 */
namespace Calmeria.Cargo
{
    public enum ProjectNameElements
    {
        Pfield1Nr = 0,
        Pfield1Name = 1,
        Pfield2Nr = 2,
        Pfield2Name = 3,
        Pfield3Nr = 4,
        Pfield3Name = 5,
        Pfield4Nr = 6,
        Pfield4Name = 7,
        Pfield5Nr = 8,
        Pfield5Name = 9,
    }
}
