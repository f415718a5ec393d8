/*
 * Records games reported with /new, either one at a time through a dialog or several from a single
 * message. RegisterNewGameAsync and DialogAsync both lead to ContinueAsync, which works on one
 * NewCommandData carried between dialog steps. ContinueAsync either asks for the next missing
 * piece through AskAsync, which stores the command in the dialog, or closes the dialog through
 * CompleteAsync. RegisterNewGameWithStatusAsync holds every recording check and returns a status
 * instead of throwing, so the single and batch paths share it. PublishAsync runs only after a game
 * is recorded and needs the games already stored, because it writes the card's message id onto
 * them.
 */
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Models;
using ALDENO.Commands.Parsers;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.Actions;

/// <summary>
/// Records games reported with /new: asks in a dialog for a missing opponent or score, checks the
/// chat, the players, the score and the daily limit, then posts the confirmation card in the chat
/// and sends each player who still has to confirm a private card and a push.
/// </summary>
public class NewGameAction(ILogger<NewGameAction> logger,
        IDbService database,
        BotSettings botSettings,
        ITelegramBotClient botClient,
        IGameRepository gameRepository,
        IChatService chatService,
        IEphemeralMessenger ephemeral,
        GameMessageGenerator gameMessageGenerator,
        IPlayerEntityParser playerEntityParser,
        Dialog dialog,
        IFcmNotificationService fcmNotificationService)
    : ActionsBase(logger, database, botSettings), INewGameAction
{
    /// <summary>
    /// A score with more games won than this reads as the points of one set rather than a match.
    /// </summary>
    private const int MaxProbableScore = 10;

    /// <summary>
    /// DialogAsync uses these words to spot an answer that switches the sender's hand type instead
    /// of giving an opponent or a score.
    /// </summary>
    public List<string> HandTypeSwitches => Indicators.WeakHand;

    public string GenerateChangeRatingTypeInstruction() => Translation().Dialog_Change_Hand_Hint;

    public async Task RegisterNewGameAsync(Message message, NewCommandData command, CancellationToken cancellationToken)
    {
        // The chat check comes before any parsing or dialog state, so a command from a chat that
        // is not allowed changes nothing.
        if (!await ValidateAllowedChats(botClient, message, chatService, ephemeral, cancellationToken))
        {
            return;
        }

        await ContinueAsync(message, command, cancellationToken);
    }

    /// <summary>
    /// One dialog step: a hand-type switch word flips the sender's hand, otherwise the answer fills
    /// the opponent or the score, whichever is still missing.
    /// </summary>
    public async Task DialogAsync(Message message, NewCommandData command, CancellationToken cancellationToken)
    {
        var text = message.Text ?? string.Empty;
        // A switch is only possible once the sender's hand is known; the new hand is fetched or
        // created, so a player may switch to a type they have never played.
        if (command.Hand1 != null
            && playerEntityParser.TrySwitchRatingType(text, command.Hand1.HandType, HandTypeSwitches, out var handType))
        {
            command.Hand1 = await _database.GetOrCreatePlayerHandAsync(command.Hand1.PlayerId, handType, cancellationToken);
            await AskAsync(message, command, Translation().Dialog_hand_type_changed, cancellationToken);
            return;
        }

        if (command.Hand2 == null)
        {
            // Only the first entity is read as the opponent; an answer with no entities counts as
            // a failed parse.
            var hand2 = message.Entities?.Length > 0 ? await playerEntityParser.ParsePlayerAsync(message, 0) : null;
            if (hand2 == null)
            {
                await AskAsync(message, command, Translation().Dialog_New_failed_parse_Player2, cancellationToken);
                return;
            }

            command.Hand2 = hand2;
            // The score may come in the same answer, after the mention.
            var entity = message.Entities![0];
            // Entity offsets count UTF-16 units, as C# strings do, so the slice is exact. For
            // example, "@bob 3:1" with a mention at offset 0 and length 4 leaves " 3:1" for the
            // score, while "@bob" alone leaves nothing and ContinueAsync asks for the score.
            text = text[(entity.Offset + entity.Length)..];
            if (string.IsNullOrWhiteSpace(text))
            {
                await ContinueAsync(message, command, cancellationToken);
                return;
            }
        }

        // When the opponent was already known, the whole answer is parsed as the score.
        if (!ScoreParser.TryParseScoreValue(text, _botSettings.OnlyIntScoreAllowed, out var score1, out var score2))
        {
            await AskAsync(message, command, Translation().Dialog_New_failed_parse_score, cancellationToken);
            return;
        }

        command.Score1 = score1;
        command.Score2 = score2;
        await ContinueAsync(message, command, cancellationToken);
    }

    public async Task<GameModel> RegisterNewGameAsync(NewCommandData command, CancellationToken cancellationToken)
    {
        var (game, _) = await RegisterNewGameWithStatusAsync(command, cancellationToken);
        return game;
    }

    /// <summary>
    /// Returns a null game with the reason when the game is not recorded.
    /// </summary>
    public async Task<(GameModel game, GameRegistrationStatus status)> RegisterNewGameWithStatusAsync(NewCommandData command, CancellationToken cancellationToken)
    {
        if (!command.IsFull())
        {
            // A missing opponent is reported as PlayerNotFound; any other gap in the command is
            // reported as InvalidScore.
            return (null, command.Hand2 == null ? GameRegistrationStatus.PlayerNotFound : GameRegistrationStatus.InvalidScore);
        }

        // The cheap in-memory checks run first, so the database limit query runs only for a
        // plausible game.
        if (IsSelfPlay(command))
        {
            return (null, GameRegistrationStatus.SelfPlay);
        }

        // For example, 0:0 is refused because nobody won, 11:9 is refused because 11 exceeds the
        // limit of 10, and 3:1 passes.
        if (IsImprobableScore(command.Score1.Value, command.Score2.Value))
        {
            return (null, GameRegistrationStatus.InvalidScore);
        }

        // The call returns the hands that would exceed the daily limit; a non-empty list refuses
        // the game.
        var offending = await gameRepository.ValidateGamesLimitAsync(command.Hand1.Id, command.Hand2.Id, command.Score1.Value, command.Score2.Value);
        if (offending.Count > 0)
        {
            logger.LogInformation("Daily limit reached for hands {hands}: {command}", string.Join(", ", offending), command);
            return (null, GameRegistrationStatus.DailyLimitReached);
        }

        try
        {
            // Without a chat id the game is stored with no chat; with one, it gets the chat and
            // topic but no message id until PublishAsync sets it.
            var game = await gameRepository.RegisterNewUnconfirmedGameAsync(command.Hand1, command.Hand2,
                command.Score1.Value, command.Score2.Value, command.IsConfirmed1, command.IsConfirmed2,
                command.ChatId.HasValue ? new TelegramIds(command.ChatId.Value, null, command.TopicId) : null);
            return (game, GameRegistrationStatus.Success);
        }
        catch (Exception e)
        {
            // A failure is logged and returned as a status, so one bad game in a batch does not
            // stop the others.
            logger.LogError(e, "Unable to register game {command}.", command);
            return (null, GameRegistrationStatus.Failure);
        }
    }

    public async Task<List<GameBatchEntity>> RegisterNewGamesAsync(TelegramIds targetChatIds, List<NewCommandData> commands, CancellationToken cancellationToken)
    {
        var result = new List<GameBatchEntity>(commands.Count);
        foreach (var command in commands)
        {
            command.ChatId = targetChatIds.ChatId;
            command.TopicId = targetChatIds.TopicId;
            // The temporary id links each result back to its command; one that is already set is
            // kept.
            if (command.TempGameId == Guid.Empty)
            {
                command.TempGameId = Guid.NewGuid();
            }

            var (game, status) = await RegisterNewGameWithStatusAsync(command, cancellationToken);
            // The results are in the same order as the commands, and there is one result per
            // command.
            result.Add(new GameBatchEntity(command.TempGameId, game, status));
        }

        return result;
    }

    /// <summary>
    /// Records the games of one message under a single chat card; lines that were not games and
    /// games that could not be recorded are listed under it.
    /// </summary>
    public async Task RegisterNewGamesAsync(Message message, List<NewCommandData> commands, List<string> failedCommands, CancellationToken cancellationToken)
    {
        if (!await ValidateAllowedChats(botClient, message, chatService, ephemeral, cancellationToken))
        {
            return;
        }

        var ids = message.GetTelegramIds(true);
        var entities = await RegisterNewGamesAsync(ids, commands, cancellationToken);
        var games = entities.Where(e => e.Status == GameRegistrationStatus.Success).Select(e => e.Game).ToList();
        var failed = new List<string>(failedCommands);
        foreach (var entity in entities.Where(e => e.Status != GameRegistrationStatus.Success))
        {
            // A failed result is matched to its command by the temporary id, to show the line the
            // user typed.
            var command = commands.First(c => c.TempGameId == entity.TempGameId);
            failed.Add($"{command.Command} — {StatusText(entity.Status)}");
        }

        // Each failed line is trimmed, HTML-encoded and wrapped in code tags; with no failures
        // nothing is appended.
        var failedText = failed.Count == 0
            ? string.Empty
            : Translation().NewLine + Translation().New_unrecognizable_Header
              + string.Join(Translation().NewLine, failed.Select(f => $"<code>{System.Net.WebUtility.HtmlEncode(f.Trim())}</code>"));

        // When nothing was recorded, there is one reply listing the failures, and no card or
        // private messages are sent.
        if (games.Count == 0)
        {
            await botClient.RespondInChat(message, Translation().New_unrecognizable_Template + failedText, cancellationToken: cancellationToken);
            return;
        }

        var chatLanguage = await chatService.GetChatLanguage(ids.ChatId);
        var text = gameMessageGenerator.Confirmation(games, chatLanguage, out var keyboard);
        await PublishAsync(message, games, text + failedText, keyboard, chatLanguage, cancellationToken);
    }

    /// <summary>
    /// Asks for what is missing, or records the game once the command is full.
    /// </summary>
    private async Task ContinueAsync(Message message, NewCommandData command, CancellationToken cancellationToken)
    {
        var translation = Translation();
        // Without the sender's hand nothing can be asked, so the dialog is closed with an answer.
        if (command.Hand1 == null)
        {
            await CompleteAsync(message, command, translation.Dialog_New_failed_parse_Player2, cancellationToken);
            return;
        }

        if (command.Hand2 == null)
        {
            await AskAsync(message, command, translation.Dialog_New_ask_Player2, cancellationToken);
            return;
        }

        // Self-play is refused before the score is asked for, so the player is not asked for a
        // score for a game that would be refused anyway.
        if (IsSelfPlay(command))
        {
            await CompleteAsync(message, command, translation.Can_t_play_with_yourself, cancellationToken);
            return;
        }

        if (!command.Score1.HasValue || !command.Score2.HasValue)
        {
            await AskAsync(message, command, translation.Dialog_New_ask_score, cancellationToken);
            return;
        }

        // Ids that are already set are kept; otherwise the game belongs to the message's chat and
        // topic.
        command.ChatId ??= message.Chat.Id;
        command.TopicId ??= message.GetTopicId();
        var (game, status) = await RegisterNewGameWithStatusAsync(command, cancellationToken);
        // An improbable score clears both values and asks again with the dialog kept open; every
        // other failure closes the dialog.
        if (status == GameRegistrationStatus.InvalidScore)
        {
            command.Score1 = command.Score2 = null;
            await AskAsync(message, command, translation.Dialog_New_improbable_score, cancellationToken);
            return;
        }

        if (status != GameRegistrationStatus.Success)
        {
            await CompleteAsync(message, command, StatusText(status), cancellationToken);
            return;
        }

        // The dialog is closed without an answer, because the card itself is the answer.
        await CompleteAsync(message, command, null, cancellationToken);
        var chatLanguage = await chatService.GetChatLanguage(message.Chat.Id);
        var text = gameMessageGenerator.Confirmation(game, null, chatLanguage, out var keyboard);
        await PublishAsync(message, [game], text, keyboard, chatLanguage, cancellationToken);
    }

    /// <summary>
    /// Posts the chat card and ties the games to it, so its buttons find them; then sends the
    /// private cards and pushes to the players who still have to confirm.
    /// </summary>
    private async Task PublishAsync(Message message, List<GameModel> games, string text,
        Telegram.Bot.Types.ReplyMarkups.InlineKeyboardMarkup keyboard, string chatLanguage, CancellationToken cancellationToken)
    {
        // The card is sent as HTML in the message's topic, without a link preview.
        var card = await botClient.SendMessage(message.Chat.Id, text, ParseMode.Html,
            messageThreadId: message.GetTopicId(),
            linkPreviewOptions: LinkPreviewOptions.Disabled,
            replyMarkup: keyboard,
            cancellationToken: cancellationToken);
        foreach (var game in games)
        {
            // Every game gets the card's message id, so the card's buttons find its games.
            await gameRepository.UpdateGameMessageIdAsync(game.Id, card.Id);
        }

        // The /new message is removed only when the chat allows it, and the removal is deferred.
        if (IsRemoveCommandAllowed())
        {
            AddDeferred(botClient.TryRemoveMessage(logger, message, cancellationToken));
        }

        // The recipients are the hands that have not confirmed yet, reduced to one per player; a
        // player with two games on different hands gets one card.
        var recipients = games.Where(g => !g.IsConfirmed1).Select(g => g.PlayerHand1)
            .Union(games.Where(g => !g.IsConfirmed2).Select(g => g.PlayerHand2))
            .DistinctBy(h => h.PlayerId);
        foreach (var hand in recipients)
        {
            // A player's card lists every game of this batch they play in, including games they
            // have already confirmed.
            var handGames = games.Where(g => g.PlayerHand1.PlayerId == hand.PlayerId || g.PlayerHand2.PlayerId == hand.PlayerId).ToList();
            var translation = Translation(hand.GetCultureInfo(chatLanguage));
            foreach (var game in handGames)
            {
                // Pushes are deferred and go out before the Telegram check, so a player without a
                // Telegram id still gets them.
                AddDeferred(fcmNotificationService.SendNewGameNotificationAsync(hand.Player, game,
                    translation.Push_NewGame_Title, translation.Push_NewGame_Text, cancellationToken));
            }

            if (!hand.TelegramUserId.HasValue)
            {
                continue;
            }

            var pmText = gameMessageGenerator.Confirmation(handGames, chatLanguage, out var pmKeyboard, recipient: hand);
            // A confirmation record is made only when the private message was actually sent.
            var sent = await SafeRespondPersonalMessage(botClient, hand, pmText, cancellationToken, pmKeyboard);
            if (sent != null)
            {
                await gameRepository.CreateConfirmationMessageAsync(hand.PlayerId, hand.TelegramUserId.Value, sent.Id, null, handGames.Select(g => g.Id));
            }
        }
    }

    /// <summary>
    /// Sends the question and keeps the command in the dialog under the question's id, so the next
    /// answer resumes it.
    /// </summary>
    private async Task AskAsync(Message message, NewCommandData command, string question, CancellationToken cancellationToken)
    {
        // The sender is resolved to a player so the dialog is kept under their id.
        var sender = await message.From!.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
        var sent = await botClient.RespondInChat(message, question + Translation().Dialog_cancel_advice, cancellationToken: cancellationToken);
        // The question's message id is stored, so a reply to it resumes this same command; the
        // cancel advice is added to every question.
        await dialog.UpdateAsync(new TelegramIds(message.Chat.Id, command.DialogRespondId, message.GetTopicId()), sent.Id, command, sender.Id);
    }

    /// <summary>
    /// Closes an open dialog and sends the answer, if any.
    /// </summary>
    private async Task CompleteAsync(Message message, NewCommandData command, string? answer, CancellationToken cancellationToken)
    {
        // The dialog is closed only when one is open; a command that was full from the start has
        // no dialog to close.
        if (command.DialogRespondId.HasValue)
        {
            var sender = await message.From!.GetOrCreatePlayerAsync(_database, message.Chat.Id, cancellationToken);
            await dialog.CompleteAsync(new TelegramIds(message.Chat.Id, command.DialogRespondId, message.GetTopicId()),
                command.DialogRespondId, command, sender.Id);
        }

        if (answer != null)
        {
            await botClient.RespondInChat(message, answer, cancellationToken: cancellationToken);
        }
    }

    /// <summary>
    /// Success and Failure both fall to the generic failure text; this is used for batch lines and
    /// dialog answers.
    /// </summary>
    private string StatusText(GameRegistrationStatus status) => status switch
    {
        GameRegistrationStatus.DailyLimitReached => Translation().New_game_Daily_limit_has_reached,
        GameRegistrationStatus.SelfPlay => Translation().Can_t_play_with_yourself,
        GameRegistrationStatus.InvalidScore => Translation().Dialog_New_improbable_score,
        GameRegistrationStatus.PlayerNotFound => Translation().Dialog_New_failed_parse_Player2,
        _ => Translation().Failed_to_register_game
    };

    /// <summary>
    /// Two hands of the same player, or hands the model considers similar, count as playing against
    /// oneself.
    /// </summary>
    private static bool IsSelfPlay(NewCommandData command) =>
        command.Hand1!.PlayerId == command.Hand2!.PlayerId || command.Hand1.SimilarTo(command.Hand2);

    /// <summary>
    /// A game nobody won, or a score above <see cref="MaxProbableScore"/>, is taken for a typing slip.
    /// </summary>
    private static bool IsImprobableScore(decimal score1, decimal score2) =>
        score1 + score2 == 0 || Math.Max(score1, score2) > MaxProbableScore;
}
