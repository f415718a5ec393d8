/*
 * Base class for bot actions that holds the logger, database service, bot settings and a current
 * culture, and takes translations from that culture. Personal messages go through a single
 * extension call, reached from overloads for users, players and hands. It checks that a chat may
 * host games and refreshes players' private confirmation cards for a batch of games. Sends it does
 * not await are collected in Deferred and only observed when DisposeAsync awaits them, so callers
 * need to dispose instances asynchronously for that work to be waited on and its failures logged.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.Actions.Abstractions;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Actions;

public abstract class ActionsBase : IAldenoAction, IAsyncDisposable
{
    private readonly ILogger<ActionsBase> _logger;
    internal readonly BotSettings _botSettings;
    internal readonly IDbService _database;
    /// <summary>
    /// Starts as the invariant culture until a caller sets CurrentCultureInfo. Translation falls
    /// back to it when no culture is passed.
    /// </summary>
    private CultureInfo _currentCultureInfo;
    /// <summary>
    /// Holds tasks started without awaiting. A ConcurrentBag allows adds from several threads, and
    /// the tasks are drained only in DisposeAsync.
    /// </summary>
    private ConcurrentBag<Task> Deferred { get; }

    protected ActionsBase(ILogger<ActionsBase> _logger, IDbService database, BotSettings botSettings)
    {
        this._logger = _logger;
        Deferred = [];
        _botSettings = botSettings;
        _database = database;
        _currentCultureInfo = CultureInfo.InvariantCulture;
    }

    public string BotName => _botSettings.Name;
    public HandType DefaultRatingType => _botSettings.DefaultRatingType;
    /// <summary>
    /// Worked out on every access from the current culture's translation, so it follows later
    /// changes to CurrentCultureInfo.
    /// </summary>
    public string RatingName => _botSettings.RatingName(Translation());

    public CultureInfo CurrentCultureInfo
    {
        get => _currentCultureInfo;
        set => _currentCultureInfo = value;
    }

    internal TranslationBase Translation(CultureInfo cultureInfo = null)
    {
        return Helper.GetTranslation(cultureInfo ?? CurrentCultureInfo);
    }

    public bool IsSuperAdmin(User user)
    {
        return IsSuperAdmin(user.Id);
    }

    public bool IsSuperAdmin(PlayerModel player)
    {
        // A player with no Telegram user id is never a super admin.
        return player.TelegramUserId != null && IsSuperAdmin(player.TelegramUserId.Value);
    }

    public virtual bool IsSuperAdmin(long telegramUserId)
    {
        // Only the single SuperAdmin id in the configuration matches.
        return telegramUserId == _botSettings.Configuration.SuperAdmin;
    }

    public virtual bool IsDialogModeAllowed()
    {
        return true;
    }

    public static bool IsRemoveCommandAllowed()
    {
        return true;
    }

    public virtual bool IsRemoveDialogAllowed()
    {
        return true;
    }

    internal async Task<Message> SafeRespondPersonalMessage(ITelegramBotClient botClient, long tUserId, string text,
        CancellationToken cancellationToken, ReplyMarkup replyMarkup = null)
    {
        return await botClient.SafeRespondPersonalMessage(_logger, _database, tUserId, text, cancellationToken, replyMarkup);
    }

    public async Task<Message> SafeRespondPersonalMessage(ITelegramBotClient botClient, User user, string text,
        CancellationToken cancellationToken, ReplyMarkup replyMarkup = null)
    {
        return await SafeRespondPersonalMessage(botClient, user.Id, text, cancellationToken, replyMarkup);
    }

    public async Task<Message> SafeRespondPersonalMessage(ITelegramBotClient botClient, PlayerModel player, string text,
        CancellationToken cancellationToken, ReplyMarkup replyMarkup = null)
    {
        // Unlike the HandModel overload, a player with no Telegram id makes Value throw
        // InvalidOperationException instead of returning null.
        return await SafeRespondPersonalMessage(botClient, player.TelegramUserId!.Value, text, cancellationToken,
            replyMarkup);
    }

    public async Task<Message> SafeRespondPersonalMessage(ITelegramBotClient botClient, HandModel player, string text,
        CancellationToken cancellationToken, ReplyMarkup replyMarkup = null)
    {
        // Hands without a Telegram user id get null and no send is attempted.
        if (!player.TelegramUserId.HasValue) return null;
        var msg = await SafeRespondPersonalMessage(botClient, player.TelegramUserId.Value, text, cancellationToken, replyMarkup);

        // A non-null message shows the user can receive personal messages, so a stored false flag
        // is set to true. This method never sets the flag back to false.
        if (msg != null && !player.IsPMAllowed)
        {
            await _database.UpdatePMAllowedStatusAsync(player.TelegramUserId.Value, true);
        }

        return msg;
    }

    internal async Task<bool> ValidateAllowedChats(ITelegramBotClient botClient, Message message,
        IChatService chatService, IEphemeralMessenger ephemeral, CancellationToken cancellationToken)
    {
        var chat = message.Chat;

        // Private and Sender chats are rejected. This reply is added to Deferred directly rather
        // than through AddDeferred, so a failure surfaces only in DisposeAsync's catch.
        if (chat.Type is ChatType.Private or ChatType.Sender)
        {
            _logger.LogInformation($"Attempt to register a game in PM: {message.From?.Id} ({message.From?.Username}).");

            Deferred.Add(botClient.RespondInChat(message, Translation().New_game_Only_in_chat, cancellationToken: cancellationToken));

            return false;
        }

        var allowedChats = await chatService.GetAllowedChatsAsync();
        // The chat must match the TelegramChatId of some allowed chat. An empty list rejects every
        // chat.
        if (allowedChats.All(s => s.TelegramChatId != chat.Id))
        {
            _logger.LogWarning("Not supported chat. ChatId = {chat.Id}, title = {chat.Title}", chat.Id, chat.Title);

            Deferred.Add(ephemeral.SendAsync(message,
                Translation().New_game_Not_supported_group,
                EphemeralFallback.VisibleWithNotice,
                cancellationToken));

            return false;
        }

        return true;
    }

    protected async Task RefreshBatchPmCardsAsync(
        ITelegramBotClient botClient,
        IGameRepository gameRepository,
        GameMessageGenerator messageGenerator,
        IEnumerable<GameModel> batchGames,
        string chatLanguage,
        CancellationToken cancellationToken)
    {
        // Materialized once because the games are enumerated several times below. ToDictionary
        // throws on duplicate game ids.
        var games = batchGames.ToList();
        if (games.Count == 0) return;
        var cards = await gameRepository.GetConfirmationMessagesForGamesAsync(games.Select(g => g.Id));
        var gamesById = games.ToDictionary(g => g.Id);

        foreach (var card in cards)
        {
            // A card can list games outside this batch. Those are dropped, so the card is rendered
            // only from batch games, and a card with none of them is skipped.
            var cardGames = card.Games
                .Select(cg => gamesById.GetValueOrDefault(cg.GameId))
                .Where(g => g != null)
                .Select(g => g!)
                .ToList();
            if (cardGames.Count == 0) continue;

            var FirstGameModel = cardGames.First();
            // The recipient is PlayerHand1 when its player owns the card. In every other case
            // PlayerHand2 is used.
            var playerHand = FirstGameModel.PlayerHand1.PlayerId == card.PlayerId
                ? FirstGameModel.PlayerHand1
                : FirstGameModel.PlayerHand2;

            var text = messageGenerator.Confirmation(cardGames, chatLanguage, out var keyboard,
                recipient: playerHand);

            // Once all of the card's games are confirmed or discarded, the card is deleted and
            // sent again instead of being edited in place, and continue skips the edit.
            if (IsCardTerminal(cardGames))
            {
                await ResendFinishedPmCardAsync(botClient, gameRepository, card, text, cancellationToken);
                continue;
            }

            // The edit is deferred, not awaited, so the loop does not wait on Telegram for each
            // card.
            AddDeferred(botClient.SafeEditMessageText(
                _logger,
                chatId: card.TelegramChatId,
                messageId: card.MessageId,
                text: text,
                parseMode: ParseMode.Html,
                linkPreviewOptions: LinkPreviewOptions.Disabled,
                replyMarkup: keyboard,
                cancellationToken: cancellationToken));
        }
    }

    /// <summary>
    /// Returns the player ids of cards whose batch games are all confirmed or discarded. It uses
    /// the same filtering as RefreshBatchPmCardsAsync but has no early return, so an empty batch
    /// still queries the repository and yields an empty set.
    /// </summary>
    protected async Task<HashSet<int>> GetTerminalCardPlayersAsync(
        IGameRepository gameRepository,
        IEnumerable<GameModel> batchGames)
    {
        var games = batchGames.ToList();
        var gamesById = games.ToDictionary(g => g.Id);
        var cards = await gameRepository.GetConfirmationMessagesForGamesAsync(games.Select(g => g.Id));
        var terminal = new HashSet<int>();

        foreach (var card in cards)
        {
            var cardGames = card.Games
                .Select(cg => gamesById.GetValueOrDefault(cg.GameId))
                .Where(g => g != null)
                .Select(g => g!)
                .ToList();
            if (IsCardTerminal(cardGames)) terminal.Add(card.PlayerId);
        }

        return terminal;
    }

    /// <summary>
    /// An empty list is not terminal. For example, one confirmed game and one discarded game are
    /// terminal, while one confirmed game and one pending game are not.
    /// </summary>
    private static bool IsCardTerminal(List<GameModel> cardGames) =>
        cardGames.Count != 0 && cardGames.All(g => g.IsConfirmed() || g.IsDiscarded());

    private async Task ResendFinishedPmCardAsync(
        ITelegramBotClient botClient,
        IGameRepository gameRepository,
        ConfirmationMessageModel card,
        string text,
        CancellationToken cancellationToken)
    {
        // Removal of the old message is deferred while the new send is awaited. If the send
        // returns null, the stored id keeps pointing at the old message.
        AddDeferred(botClient.TryRemoveMessage(_logger, card.TelegramChatId, card.MessageId, cancellationToken));
        var sent = await SafeRespondPersonalMessage(botClient, card.TelegramChatId, text, cancellationToken);
        if (sent == null) return;
        // Stores the new message id so that later refreshes edit the resent card.
        await gameRepository.UpdateConfirmationMessageIdAsync(card.Id, sent.Id);
    }

    internal void AddDeferred(Task task)
    {
        // The continuation is stored instead of the task itself. It completes normally even when
        // the task faulted, so the error is logged here and not seen by DisposeAsync.
        Deferred.Add(task.ContinueWith(t =>
        {
            if (t.IsFaulted)
                _logger.LogError(t.Exception, "Deferred task failed");
        }, TaskScheduler.Default));
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Each task is waited on for at most 10 seconds. A timeout or a fault from a task
            // added directly to Deferred is caught and logged below, and timed-out tasks keep
            // running.
            await Task.WhenAll(Deferred.Select(t => t.WaitAsync(TimeSpan.FromSeconds(10))));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "One or more deferred tasks failed.");
        }
        finally
        {
            GC.SuppressFinalize(this);
        }
    }
}
