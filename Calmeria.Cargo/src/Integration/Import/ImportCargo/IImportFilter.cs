/*
 * Import filter contract that exposes its criteria as a string array.
 */
namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    public interface IImportFilter
    {
        string[] Criteria { get; }
    }
}
