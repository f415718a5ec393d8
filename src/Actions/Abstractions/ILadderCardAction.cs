using Telegram.Bot.Types;
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions.Abstractions;

/// <summary>Inline keyboard callback handling for the ladder presentation card.</summary>
public interface ILadderCardAction : IAldenoAction
{
    /// <summary>
    /// Takes the raw callback and the acting player; the tournament and game ids come from the
    /// callback data.
    /// </summary>
    Task HandleCallbackAsync(CallbackQuery callback, PlayerModel player, CancellationToken cancellationToken);
}
