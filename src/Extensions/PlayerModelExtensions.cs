using ALDENO.DataProviders.Models;
using ALDENO.Helpers;
using ALDENO.Types;

namespace ALDENO.Extensions;

/// <summary>
/// Identity and lookup helpers for players and their hands.
/// </summary>
public static class PlayerModelExtensions {
    public static bool IsTelegramUser(this PlayerModel player) => player.TelegramUserId is not null || player.TelegramUsername is not null;

    /// <summary>
    /// A missing hand is returned as an unsaved hand with id 0 tied to the player, not added to
    /// Hands.
    /// </summary>
    public static HandModel Hand(this PlayerModel player, HandType handType) {
        var hand = player.Hands.FirstOrDefault(h => h.HandType == handType);
        return hand is not null ? hand
            : new HandModel {
                Player = player,
                PlayerId = player.Id,
                HandType = handType,
                Id = 0
            };
    }

    /// <summary>
    /// Players match only when both are external or both not, and either both Telegram ids are
    /// equal or both ids are null and usernames match ignoring case.
    /// </summary>
    public static bool SimilarTo(this PlayerModel player, PlayerModel? comparingPlayer)
        => comparingPlayer is not null && player.IsExternal == comparingPlayer.IsExternal
            && ((player.TelegramUserId is not null && comparingPlayer.TelegramUserId is not null && player.TelegramUserId == comparingPlayer.TelegramUserId) // Telegram Id exists and similar
            || (player.TelegramUserId is null && comparingPlayer.TelegramUserId is null && player.TelegramUsername is not null && player.TelegramUsername.Equals(comparingPlayer.TelegramUsername, StringComparison.InvariantCultureIgnoreCase))); // if both exists and not similar then, Telegram Id do not exist then, Telegram usernames should be same

    /// <summary>
    /// Hands match by the same id or username rule and must also share the hand type.
    /// </summary>
    public static bool SimilarTo(this HandModel hand, HandModel? other)
        => other is not null && hand.HandType == other.HandType
            && ((hand.TelegramUserId is not null && other.TelegramUserId is not null && hand.TelegramUserId == other.TelegramUserId) // Telegram Id exists and similar
            || (hand.TelegramUserId is null && other.TelegramUserId is null && hand.TelegramUsername is not null && hand.TelegramUsername.Equals(other.TelegramUsername, StringComparison.InvariantCultureIgnoreCase))); // if both exists and not similar then, Telegram Id do not exist then, Telegram usernames should be same

    public static Version? GetVersion(this PlayerModel player) {
        // Returns null when the stored version string is missing or cannot be parsed.
        if (Version.TryParse(player.Version, out var version))
            return version;
        return null;
    }
}
