namespace Calmeria.Cargo.Plugins
{
    /// <summary>
    /// Common base of the plugin interfaces that PluginManager resolves.
    /// </summary>
    public interface IWintidPlugin
    {
    }
}
