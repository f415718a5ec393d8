using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Services.Abstractions;
using ALDENO.Tournaments;

namespace ALDENO.Notifications;

/// <summary>
/// Sends the tournament e-mails the e-mail service builds (invited, registered) to players with a
/// verified address, at most once per cooldown for each kind and address. The other events have no
/// e-mail and send nothing.
/// </summary>
public class EmailNotificationService : INotificationService
{
    private readonly IEmailService _emailService;
    private readonly IEmailCooldownService _emailCooldownService;
    private readonly IPlayerRepository _playerRepository;
    private readonly ITournamentRepository _tournamentRepository;
    private readonly ITournamentParticipationTokenService _participationTokenService;
    private readonly AldenoConfiguration _configuration;
    private readonly TimeProvider _timeProvider;

    public EmailNotificationService(
        IEmailService _emailService,
        IEmailCooldownService _emailCooldownService,
        IPlayerRepository _playerRepository,
        ITournamentRepository _tournamentRepository,
        ITournamentParticipationTokenService _participationTokenService,
        AldenoConfiguration _configuration,
        TimeProvider _timeProvider)
    {
        this._emailService = _emailService;
        this._emailCooldownService = _emailCooldownService;
        this._playerRepository = _playerRepository;
        this._tournamentRepository = _tournamentRepository;
        this._participationTokenService = _participationTokenService;
        this._configuration = _configuration;
        this._timeProvider = _timeProvider;
    }

    public Task NotifySendMessage(PrivateMessagesModel message, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task NotifyInactivePlayerAsync(HandModel hand, bool isWarning, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// The link carries a new participation token that accepts the invitation; it stays valid until
    /// the tournament starts (a week when the start is not set).
    /// </summary>
    public async Task NotifyTournamentInvitedAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken)
    {
        var target = await GetTargetAsync(tournamentId, playerId, EmailPurpose.TournamentInvited, cancellationToken);
        if (target is not (PlayerModel player, TournamentModel tournament))
        {
            return;
        }

        DateTime expires = tournament.StartDate ?? _timeProvider.GetUtcNow().UtcDateTime.AddDays(7);
        string token = await _participationTokenService.CreateAsync(playerId, tournamentId, participantId, expires, cancellationToken);
        string confirmLink = $"{_configuration.TournamentPageUrl(tournamentId)}/confirm?token={Uri.EscapeDataString(token)}";
        await _emailService.SendTournamentInvitedAsync(player.Email!, confirmLink, tournament.Name, player.LanguageCode, cancellationToken);
    }

    public async Task NotifyTournamentRegisteredAsync(int tournamentId, int participantId, int playerId, CancellationToken cancellationToken)
    {
        var target = await GetTargetAsync(tournamentId, playerId, EmailPurpose.TournamentRegistered, cancellationToken);
        if (target is not (PlayerModel player, TournamentModel tournament))
        {
            return;
        }

        await _emailService.SendTournamentRegisteredAsync(player.Email!, _configuration.TournamentPageUrl(tournamentId), tournament.Name, player.LanguageCode, cancellationToken);
    }

    public Task NotifyMatchCalledAsync(int tournamentId, int matchId, int playerId, byte tableNumber, string opponentName, bool opponentPlaysWeakHand, CancellationToken cancellationToken) =>
        Task.CompletedTask;

    public Task NotifyRttfProfileLinkedAsync(int playerId, int linkedByPlayerId, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Null when the player has no verified address, the tournament does not exist, or the address
    /// is on cooldown for this kind of e-mail.
    /// </summary>
    private async Task<(PlayerModel Player, TournamentModel Tournament)?> GetTargetAsync(int tournamentId, int playerId, EmailPurpose purpose, CancellationToken cancellationToken)
    {
        PlayerModel? player = await _playerRepository.GetPlayerAsync(playerId, cancellationToken: cancellationToken);
        if (player is not { IsEmailVerified: true, Email.Length: > 0 })
        {
            return null;
        }

        TournamentModel? tournament = await _tournamentRepository.GetTournamentAsync(tournamentId, cancellationToken: cancellationToken);
        if (tournament is null || !_emailCooldownService.TryConsume(purpose, player.Email))
        {
            return null;
        }

        return (player, tournament);
    }
}
