/*
 * Seven ordering choices, implicitly numbered from Number as 0 to Selected as 6.
 */
namespace Calmeria.Cargo.Beregning.SchemeListing
{
    public enum SchemeOrderType 
    {
        Number,
        Name,
        ShortName,
        WorkHours,
        StartTime,
        EndTime,
        Selected
    }
}
