/*
 * Menu plugin that supplies a report menu build item for a given manager id.
 */
namespace Calmeria.Cargo.Plugins
{
    using Calmeria.Cargo.Menu;

    public interface IMenuPlugin : IWintidPlugin
    {
        MenuBuildItem GetBuildItemForReports(string managerId);
    }
}
