using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Types;

namespace ALDENO.DataProviders.Extensions;

/// <summary>
/// A player's main hand is set once and then stays.
/// </summary>
public static class MainHandPolicy
{
    /// <summary>
    /// Sets the main hand when none is set. Returns false when it already is this side.
    /// </summary>
    /// <exception cref="MainHandAlreadySetException">Another side is already set.</exception>
    public static bool Apply(PlayerModel player, HandSide mainHand)
    {
        if (player.MainHand == mainHand)
            return false;

        if (player.MainHand != null)
            throw new MainHandAlreadySetException(player.Id);

        player.MainHand = mainHand;
        return true;
    }
}
