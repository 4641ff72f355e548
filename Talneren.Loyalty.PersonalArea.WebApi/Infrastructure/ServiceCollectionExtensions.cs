/*
 * Registers the host's services: PostgreSQL storage through a pooled EF Core context, a RabbitMQ
 * event bus read from configuration keys, module assembly loading, and MVC with module assemblies
 * added as application parts. AddModules sets each module's Assembly and fills
 * GlobalConfiguration.Modules and DBModulesConfiguration.Modules. AddCustomizedMvc reads Assembly,
 * so modules passed to it must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Loyalty.PersonalArea.Application;
using Talneren.Loyalty.PersonalArea.Modules;
using Talneren.Loyalty.PersonalArea.Modules.Interfaces;
using Talneren.Loyalty.PersonalArea.Storage;

namespace Talneren.Loyalty.PersonalArea.WebApi.Infrastructure
{
    public static class ServiceCollectionExtensions
    {
        private static readonly IModuleConfigurationManager _modulesConfig = new ModuleConfigurationManager();
        
        public static IServiceCollection AddStorage(this IServiceCollection services, IConfiguration configuration)
        {
            var connectionString = GetDatabaseConnectionString(configuration);
            
            services.AddMemoryCache();
            // AddEntityFrameworkNpgsql puts EF's internal services into the application container,
            // which UseInternalServiceProvider reuses. The pool keeps up to 64 context instances.
            services.AddEntityFrameworkNpgsql().AddDbContextPool<IStorage, DbStorage>((serviceProvider, options) =>
            {
                options.UseNpgsql(connectionString);
                options.UseInternalServiceProvider(serviceProvider);
            }, 64);

            services.AddScoped<IContactStorage, ContactStorage>();
            services.AddScoped<IBrandStorage, BrandStorage>();

            return services;
        }

        private static string GetDatabaseConnectionString(IConfiguration configuration)
        {
            // Values are inserted as read, so a missing key leaves its part empty (for example
            // Port=) instead of failing here.
            return $"Host={configuration["DB_HOST"]};" +
                   $"Port={configuration["DB_PORT"]};" +
                   $"Database={configuration["DB_NAME"]};" +
                   $"Username={configuration["DB_USER"]};" +
                   $"Password={configuration["DB_PASSWORD"]}";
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
                // The exchange name is fixed, while RMQ_QUEUE serves as both the queue name and,
                // below, the event log sender name.
                c.ExchangeName = "talneren.loyalty";
            });
            services.Configure<EventLogOptions>(c => { c.SenderName = configuration["RMQ_QUEUE"]; });
            services.AddRabbitMqEventBus();

            return services;
        }

        public static IServiceCollection AddModules(this IServiceCollection services)
        {
            foreach (var m in _modulesConfig.GetModules())
            {
                // Non-bundled modules are searched for in the Modules folder, and bundled ones are
                // loaded by an assembly name equal to their Id. Either way, a missing assembly
                // stops startup with an exception.
                if (!m.IsBundledWithHost)
                {
                    TryLoadModuleAssembly(m.Id, m);
                    if (m.Assembly == null)
                    {
                        throw new Exception("Cannot find main assembly for module " + m.Id);
                    }
                }
                else
                {
                    m.Assembly = Assembly.Load(new AssemblyName(m.Id));
                }
                
                GlobalConfiguration.Modules.Add(m);
            }

            // Copies are built as DbModuleInfo so the storage side sees the same Id, name, version
            // and Assembly.
            DBModulesConfiguration.Modules = GlobalConfiguration.Modules
                .Select(m => new DbModuleInfo()
                {
                    Id = m.Id, 
                    IsBundledWithHost = m.IsBundledWithHost,
                    Name = m.Name,
                    Version = m.Version,
                    Assembly = m.Assembly
                })
                .ToList();
            
            return services;
        }

        private static void TryLoadModuleAssembly(string moduleFolderPath, ModuleInfo module)
        {
            // Paths resolve from the running assembly's directory, so module Id A.B is searched
            // under Modules/A.B and its subfolders.
            var executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            var modulesDirectory = Path.Combine(executingDirectory, "Modules", moduleFolderPath);
            var dir = new DirectoryInfo(modulesDirectory);
            if(!Directory.Exists(modulesDirectory)) {
                // A missing folder is not an error here; the caller sees Assembly still null and
                // throws.
                return;
            }

            // Every DLL found is loaded, not only the module's own. The one whose manifest module
            // name without extension equals the Id (A.B.dll for A.B) becomes module.Assembly, and
            // the last match wins.
            foreach (var file in dir.GetFileSystemInfos("*.dll", SearchOption.AllDirectories))
            {
                Assembly assembly = null;
                try
                {
                    assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(file.FullName);
                }
                catch (FileLoadException)
                {
                    // LoadFromAssemblyPath throws FileLoadException when an assembly with that
                    // identity is already in the default context, so this falls back to loading by
                    // simple name.
                    assembly = Assembly.Load(new AssemblyName(Path.GetFileNameWithoutExtension(file.Name)));
                    if (assembly == null)
                    {
                        throw;
                    }
                }

                if (Path.GetFileNameWithoutExtension(assembly.ManifestModule.Name) == module.Id)
                {
                    module.Assembly = assembly;
                }
            }
        }

        public static IServiceCollection AddCustomizedMvc(this IServiceCollection services, IList<ModuleInfo> modules)
        {
            var mvcBuilder = services
                .AddMvc(o => o.EnableEndpointRouting = false)
                .AddViewLocalization(); 
            
            // Only folder-loaded modules are added explicitly; bundled ones are left to MVC's
            // default part discovery.
            foreach (var module in modules.Where(x => !x.IsBundledWithHost))
            {
                AddApplicationPart(mvcBuilder, module.Assembly);
            }
            
            return services;
        }

        private static void AddApplicationPart(IMvcBuilder mvcBuilder, Assembly assembly)
        {
            var partFactory = ApplicationPartFactory.GetApplicationPartFactory(assembly);
            
            foreach (var part in partFactory.GetApplicationParts(assembly))
            {
                mvcBuilder.PartManager.ApplicationParts.Add(part);
            }
            
            // Related assemblies declared through RelatedAssemblyAttribute get their own part
            // factory. With throwOnError false, a declared but absent one is skipped instead of
            // failing startup.
            var relatedAssemblies = RelatedAssemblyAttribute.GetRelatedAssemblies(assembly, throwOnError: false);
            
            foreach (var relatedAssembly in relatedAssemblies)
            {
                partFactory = ApplicationPartFactory.GetApplicationPartFactory(relatedAssembly);

                foreach (var part in partFactory.GetApplicationParts(relatedAssembly))
                {
                    mvcBuilder.PartManager.ApplicationParts.Add(part);
                }
            }
        }
    }
}
