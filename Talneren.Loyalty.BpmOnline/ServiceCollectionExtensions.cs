/*
 * Registers in a SimpleInjector container, as a singleton, each public non-abstract class of the
 * given assembly under every closed IIntegrationEventHandler<> interface it implements. It then
 * registers IntegrationEventHandler as the singleton IEventHandler.
 */
using System.Linq;
using System.Reflection;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.IntegrationEvents;
using SimpleInjector;

// ReSharper disable once CheckNamespace
namespace Talneren.Loyalty.BpmOnline
{
	public static class ServiceCollectionExtensions
	{
		public static void AddEventHandlers(this Container container, Assembly assembly)
		{
			// ExportedTypes holds only public types, so internal handler classes are not found.
			var types = assembly.ExportedTypes.Select(t => t.GetTypeInfo())
				.Where(t => t.IsClass && !t.IsAbstract);

			foreach (var type in types)
			{
				var interfaces = type.ImplementedInterfaces.Select(i => i.GetTypeInfo())
					.Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IIntegrationEventHandler<>));

				foreach (var @interface in interfaces)
					container.RegisterSingleton(@interface.AsType(), type.AsType());
			}

			container.RegisterSingleton<IEventHandler, IntegrationEventHandler>();
		}
	}

}
