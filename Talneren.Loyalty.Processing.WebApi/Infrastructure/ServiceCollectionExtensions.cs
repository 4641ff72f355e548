/*
 * Extension methods that fill the dependency-injection container. They register a pooled
 * PostgreSQL DbContext as IStorage built from DB_* settings, a RabbitMQ event bus configured from
 * RMQ_* settings, and MVC with controllers from externally loaded modules. AddModules loads each
 * configured module's assembly, from the Modules folder or by name when bundled, and records it in
 * GlobalConfiguration.Modules. It then copies that list into DBModulesConfiguration.Modules.
 * AddCustomizedMvc reads module.Assembly, which AddModules sets, so the modules passed to it need
 * to have been loaded first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Storage;
using Talneren.Loyalty.Processing.WebApi.Modules;
using Talneren.Loyalty.Processing.WebApi.Modules.Interfaces;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Talneren.Loyalty.Processing.WebApi.Infrastructure
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Created once per process. GetModules supplies the module list that AddModules iterates.
        /// </summary>
        private static readonly IModuleConfigurationManager _modulesConfig = new ModuleConfigurationManager();

        public static IServiceCollection AddStorage(this IServiceCollection services, IConfiguration configuration)
        {
            var connectionString = GetDatabaseConnectionString(configuration);

            // DbStorage instances are pooled, up to 64 of them, and handed out as IStorage.
            // UseInternalServiceProvider makes EF Core take its internal services from the
            // application container, which AddEntityFrameworkNpgsql populates beforehand.
            services
                .AddEntityFrameworkNpgsql()
                .AddDbContextPool<IStorage, DbStorage>((serviceProvider, options) =>
                {
                    options.UseNpgsql(connectionString);
                    options.UseInternalServiceProvider(serviceProvider);
                }, 64);

            return services;
        }

        /// <summary>
        /// Builds an Npgsql key=value string from five settings. A missing key becomes an empty
        /// value rather than an error; for example, an absent DB_PORT yields "Port=;".
        /// </summary>
        internal static string GetDatabaseConnectionString(IConfiguration configuration)
        {
            return
                $"Host={configuration["DB_HOST"]};Port={configuration["DB_PORT"]};Database={configuration["DB_NAME"]};Username={configuration["DB_USER"]};Password={configuration["DB_PASSWORD"]}";
        }

        public static IServiceCollection AddEventBus(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<RabbitMqOptions>(c =>
            {
                c.HostName = configuration["RMQ_HOST"];
                c.UserName = configuration["RMQ_USER"];
                c.Password = configuration["RMQ_PASSWORD"];
                c.QueueName = configuration["RMQ_QUEUE"];
                c.VirtualHost = configuration["RMQ_VIRTUAL_HOST"];
                // The exchange name is fixed in code, while host, credentials, queue and virtual
                // host come from configuration.
                c.ExchangeName = "talneren.loyalty";
            });

            services.Configure<EventLogOptions>(c =>
            {
                // RMQ_QUEUE is reused as the event log's SenderName.
                c.SenderName = configuration["RMQ_QUEUE"];
            });
            services.AddRabbitMqEventBus();

            return services;
        }

        public static IServiceCollection AddModules(this IServiceCollection services)
        {
            var modules = _modulesConfig.GetModules();
            foreach (var module in modules)
            {
                // A non-bundled module is searched for under Modules/<Id>. If the folder is
                // missing, or no DLL there has a manifest name equal to the Id, Assembly stays
                // null and startup fails here.
                if (!module.IsBundledWithHost)
                {
                    TryLoadModuleAssembly(module.Id, module);

                    if (module.Assembly == null)
                    {
                        throw new Exception($"Cannot find main assembly for module {module.Id}");
                    }
                }
                else
                {
                    // Bundled modules are loaded by using their Id as the assembly name, through
                    // the host's normal assembly resolution.
                    module.Assembly = Assembly.Load(new AssemblyName(module.Id));
                }

                GlobalConfiguration.Modules.Add(module);
            }

            DBModulesConfiguration.Modules = GlobalConfiguration.Modules.Select(m => new DbModuleInfo
            {
                Id = m.Id,
                IsBundledWithHost = m.IsBundledWithHost,
                Name = m.Name,
                Version = m.Version,
                Assembly = m.Assembly
            }).ToList();
            return services;
        }

        /// <summary>
        /// Loads every DLL under the module folder, recursively, into the default load context, so
        /// the module's other DLLs are loaded along with it. The main assembly is the one whose
        /// manifest file name equals module.Id. If several match, the last one enumerated wins. The
        /// folder argument is the module Id itself.
        /// </summary>
        private static void TryLoadModuleAssembly(string moduleFolderPath, ModuleInfo module)
        {
            var pathToExe =
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var moduleRoot = Path.Combine(pathToExe, "Modules", moduleFolderPath);
            var dir = new DirectoryInfo(moduleRoot);

            if (!Directory.Exists(moduleRoot))
            {
                return;
            }

            foreach (var fileInfo in dir.GetFileSystemInfos("*.dll", SearchOption.AllDirectories))
            {
                Assembly assembly;
                try
                {
                    assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(fileInfo.FullName);
                }
                catch (FileLoadException)
                {
                    // Get loaded assembly. This assembly might be loaded
                    assembly = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(fileInfo.Name)));
                    if (assembly == null)
                    {
                        throw;
                    }
                }

                // The comparison is case-sensitive and ignores the extension, so "Talneren.X.dll"
                // matches only the Id "Talneren.X".
                if (Path.GetFileNameWithoutExtension(assembly.ManifestModule.Name) == module.Id)
                {
                    module.Assembly = assembly;
                }
            }
        }

        public static IServiceCollection AddCustomizedMvc(this IServiceCollection services, IList<ModuleInfo> modules)
        {
            // With endpoint routing disabled, MVC uses its own route handling. The builder is used
            // only to add parts and is not returned.
            var builder = services.AddMvc(o => { o.EnableEndpointRouting = false; })
                .AddViewLocalization();

            // Only non-bundled modules are added as application parts here; bundled modules are
            // not added by this method.
            foreach (var module in modules.Where(x => x.IsBundledWithHost == false))
            {
                AddApplicationPart(builder, module.Assembly);
            }

            return services;
        }

        /// <summary>
        /// Adds the assembly's own parts and those of every assembly named by its RelatedAssembly
        /// attributes. With throwOnError set to false, missing related assembly files are skipped
        /// instead of raising an error.
        /// </summary>
        private static void AddApplicationPart(IMvcBuilder mvcBuilder, Assembly assembly)
        {
            var partFactory = ApplicationPartFactory.GetApplicationPartFactory(assembly);
            foreach (var applicationPart in partFactory.GetApplicationParts(assembly))
            {
                mvcBuilder.PartManager.ApplicationParts.Add(applicationPart);
            }

            var relatedAssemblies = RelatedAssemblyAttribute.GetRelatedAssemblies(assembly, throwOnError: false);
            foreach (var relatedAssembly in relatedAssemblies)
            {
                partFactory = ApplicationPartFactory.GetApplicationPartFactory(relatedAssembly);
                foreach (var applicationPart in partFactory.GetApplicationParts(relatedAssembly))
                {
                    mvcBuilder.PartManager.ApplicationParts.Add(applicationPart);
                }
            }
        }


    }
}
