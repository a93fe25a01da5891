using System.Xml;

namespace SupportLibrary.Configuration
{
    /// <summary>
    /// A class that MedinaConfigurator can set up from its element in the configuration.
    /// </summary>
    public interface IConfigurable
    {
        void LoadConfiguration(XmlNode configurationNode);
    }
}
