using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using System;
using ALDENO;
using ALDENO.Commands.Parsers;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Notifications;
using ALDENO.PushNotifications;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Tournaments;
using ALDENO.Tournaments.Rttf;
using ALDENO.Venues;

namespace ALDENO.DI
{
    /// <summary>
    /// Provides extension methods for registering application services in an <see
    /// cref="IServiceCollection"/>.
    /// </summary>
    /// <remarks>The CoreServices class centralizes the configuration of dependency injection for all core
    /// application components, including data providers, domain services, notification services, and configuration
    /// bindings. By using these extension methods, developers can ensure that all required dependencies are registered
    /// with the correct lifetimes and dependencies, simplifying application setup and maintenance. All registration
    /// methods are designed to be used during application startup when building the service provider.</remarks>
    public static class CoreServices
    {
        /// <summary>
        /// Registers database, repository, and application services with the specified service collection and
        /// configuration.
        /// </summary>
        /// <remarks>This method adds a wide range of scoped and singleton services for data access,
        /// business logic, and repository patterns, such as players, messages, tournaments, and location data. Caching
        /// and time-related services are also registered. Use this method during application startup to ensure all
        /// required dependencies for data access and business logic are available throughout the application's
        /// lifetime.</remarks>
        /// <param name="services">The service collection to which database, repository, and related services will be added. Must not be null.</param>
        /// <param name="configuration">The application configuration used to retrieve connection strings and other settings required for service
        /// registration. Must not be null.</param>
        /// <returns>The same <see cref="IServiceCollection"/> instance, configured with the registered database, repository, and
        /// application services.</returns>
        public static IServiceCollection AddDatabase(this IServiceCollection services, IConfiguration configuration)
        {
            // TryAdd keeps any TimeProvider registered earlier, such as a fake clock in tests, and
            // lets AddDatabase run more than once without adding a second system clock.
            services.TryAddSingleton(TimeProvider.System);

            // Each repository gets the "Default" connection string as an explicit constructor
            // argument, and ActivatorUtilities resolves its other parameters from the container.
            // If the key is absent, null is passed in and nothing fails at this point.
            services.AddScoped<IDbService, DbService>((serviceProvider) =>
            {
                // The connection string is read on each resolution, so every scope builds a new
                // DbService from the current configuration value.
                return ActivatorUtilities.CreateInstance<DbService>(serviceProvider, configuration.GetConnectionString("Default"));
            });

            services.AddScoped<IGameRepository, GameRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<GameRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            services.AddScoped<IPlayerRepository, PlayerRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<PlayerRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            // AddMemoryCache is also called in AddCoreServices. The second call adds nothing new
            // because the cache is registered with TryAdd.
            services.AddMemoryCache();
            services.AddScoped<IChatService, ChatService>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<ChatService>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            services.AddScoped<IMessagesRepository, MessagesRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<MessagesRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            services.AddScoped<IRttfRepository, RttfRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<RttfRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });

            services.AddScoped<ITournamentRepository, TournamentRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<TournamentRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            services.AddScoped<IExternalTournamentRepository, ExternalTournamentRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<ExternalTournamentRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });

            services.AddScoped<ITopRepository, TopRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<TopRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });
            services.AddScoped<IDialogRepository, DialogRepository>((serviceProvider) =>
            {
                return ActivatorUtilities.CreateInstance<DialogRepository>(serviceProvider, configuration.GetConnectionString("Default"));
            });

            // The calculator, export service and debouncer are singletons. They must not take any
            // of the scoped repositories above through their constructors, or resolving them would
            // capture a single scope's instance for the app's lifetime.
            services.AddSingleton<ITournamentCalculator, TournamentCalculator>();
            services.AddSingleton<IRttfExportService, RttfExportService>();
            services.AddSingleton<ITournamentRefreshDebouncer, TournamentRefreshDebouncer>();
            // TryAddScoped lets a host that registered a real broadcaster before this call keep
            // it. Without one, live broadcasts are swallowed by the no-op implementation.
            services.TryAddScoped<ITournamentLiveBroadcaster, NoOpTournamentLiveBroadcaster>();
            // BracketProgression is registered as its concrete type, so consumers must request the
            // class itself.
            services.AddScoped<BracketProgression>();
            services.AddScoped<ITournamentService, TournamentService>();
            // This service takes the same "Default" connection string as the repositories, passed
            // as an explicit argument.
            services.AddScoped<ITournamentParticipationTokenService, TournamentParticipationTokenService>((serviceProvider)
                    => ActivatorUtilities.CreateInstance<TournamentParticipationTokenService>(
                        serviceProvider, configuration.GetConnectionString("Default")));
            return services;
        }

        /// <summary>
        /// Registers core application services and configuration sections with the specified service collection.
        /// </summary>
        /// <remarks>Call this method during application startup to ensure all required core services are
        /// available for dependency injection. The method does not validate the configuration section contents
        /// beyond_ensuring they are present and valid</remarks>
        /// <param name="services">The service collection to which core services and configuration will be added. Cannot be null.</param>
        /// <param name="configuration">The application configuration used to retrieve settings for core services. Must contain a valid
        /// 'EmailConfiguration' section.</param>
        /// <returns>The same IServiceCollection instance, enabling fluent chaining of service registrations.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the 'EmailConfiguration' section is missing or cannot be bound to EmailConfiguration.</exception>
        public static IServiceCollection AddCoreServices(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<IErrorReporting, ErrorReporting>();
            services.AddScoped<PlayerEntityParser>();
            services.AddScoped<IMessagesService, MessagesService>();
            services.AddScoped<IImageStore, ImageStore>();

            services.AddScoped<IFcmNotificationService, FcmNotificationService>();
            services.AddScoped<IPlayerService, PlayerService>();

            // The three notification channels are all registered under INotificationService.
            // Injecting IEnumerable<INotificationService> yields Telegram, push and e-mail in this
            // order, while a single INotificationService resolves only the last one, the e-mail
            // service.
            services.AddScoped<INotificationService, TelegramNotificationService>();
            services.AddScoped<INotificationService, PushNotificationService>();
            services.AddScoped<INotificationService, EmailNotificationService>();
            services.AddScoped<IEphemeralMessenger, EphemeralMessenger>();

            IConfigurationSection emailConfigSection = configuration.GetSection("EmailConfiguration");
            // The section is bound twice. Configure feeds IOptions<EmailConfiguration>, and the
            // Get call below produces a snapshot singleton for consumers that take
            // EmailConfiguration directly. Only the IOptions path can see later configuration
            // changes.
            services.Configure<EmailConfiguration>(emailConfigSection);
            // Get returns null when the section is absent or empty, so startup stops here instead
            // of at the first e-mail that is sent.
            EmailConfiguration emailConfig = emailConfigSection.Get<EmailConfiguration>()
                ?? throw new InvalidOperationException("Configuration section 'EmailConfiguration' is missing or invalid.");
            services.AddSingleton(emailConfig);

            services.AddSingleton<IEmailSender, EmailSender>();
            services.AddSingleton<IEmailService, EmailService>();
            services.AddMemoryCache();
            // The cooldown service is a singleton, so its state is shared across all requests for
            // the process lifetime.
            services.AddSingleton<IEmailCooldownService, EmailCooldownService>();

            services.AddSingleton<IPasswordHasher, BCryptPasswordHasher>();

            // Calling AddDatabase from here means hosts using AddCoreServices get the repositories
            // without a separate call.
            AddDatabase(services, configuration);
            BotClients.AddTelegramBotEngine(services, configuration);
            return services;
        }
    }
}
