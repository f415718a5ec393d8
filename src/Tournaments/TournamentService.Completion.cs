using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.Services;
using ALDENO.RatingSystems;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Tournaments;

/// <summary>
/// Tournament lifecycle and bracket service.
/// </summary>
public partial class TournamentService : ITournamentService
{
    /// <summary>
    /// Best-effort: builds the second stage and notifies listeners when matches were created.
    /// A failure here never affects the result that was recorded.
    /// </summary>
    private async Task TryBuildSecondStageAsync(int tournamentId, CancellationToken ct)
    {
        try
        {
            var matches = await _tournamentProvider.BuildSecondStageAsync(tournamentId, ct);
            // Listeners are notified only when the build actually created matches.
            if (matches.Count > 0)
            {
                NotifyDataChanged(tournamentId, TournamentChange.Score);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to build the second stage for tournament {TournamentId}", tournamentId);
        }
    }

    // ------------------------------------------------------------------
    // Auto-calling next pairs
    // ------------------------------------------------------------------

    /// <summary>
    /// When auto-call is on, pulls the next queued match onto the table that just
    /// freed up and messages its players.
    /// </summary>
    private async Task TryCallNextMatchAsync(TournamentModel tournament, byte? freedTable, CancellationToken ct)
    {
        // Auto-call needs a known freed table, a one-day tournament and the feature switched on.
        if (freedTable == null || !tournament.IsOneDayFormat || !tournament.AutoCallEnabled)
            return;
        try
        {
            // Call only the next pair in order. Choosing "the first pending match on
            // any provided table" could otherwise preempt the queue with a later,
            // out-of-order encounter.
            var match = await _tournamentProvider.GetNextMatchToCallAsync(tournament.Id, ct);
            if (match == null)
            {
                // Nothing to call: the queue is exhausted, or the next pair is still
                // waiting on games before it. If something is still live, the organizer
                // is told the table is free; only go silent when the whole round is finished.
                var matches = await _tournamentProvider.GetMatchesAsync(tournament.Id, ct);
                // These four statuses count as work still in play. The alert is sent only while
                // any of them remains.
                var hasLiveWork = matches.Any(m =>
                    m.Status == TournamentMatchStatus.Scheduled
                    || m.Status == TournamentMatchStatus.Called
                    || m.Status == TournamentMatchStatus.Active
                    || m.Status == TournamentMatchStatus.InProgress);
                if (hasLiveWork)
                    _notificationService.SendTableFreeAlertAsync(tournament.OrganizerId, tournament.Id,
                        tournament.Name, freedTable.Value, ct);
                return;
            }

            // The table, call time, status and attempt count are all set before a single update,
            // so the stored match changes in one write. CallAttempts grows by one on each call.
            match.TableNumber = freedTable.Value;
            match.CalledAt = _timeProvider.GetUtcNow().UtcDateTime;
            match.Status = TournamentMatchStatus.Called;
            match.CallAttempts++;
            await _tournamentProvider.UpdateMatchAsync(match, ct);

            // Players are messaged only after the call has been stored.
            NotifyMatchCalled(tournament, match);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to auto-call next match onto freed table {Table} in tournament {TournamentId}",
                freedTable, tournament.Id);
        }
    }

    // ------------------------------------------------------------------
    // Announcement in the Telegram chat
    // ------------------------------------------------------------------

    /// <summary>
    /// Removes the announcement message and clears its reference once the message is gone.
    /// </summary>
    private async Task DeleteAnnouncementAsync(TournamentModel tournament, CancellationToken ct)
    {
        if (tournament.AnnouncementMessageId == null || tournament.AnnouncementChatId == null)
            return;

        // The stored reference is cleared only when removal succeeded, so a failed removal keeps
        // the ids for another attempt.
        if (await _botClient.TryRemoveMessage(_logger, tournament.AnnouncementChatId.Value,
                tournament.AnnouncementMessageId.Value, ct))
        {
            await _tournamentProvider.SetAnnouncementAsync(tournament.Id, null, null, ct);
        }
    }

