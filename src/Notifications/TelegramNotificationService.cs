using Microsoft.Extensions.Logging;
using Telegram.Bot;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Notifications;

/// <summary>
/// Sends notifications as private Telegram messages to players who have a Telegram id and accept
/// private messages. Match calls have no Telegram text here and send nothing.
/// </summary>
public class TelegramNotificationService : INotificationService
{
    private readonly ITelegramBotClient _botClient;
    private readonly ILogger<TelegramNotificationService> _logger;
    private readonly IDbService _database;
    private readonly IPlayerRepository _playerRepository;

    public TelegramNotificationService(ITelegramBotClient _botClient, ILogger<TelegramNotificationService> _logger, IDbService _database, IPlayerRepository _playerRepository)
    {
        this._botClient = _botClient;
        this._logger = _logger;
        this._database = _database;
        this._playerRepository = _playerRepository;
    }

    /// <summary>
    /// Only a recipient who asked for private messages to be copied to Telegram is told.
    /// </summary>
    public async Task NotifySendMessage(PrivateMessagesModel message, CancellationToken cancellationToken)
    {
        PlayerModel? recipient = message.Recipient ?? await _playerRepository.GetPlayerAsync(message.RecipientId, cancellationToken: cancellationToken);
        if (recipient is { ShouldCopyPmToTelegram: true })
        {
            await SendAsync(recipient, translation => translation.NotifySendMessage_Telegram, cancellationToken);
        }
    }

    /// <summary>
    /// A warning marks the hand as notified, so the timer warns it only once.
    /// </summary>
    public async Task NotifyInactivePlayerAsync(HandModel hand, bool isWarning, CancellationToken cancellationToken)
    {
        bool isMain = hand.HandType == HandType.Main;
        await SendAsync(hand.Player, translation => isWarning
            ? isMain ? translation.Inactive_warning : translation.Inactive_warning_WeakHand
            : isMain ? translation.Inactive_notification : translation.Inactive_notification_WeakHand,
            cancellationToken);
        if (isWarning)
        {
            await _database.SetInactiveNotification(hand.Id);
        }
    }

    public async Task NotifyTournamentInvitedAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken) =>
        await SendAsync(await _playerRepository.GetPlayerAsync(playerId, cancellationToken: cancellationToken),
            translation => translation.Tournament_Invited_Telegram, cancellationToken);

    public async Task NotifyTournamentRegisteredAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken) =>
        await SendAsync(await _playerRepository.GetPlayerAsync(playerId, cancellationToken: cancellationToken),
            translation => translation.Tournament_Registered_Telegram, cancellationToken);

    public Task NotifyMatchCalledAsync(int tournamentId, int matchId, int playerId, byte tableNumber, string opponentName, bool opponentPlaysWeakHand, CancellationToken cancellationToken) =>
        Task.CompletedTask;

    public async Task NotifyRttfProfileLinkedAsync(int playerId, int linkedByPlayerId, CancellationToken cancellationToken) =>
        await SendAsync(await _playerRepository.GetPlayerAsync(playerId, cancellationToken: cancellationToken),
            translation => translation.Rttf_Linked_By_Organizer_Telegram, cancellationToken);

    /// <summary>
    /// Sends the text in the player's language; an unknown player, one without a Telegram id or
    /// one who does not accept private messages gets nothing.
    /// </summary>
    private async Task SendAsync(PlayerModel? player, Func<TranslationBase, string> text, CancellationToken cancellationToken)
    {
        if (player is not { TelegramUserId: long telegramUserId, IsPMAllowed: true })
        {
            return;
        }

        await _botClient.SafeRespondPersonalMessage(_logger, _database, telegramUserId, text(player.GetTranslation()), cancellationToken);
    }
}
