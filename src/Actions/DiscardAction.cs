/*
 * Runs the callback-driven flow for discarding unconfirmed game results. AskDiscardAsync builds a
 * discarding dialog, sends a selection message through the ephemeral messenger and stores the
 * dialog state under that message's ids. SelectGameAsync toggles selections through Discarder.
 * DiscardSelectedAsync and DiscardAllAsync reload the dialog, admit only its initiator, close the
 * dialog and delete its message, then hand the chosen game ids to DiscardGamesAsync. That method
 * discards each game and refreshes the chat games message and the private confirmation cards.
 * DiscardGameAsync can also edit the chat and player messages itself, and it notifies an opponent
 * who had already confirmed. Many Telegram calls are queued with AddDeferred instead of being
 * awaited inline.
 */
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using Microsoft.Extensions.Logging;
using ALDENO.Exceptions;
using ALDENO.Actions.Abstractions;
using ALDENO.DataProviders;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Dialogs;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.PushNotifications;
using ALDENO.Services;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types;
using ALDENO.Commands.Models;

using Message = Telegram.Bot.Types.Message;

namespace ALDENO.Actions;

public class DiscardAction : ActionsBase, IDiscardAction
{
  /// <summary>
  /// Callback action names handed to Discarder so the selection message's buttons route back to
  /// SelectGameAsync, DiscardSelectedAsync and DiscardAllAsync.
  /// </summary>
  public const string SELECT_GAME = "SelectGameDiscard";
  public const string CONFIRM_DISCARD = "ConfirmDiscard";
  public const string CONFIRM_ALL = "ConfirmAll";
  private ILogger<DiscardAction> _logger;
  private ITelegramBotClient _botClient;
  private IGameRepository _gameRepository;
  private IChatService _chatService;
  private Dialog _dialog;
  private Discarder _discarder;
  private GameMessageGenerator _gameMessageGenerator;
  private IFcmNotificationService _fcmNotificationService;
  private IEphemeralMessenger _ephemeralMessenger;

  public DiscardAction(ILogger<DiscardAction> logger, IDbService database, ALDENO.Core.BotSettings botSettings,
    ITelegramBotClient botClient, IGameRepository gameRepository, IChatService chatService, Dialog dialog,
    Discarder discarder, GameMessageGenerator gameMessageGenerator, IFcmNotificationService fcmNotificationService,
    IEphemeralMessenger ephemeralMessenger)
    : base(logger, database, botSettings)
  {
    _logger = logger;
    _botClient = botClient;
    _gameRepository = gameRepository;
    _chatService = chatService;
    _dialog = dialog;
    _discarder = discarder;
    _gameMessageGenerator = gameMessageGenerator;
    _fcmNotificationService = fcmNotificationService;
    _ephemeralMessenger = ephemeralMessenger;
  }

