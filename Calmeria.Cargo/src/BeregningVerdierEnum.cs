/*
 * Calculation states 0, 1 and 9, with no members between 1 and 9.
 */
namespace Calmeria.Cargo
{
    public enum BeregningVerdierEnum
    {
        IkkeBeregnet = 0,
        DagBeregnet = 1,
        BeregningAvbryt = 9,
    }
}
