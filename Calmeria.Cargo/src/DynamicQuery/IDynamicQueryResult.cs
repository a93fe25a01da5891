namespace Calmeria.Cargo.DynamicQuery
{
    /// <summary>
    /// A row returned by a dynamic query; the columns of the view map to its properties by name.
    /// </summary>
    public interface IDynamicQueryResult
    {
    }
}
