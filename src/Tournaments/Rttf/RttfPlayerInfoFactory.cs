using System;
using System.Globalization;
using ALDENO.DataProviders.Models;
using ALDENO.Helpers;

namespace ALDENO.Tournaments.Rttf;

/// <summary>
/// Builds RTTF player records. <c>RttfUsername</c> is tokenized into family/first/patronymic, the
/// last token counting as patronymic by the <c>IsPatronymic</c> rule; without an
/// <c>RttfUsername</c>, the last token of the local name is taken as the family name. Every record
/// gets a fresh <c>Guid</c>, and <c>IsRated</c> is set when a rating is given.
/// </summary>
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
public static class RttfPlayerInfoFactory
{
    public static RttfPlayerInfo From(PlayerModel player, int? rating)
    {
        (var family, var name, var patronymic) = SplitName(player);

        return new RttfPlayerInfo
        {
            Guid = global::System.Guid.NewGuid(),
            FamilyName = family,
            Name = name,
            Patronymic = patronymic,
            ExternalId = player.RttfUserId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            IsRated = rating.HasValue,
            CurrentRating = rating ?? 0,
        };
    }

    private static (string Family, string First, string Patronymic) SplitName(PlayerModel player)
    {
        if (!string.IsNullOrWhiteSpace(player.RttfUsername))
        {
            var parts = Tokenize(player.RttfUsername);
            // A trailing patronymic is kept only with three or more tokens, so a two-token name
            // never loses its first name to that check.
            return parts.Length switch
            {
                >= 3 when RussianNameHelper.IsPatronymic(parts[^1]) =>
                    (parts[0], string.Join(' ', parts[1..^1]), parts[^1]),
                >= 2 => (parts[0], string.Join(' ', parts[1..]), string.Empty),
                1 => (parts[0], string.Empty, string.Empty),
                _ => (string.Empty, string.Empty, string.Empty),
            };
        }

        // The local fallback always yields text, ending with the player id.
        var local = player.CustomName ?? player.Name ?? player.TelegramUsername ?? $"Player {player.Id}";
        var localParts = Tokenize(local);
        // Local names are written first name first, so the last token is the family name and the
        // rest the first name; text that splits into nothing is kept whole as the family name.
        return localParts.Length switch
        {
            >= 2 => (localParts[^1], string.Join(' ', localParts[..^1]), string.Empty),
            1 => (localParts[0], string.Empty, string.Empty),
            _ => (local, string.Empty, string.Empty),
        };
    }

    /// <summary>
    /// Runs of spaces and padding around tokens are dropped, so an all-space string gives no
    /// tokens.
    /// </summary>
    private static string[] Tokenize(string s)
        => s.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
#pragma warning restore CS1591
