/*
 * Turns a tournament link sent in a group chat into a stored external tournament, with its games
 * once it is finished. The constructor keeps the repositories, providers and bot client that the
 * import uses. ImportTournamentAsync runs a fixed chain of checks, each of which answers in the
 * chat and stops, before anything is stored. Any link that reaches the load step has already been
 * normalized and looked up in the repository. An unfinished tournament is saved with the ids of
 * the bot's answer, and its games are registered later.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Helpers;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Services.Abstractions;

namespace ALDENO.Actions;

public partial class ImportAction
{
    /// <summary>
    /// Only the base logger, database and settings go to the base class; the rest are kept for the
    /// import steps below.
    /// </summary>
    public ImportAction(ILogger<ActionsBase> baseLogger, IDbService database, BotSettings botSettings, ILogger<ImportAction> logger,
        IExternalTournamentRepository externalTournamentRepository, IRttfRepository rttfRepository, ITelegramBotClient botClient,
        IGameRepository gameRepository, ITournamentRepository tournamentRepository, IChatService chatService, Dialog dialog,
        CustomTitle customTitle, GameMessageGenerator gameMessageGenerator, IExternalTournamentProvider externalTournamentProvider,
        IExternalProfileProvider externalProfileProvider, IRatingCalculator ratingCalculator, IEphemeralMessenger ephemeralMessenger)
        : base(baseLogger, database, botSettings)
    {
        _logger = logger;
        _externalTournamentRepository = externalTournamentRepository;
        _rttfRepository = rttfRepository;
        _botClient = botClient;
        _gameRepository = gameRepository;
        _tournamentRepository = tournamentRepository;
        _chatService = chatService;
        _dialog = dialog;
        _customTitle = customTitle;
        _gameMessageGenerator = gameMessageGenerator;
        _externalTournamentProvider = externalTournamentProvider;
        _externalProfileProvider = externalProfileProvider;
        _ratingCalculator = ratingCalculator;
        _ephemeralMessenger = ephemeralMessenger;
    }

    /// <summary>
    /// Imports the tournament of the command's link into the chat: asks for the link when it is
    /// missing, refuses a link imported before, a tournament too old or one that duplicates a native
    /// tournament, stores the tournament and, once it is finished, registers and rates its games.
    /// </summary>
    public async Task ImportTournamentAsync(Message message, PlayerModel owner, ImportCommandData model, CancellationToken cancellationToken)
    {
        if (!await ValidateAllowedChats(_botClient, message, _chatService, _ephemeralMessenger, cancellationToken))
        {
            return;
        }

        // The translation is chosen from the chat's language, so every answer below is in that
        // language rather than the sender's.
        var translation = Translation(CultureInfoHelper.GetCultureInfo(await _chatService.GetChatLanguage(message.Chat.Id)));
        if (message.Chat.Type == ChatType.Private)
        {
            await _botClient.RespondInChat(message, translation.Import_Private_not_allowed, cancellationToken: cancellationToken);
            return;
        }

        if (!model.IsFull())
        {
            await AskUrlAsync(message, owner, model, translation, cancellationToken);
            return;
        }

        // These ids receive every answer below and are stored with a newly registered tournament.
        var idsWithoutMessageId = message.GetTelegramIds(true);
        // The same normalized form is used for the lookup and for the registration, so two
        // spellings of one link are not imported twice; the raw link is HTML-encoded because it is
        // echoed inside formatted text.
        if (!TryGetNormalizedUrl(model.Uri, out var normalizedUrl))
        {
            await _botClient.RespondInChat(idsWithoutMessageId, string.Format(translation.Import_Not_link, owner.ToUserLink(), WebUtility.HtmlEncode(model.Uri.ToString())), cancellationToken: cancellationToken);
            return;
        }

        // The link is checked against the repository before any network load.
        var existing = await _externalTournamentRepository.GetExternalTournamentByLinkAsync(normalizedUrl);
        if (existing != null)
        {
            await RespondTournamentExistsAsync(existing, owner, model, translation, idsWithoutMessageId, cancellationToken);
            return;
        }

        // The typing indicator is deferred rather than awaited, so it does not hold up the load.
        AddDeferred(_botClient.SendChatAction(message.Chat.Id, ChatAction.Typing, message.GetTopicId(), cancellationToken: cancellationToken));

        ExternalTournament tournament;
        try
        {
            tournament = await _externalTournamentProvider.LoadAsync(new Uri(normalizedUrl), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to load tournament {uri}.", normalizedUrl);
            // A timed-out request surfaces as TaskCanceledException while the command itself is
            // not cancelled.
            var text = ex switch
            {
                TaskCanceledException or TimeoutException when !cancellationToken.IsCancellationRequested => translation.Import_Tournament_timeout,
                ArgumentException or FormatException or InvalidOperationException => translation.Import_Tournament_exception_argument,
                _ => translation.Import_Tournament_exception
            };
            // If the command's own token was cancelled, a TaskCanceledException or
            // TimeoutException fails the when clause and falls through to the generic error text.
            await _botClient.RespondInChat(idsWithoutMessageId, text, cancellationToken: cancellationToken);
            return;
        }

        // With a 30-day limit, a tournament dated 31 days ago is refused, while one dated in the
        // future gives a negative difference and passes.
        if (DateTime.UtcNow - tournament.Date > _botSettings.Configuration.TournamentImportTimeout)
        {
            await _botClient.RespondInChat(idsWithoutMessageId, translation.Import_Tournament_too_old, cancellationToken: cancellationToken);
            return;
        }

        // This check needs the loaded tournament's data, so it can only run after the load.
        var native = await TryFindDuplicateNativeTournamentAsync(tournament, cancellationToken);
        if (native != null)
        {
            await RespondNativeDuplicateAsync(native, owner, model, translation, idsWithoutMessageId, cancellationToken);
            return;
        }

        // Only the Completed status counts as finished; every other status is stored as
        // unfinished.
        var isFinished = tournament.Status == TournamentStatus.Completed;
        var stored = await _externalTournamentRepository.RegisterNewExternalTournamentAsync(normalizedUrl, tournament.Name, tournament.Date, owner, isFinished, idsWithoutMessageId);
        // The stored id is copied onto the loaded tournament so the games registered later are
        // tied to the stored row.
        tournament.DbId = stored.Id;

        // An unfinished tournament stays stored, with the ids of this answer as its post until
        // TournamentsTimer imports its games once it is finished.
        if (!isFinished)
        {
            // The answer's ids exist only after it is sent, so the tournament is first stored with
            // the request's ids and then updated.
            var answer = await _botClient.RespondInChat(idsWithoutMessageId, translation.Import_Tournament_NotFinished, cancellationToken: cancellationToken);
            await _externalTournamentRepository.UpdateExternalTournamentDataAsync(stored.Id, answer.GetTelegramIds(false), cancellationToken: cancellationToken);
            return;
        }

        await RegisterTournamentGamesAsync(tournament, idsWithoutMessageId, owner, cancellationToken);
    }
}
