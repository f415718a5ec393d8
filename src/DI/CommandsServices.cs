/*
 * Registers the bot's commands with the Microsoft dependency injection container. ICommandBuilder
 * is mapped to CommandFactory with a scoped lifetime, and each command class is added under its
 * own concrete type with a transient lifetime. Because no command is registered under a shared
 * interface, code that needs a command must ask the container for that exact class. The same
 * collection comes back, so the call can be chained during startup.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ALDENO.Commands;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Implementations;
using ALDENO.Commands.Implementations.AdminCommands;
using ALDENO.Commands.Implementations.HelpCommands;
using ALDENO.Commands.Implementations.RTTF;
using ALDENO.Commands.Implementations.Tournaments;

namespace ALDENO.DI;

/// <summary>
/// Holds no state. Each call only appends service descriptors to the collection it receives.
/// </summary>
public static class CommandsServices
{
    /// <summary>
    /// Call this while services are being configured, before the provider is built, because a
    /// provider that is already built does not see descriptors added later. A second call appends a
    /// second copy of every descriptor, and resolving a single service then returns the
    /// registration added last.
    /// </summary>
    public static IServiceCollection AddCommands(this IServiceCollection services, IConfiguration configuration)
    {
        // A scoped lifetime gives one CommandFactory per scope, so all lookups made within the
        // same scope share one instance. Other code resolves it through ICommandBuilder, and the
        // generic constraint makes the compiler check that CommandFactory is assignable to that
        // interface.
        services.AddScoped<ICommandBuilder, CommandFactory>();
        // A transient lifetime creates a fresh instance on every resolution, so a command object
        // keeps no state from one use to the next. When it is resolved inside a scope, its scoped
        // dependencies come from that scope, and disposable instances are disposed when the scope
        // ends.
        services.AddTransient<NewCommand>();
        services.AddTransient<NewDialogCommand>();
        services.AddTransient<MultipleNewCommand>();
        services.AddTransient<CancelCommand>();
        services.AddTransient<TopCommand>();
        services.AddTransient<TopPersonalCommand>();
        services.AddTransient<MyInfoCommand>();
        services.AddTransient<WhoIsCommand>();
        // Import has a plain command and a dialog variant, a pairing repeated below for New,
        // Broadcast, Rttf and Tournament. Each side needs its own line here to be resolvable.
        services.AddTransient<ImportCommand>();
        services.AddTransient<ImportDialogCommand>();
        services.AddTransient<StartCommand>();
        // The help screens use one class per topic. A new help class cannot be resolved by type
        // from the container until a matching registration is added in this list.
        services.AddTransient<HelpCommand>();
        services.AddTransient<HelpCommandsCommand>();
        services.AddTransient<HelpNewCommand>();
        services.AddTransient<HelpWhoisCommand>();
        services.AddTransient<HelpTopCommand>();
        services.AddTransient<HelpRevertCommand>();
        services.AddTransient<HelpFaqCommand>();
        services.AddTransient<HelpNoPmRegistrationsCommand>();
        services.AddTransient<HelpPermissionsCommand>();
        services.AddTransient<HelpPermissionsScreenCommand>();
        services.AddTransient<HelpTitlesScreenCommand>();
        services.AddTransient<HelpBugWithCommandDisplayingCommand>();
        services.AddTransient<HelpWinDecreasesRatingCommand>();
        services.AddTransient<HelpAboutCommand>();
        services.AddTransient<HelpImportCommand>();
        services.AddTransient<HelpSkillsCommand>();
        services.AddTransient<HelpAboutQualifyingCommand>();
        services.AddTransient<AddChatCommand>();
        services.AddTransient<BroadcastAskMessageCommand>();
        services.AddTransient<BroadcastDialogCommand>();
        services.AddTransient<SettingsUpdateLocationCommand>();
        services.AddTransient<SettingsAskLocationCommand>();
        services.AddTransient<SettingsConfirmLocationCommand>();
        services.AddTransient<SettingsCancelLocationCommand>();
        services.AddTransient<ChatMembershipCommand>();
        services.AddTransient<ChatMigrationCommand>();
        services.AddTransient<ChatTitleChangedCommand>();
        services.AddTransient<RatingImportCommand>();
        // The Ask, Confirm and Discarded classes are registered separately, as are the Merge and
        // Broadcast families further down. Each one resolves only as its own type, so leaving any
        // one out makes only that class unavailable.
        services.AddTransient<ForceConfirmAskCommand>();
        services.AddTransient<ForceConfirmCommand>();
        services.AddTransient<ForceConfirmDiscardedCommand>();
        services.AddTransient<MergeAskCommand>();
        services.AddTransient<RecalculateRatingCommand>();
        services.AddTransient<RemoveKeyboardCommand>();
        services.AddTransient<RevertAskCommand>();
        services.AddTransient<TestCommand>();
        services.AddTransient<RefreshCommandsCommand>();
        services.AddTransient<MigrateTagsCommand>();
        services.AddTransient<BackfillRttfCityBornCommand>();
        services.AddTransient<RemoveJoinMessageCommand>();
        services.AddTransient<SettingsCommand>();
        services.AddTransient<StatusCommand>();
        services.AddTransient<ConfirmGameCommand>();
        services.AddTransient<ConfirmGamesCommand>();
        services.AddTransient<RevertSelectGamesCommand>();
        services.AddTransient<RevertGamesCommand>();
        services.AddTransient<RevertAllCommand>();
        services.AddTransient<RevertTournamentCommand>();
        services.AddTransient<BroadcastCommand>();
        services.AddTransient<BroadcastChangeLanguageCommand>();
        services.AddTransient<BroadcastDiscardedCommand>();
        services.AddTransient<MergeCommand>();
        services.AddTransient<MergeDiscardedCommand>();
        services.AddTransient<MergeToggleFieldCommand>();
        services.AddTransient<MyInfoNavigateCommand>();
        services.AddTransient<MyInfoNavigateFilteredCommand>();
        services.AddTransient<SettingsShowChatSettingsCommand>();
        services.AddTransient<SettingsShowChatListCommand>();
        services.AddTransient<SettingsShowInaccessibleChatsCommand>();
        services.AddTransient<SettingsRecheckInaccessibleChatCommand>();
        services.AddTransient<SettingsForgetChatCommand>();
        services.AddTransient<SettingsShowChatAdminsCommand>();
        services.AddTransient<SettingsAddChatAdminCommand>();
        services.AddTransient<SettingsRemoveChatAdminCommand>();
        services.AddTransient<SettingsShowLanguagesCommand>();
        services.AddTransient<SettingsSelectChatLanguageCommand>();
        services.AddTransient<SettingsSwitchJoinMessagesCommand>();
        services.AddTransient<SettingsShowTopCommand>();
        services.AddTransient<SettingsSelectTopIntervalCommand>();
        services.AddTransient<SettingsSelectTopLimitCommand>();
        services.AddTransient<DiscardSelectGameCommand>();
        services.AddTransient<DiscardAllCommand>();
        services.AddTransient<DiscardCommand>();
        services.AddTransient<TopSelectChatCommand>();
        services.AddTransient<TopAskLocationCommand>();
        services.AddTransient<TopUpdateLocationCommand>();
        services.AddTransient<TopNavigateCommand>();
        services.AddTransient<TopBackCommand>();
        // The Rttf classes share the same transient lifetime as the rest and have no special
        // configuration.
        services.AddTransient<AskRttfCommand>();
        services.AddTransient<RttfDialogCommand>();
        services.AddTransient<CheckRttfConfirmationCommand>();
        services.AddTransient<SwitchUseRttfNameCommand>();
        services.AddTransient<UnlinkRttfCommand>();
        services.AddTransient<ShowProfileLanguagesCommand>();
        services.AddTransient<SelectProfileLanguageCommand>();
        services.AddTransient<ShowProfileSettingsCommand>();
        services.AddTransient<ShowMainHandCommand>();
        services.AddTransient<SelectMainHandCommand>();
        services.AddTransient<ConfirmMainHandCommand>();
        services.AddTransient<ConfirmAuthenticationCommand>();
        services.AddTransient<CancelAuthenticationCommand>();
        // The tournament commands follow the same transient pattern. Their dialog and submit
        // variants are separate registrations.
        services.AddTransient<TournamentCommand>();
        services.AddTransient<TournamentDialogCommand>();
        services.AddTransient<TournamentStartDialogCommand>();
        services.AddTransient<TournamentSubmitCommand>();
        services.AddTransient<TournamentSubmitDialogCommand>();
        services.AddTransient<TournamentRegisterCommand>();
        services.AddTransient<TournamentConfirmCommand>();
        services.AddTransient<SearchByNameCommand>();

        // Returning the same collection lets startup code chain further Add calls after this one.
        return services;
    }
}
