using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using ALDENO.Timers.Core;
using ALDENO.Timers.Abstractions;

namespace ALDENO.DI
{
    /// <summary>
    /// Provides extension methods for registering timer services and related hosted services with an <see
    /// cref="IServiceCollection"/>.
    /// </summary>
    /// <remarks>Use these methods to automatically discover and register all timer service implementations in
    /// the application assembly, as well as supporting services for timer management and database access. This
    /// simplifies dependency injection configuration for background timer operations in ASP.NET Core and generic host
    /// applications.</remarks>
    public static class TimerServices
    {
        /// <summary>
        /// Registers all timer services found in the current assembly with the specified service collection.
        /// </summary>
        /// <remarks>This method scans the executing assembly for all non-abstract classes implementing
        /// ITimers and registers them as singleton services. It also adds supporting services required for timer
        /// management. Use this method during application startup to ensure all timer-based background services are
        /// available through dependency injection.</remarks>
        /// <param name="services">The service collection to which the timer services will be added. This parameter must not be null.</param>
        /// <returns>The same <see cref="IServiceCollection"/> instance so that multiple calls can be chained.</returns>
        public static IServiceCollection AddTimers(this IServiceCollection services, IConfiguration configuration)
        {
            // Find all classes implementing ITimers in the current assembly.
            var timerTypes = Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.GetInterfaces().Contains(typeof(ITimers)));

            // Register each implementation under the ITimers interface.
            foreach (var type in timerTypes)
            {
                // Each timer is added under ITimers with plain Add, so IEnumerable<ITimers>
                // returns every implementation. A type implementing ITimers only through a generic
                // or inherited interface is still found, because GetInterfaces includes inherited
                // interfaces.
                services.AddSingleton(typeof(ITimers), type);
            }

            // Register supporting services required by the hosted services.
            services.AddSingleton<ITimersHelper, TimersHelper>();

            // Singleton holder for the reconnect notifier.
            services.AddSingleton<IReconnectNotifier, ReconnectNotifier>();

            // AddDatabase runs here and again inside AddCoreServices. If a host calls both, scoped
            // repositories are registered twice, with the later registration winning on single
            // resolution, while TryAdd registrations stay single.
            services.AddDatabase(configuration);
            services.AddTelegramBotEngine(configuration);
            services.SetupBotSettings(configuration);

            return services;
        }
    }
}
