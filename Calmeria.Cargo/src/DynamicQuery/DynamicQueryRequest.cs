/*
 * Wraps a single typed filter object, restricted to DynamicQueryFilterBase subclasses.
 */
namespace Calmeria.Cargo.DynamicQuery
{
    public class DynamicQueryRequest<TFilter> where TFilter : DynamicQueryFilterBase
    {
        public TFilter Filter { get; set; }
    }
}
