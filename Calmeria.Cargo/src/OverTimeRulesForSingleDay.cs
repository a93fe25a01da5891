/*
 * Three rules numbered 0 to 2; HeleDagen is the default.
 */
namespace Calmeria.Cargo
{
    public enum OverTimeRulesForSingleDay
    {
        HeleDagen = 0,
        OvertidForran = 1,
        OvertidForranSeparat = 2
    }
}
