/*
 * Builds the display names and HTML links that show players and hands in bot messages, and passes
 * Telegram user data to the database service to get or create players. A display name comes from
 * the custom name, then from the confirmed RTTF name if the player chose it, then from the stored
 * name. Links go through CreateUserLink, and hand links are then wrapped by DecorateHand when the
 * hand type is in WeakHandExtensions.PossibleWeakHands.
 */
using System.Globalization;
using System.Web;
using NickBuhro.Translit;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Helpers;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Extensions;

public static class PlayerExtensions {
    public static string Transliterate(this string value) 
        => Transliteration.CyrillicToLatin(value);

    public static string ToUserLink(this User user)
        => CreateUserLink(user.Id, user.Username, user.FullName());

    public static string ToUserLink(this PlayerModel player, string? displayName = null) {
        var name = string.IsNullOrEmpty(displayName) ? player.GetDisplayName() : displayName;
        var existingName = name ?? "[UNKNOWN]";
        return CreateUserLink(player.TelegramUserId, player.TelegramUsername, existingName);
    }

    public static string ToUserLink(this HandModel hand, string? name = null, bool onlyName = false) {
        // External or guest hands get no Telegram link. Their RTTF or display name is put into the
        // External_player_template for the hand's culture and then decorated.
        if (hand.IsExternalOrGuest) {
            // Player name into username
            string name1 = hand.Player.RttfUsername ?? hand.Player.GetDisplayName();
            return DecorateHand(string.Format(Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(hand, null)).External_player_template, name1), hand.HandType);
        }

        name ??= hand.GetDisplayNameOrLogin();

        // With onlyName the weak-hand decoration is skipped, which ToHistoryLink relies on when it
        // builds profile icons.
        return onlyName ? CreateUserLink(hand.TelegramUserId, hand.TelegramUsername, name)
            : CreateDecoratedUserLink(hand.TelegramUserId, hand.TelegramUsername, hand.HandType, name);
    }

    private static string CreateDecoratedUserLink(long? telegramUserId, string? telegramUsername, HandType handType, string name) 
        => DecorateHand(CreateUserLink(telegramUserId, telegramUsername, name), handType);

    public static string ToHistoryLink(this HandModel hand, string botName, string? name = null, bool displayProfileIcon = true) {
        // With no name passed and no hand name, the plain decorated user link is used instead of a
        // history link.
        if (name is null && hand.Name is null)
            return hand.ToUserLink();
        var translation = Helper.GetTranslation(CultureInfo.InvariantCulture);
        name ??= hand.GetDisplayNameRTL();
        string link;
        if (hand.IsExternalOrGuest) {
            link = hand.ToUserLink(translation.IconProfile, true);
        } else {
            var profileLink = displayProfileIcon && hand.TelegramUserId is not null ? hand.ToUserLink(translation.IconProfile, true) : string.Empty;
            // Id 0 marks a hand that is not stored, like the placeholder from
            // PlayerModelExtensions.Hand. Such a hand gets the profile icon and the name, with no
            // history link.
            link = hand.Id != 0
                ? string.Format(translation.Top_myinfo_link, profileLink, botName, hand.Id, name)
                : profileLink + name;
        }
        return DecorateHand(link, hand.HandType);
    }

    public static string GetDisplayNameRTL(this HandModel hand)
        => CreateDisplayNameRTL(hand.Player.GetDisplayName(), hand.TelegramUsername);

    private static string CreateDisplayNameRTL(string? name, string? telegramUsername) 
        => name is null && telegramUsername is null ? "[undefined]"
        : !string.IsNullOrWhiteSpace(name) ? $"&#x200e;{HttpUtility.HtmlEncode(name)}&#x200e;"
        : $"@{telegramUsername}";

    /// <summary>
    /// Example: an RTTF name "A B C" whose last word RussianNameHelper accepts as a patronymic
    /// becomes "A B", and then "B A".
    /// </summary>
    public static string? GetDisplayName(this PlayerModel player)
        => player.CustomName ?? (player.IsRttfProfileConfirmed && player.UseRttfName ? PutNameFirst(ExcludePatronymic(player.RttfUsername!)) : player.Name);

    private static string PutNameFirst(string rttfUsername) {
        var parts = rttfUsername.Split(' ');
        // Moves the last word to the front, so "Smith John" becomes "John Smith". A single word is
        // returned unchanged.
        return parts.Length <= 1 ? rttfUsername : $"{parts[^1]} {string.Join(' ', parts[..^1])}";
    }

    private static string ExcludePatronymic(string rttfUsername) {
        if (string.IsNullOrWhiteSpace(rttfUsername))
            return string.Empty;
        var parts = rttfUsername.Split(' ');
        // Only names of three or more words lose their last word, so a two-word name is never
        // shortened.
        return parts.Length >= 3 && RussianNameHelper.IsPatronymic(parts[^1]) ? string.Join(' ', parts[..^1]) : rttfUsername;
    }

    public static string GetDisplayNameOrLogin(this HandModel hand, bool decorateHand = false) {
        var name = hand.Player.GetDisplayName();
        name = string.IsNullOrWhiteSpace(name) ? $"@{hand.TelegramUsername}" : name;
        return decorateHand ? DecorateHand(name, hand.HandType) : name;
    }

    public static string FullName(this User user)
        => user.FirstName + (user.LastName is null ? "" : $" {user.LastName}");

    public static async Task<PlayerModel> GetOrCreatePlayerAsync(this User user, IDbService database, long? chatId, CancellationToken cancellationToken = default)
        => await database.GetOrCreateUserByTelegramIdAsync(user.Id, user.Username, user.FullName(), chatId, user.LanguageCode, cancellationToken);

    public static async Task<HandModel> GetOrCreatePlayerHandAsync(this User user, IDbService database, HandType handType, long chatId, CancellationToken cancellationToken = default)
        => await database.GetOrCreatePlayerHandAsync(user.Id, user.Username, user.FullName(), chatId, user.LanguageCode, handType, cancellationToken);

    private static string CreateUserLink(long? telegramUserId, string? telegramUsername, string name)
        => telegramUserId is null && telegramUsername is null ? name 
        : telegramUserId is not null ? Helper.CreateUserLink(telegramUserId.Value, name)
        : $"@{telegramUsername}";

    private static string DecorateHand(string link, HandType handType) {
        var translation = Helper.GetTranslation(CultureInfo.InvariantCulture);
        return WeakHandExtensions.PossibleWeakHands.Contains(handType) ? string.Format(translation.Decoration_Weak_Hand_link, link)
            : link;
    }

    public static TranslationBase GetTranslation(this PlayerModel player) => new() {
        CultureInfo = CultureInfoHelper.GetCultureInfo(player)
    };
}
