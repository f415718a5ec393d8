/*
 * Imports a finished tournament from an external rating site into a group chat.
 * CheckTournamentLinkAsync takes the user's reply in a link dialog and starts the import, while
 * duplicate checks answer with a link to the existing tournament instead.
 * RegisterTournamentGamesAsync then keeps a strict order: register scored games, post a header,
 * store the header's ids, rate each game, reload the stored games, publish them in batches, and
 * finally update titles, send recaps and congratulate. Player notifications are passed to
 * AddDeferred instead of being awaited. The tournament's PlayerTournamentsCount dictionary caches
 * tournament counts between calls to SetExternalPlayerRatingAsync.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Configuration;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.DataProviders.Models.Comparers;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Helpers;
using ALDENO.RatingSystems;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

public partial class ImportAction : ActionsBase, IImportAction, IAldenoAction
{
    /// <summary>
    /// Every dependency starts as null! to silence nullable warnings, so each one must be assigned
    /// before any method here uses it, or the first access throws a NullReferenceException.
    /// </summary>
    private ILogger<ImportAction> _logger = null!;
    private IExternalTournamentRepository _externalTournamentRepository = null!;
    private IRttfRepository _rttfRepository = null!;
    private ITelegramBotClient _botClient = null!;
    private IGameRepository _gameRepository = null!;
    private ITournamentRepository _tournamentRepository = null!;
    private IChatService _chatService = null!;
    private Dialog _dialog = null!;
    private CustomTitle _customTitle = null!;
    private GameMessageGenerator _gameMessageGenerator = null!;
    private IExternalTournamentProvider _externalTournamentProvider = null!;
    private IExternalProfileProvider _externalProfileProvider = null!;
    private IRatingCalculator _ratingCalculator = null!;
    private IEphemeralMessenger _ephemeralMessenger = null!;

    /// <summary>
    /// Shown as the input placeholder in both link prompts, the first ask and the retry after a
    /// text that is not a link.
    /// </summary>
    private const string TOURNAMET_LINK_SAMPLE = "https://rttf.ru/tournaments/98275";

    /// <summary>
    /// Registers the games of an already stored external tournament, posts the tournament
    /// header and the games (in batches), recalculates ratings, updates custom titles,
    /// sends the players their recap PMs and congratulates newly qualified players.
    /// </summary>
    public async Task RegisterTournamentGamesAsync(ExternalTournament tournament, TelegramIds idsWithoutMessageId, PlayerModel owner, CancellationToken cancellationToken)
    {
        // DbId ties the registered games, the Telegram data update and the reload of games to the
        // stored tournament, so an unsaved tournament is rejected before anything is written.
        if (tournament.DbId <= 0)
        {
            throw new ArgumentException("DbId should be specified", nameof(tournament));
        }

        var chatLanguage = await _chatService.GetChatLanguage(idsWithoutMessageId.ChatId);
        var translation = Translation(CultureInfoHelper.GetCultureInfo(chatLanguage));

        (tournament, var games) = await RegisterUnratedGamesAsync(tournament, new TelegramIds(idsWithoutMessageId.ChatId, null, idsWithoutMessageId.TopicId), cancellationToken);

        // The header is sent only after registration because its imported games and players counts
        // come from the tournament copy returned by RegisterUnratedGamesAsync.
        var headerMessage = await SendTournamentHeaderAsync(owner, idsWithoutMessageId, tournament, translation, cancellationToken);
        await _botClient.SendChatAction(headerMessage.Chat.Id, ChatAction.Typing, headerMessage.GetTopicId(), cancellationToken: cancellationToken);

        // The header's ids are stored here so that CreatePostLink in SendPmNotification can later
        // point each recap at this post. This must happen before the PM loop.
        tournament.TelegramIds = headerMessage.GetTelegramIds(false);
        await _externalTournamentRepository.UpdateExternalTournamentDataAsync(tournament.DbId, tournament.TelegramIds, true, cancellationToken);

        // This is a snapshot taken before any rating is computed. It holds internal hands, and
        // unrated external hands, that are still below the qualification threshold. The loop at
        // the end compares it with the values after rating to find who crossed the threshold in
        // this import.
        var unqualified = games.Select(g => g.PlayerHand1)
            .Union(games.Select(g => g.PlayerHand2))
            .Where(p => (!p.IsRated || !p.IsExternal) && p.QualificationPoints < AldenoConfiguration.EloQualificationPoints)
            .Distinct(new HandModelIdComparer())
            .ToList();

        // Games are rated one at a time in list order, each awaited before the next starts.
        foreach (var game in games)
        {
            await CalculateGameRatingAsync(tournament, game, cancellationToken);
        }

        // The list returned by registration is replaced with the stored games, so the messages and
        // PMs use the rated data. When nothing was registered, only a notice is sent and the
        // method returns, with no titles, PMs or congratulations.
        games = await _externalTournamentRepository.GetExternalTournamentGamesAsync(tournament.DbId);
        if (games.Count == 0)
        {
            await _botClient.SendMessage(idsWithoutMessageId.ChatId, translation.Import_Tournament_no_imported_games + translation.Import_External_players_hint, parseMode: ParseMode.Html, messageThreadId: idsWithoutMessageId.TopicId, cancellationToken: cancellationToken);
            return;
        }

        var maxGamesPerMessage = _botSettings.Configuration.MaxGamesPerMessage;
        // Splits the games into messages of at most MaxGamesPerMessage. Example with a limit of 10
        // and 25 games: (25-1)/10 = 2, giving batches at 0, 10 and 20. Their counts are 10, 10 and
        // then 25 % 10 = 5, because 20+10 > 25. The modulo branch runs only for a partial last
        // batch, so it never yields 0. Only the first batch carries the header.
        for (var i = 0; i <= (games.Count - 1) / maxGamesPerMessage; i++)
        {
            var start = i * maxGamesPerMessage;
            var count = start + maxGamesPerMessage <= games.Count ? maxGamesPerMessage : games.Count % maxGamesPerMessage;
            await PublishGamesAsync(idsWithoutMessageId, games.GetRange(start, count), chatLanguage, i > 0, cancellationToken);
        }

        // This lazy query is run again each time it is enumerated: by the loop, inside each recap,
        // and by the qualification lookup. Because it is built from the reloaded games, it carries
        // post-rating qualification points, and it holds internal hands only.
        var hands = games.Select(g => g.PlayerHand1)
            .Union(games.Select(g => g.PlayerHand2))
            .Where(p => !p.IsExternal)
            .Distinct(new HandModelIdComparer());

        foreach (var hand in hands)
        {
            await _customTitle.UpdateCustomTitleAsync(idsWithoutMessageId.ChatId, hand.PlayerId, cancellationToken);
            SendPmNotification(tournament, games, hands, hand, cancellationToken);
        }

        foreach (var hand in unqualified)
        {
            // A hand counts as newly qualified when the same hand id now has points at or above
            // the threshold. External hands are absent from hands, so they are never
            // congratulated.
            var qualified = hands.FirstOrDefault(h => h.Id == hand.Id && !(h.QualificationPoints < AldenoConfiguration.EloQualificationPoints));
            if (qualified != null)
            {
                SendQualificationCongrats(idsWithoutMessageId.ChatId, idsWithoutMessageId.TopicId, qualified, chatLanguage, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Looks for a native tournament that the external tournament duplicates: a roster
    /// candidate is found by <see cref="NativeTournamentDuplicateFinder"/> and then
    /// confirmed by comparing the games.
    /// </summary>
    private async Task<NativeTournamentRoster?> TryFindDuplicateNativeTournamentAsync(ExternalTournament t, CancellationToken cancellationToken)
    {
        // Only native tournaments from twice the import timeout before the external date onward
        // are considered. The guard below returns null rather than subtract the window from a date
        // so close to DateTime.MinValue that the subtraction would fall out of range.
        var window = 2 * _botSettings.Configuration.TournamentImportTimeout;
        if (t.Date - DateTime.MinValue < window)
        {
            return null;
        }

        // The imported player ids are the keys of PlayerRatings. A roster match alone is not
        // enough: the candidate is returned only when its games also confirm it, otherwise the
        // result is null.
        var importedRttfIds = t.PlayerRatings.Keys.ToHashSet();
        var rosters = await _tournamentRepository.GetNativeTournamentRostersSinceAsync(t.Date - window, cancellationToken);
        var candidate = NativeTournamentDuplicateFinder.FindRosterCandidate(importedRttfIds, rosters);
        if (candidate is null)
        {
            return null;
        }

        var candidateGames = await _gameRepository.GetTournamentGamesAsync(candidate.TournamentId);
        return NativeTournamentDuplicateFinder.ConfirmByGames(t.Games, candidateGames) ? candidate : null;
    }

    /// <summary>
    /// Builds the duplicate reply. The native name is HTML-encoded so markup characters in it
    /// cannot break the formatted text. An announcement link is appended only when both the
    /// announcement chat id and message id are known.
    /// </summary>
    private async Task RespondNativeDuplicateAsync(NativeTournamentRoster native, PlayerModel owner, ImportCommandData model, TranslationBase translation, TelegramIds idsWithoutMessageId, CancellationToken cancellationToken)
    {
        _logger.LogWarning($"Import of {model.Uri} matches native tournament {native.TournamentId} ({native.Name}).");
        var pageUrl = _botSettings.Configuration.TournamentPageUrl(native.TournamentId);

        var response = string.Format(
            translation.Import_Tournament_duplicates_native,
            owner.ToUserLink(),
            model.Uri,
            WebUtility.HtmlEncode(native.Name),
            pageUrl);

        if (native.AnnouncementChatId.HasValue && native.AnnouncementMessageId.HasValue)
        {
            var announcement = Helper.CreatePostLink(new TelegramIds(native.AnnouncementChatId.Value, native.AnnouncementMessageId.Value, null));
            response += string.Format(translation.Import_Tournament_duplicates_native_announcement, announcement);
        }

        await _botClient.RespondInChat(idsWithoutMessageId, response, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Sends the qualification congratulation for a player to the games thread.
    /// The send is deferred.
    /// </summary>
    private void SendQualificationCongrats(long chatId, int? topicId, HandModel player, string chatLanguage, CancellationToken cancellationToken)
    {
        var body = _gameMessageGenerator.QualificationCongrats(player, chatLanguage);

        // The congratulation is queued with AddDeferred, so a failing send does not stop the
        // import loop.
        AddDeferred(_botClient.RespondInChat(chatId, topicId, body, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Sends a player a personal recap of his own games in the tournament, with the
    /// tournament name, its link and a link to the tournament post. The send is deferred.
    /// </summary>
    private void SendPmNotification(ExternalTournament t, List<GameModel> games, IEnumerable<HandModel> hands, HandModel hand, CancellationToken cancellationToken)
    {
        // Players who disallow PMs or have no Telegram user id are skipped with a log entry. The
        // .Value on the user id below relies on this check.
        if (!hand.IsPMAllowed || !hand.TelegramUserId.HasValue)
        {
            _logger.LogInformation($"Can't send tournament info to user {hand.Player} as PM is not allowed.");
            return;
        }

        // Games are matched by PlayerId, not by hand id, so the recap lists every game of that
        // player in the tournament.
        var playerGames = games.Where(g => g.PlayerHand1.PlayerId == hand.PlayerId || g.PlayerHand2.PlayerId == hand.PlayerId);
        // The recap uses the player's own culture, unlike the public posts, which use the chat
        // language.
        var c = hand.GetCultureInfo(AldenoConfiguration.LanguageCode);
        var translation = Translation(c);

        var message = "";
        foreach (var g in playerGames)
        {
            message += _gameMessageGenerator.NewConfirmedGameShort(g, c, hands);
        }

        // The per-game lines are wrapped in the template with the encoded tournament name, the
        // tournament URL and the header post link stored earlier.
        message = string.Format(translation.Import_new_game_PM_notification, WebUtility.HtmlEncode(t.Name), t.Uri.AbsoluteUri, Helper.CreatePostLink(t.TelegramIds), message);

        AddDeferred(_botClient.SafeRespondPersonalMessage(_logger, _database, hand.TelegramUserId.Value, message, cancellationToken));
    }

    /// <summary>
    /// Sets the ratings of both hands of a game (external hands from the tournament data,
    /// internal hands from the database) and delegates the rating computation to
    /// <see cref="IRatingCalculator"/>.
    /// </summary>
    private async Task<GameModel> CalculateGameRatingAsync(ExternalTournament tournament, GameModel game, CancellationToken cancellationToken)
    {
        // An external hand takes its rating from the tournament data and assumes the player has an
        // RttfUserId. An internal hand is reloaded from the database instead of reusing the hand
        // loaded during registration.
        game.PlayerHand1 = game.PlayerHand1.Player.IsExternal
            ? await SetExternalPlayerRatingAsync(tournament, game.PlayerHand1, game.PlayerHand1.Player.RttfUserId!.Value, cancellationToken)
            : await _database.GetHandAsync(game.PlayerHand1Id, false);
        game.PlayerHand2 = game.PlayerHand2.Player.IsExternal
            ? await SetExternalPlayerRatingAsync(tournament, game.PlayerHand2, game.PlayerHand2.Player.RttfUserId!.Value, cancellationToken)
            : await _database.GetHandAsync(game.PlayerHand2Id, false);

        return await _ratingCalculator.ConfirmTournamentGameAndUpdateRatingAsync(game);
    }
    
    /// <summary>
    /// Sets the rating of an external hand from the tournament data and its qualification
    /// points from the player's tournaments count. When the count is unknown, the player's
    /// RTTF profile is loaded; if that fails, the qualification is set as passed.
    /// </summary>
    internal async Task<HandModel> SetExternalPlayerRatingAsync(ExternalTournament tournament, HandModel hand, int rttfId, CancellationToken cancellationToken)
    {
        // The rating must exist in PlayerRatings for this id, otherwise the indexer throws
        // KeyNotFoundException.
        hand.Rating = tournament.PlayerRatings[rttfId];

        // A stored count above 5 is trusted and cached, which avoids a profile request. A count
        // that is null or 5 or less falls through to the cache or to a profile load.
        if (hand.ExternalTournamentsCount > 5)
        {
            tournament.PlayerTournamentsCount[rttfId] = hand.ExternalTournamentsCount.Value;
        }

        if (tournament.PlayerTournamentsCount.TryGetValue(rttfId, out var externalTournaments))
        {
            // A player with more than 5 external tournaments gets full qualification points,
            // otherwise 0. For example, 6 gives EloQualificationPoints and 5 gives 0.
            hand.QualificationPoints = externalTournaments <= 5 ? 0 : AldenoConfiguration.EloQualificationPoints;
        }
        else
        {
            _logger.LogDebug("Loading profile for RTTF player {rttfId}.", rttfId);
            var (profile, error) = await _externalProfileProvider.TryLoadProfileAsync(rttfId, cancellationToken);
            if (profile is not null)
            {
                // The count is taken for this hand type and is 0 when the profile has no entry for
                // it. It is cached at once, so other games of the same player in this tournament
                // skip the load.
                var profileExternalTournaments = profile.RatingInfo.TryGetValue(hand.HandType, out var info) ? info.Tournaments : 0;
                hand.QualificationPoints = profileExternalTournaments <= 5 ? 0 : AldenoConfiguration.EloQualificationPoints;
                tournament.PlayerTournamentsCount[rttfId] = profileExternalTournaments;

                // The stored count never drops and grows by at least one per import. Example: a
                // profile count of 3 and a stored 4 give max(3, 5) = 5. A stored null with a
                // profile count of 0 gives 1.
                var updatedTournamentsCount = Math.Max(profileExternalTournaments, (hand.ExternalTournamentsCount ?? 0) + 1);
                await _rttfRepository.UpdateHandAsync(hand, updatedTournamentsCount);
            }
            else
            {
                _logger.LogError("Failed to load RTTF player profile {rttfId}: {error}, force setting qualification passed.", rttfId, error);
                // On a failed load the player is treated as qualified, but nothing is cached, so
                // the next game with this player tries the profile again.
                hand.QualificationPoints = AldenoConfiguration.EloQualificationPoints;
            }
        }

        return hand;
    }
    
    private async Task RespondTournamentExistsAsync(ExternalTournamentModel tournament, PlayerModel owner, ImportCommandData model, TranslationBase translation, TelegramIds idsWithoutMessageId, CancellationToken cancellationToken)
    {
        _logger.LogWarning($"Tournament {tournament.Link} exists, id: {tournament.Id}.");
        string respondMessage;
        // A finished tournament's reply includes the submitted link. An unfinished one points only
        // to its existing post.
        if (tournament.IsFinished)
        {
            respondMessage = string.Format(
                translation.Import_Tournament_exists,
                owner.ToUserLink(),
                model.Uri,
                tournament.TelegramPostLink
            );
        }
        else
        {
            respondMessage = string.Format(
                translation.Import_Tournament_exists_not_finished,
                owner.ToUserLink(),
                tournament.TelegramPostLink
            );
        }

        await _botClient.RespondInChat(idsWithoutMessageId, respondMessage, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Posts the tournament header with the games and players counts. A hint is
    /// appended when not all players were imported.
    /// </summary>
    private async Task<Message> SendTournamentHeaderAsync(PlayerModel owner, TelegramIds ids, ExternalTournament tournament, TranslationBase translation, CancellationToken cancellationToken)
    {
        var message = string.Format(
            translation.Import_Tournament_header,
            WebUtility.HtmlEncode(tournament.Name),
            tournament.Uri,
            tournament.GamesCount,
            tournament.ImportedGamesCount,
            tournament.PlayersCount,
            tournament.ImportedPlayersCount,
            owner.ToUserLink());

        // The counts differ when some players could not be imported, so the hint explains it.
        if (tournament.PlayersCount != tournament.ImportedPlayersCount)
        {
            message += translation.Import_External_players_hint;
        }

        return await _botClient.RespondInChat(ids, message, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Creates GameModels for the tournament's scored games, resolving hands via
    /// <see cref="IRttfRepository.GetOrCreateRttfPlayerHandAsync(int, HandType, string, CancellationToken)"/>.
    /// W/L games and games with both players external are skipped. Returns the tournament
    /// with the imported games and players counts, and the registered games.
    /// </summary>
    private async Task<(ExternalTournament tournament, List<GameModel> games)> RegisterUnratedGamesAsync(ExternalTournament tournament, TelegramIds ids, CancellationToken cancellationToken = default)
    {
        // Only internal player ids are collected, and duplicates are removed before counting.
        // Games with a null score are skipped before any hand is resolved. Games with two external
        // players are skipped only after both hands were fetched or created.
        var playersIds = new List<int>();
        var games = new List<GameModel>();
        var importedGamesCount = 0;
        foreach (var g in tournament.Games)
        {
            _logger.LogInformation($"Registering game {g}.");
            if (g.Score1 == null || g.Score2 == null)
            {
                _logger.LogDebug($"Ignoring W/L game {g}");
                continue;
            }

            var hand1 = await _rttfRepository.GetOrCreateRttfPlayerHandAsync(g.Player1RttfId, g.Player1HandType, g.Player1Name, cancellationToken);
            var hand2 = await _rttfRepository.GetOrCreateRttfPlayerHandAsync(g.Player2RttfId, g.Player2HandType, g.Player2Name, cancellationToken);
            if (hand1.IsExternal && hand2.IsExternal)
            {
                _logger.LogDebug($"Ignoring a game with both external players {g}");
                continue;
            }
            
            var game = await _gameRepository.RegisterExternalTournamentGameAsync(hand1, hand2, (decimal)g.Score1, (decimal)g.Score2, ids, tournament.DbId);

            games.Add(game);
            importedGamesCount++;
            if (!hand1.IsExternal)
            {
                playersIds.Add(hand1.Player.Id);
            }
            if (!hand2.IsExternal)
            {
                playersIds.Add(hand2.Player.Id);
            }
        }

        var importedPlayersCount = playersIds.Distinct().Count();
        // The counts go into a copy made with a with-expression, so callers must use the returned
        // tournament, as RegisterTournamentGamesAsync does by reassigning it.
        return (
            tournament: tournament with
            {
                ImportedGamesCount = importedGamesCount,
                ImportedPlayersCount = importedPlayersCount
            },
            games: games
        );
    }

    public async Task CheckTournamentLinkAsync(Message message, PlayerModel player, ImportCommandData model, CancellationToken cancellationToken)
    {
        if (!await ValidateAllowedChats(_botClient, message, _chatService, _ephemeralMessenger, cancellationToken))
        {
            return;
        }

        // The text is chosen with Translation(null), not from the chat language.
        var translation = Translation(null);
        if (message.Chat.Type == ChatType.Private)
        {
            await _botClient.RespondInChat(message, translation.Import_Private_not_allowed, cancellationToken: cancellationToken);
            return;
        }

        var idsWithoutMessageId = message.GetTelegramIds(noMessageId: true);
        // The ids now point at the dialog prompt, which is both the message to delete and the
        // dialog key.
        idsWithoutMessageId.MessageId = model.DialogRespondId;

        // try delete the original ephemeral message (non-blocking)
        AddDeferred(_botClient.TryRemoveMessage(_logger, idsWithoutMessageId, cancellationToken));
        // delete the user's reply (non-blocking)
        AddDeferred(_botClient.TryRemoveMessage(_logger, message, cancellationToken));

        // On a valid link the dialog is closed before the import runs. Otherwise a new force-reply
        // prompt is sent, and its id is saved into the model and the dialog so the next reply is
        // matched to it.
        if (model.TrySetUri(message.Text))
        {
            await _dialog.CompleteAsync(idsWithoutMessageId, message.Id, model, player.Id);
            await ImportTournamentAsync(message, player, model, cancellationToken);
        }
        else
        {
            var replyMessage = string.Format(translation.Import_Not_link, player.ToUserLink(), WebUtility.HtmlEncode(message.Text)) + translation.Dialog_cancel_advice;

            var msg = await _botClient.SendMessage(message.Chat.Id, replyMessage, parseMode: ParseMode.Html, replyMarkup: new ForceReplyMarkup
            {
                InputFieldPlaceholder = TOURNAMET_LINK_SAMPLE,
                Selective = true,
            }, messageThreadId: message.GetTopicId(), cancellationToken: cancellationToken);
            
            model.DialogRespondId = msg.Id;
            await _dialog.UpdateAsync(idsWithoutMessageId, msg.Id, model, player.Id);
        }
    }

    private async Task PublishGamesAsync(TelegramIds ids, List<GameModel> games, string chatLanguage, bool noHeader, CancellationToken cancellationToken)
    {
        // The whole batch goes into one message, and every game in it is given that message's id.
        // The updates run concurrently and are awaited together, so a failure in any of them
        // surfaces here.
        var message = _gameMessageGenerator.Confirmation(games, chatLanguage, out var replyMarkup, noHeader);

        var firstMessage = await _botClient.SendMessage(ids.ChatId, message, parseMode: ParseMode.Html, messageThreadId: ids.TopicId, linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken);

        var updateTasks = new List<Task>(games.Count);
        foreach (var g in games)
        {
            updateTasks.Add(_gameRepository.UpdateGameMessageIdAsync(g.Id, firstMessage.Id));
        }
        
        await Task.WhenAll(updateTasks);
    }

    private async Task<ImportCommandData> AskUrlAsync(Message message, PlayerModel owner, ImportCommandData model, TranslationBase translation, CancellationToken cancellationToken)
    {
        var replyMessage = string.Format(translation.Import_Tournament_Ask_link, owner.ToUserLink()) + translation.Dialog_cancel_advice;
        // The prompt's id is saved in the model and the dialog so the user's reply can be linked
        // back to this import.
        var askTournamentMessage = await _botClient.RespondInChat(message.GetTelegramIds(true), replyMessage, TOURNAMET_LINK_SAMPLE, cancellationToken);
        model.DialogRespondId = askTournamentMessage.Id;
        await _dialog.UpdateAsync(message.GetTelegramIds(false), askTournamentMessage.Id, model, owner.Id);
        return model;
    }

    /// <summary>
    /// Only an ArgumentException from the provider becomes false with a null result. Any other
    /// exception propagates to the caller.
    /// </summary>
    private bool TryGetNormalizedUrl(Uri uri, [NotNullWhen(true)] out string? normalizedUrl)
    {
        try
        {
            normalizedUrl = _externalTournamentProvider.GetNormalizedUri(uri).AbsoluteUri;
            return true;
        }
        catch (ArgumentException)
        {
            normalizedUrl = null;
            return false;
        }
    }
}
