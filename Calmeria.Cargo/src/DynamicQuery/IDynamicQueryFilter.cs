/*
 * Query filter contract with a settable row limit and a read-only ORDER BY clause.
 */
namespace Calmeria.Cargo.DynamicQuery
{
    public interface IDynamicQueryFilter
    {
        int MaxRows { get; set; }
        string OrderByClause { get; }
    }
}
