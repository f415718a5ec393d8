/*
 * Registers the bot's actions, dialogs, parsers, rating, geocoding and system services in the
 * container, then chains the database, cache, settings, parser and Firebase registrations so that
 * one call wires the whole action layer. Most actions are transient, so each resolution gets a
 * fresh instance. Helpers such as Discarder and the rating calculator are scoped. The avatar
 * coordinator, rating system and geocoding client are singletons shared by every scope.
 */
using GeocodeSharp.Google;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDENO.Actions;
using ALDENO.Actions.Abstractions;
using ALDENO.Actions.Tournaments;
using ALDENO.Commands.Parsers;
using ALDENO.Dialogs;
using ALDENO.PushNotifications;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Services.Abstractions;

namespace ALDENO.DI;

public static class ActionServices
{
    public static IServiceCollection AddActions(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<Dialog>();
        services.AddScoped<CustomTitle>();

        // Parsers
        services.AddScoped<IPlayerEntityParser, PlayerEntityParser>();

        // Services
        services.AddScoped<Discarder>();
        services.AddTransient<GameMessageGenerator>();


        // Services
        services.AddSingleton<AvatarUpdateCoordinator>();

        services.AddTransient<IConfirmAction, ConfirmAction>();
        services.AddTransient<ForceConfirmAction>();
        services.AddTransient<MergeAction>();
        services.AddTransient<IRevertAction, RevertAction>();
        services.AddTransient<BroadcastAction>();
        services.AddTransient<TopAction>();
        services.AddTransient<IUnclassifiedAction, UnclassifiedAction>();
        services.AddTransient<ProfileSettingsAction>();
        services.AddTransient<ChatSettingsAction>();
        services.AddTransient<HelpAction>();

        services.AddTransient<IDiscardAction, DiscardAction>();
        services.AddTransient<IImportAction, ImportAction>();
        services.AddTransient<SearchAction>();
        services.AddTransient<LoginAction>();
        services.AddTransient<INewGameAction, NewGameAction>();
        services.AddTransient<HistoryAction>();

        services.AddTransient<ITournamentCreateAction, TournamentCreateAction>();
        services.AddTransient<ITournamentInfoAction, TournamentInfoAction>();
        services.AddTransient<ITournamentRegisterAction, TournamentRegisterAction>();
        services.AddTransient<ITournamentConfirmAction, TournamentConfirmAction>();
        services.AddTransient<ITournamentStartAction, TournamentStartAction>();
        services.AddTransient<ITournamentSubmitAction, TournamentSubmitAction>();


        #region Rating systems

        // The factory runs on first resolution, not here, so the BotSettings singleton registered
        // later by SetupBotSettings is already available by then. Its WinsDivider is passed as the
        // extra EloSystem constructor argument, and the remaining arguments come from the
        // container.
        services.AddSingleton<IRatingSystem>(serviceProvider =>
        {
            var botSettings = serviceProvider.GetRequiredService<ALDENO.Core.BotSettings>();
            // Add more rating systems as needed
            return ActivatorUtilities.CreateInstance<EloSystem>(serviceProvider, botSettings.WinsDivider);
        });

        services.AddScoped<IRatingCalculator, RatingCalculator>();

        #endregion

        #region Geocoding



        // The "GoogleGeoKey" value is read only when the client is first resolved, and that single
        // instance is then kept for the container's lifetime.
        services.AddSingleton<IGeocodeClient>(serviceProvider =>
            ActivatorUtilities.CreateInstance<GeocodeClient>(serviceProvider, configuration["GoogleGeoKey"]));
        services.AddSingleton<IGeocoding, Geocoding>();

        #endregion

        services.AddScoped<ISystemService, SystemService>();

        services.AddDatabase(configuration);
        services.AddCache();

        services.SetupBotSettings(configuration);
        services.AddParsers(configuration);

        services.ConfigureFirebaseSdk(configuration);

        return services;
    }
}
