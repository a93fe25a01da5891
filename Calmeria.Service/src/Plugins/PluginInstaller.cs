using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using log4net;
using SupportLibrary.Logging;

namespace Calmeria.Service.Plugins
{
    /// <summary>
    /// Registers every class from the loaded assemblies that are not filtered out, each under its
    /// default interfaces with a transient lifestyle.
    /// </summary>
    public class PluginInstaller : IWindsorInstaller
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PluginInstaller));

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Scans everything already loaded in the app domain, so plugin assemblies must be
            // loaded before Install runs.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !IsIgnoredAssembly(a)).ToList();

            foreach (var assembly in assemblies)
            {
                try
                {
                    // A failure here is logged and skipped, so one assembly that cannot be
                    // registered does not stop the others.
                    container.Register(
                        Classes.FromAssembly(assembly).Pick().WithServiceDefaultInterfaces().LifestyleTransient());
                }
                catch (Exception e)
                {
                    Log.Error("Failed registering assembly.", e);
                }
            }
        }

        private bool IsIgnoredAssembly(Assembly assembly)
        {
            // An assembly is ignored when any one of these prefixes matches its full name.
            var filters = new List<Func<Assembly, bool>>
                {
                    IsMicrosoftAssembly,
                    IsSystemNamespaceAssembly,
                    IsSystemAssembly,
                    IsExtUnitTestAssembly,
                    IsMscorlib,
                    IsVsTestAssembly,
                    IsCodeRushAssembly,
                    IsIbexAssembly
                };
            return filters.Any(f => f(assembly));

            bool IsMicrosoftAssembly(Assembly asm) => AssemblyStartsWith(asm, "Microsoft.");
            bool IsSystemNamespaceAssembly(Assembly asm) => AssemblyStartsWith(asm, "System.");
            // The comma matches only the assembly named exactly "System", which the "System."
            // prefix does not catch.
            bool IsSystemAssembly(Assembly asm) => AssemblyStartsWith(asm, "System,");
            bool IsExtUnitTestAssembly(Assembly asm) => AssemblyStartsWith(asm, "CR_ExtUnitTest");
            bool IsMscorlib(Assembly asm) => AssemblyStartsWith(asm, "mscorlib,");
            bool IsVsTestAssembly(Assembly asm) => AssemblyStartsWith(asm, "CR_VSTest");
            bool IsCodeRushAssembly(Assembly asm) => AssemblyStartsWith(asm, "DevExpress.CodeRush");
            bool IsIbexAssembly(Assembly asm) => AssemblyStartsWith(asm, "ibex11");
        }

        private bool AssemblyStartsWith(Assembly assembly, string name)
        {
            // The comparison is ordinal and case-sensitive, so a prefix with different casing does
            // not match.
            return assembly.FullName.StartsWith(name, StringComparison.Ordinal);
        }
    }
}