  public async Task AskDiscardAsync(
    IEnumerable<GameModel> discardingGames,
    CallbackQuery callbackQuery,
    PlayerModel confirmer,
    string chatLanguage,
    CancellationToken cancellationToken)
  {
    var translation =
      Translation(CultureInfoHelper.GetCultureInfo(confirmer, chatLanguage));
    // The callback is assumed to come from a message, as the dialog is built around it.
    var message = callbackQuery.Message!;
    var callbackQueryId = callbackQuery.Id;
    var discardingDialog = _discarder.CreateDiscardingDialog(discardingGames, confirmer,
      translation, message);
    var (text, markup) = _discarder.GenerateSelectMessage(discardingDialog, confirmer,
      SELECT_GAME, CONFIRM_DISCARD, CONFIRM_ALL, translation);
    // The confirmer's Telegram user id is the intended receiver; the VisibleWithNotice fallback
    // governs delivery when a private ephemeral message is not possible.
    var sent = await _ephemeralMessenger.SendAsync(message, text, EphemeralFallback.VisibleWithNotice, cancellationToken,
      confirmer.TelegramUserId, markup, callbackQueryId);

    // If nothing was sent, the callback is left unanswered and no dialog state is stored.
    if (sent.Message == null)
      return;

    AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQueryId, null, cancellationToken: cancellationToken));
    var ids = sent.Message.GetTelegramIds();
    // The dialog is stored under the new message's ids and the confirmer id, which is how
    // DiscardSelectedAsync finds it later from the callback's message.
    await _dialog.UpdateAsync(ids, ids.MessageId, discardingDialog, confirmer.Id);
  }

  public async Task SelectGameAsync(CallbackQuery callbackQuery,
    PlayerModel player, CancellationToken cancellationToken)
  {
    var chatLanguage = await _chatService.GetChatLanguage(callbackQuery.Message!.Chat.Id);
    var translation =
      Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));

    await _discarder.SelectGameAsync(_botClient, callbackQuery, player, translation,
      SELECT_GAME, CONFIRM_DISCARD, CONFIRM_ALL, cancellationToken);
  }

  public async Task DiscardSelectedAsync(CallbackQuery callbackQuery,
    PlayerModel player, CancellationToken cancellationToken)
  {
    await DiscardSelectedAsync(callbackQuery, player, false, cancellationToken);
  }

  public async Task DiscardAllAsync(CallbackQuery callbackQuery,
    PlayerModel player, CancellationToken cancellationToken)
  {
    await DiscardSelectedAsync(callbackQuery, player, true, cancellationToken);
  }

  /// <summary>
  /// Shared body of DiscardSelectedAsync and DiscardAllAsync; discardAll switches from the user's
  /// ticked games to every open game of theirs in the original chat.
  /// </summary>
  private async Task DiscardSelectedAsync(CallbackQuery callbackQuery,
    PlayerModel player, bool discardAll, CancellationToken cancellationToken)
  {
    var chatLanguage = await _chatService.GetChatLanguage(callbackQuery.Message!.Chat.Id);
    var translation =
      Translation(CultureInfoHelper.GetCultureInfo(player, chatLanguage));
    var fromId = callbackQuery.From.Id;
    var message = callbackQuery.Message!;
    var ids = message.GetTelegramIds();
    var command = await _dialog.LoadCommandAsync(ids, player.Id);
    var discardingDialog = (DiscardCommandData)command;

    // Only the user who opened the dialog may confirm it; anyone else, or a callback with no
    // stored dialog, gets an alert and nothing changes.
    if (discardingDialog == null || fromId != discardingDialog.InitiatorId)
    {
      _logger.LogWarning(
        $"Unexpected user for discarding dialog {ids}: {fromId}.");

      AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id,
        translation.Dialog_wrong_user, true, cancellationToken: cancellationToken));

      return;
    }

    // The dialog message's chat may differ from the chat holding the games, so the language is
    // re-read for OriginalIds.ChatId before texts for that chat are built.
    chatLanguage = await _chatService.GetChatLanguage(discardingDialog.OriginalIds.ChatId);

    // For "all", every game in the original chat where the player holds either hand and that is
    // neither confirmed nor discarded; otherwise the dialog entries whose tuple flag (Item2) marks
    // them as selected.
    var selectedGames = discardAll
      ? (await _gameRepository.GetAllGamesAsync(discardingDialog.OriginalIds))
        .Where(g =>
          (g.PlayerHand1.PlayerId == player.Id ||
           g.PlayerHand2.PlayerId == player.Id) && !g.IsConfirmed() && !g.IsDiscarded())
        .Select(g => g.Id)
      : discardingDialog.Games.Where(g => g.Value.Item2).Select(g => g.Key);

    // The acceptance alert is sent only when something is to be discarded; with an empty selection
    // the callback is not answered here.
    if (selectedGames.Any())
    {
      AddDeferred(_botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id,
        translation.Discard_accepted, true, cancellationToken: cancellationToken));
    }

    // The dialog is completed and its message deleted even with nothing selected, so confirming an
    // empty selection simply closes it.
    await _dialog.CompleteAsync(ids, ids.MessageId, discardingDialog, player.Id);
    // ReceiverUserId falls back to the clicking user when the message ids carry none.
    AddDeferred(_ephemeralMessenger.DeleteAsync(ids.ChatId, ids.MessageId,
      ids.ReceiverUserId ?? fromId, ids.EphemeralMessageId, cancellationToken));

    if (!selectedGames.Any())
      return;

    await DiscardGamesAsync(selectedGames, player, discardingDialog.OriginalIds,
      chatLanguage, cancellationToken);
  }

  /// <summary>
  /// Missing or already confirmed games are skipped with a warning. Each remaining game is
  /// discarded with updateMessages false, because the chat message and private cards are refreshed
  /// once after the loop. The returned list holds whatever DiscardGameAsync returned, which is the
  /// unchanged input game if the repository refused the discard.
  /// </summary>
  public async Task<List<GameModel>> DiscardGamesAsync(
    IEnumerable<int> selectedGames, PlayerModel player, TelegramIds chatIds,
    string chatLanguage, CancellationToken cancellationToken)
  {
    var games = new List<GameModel>();

    foreach (var gameId in selectedGames)
    {
      var game = await _gameRepository.GetGameAsync(gameId);

      if (game != null && !game.IsConfirmed())
        games.Add(await DiscardGameAsync(game, player, false, chatLanguage,
          cancellationToken));
      else
        _logger.LogWarning($"Attempt to discard already confirmed game {game}");
    }

    // A failure to edit the chat's games message is logged and swallowed, so the private
    // confirmation cards are still refreshed.
    try
    {
      await _discarder.UpdateGamesMessageAsync(_botClient, chatIds, chatLanguage, cancellationToken);
    }
    catch (Exception e)
    {
      _logger.LogWarning(e,
        "Unable to update games message in chat {chatId}. Bot may not have access to the chat.",
        chatIds.ChatId);
    }

    await RefreshConfirmationPmCardsAsync(chatIds, chatLanguage, cancellationToken);
    return games;
  }

  private async Task RefreshConfirmationPmCardsAsync(TelegramIds chatIds, string chatLanguage,
    CancellationToken cancellationToken)
  {
    // Games are reloaded for the chat so the cards reflect the discards just made.
    var chatGames = await _gameRepository.GetAllGamesAsync(chatIds);
    await RefreshBatchPmCardsAsync(_botClient, _gameRepository, _gameMessageGenerator, chatGames, chatLanguage, cancellationToken);
  }

  /// <summary>
  /// Discards one game for the given player and returns the repository's updated copy, or the input
  /// game if the discard was refused.
  /// </summary>
  public async Task<GameModel> DiscardGameAsync(GameModel game,
    PlayerModel discarder, bool updateMessages, string chatLanguage, CancellationToken cancellationToken = new())
  {
    var player1 = game.PlayerHand1;
    var player2 = game.PlayerHand2;

    _logger.LogInformation($"Game \"{game}\" has been discarded by {discarder}.");
    var discardedGame = await _gameRepository.DiscardGameAsync(game.Id, discarder.Id);

    // A null result is logged as an already confirmed or missing game; no messages are edited and
    // no one is notified.
    if (discardedGame == null)
    {
      _logger.LogWarning(
        "Unable to discard a game, it seems to be already confirmed or not found.");

      return game;
    }

    string text;

    if (updateMessages)
    {
      if (discardedGame.Chat != null)
      {
        if (discardedGame.TelegramMessageId != null)
        {
          var chatGames = await _gameRepository.GetAllGamesAsync(new TelegramIds(discardedGame));

          // When the chat message lists several games, the whole confirmation list is rebuilt with
          // its buttons; with a single game the message is replaced by the discard text and no
          // markup.
          if (chatGames.Count > 1)
          {
            text = _gameMessageGenerator.Confirmation(chatGames, chatLanguage, out var markup);

            AddDeferred(_botClient.SafeEditMessageText(_logger, discardedGame.Chat.TelegramChatId,
              (int)discardedGame.TelegramMessageId, text, ParseMode.Html,
              linkPreviewOptions: LinkPreviewOptions.Disabled, replyMarkup: markup, cancellationToken: cancellationToken));
          }
          else
          {
            text = CreateDiscardMessage(discardedGame,
              CultureInfoHelper.GetCultureInfo(discardedGame, chatLanguage));

            AddDeferred(_botClient.SafeEditMessageText(_logger, discardedGame.Chat.TelegramChatId,
              (int)discardedGame.TelegramMessageId, text, ParseMode.Html,
              linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
          }
        }
      }

      // Each player's private copy of the game message is edited only when both its message id and
      // that player's Telegram user id are known.
      if (discardedGame.Player1MessageId != null)
      {
        if (discardedGame.PlayerHand1.TelegramUserId != null)
        {
          var textPlayer1 = CreateDiscardMessage(discardedGame,
            CultureInfoHelper.GetCultureInfo(discardedGame.PlayerHand1, chatLanguage));

          AddDeferred(_botClient.SafeEditMessageText(_logger, discardedGame.PlayerHand1.TelegramUserId.Value,
            (int)discardedGame.Player1MessageId, textPlayer1, ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
        }
      }

      if (discardedGame.Player2MessageId != null)
      {
        if (discardedGame.PlayerHand2.TelegramUserId != null)
        {
          text = CreateDiscardMessage(discardedGame,
            CultureInfoHelper.GetCultureInfo(discardedGame.PlayerHand2, chatLanguage));

          AddDeferred(_botClient.SafeEditMessageText(_logger, discardedGame.PlayerHand2.TelegramUserId.Value,
            (int)discardedGame.Player2MessageId, text, ParseMode.Html,
            linkPreviewOptions: LinkPreviewOptions.Disabled, cancellationToken: cancellationToken));
        }
      }
    }

    // The opponent is told only when they had already confirmed. For example, IsConfirmed1 set and
    // player 2 discarding makes player 1 the awaiting side. The flags are read from the game as
    // returned after the discard.
    if ((discardedGame.IsConfirmed1 && discarder.Id == player2.PlayerId) ||
        (discardedGame.IsConfirmed2 && discarder.Id == player1.PlayerId))
    {
      HandModel awaiting;
      HandModel discarding;

      // Decides which hand belongs to the discarder, so the other hand receives the notice in its
      // own language.
      if (discarder.Id == discardedGame.PlayerHand1.PlayerId)
      {
        discarding = player1;
        awaiting = player2;
      }
      else
      {
        discarding = player2;
        awaiting = player1;
      }

      var awaitingTranslation =
        Translation(CultureInfoHelper.GetCultureInfo(awaiting, chatLanguage));

      text = string.Format(awaitingTranslation.Your_opponent_trying_to_discard_a_match_results,
        discarding.ToHistoryLink(BotName));

      // The personal message is awaited here, while the push notification is queued as deferred
      // work.
      await SafeRespondPersonalMessage(_botClient, awaiting, text, cancellationToken);
      AddDeferred(_fcmNotificationService.SendDiscardedGameNotificationAsync(awaiting.Player, discardedGame, awaitingTranslation.Push_GameDiscarded_title,
        awaitingTranslation.Push_GameDiscarded_text, cancellationToken));
    }

    return discardedGame;
  }

  /// <summary>
  /// Builds a heading line followed by the game template filled with both players' history links
  /// and the two scores, in the given culture.
  /// </summary>
  private string CreateDiscardMessage(GameModel game, System.Globalization.CultureInfo cultureInfo)
  {
    var translation = Translation(cultureInfo);
    var throwMatchResults = translation.New_discarded_match;
    var throwGameTemplate = translation.New_discarded_game_Template;
    var text = throwMatchResults + string.Format(throwGameTemplate,
      game.PlayerHand1.ToHistoryLink(BotName), game.PlayerHand2.ToHistoryLink(BotName),
      game.Score1, game.Score2);

    return text;
  }
}
