using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Starts the container the way the platform installs the app: every <see cref="AutoRegisterModule"/>
    /// (of the core and of the UI layer) found in the platform's assemblies is registered.
    /// </summary>
    public static class ContainerBootstrap
    {
        public static ContainerBuilder CreateBuilder(IEnumerable<Assembly> platformAssemblies)
        {
            // Distinct keeps an assembly listed twice from having its modules registered twice.
            var assemblies = platformAssemblies.Distinct().ToArray();
            var builder = new ContainerBuilder();
            // The core and UI AutoRegisterModule are separate base types, so each scan picks up
            // only its own modules.
            builder.RegisterAssemblyModules<AutoRegisterModule>(assemblies);
            builder.RegisterAssemblyModules<UI.AutoRegisterModule>(assemblies);
            return builder;
        }
    }
}
