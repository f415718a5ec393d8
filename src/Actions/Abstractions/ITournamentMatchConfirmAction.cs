using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

/// <summary>Inline keyboard confirmation of an opponent-entered tournament game result.</summary>
public interface ITournamentMatchConfirmAction : IAldenoAction
{
    /// <summary>
    /// The match and tournament ids arrive already parsed from the button, and the player is the
    /// one pressing it.
    /// </summary>
    Task HandleConfirmCallbackAsync(
        CallbackQuery callback,
        PlayerModel player,
        int matchId,
        int tournamentId,
        CancellationToken cancellationToken);
}
