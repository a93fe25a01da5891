namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// Base of the dynamic query filters. Each filter passes its fixed ORDER BY clause; MaxRows is
    /// the TOP of the query. Subclasses add only filter properties, since every other public
    /// property becomes a WHERE condition.
    /// </summary>
    public abstract class DynamicQueryFilterBase : IDynamicQueryFilter
    {
        protected DynamicQueryFilterBase(string orderByClause)
        {
            OrderByClause = orderByClause;
        }

        public int MaxRows { get; set; }

        public string OrderByClause { get; private set; }
    }
}
