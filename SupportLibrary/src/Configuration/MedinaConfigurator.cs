/*
 * Builds configured objects from a "Medina" XML section. For each child element, it loads the type
 * named in the "type" attribute, which must implement IConfigurable, and passes it the element.
 * The section comes either from the application config or from a file such as Kunde.config. When
 * read from a file, the file is opened with retries, and old names listed in ConfigurationHelpers
 * are rewritten on disk before parsing. Configure(FileInfo) then requires log4net to be configured
 * unless the caller waives it. LoadKundeConfig looks for Kunde.config in three folders in turn,
 * and ConfigureAndWatch runs Configure again when the file changes.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using log4net;
using log4net.Repository;
using log4net.Util;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace SupportLibrary.Configuration
{
    /// <summary>
    /// Deriving from XmlNodeSectionHandler lets this class be registered as a config section
    /// handler whose Create returns the raw section node.
    /// </summary>
    public class MedinaConfigurator : XmlNodeSectionHandler
    {
        #region Constructors

        public MedinaConfigurator()
        {
        }

        #endregion Constructors

        #region Private Static Fields

        private const string CONFIGURATION_TAG = "Medina";
        private const string CONFIGTYPE_ATTR = "type";

        #endregion Private Static Fields

        #region Public Static Methods

        /// <summary>
        /// GetSection hands back whatever the registered handler produced; if the section is absent
        /// or not an XmlElement, the cast yields null and nothing is configured.
        /// </summary>
        public static void Configure()
        {
            ConfigureMedinaFromXML(System.Configuration.ConfigurationManager.GetSection("Valroren/Medina") as XmlElement);
        }

        /// <summary>
        /// Handles only the single element passed in. It returns null when the element has no
        /// "type" attribute or the attribute is empty.
        /// </summary>
        public static IConfigurable Configure(XmlElement element)
        {
            return ParseSingleElement(element);
        }

        public static void Configure(FileInfo configFile, bool log4netRequired = true)
        {
            if (configFile != null)
            {
                if (File.Exists(configFile.FullName))
                {
                    FileStream fs = null;
                    var maxTries = 5;

                    // The pre-decrement gives five attempts, with maxTries at 4, 3, 2, 1 and 0.
                    // There is a 250 ms pause after each of the first four IOExceptions, and the
                    // fifth IOException is rethrown.
                    while (--maxTries >= 0)
                    {
                        try
                        {
                            fs = configFile.OpenRead();
                        }
                        catch (IOException)
                        {
                            if (maxTries == 0)
                            {
                                throw;
                            }
                            else
                            {
                                Thread.Sleep(250);

                                continue;
                            }
                        }

                        break;
                    }
                    try
                    {
                        // fs is passed by ref because the sanitizer may close the stream and open
                        // a new one; the finally block then closes whichever stream is current.
                        var doc = LoadFileDocSanitized(configFile, ref fs);

                        LogLog.Debug(null, "MedinaConfigurator: loading config from file [" + configFile + "]");
                        // "//Medina" selects the first Medina element anywhere in the document; if
                        // there is none, the cast gives null and nothing is configured.
                        ConfigureMedinaFromXML(doc.SelectSingleNode("//" + CONFIGURATION_TAG) as XmlElement);
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
                else
                {
                    LogLog.Debug(null, "MedinaConfigurator: config file [" + configFile.FullName + "] not found. Setting Threshold to OFF");
                }
            }
            // The check runs even when configFile is null or missing. For example, LoadKundeConfig
            // passes false by default, so it never throws here, while ConfigureAndWatch passes
            // true.
            if (!LogManager.GetRepository().Configured & log4netRequired)
            {
                throw new Exception("log4net is not configured properly! Check that assembly attribute or programmatic config loading present and configuration is correct.");
            }
        }

        private static XmlDocument LoadFileDocSanitized(FileInfo configFile, ref FileStream fs)
        {
            var doc = new XmlDocument();
            doc.Load(fs);
            
            // A plain substring test over the whole document text; a single occurrence of any old
            // key triggers a rewrite of the file.
            var needToSanitize = ConfigurationHelpers.OldConfigurationValueMap
                .Any(x => doc.InnerXml.Contains(x.Key));

            if (!needToSanitize) return doc;

            bool needLoadDoc = false;
            try
            {
                // The read stream is closed before the file is rewritten, so the write does not
                // collide with the open handle.
                fs.Close();
                // needLoadDoc is set before the rewrite, so the document is reloaded from a fresh
                // stream even when the rewrite throws. It stays false only if Close itself fails,
                // and then the first load is returned.
                needLoadDoc = true;

                ReplaceAllInstancesOfOldConfigurationValuesWithNewOnes(configFile.FullName);
            }
            catch (Exception e)
            {
                LogLog.Debug(null, "Failure replacing medina and/or valroren within the kunde config with the newer supportLibray", e);
            }

            if (needLoadDoc)
            {
                fs = configFile.OpenRead();
                // If the write failed, this reloads the old text. Type names are still mapped
                // again per element by GetSanitizedConfigType.
                doc.Load(fs);
            }

            return doc;
        }

        private static void ReplaceAllInstancesOfOldConfigurationValuesWithNewOnes(string fileName)
        {
            var fileContent = File.ReadAllText(fileName);

            string newContent = ConfigurationHelpers.GetStringWithOldConfValuesReplaced(fileContent);

            // UTF8Encoding(true) makes the rewritten file start with a UTF-8 byte order mark.
            File.WriteAllText(fileName, newContent, new System.Text.UTF8Encoding(true));
        }

        public static void ConfigureAndWatch(FileInfo configFile)
        {
            if (configFile != null)
            {
                Configure(configFile, true);
                // Configure runs first, so a missing log4net setup throws before any watcher is
                // created.
                new ConfigureAndWatchHandler(configFile);
            }
        }

        #endregion Public Static Methods

        #region Private Static Methods

        private static void ConfigureMedinaFromXML(XmlElement element)
        {
            if (element != null)
            {
                var medinaConfigurator = new MedinaConfigurator();
                medinaConfigurator.Parse(element);
            }
        }

        #endregion Private Static Methods

        #region Protected Static Methods

        /// <summary>
        /// Example: type="Valroren.Medina.Foo, Valroren.Medina" is mapped to "SupportLibrary.Foo,
        /// SupportLibrary" before lookup. Type.GetType returns null for an unknown name, and that
        /// case throws InvalidConfigurationException just like a type lacking IConfigurable.
        /// </summary>
        protected static IConfigurable ParseSingleElement(XmlElement element)
        {
            if (element == null)
            {
                return null;
            }
            var xmlAttr = element.Attributes[CONFIGTYPE_ATTR];
            if (xmlAttr != null)
            {
                var typeName = GetSanitizedConfigType(xmlAttr);

                if (typeName != string.Empty)
                {
                    var t = Type.GetType(typeName);
                    if (t != null && t.ImplementsInterface(typeof(IConfigurable)))
                    {
                        var configurable = (IConfigurable)t.GetInstanseFromType();
                        // The whole element, including its "type" attribute and all children, is
                        // handed to the new object.
                        configurable.LoadConfiguration(element);

                        return configurable;
                    }
                    throw new InvalidConfigurationException("type contains invalid class '" + typeName + "'. The class must support the " + typeof(IConfigurable).Name + " interface");
                }
            }
            return null;
        }

        #endregion Protected Static Methods

        #region Private Instance Methods

        private static string GetSanitizedConfigType(XmlAttribute xmlAttr)
        {
            return ConfigurationHelpers.GetStringWithOldConfValuesReplaced(xmlAttr.Value);
        }

        /// <summary>
        /// Non-element children such as comments and text are skipped. The IConfigurable objects
        /// returned by ParseSingleElement are discarded here, so each one must record its
        /// configuration during LoadConfiguration.
        /// </summary>
        protected void Parse(XmlElement element)
        {
            if (element == null)
            {
                return;
            }
            //this is a safeguard against badly configured file. Since we can configure all sorts of things here
            //it is essential that we're actually configuring from the <Medina> section. If we are passed a generic
            //logging config file which doesn't have a <Medina> section we need it to fail so that the logging library
            //can still run uninitialized
            if (element.LocalName != CONFIGURATION_TAG)
            {
                LogLog.Error(null, "MedinaConfigurator: DOM element is - not a <" + CONFIGURATION_TAG + "> element.");

                return;
            }
            //this is when the actual configuration is done
            foreach (XmlNode currentNode in element.ChildNodes)
            {
                if (currentNode.NodeType == XmlNodeType.Element)
                {
                    ParseSingleElement((XmlElement)currentNode);
                }
            }
        }

        public static void LoadKundeConfig(bool log4NetRequired = false)
        {
            // AppContext.BaseDirectory normally ends with a separator, so GetDirectoryName drops
            // only that separator; "C:\app\bin\" becomes "C:\app\bin". The assembly locations are
            // used only when this yields null or empty.
            string basedir = Path.GetDirectoryName(AppContext.BaseDirectory);
            
            if (string.IsNullOrEmpty(basedir))
            {
                if (Assembly.GetEntryAssembly() != null)
                {
                    basedir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
                else if (Assembly.GetExecutingAssembly() != null)
                {
                    basedir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                else
                {
                    throw new WinTidApplicationException("ERROR - Unable to get EntryAssembly OR ExecutingAssembly in order to determine where to look for kunde.config.");
                }
            }

            LoadKundeConfigFromPath(basedir, log4NetRequired);
        }

        private static void LoadKundeConfigFromPath(string pathToKundeConfig, bool log4NetRequired = false)
        {
            string fileToTry = Path.Combine(pathToKundeConfig, "Kunde.config");
            string firstFileTried = fileToTry;
            string secondFileTried = "";
            string thirdFileTried = "";
            FileInfo otherConfigFile = new FileInfo(fileToTry);

            if (!otherConfigFile.Exists)
            {
                // This uses AppContext.BaseDirectory, not pathToKundeConfig: "C:\app\bin\" goes to
                // "C:\app\bin" and then "C:\app", giving "C:\app\Kunde.config".
                fileToTry = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(AppContext.BaseDirectory)), "Kunde.config");
                otherConfigFile = new FileInfo(secondFileTried = fileToTry);
            }

            // Load Kunde.config from the base directory of SupportLibrary. Useful when running
            // integration and unit tests that use configured classes.

            if (!otherConfigFile.Exists)
            {
                // Location is empty for assemblies loaded from memory; the check below then skips
                // the third path.
                var supportLibraryBaseDir = Path.GetDirectoryName(typeof(MedinaConfigurator).Assembly.Location);

                 if (!string.IsNullOrEmpty(supportLibraryBaseDir))
                {
                    otherConfigFile = new FileInfo(thirdFileTried = Path.Combine(supportLibraryBaseDir, "Kunde.config"));
                }
            }

            if (!otherConfigFile.Exists)
            {
                // The third path appears in the message only when it was actually tried.
                if (!string.IsNullOrEmpty(thirdFileTried))
                {
                    throw new FileNotFoundException($"Unable to load kunde.config. File was not found in {firstFileTried} , {secondFileTried} or {thirdFileTried}.");
                }
                else
                {
                    throw new FileNotFoundException($"Unable to load kunde.config. File was not found in either {firstFileTried} or {secondFileTried}.");
                }
            }

            Configure(otherConfigFile, log4NetRequired);
        }

        #endregion Private Instance Methods

        #region Embedded Classes

        /// <summary>
        /// Holds the watched FileInfo so every file event reruns the full Configure with the same
        /// path.
        /// </summary>
        private sealed class ConfigureAndWatchHandler
        {
            #region Private Instance Fields

            private readonly FileInfo m_configFile;

            #endregion Private Instance Fields

            #region Internal Instance Constructors

            internal ConfigureAndWatchHandler(FileInfo configFile)
            {
                m_configFile = configFile;

                // Create a new FileSystemWatcher and set its properties.
                FileSystemWatcher watcher = new FileSystemWatcher()
                {
                    Path = m_configFile.DirectoryName,
                    Filter = m_configFile.Name,

                    // Watch for changes in creation and LastWrite times, and the renaming of files.
                    NotifyFilter = (NotifyFilters.CreationTime | NotifyFilters.FileName | NotifyFilters.LastWrite)
                };

                // Add event handlers.
                watcher.Changed += new FileSystemEventHandler(ConfigureAndWatchHandler_OnChanged);
                watcher.Created += new FileSystemEventHandler(ConfigureAndWatchHandler_OnChanged);
                // Deletion is routed to the same reload handler; the summary on that handler
                // describes the outcome.
                watcher.Deleted += new FileSystemEventHandler(ConfigureAndWatchHandler_OnChanged);
                watcher.Renamed += new RenamedEventHandler(ConfigureAndWatchHandler_OnRenamed);

                // Begin watching.
                watcher.EnableRaisingEvents = true;
            }

            #endregion Internal Instance Constructors

            #region Private Instance Methods

            /// <summary>
            /// Deletion also lands here. Configure then finds no file, only logs it, and still
            /// throws if log4net is unconfigured, because log4netRequired defaults to true; the
            /// handler logs that and goes on.
            /// </summary>
            private void ConfigureAndWatchHandler_OnChanged(object source, FileSystemEventArgs e)
            {
                // this is necessary because changes are often detected before the writer has closed the file
                Thread.Sleep(500);
                try
                {
                    MedinaConfigurator.Configure(m_configFile);
                }
                catch (Exception ex)
                {
                    LogLog.Error(null, "MedinaConfigurator: failed to reload config from file [" + m_configFile + "]", ex);
                }
            }

            private void ConfigureAndWatchHandler_OnRenamed(object source, RenamedEventArgs e)
            {
                // A rename is reloaded in the same way as a change.
                ConfigureAndWatchHandler_OnChanged(source, e);
            }

            #endregion Private Instance Methods
        }

        #endregion Embedded Classes
    }

    /// <summary>
    /// Create returns the section node unchanged, so callers of GetSection receive the XML itself
    /// and parse it.
    /// </summary>
    public class XmlNodeSectionHandler : IConfigurationSectionHandler
    {
        public XmlNodeSectionHandler() { }
        public object Create(Object parent, Object configContext, XmlNode section)
        {
            return section;
        }
    }

}
