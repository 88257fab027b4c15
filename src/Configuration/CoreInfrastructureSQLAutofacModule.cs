/*
 * Registers with Autofac every class in this assembly whose name ends in "Repository" or
 * "RepositoryV3", under all of its interfaces and with one instance per lifetime scope.
 * SQLConnectionHelper is registered as one shared ISQLConnectionHelper.
 */
using Autofac;
using WelbeRex.Core.Infrastructure.SQL.Contracts;
using WelbeRex.Core.Infrastructure.SQL.Helpers;
using System.Reflection;

namespace WelbeRex.Core.Infrastructure.SQL.Configuration
{
    public class CoreInfrastructureSQLAutofacModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Matching is by class name alone, so renaming a repository without the suffix
            // silently drops its registration.
            builder.RegisterAssemblyTypes(ThisAssembly)
              .Where(t => t.Name.EndsWith("Repository") || t.Name.EndsWith("RepositoryV3"))
              .AsImplementedInterfaces()
              .InstancePerLifetimeScope();

            builder.RegisterType<SQLConnectionHelper>()
                  .As<ISQLConnectionHelper>()
                  .SingleInstance();
        }
    }
}
