/*
 * Reports whether commands, games or hands include a weak hand. PossibleWeakHands is the one list
 * of hand types that count as weak, and PlayerExtensions reads the same list to decorate links.
 */
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class WeakHandExtensions {
    /// <summary>
    /// Each access builds a new list, so a caller that changes it affects only its own copy. At
    /// present it holds only HandType.Weak.
    /// </summary>
    public static List<HandType> PossibleWeakHands => [
        HandType.Weak
        ];

    public static bool ContainsWeakHand(this NewCommandData command)
        => ContainsWeakHand([command]);

    /// <summary>
    /// Missing hands are skipped, and a single weak hand in any command is enough to return true.
    /// </summary>
    public static bool ContainsWeakHand(this IEnumerable<NewCommandData> commands)
        => commands.Any(c => c.Hand1 is not null && PossibleWeakHands.Contains(c.Hand1.HandType)
                          || c.Hand2 is not null && PossibleWeakHands.Contains(c.Hand2.HandType));

    public static bool ContainsWeakHand(this GameModel game)
        => ContainsWeakHand([game]);

    public static bool ContainsWeakHand(this IEnumerable<GameModel> games)
        => games.Any(g => g.PlayerHand1 is not null && PossibleWeakHands.Contains(g.PlayerHand1.HandType)
                          || g.PlayerHand2 is not null && PossibleWeakHands.Contains(g.PlayerHand2.HandType));

    public static bool ContainsWeakHand(this IEnumerable<HandModel> players)
        => players.Any(p => PossibleWeakHands.Contains(p.HandType));
}