    /// <summary>
    /// Best-effort edit of the announcement message into its started state. Failures are
    /// swallowed: announcement problems must never affect the lifecycle transition itself.
    /// </summary>
    private async Task EditAnnouncementForStartAsync(TournamentModel tournament, CancellationToken ct)
    {
        if (tournament.AnnouncementMessageId == null || tournament.AnnouncementChatId == null)
            return;

        try
        {
            var culture = CultureInfoHelper.GetCultureInfo(tournament.Chat?.LanguageCode);
            var translation = Helper.GetTranslation(culture);
            // registrationOpen: false drops the registration format note from the started
            // announcement.
            var text = BuildAnnouncementText(tournament, culture, registrationOpen: false,
                header: translation.Tournament_Announcement_Started);

            await _botClient.SafeEditMessageText(
                _logger,
                tournament.AnnouncementChatId.Value,
                tournament.AnnouncementMessageId.Value,
                text,
                ParseMode.Html,
                linkPreviewOptions: LinkPreviewOptions.Disabled,
                cancellationToken: ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to update announcement on start for tournament {TournamentId}", tournament.Id);
        }
    }

    private async Task EditAnnouncementForCancellationAsync(TournamentModel tournament, CancellationToken ct)
    {
        if (tournament.AnnouncementMessageId == null || tournament.AnnouncementChatId == null)
            return;

        try
        {
            var culture = CultureInfoHelper.GetCultureInfo(tournament.Chat?.LanguageCode);
            var translation = Helper.GetTranslation(culture);
            // The cancellation line is put above the normal announcement body, which is rendered
            // without the registration note.
            var text = string.Format(translation.Tournament_Announcement_Cancelled, System.Net.WebUtility.HtmlEncode(tournament.Name)) + "\n"
                + BuildAnnouncementText(tournament, culture, registrationOpen: false);

            await _botClient.SafeEditMessageText(
                _logger,
                tournament.AnnouncementChatId.Value,
                tournament.AnnouncementMessageId.Value,
                text,
                ParseMode.Html,
                linkPreviewOptions: LinkPreviewOptions.Disabled,
                cancellationToken: ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to mark announcement cancelled for tournament {TournamentId}", tournament.Id);
        }
    }

    /// <summary>
    /// True when both nullable timestamps describe the same moment to the second,
    /// or when both are null.
    /// </summary>
    private static bool SameInstantToSecond(DateTime? a, DateTime? b)
    {
        if (a == null || b == null)
            return a == null && b == null;
        // Integer division truncates to whole seconds. So 12:00:00.2 and 12:00:00.9 compare equal,
        // while 12:00:00.9 and 12:00:01.0 do not.
        return a.Value.Ticks / TimeSpan.TicksPerSecond
               == b.Value.Ticks / TimeSpan.TicksPerSecond;
    }

    /// <summary>
    /// How many confirmed participants have not been removed.
    /// </summary>
    private static int ConfirmedParticipantCount(TournamentModel tournament) =>
        tournament.Participants.Count(p => p.RemovedAt == null && p.Confirmed);

    private string BuildAnnouncementText(TournamentModel tournament, System.Globalization.CultureInfo culture,
        bool registrationOpen = true, string? header = null)
    {
        var translation = Helper.GetTranslation(culture);
        var count = ConfirmedParticipantCount(tournament);
        // With a cap this shows, for example, "7/16"; without one it shows just "7".
        var people = tournament.MaxParticipants == null
            ? count.ToString()
            : $"{count}/{tournament.MaxParticipants.Value}";

        // The header format receives the tournament name as its only argument. A custom header
        // must use the same placeholder.
        var lines = new List<string>
        {
            string.Format(header ?? translation.Tournament_Announcement_Header, System.Net.WebUtility.HtmlEncode(tournament.Name)),
        };

        if (!string.IsNullOrWhiteSpace(tournament.Description))
        {
            lines.Add(string.Empty);
            lines.Add(tournament.Description!);
        }

        lines.Add(string.Empty);
        if (tournament.TournamentType != null)
            lines.Add($"<b>{translation.Tournament_Info_Type}:</b> {TournamentTypeName(tournament.TournamentType.Value, translation)}");
        if (tournament.StartDate != null)
            lines.Add($"<b>{translation.Tournament_Info_Start}:</b> {TournamentTimeFormatter.FormatStart(tournament)}");
        if (!string.IsNullOrWhiteSpace(tournament.Place))
            lines.Add($"<b>{translation.Tournament_Info_Place}:</b> {tournament.Place}");
        if (!string.IsNullOrWhiteSpace(tournament.EntryFeeNote))
            lines.Add($"<b>{translation.Tournament_Info_Fee}:</b> {System.Net.WebUtility.HtmlEncode(tournament.EntryFeeNote)}");

        lines.Add(string.Format(translation.Tournament_Announcement_Participants, people));
        // The format note describes how players register, which is moot once
        // registration has closed.
        if (registrationOpen)
        {
            lines.Add(string.Empty);
            lines.Add(translation.Tournament_Announcement_Format_Note);
        }

        lines.Add(string.Empty);
        lines.Add(string.Format(translation.Tournament_Announcement_Link, TournamentPageUrl(tournament.Id)));

        return string.Join("\n", lines);
    }

    private InlineKeyboardMarkup BuildAnnouncementKeyboard(int tournamentId, System.Globalization.CultureInfo culture)
    {
        var translation = Helper.GetTranslation(culture);
        return new InlineKeyboardMarkup(new InlineKeyboardButton(translation.Tournament_Announcement_Button_Register)
        {
            CallbackData = $"{ALDENO.Actions.Tournaments.TournamentRegisterAction.REGISTER}_{tournamentId}",
        });
    }

    private string TournamentPageUrl(int tournamentId) =>
        _settings.Configuration.TournamentPageUrl(tournamentId);

    internal static string TournamentTypeName(TournamentType type, TranslationBase translation) => type switch
    {
        TournamentType.RoundRobin => translation.Tournament_Type_RoundRobin,
        TournamentType.SingleElimination => translation.Tournament_Type_SingleElimination,
        TournamentType.Mixed => translation.Tournament_Type_Mixed,
        TournamentType.League => translation.Tournament_Type_League,
        TournamentType.DoubleRoundRobin => translation.Tournament_Type_DoubleRoundRobin,
        TournamentType.ConsolationShort => translation.Tournament_Type_ConsolationShort,
        TournamentType.ConsolationLong => translation.Tournament_Type_ConsolationLong,
        TournamentType.ConsolationMixed => translation.Tournament_Type_ConsolationMixed,
        _ => type.ToString(),
    };

    // ------------------------------------------------------------------
    // Completion fan-out (results, standings report, PM summaries, push, persist)
    // ------------------------------------------------------------------

    /// <summary>
    /// Runs the completion notifications in their own service scope, so they do not depend
    /// on the caller's scope. Each step below already swallows its own faults.
    /// </summary>
    private async Task RunCompletionFanOutAsync(TournamentModel tournament, IDictionary<int, TournamentStandingEntry> standingsByPlayer)
    {
        await using var scope = _scopeFactory.CreateAsyncScope();
        // The cast requires ITournamentService to resolve to TournamentService in the new scope,
        // because the method called is not on the interface. Any other registration throws here.
        var service = (TournamentService)scope.ServiceProvider.GetRequiredService<ITournamentService>();
        // CancellationToken.None lets the fan-out finish even after the caller's request has been
        // cancelled.
        await service.CompleteTournamentNotificationsAsync(tournament, standingsByPlayer, CancellationToken.None);
    }

    /// <summary>
    /// On tournament completion, records rated games for one-day bracket matches still
    /// missing one (or loads the tournament's games otherwise), posts the final standings
    /// and games in the tournament chat, sends every participant a personal summary and a
    /// push, then persists the final rank and net rating delta per participant.
    /// </summary>
    internal async Task CompleteTournamentNotificationsAsync(
        TournamentModel tournament, IDictionary<int, TournamentStandingEntry> standingsByPlayer,
        CancellationToken ct)
    {
        // Only one-day tournaments create their rated games here. Other formats already have their
        // games, which are just loaded for the report and deltas.
        var games = tournament.IsOneDayFormat
            ? await RegisterTournamentGamesAsync(tournament, ct)
            : await _gameRepository.GetTournamentGamesAsync(tournament.Id);

        // The report, PM summaries, pushes and persistence run in this order, and each step is
        // guarded on its own. A fault in one never stops the next.
        await SendTournamentCompletionReportAsync(tournament, standingsByPlayer, games, ct);

        try
        {
            // The summaries are sent synchronously here, so only a fault thrown while starting
            // them is caught and logged.
            SendCompletionPmSummaries(tournament, standingsByPlayer, games, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send tournament completion PM summaries for tournament {TournamentId}", tournament.Id);
        }

        try
        {
            // Removed participants get neither a push nor a persisted result.
            foreach (var participant in tournament.Participants.Where(p => p.RemovedAt == null))
            {
                // A participant missing from the standings is reported with place 0.
                var place = standingsByPlayer.TryGetValue(participant.PlayerId, out var standing) ? standing.Place : 0;
                var net = NetRatingDelta(games, participant.PlayerId);
                _notificationService.SendTournamentFinishedNotificationAsync(
                    participant.PlayerId,
                    tournament.Id,
                    tournament.Name,
                    place,
                    net,
                    ct);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send tournament finished push for tournament {TournamentId}", tournament.Id);
        }

        await PersistFinalResultsAsync(tournament, standingsByPlayer, games, ct);
    }

    /// <summary>
    /// Stores the final rank and net rating delta per participant.
    /// Best-effort: a failure is logged and swallowed, since the standings have
    /// already been announced.
    /// </summary>
    private async Task PersistFinalResultsAsync(TournamentModel tournament, IDictionary<int, TournamentStandingEntry> standingsByPlayer, List<GameModel> games, CancellationToken ct)
    {
        try
        {
            var deltas = new Dictionary<int, (int? FinishPlace, int RatingDelta)>();
            foreach (var participant in tournament.Participants.Where(p => p.RemovedAt == null))
            {
                var place = standingsByPlayer.TryGetValue(participant.PlayerId, out var standing) ? standing.Place : 0;
                // The map is keyed by the participant record Id, not the PlayerId used for the
                // pushes above. The rating delta is still looked up by PlayerId.
                deltas[participant.Id] = (place == 0 ? null : place, NetRatingDelta(games, participant.PlayerId));
            }
            await _tournamentProvider.PersistFinalResultsAsync(tournament.Id, deltas, ct);
            // Listeners hear about the finish only after the snapshot has been stored.
            NotifyDataChanged(tournament.Id, TournamentChange.Finished);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to persist final results snapshot for tournament {TournamentId}", tournament.Id);
        }
    }

    /// <summary>
    /// Net rating change a player earned across the given games. Used both as the
    /// per-player push payload and as the persisted final rating delta.
    /// </summary>
    private static int NetRatingDelta(IEnumerable<GameModel> games, int playerId) =>
        games.Sum(g => g.PlayerHand1?.PlayerId == playerId ? g.RatingDelta1
            : g.PlayerHand2?.PlayerId == playerId ? g.RatingDelta2 : 0);

    /// <summary>
    /// Records a rated game for every completed bracket match that has both participants
    /// and both scores but no linked game yet. Walkover matches are skipped.
    /// Best-effort per match: a failure is logged and the loop moves on.
    /// </summary>
    private async Task<List<GameModel>> RegisterTournamentGamesAsync(TournamentModel tournament, CancellationToken ct)
    {
        var registered = new List<GameModel>();
        try
        {
            // Re-load the matches: the caller's copy may predate matches recorded
            // moments ago.
            var freshMatches = await _tournamentProvider.GetMatchesAsync(tournament.Id, ct);
            // The status filter admits both Completed and Walkover, but the IsWalkover flag then
            // drops matches won by withdrawal, so only matches actually played get a rated game.
            var pending = freshMatches
                .Where(m => m.Status is TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover
                    && m.GameId == null
                    && !m.IsWalkover // completed by walkover (withdrawal) is a real victory, never played
                    && m.Participant1 != null
                    && m.Participant2 != null)
                .OrderBy(m => m.ConfirmDate ?? m.EndedAt)
                .ThenBy(m => m.Id)
                .ToList();

            foreach (var match in pending)
            {
                // A match with a missing score is left without a GameId, so a later run picks it
                // up again once both scores exist.
                if (match.Score1 == null || match.Score2 == null)
                    continue;

                try
                {
                    var hand1 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant1!.PlayerId, match.Participant1.HandType, ct);
                    var hand2 = await _dbService.GetOrCreatePlayerHandAsync(match.Participant2!.PlayerId, match.Participant2.HandType, ct);

                    var game = await _ratingSystem.ConfirmTournamentMatchAsync(
                        match,
                        hand1,
                        hand2,
                        tournament.Chat?.TelegramChatId);

                    // Linking the game to the match is what keeps a later run from registering the
                    // same match a second time. The link is stored before the game is added to the
                    // returned list.
                    match.GameId = game.Id;
                    await _tournamentProvider.UpdateMatchAsync(match, ct);
                    registered.Add(game);
                }
                catch (Exception ex)
                {
                    // Only this match is abandoned; the rest of the queue is still registered.
                    _logger.LogError(ex, "Failed to register game for tournament match {MatchId}", match.Id);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to register tournament games for tournament {TournamentId}", tournament.Id);
        }
        return registered;
    }

    /// <summary>
    /// Sends the final standings (leader medals, tournament link, game count) to the
    /// tournament's chat topic, followed by the games. Failures here are logged rather
    /// than rethrown: the lifecycle change is already durable. When the bot can no longer
    /// reach the chat, the chat is marked inaccessible.
    /// </summary>
    private async Task SendTournamentCompletionReportAsync(
        TournamentModel tournament,
        IDictionary<int, TournamentStandingEntry> standingsByPlayer,
        List<GameModel> games,
        CancellationToken ct)
    {
        // This flag lets the chat be marked inaccessible after the try block. A chat-not-found
        // error from either the report or any games message sets it.
        var outcome = 0;
        try
        {
            // Returning here leaves the flag at 0, so a chat already marked inaccessible is not
            // touched again.
            if (tournament.ChatId == null || tournament.Chat == null || tournament.Chat.IsInaccessible)
                return;

            var chatLanguage = tournament.Chat.LanguageCode;
            var culture = CultureInfoHelper.GetCultureInfo(chatLanguage);
            var translation = Helper.GetTranslation(culture);

            // The announcement is removed before the final standings are posted.
            await DeleteAnnouncementAsync(tournament, ct);

            // The tournament name goes into an HTML link because the message is sent with HTML
            // parse mode.
            var htmlTournamentLink = $"<a href=\"{TournamentPageUrl(tournament.Id)}\">{System.Net.WebUtility.HtmlEncode(tournament.Name)}</a>";
            var lines = new List<string>
            {
                string.Format(translation.Tournament_Completed_Header, htmlTournamentLink),
                string.Empty,
                string.Format(translation.Tournament_Completed_Games, games.Count),
            };

            // At most three entries are listed. Each gets a medal by its place number, so an entry
            // with a place above 3 is shown without a medal.
            var medalists = standingsByPlayer.Values
                .OrderBy(s => s.Place)
                .Take(3)
                .ToList();

            if (medalists.Count > 0)
            {
                lines.Add(string.Empty);
                lines.Add(translation.Tournament_Completed_Standings);

                foreach (var ranked in medalists)
                {
                    var medal = ranked.Place switch
                    {
                        1 => "🥇",
                        2 => "🥈",
                        3 => "🥉",
                        _ => string.Empty
                    };

                    lines.Add($"{medal} {ranked.Place}. {ranked.PlayerName} ({ranked.Wins}-{ranked.Losses})");
                }
            }
            await _botClient.SendMessage(
                tournament.Chat.TelegramChatId,
                string.Join("\n", lines),
                ParseMode.Html,
                messageThreadId: tournament.Chat.DefaultTopicId,
                cancellationToken: ct);

            // The games follow the standings and use the chat's raw language code rather than the
            // resolved culture.
            await PublishTournamentGamesAsync(tournament, games, chatLanguage, ct);
        }
        catch (ApiRequestException ex) when (ex.IsChatNotFound())
        {
            outcome = 1;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to send tournament completion report for tournament {TournamentId}", tournament.Id);
        }

        if (outcome == 1 && tournament.Chat != null)
            await _chatService.SetChatInaccessibleAsync(tournament.Chat.TelegramChatId, true);
    }

    /// <summary>
    /// Publishes the games in the tournament chat as confirmation messages, split into
    /// chunks of the configured maximum number of games per message.
    /// </summary>
    private async Task PublishTournamentGamesAsync(TournamentModel tournament, List<GameModel> games, string chatLanguage,
        CancellationToken ct)
    {
        // With no games or no chat, nothing is posted after the standings.
        if (games.Count == 0 || tournament.Chat == null)
            return;

        var chunkSize = _settings.Configuration.MaxGamesPerMessage;
        var offset = 0;
        var chunk = 0;
        while (offset < games.Count)
        {
            // The last slice takes only what is left. For example, 25 games with a chunk size of
            // 10 give messages of 10, 10 and 5 games.
            var slice = games.GetRange(offset, Math.Min(chunkSize, games.Count - offset));
            var message = _gameMessageGenerator.Confirmation(slice, chatLanguage, out var keyboard,
                noHeader: chunk > 0);

            await _botClient.SendMessage(
                tournament.Chat.TelegramChatId,
                message,
                ParseMode.Html,
                messageThreadId: tournament.Chat.DefaultTopicId,
                linkPreviewOptions: LinkPreviewOptions.Disabled,
                cancellationToken: ct);

            offset += chunkSize;
            chunk++;
        }
    }

}
