using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

using Castle.MicroKernel;
using Castle.Windsor;
using Calmeria.Cargo.Plugins;

using log4net;

using NSubstitute;

using SupportLibrary.Logging;

namespace Calmeria.Service.Plugins
{
    [Serializable]
    public class PluginManager
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PluginManager));

        /// <summary>
        /// This stays false until InitializePlugins has loaded the assemblies and built the
        /// container.
        /// </summary>
        private static bool _initialized;

        private static WindsorContainer _container;

        static PluginManager()
        {
            _initialized = false;
        }

        public static T ResolvePlugin<T>() where T : class, IWintidPlugin
        {
            Log.TraceEntry(typeof(T));


            if (!_initialized)
            {
                throw new InvalidOperationException("Plugins are not initialized!");
            }

            try
            {
                // Each resolve yields a new instance because the installer registers components as
                // transient.
                return _container.Resolve<T>();
            }
            catch (Exception e)
            {
                Log.Debug("Request for object of type " + typeof(T).Name +
                          " failed. This plugin will not be used.", e);
                // The caller gets an inert substitute in place of an exception, so the host keeps
                // running without this plugin.
                return Substitute.For<T>();
            }
        }

        /// <summary>
        /// A method that will initialize the plugin loading. If plugins are not enabled in the
        /// application's configuration file, this will not do anything. Otherwise it will load all dlls from the
        /// given plugin directory.
        /// </summary>
        public static void InitializePlugins(string pluginPath)
        {
            // The enabled check comes first, so a missing directory only throws when plugins are
            // enabled.
            if (!PluginsEnabled())
            {
                Log.Debug("Plugins are not enabled, not initializing");
                return;
            }

            Log.TraceEntry();

            Log.Debug("Plugin init path = " + pluginPath);

            var asmDirInfo = new DirectoryInfo(pluginPath);

            if (!asmDirInfo.Exists)
            {
                throw new InvalidOperationException(
                    "Plugin directory does not exist but plugins are enabled, dir: " +
                    pluginPath);
            }

            var dlls = asmDirInfo.EnumerateFiles("*.dll");

            foreach (var fi in dlls)
            {
                try
                {
                    Log.Debug("Loading assembly: " + fi.Name);
                    // A file that fails to load is logged and skipped, and loading continues with
                    // the next file.
                    Assembly.LoadFrom(fi.FullName);
                }
                catch (Exception e)
                {
                    Log.Debug("Failed loading assembly.", e);
                }
            }

            // The container is built only after every file has been attempted, because the
            // installer reads the assemblies already in the app domain.
            _container = new WindsorContainer();
            _container.Install(new PluginInstaller());

            _initialized = true;

            Log.TraceExit();
        }

        /// <summary>
        /// Check if plugins are enabled. This is done by checking that the application setting
        /// "WintidPluginsEnabled" is present and set to true.
        /// </summary>
        /// <returns>true if plugins are enabled, otherwise false.</returns>
        public static bool PluginsEnabled()
        {
            // The match ignores case, so "True" or "TRUE" enable plugins, but any other value or a
            // missing key disables them.
            if (ConfigurationManager.AppSettings["WintidPluginsEnabled"] != null && ConfigurationManager.AppSettings["WintidPluginsEnabled"].ToLower() == "true")
            {
                return true;
            }

            return false;
        }
    }
}
