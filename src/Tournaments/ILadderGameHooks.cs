using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments;

/// <summary>
/// Ladder-game reactions performed outside ReportResults:
/// the moderation queue and direct edit / delete. The newly confirmed/reverted
/// game set is known outright at those points, so they respond directly.
/// </summary>
public interface ILadderGameHooks
{
    /// <summary>Pending → Confirmed for these ladder games.</summary>
    Task OnGamesConfirmedAsync(IReadOnlyCollection<GameModel> games, bool autoConfirmed = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// A player discarded this ladder game from the mobile queue.
    /// </summary>
    Task<bool> OnGameDiscardedAsync(GameModel game, int discarderPlayerId, CancellationToken cancellationToken = default);

    /// <summary>A confirmed ladder game was reverted.</summary>
    Task OnGamesRevertedAsync(IReadOnlyCollection<GameModel> games, CancellationToken cancellationToken = default);
}
