using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;

namespace ALDENO.Helpers
{
    /// <summary>
    /// Centralised look-up of <see cref="CultureInfo"/> for any entity that carries a
    /// language code: users, head-to-head matches, hands. All call sites should go through
    /// this helper rather than wiring the defaults individually.
    /// </summary>
    public static class CultureInfoHelper
    {
        public static CultureInfo GetCultureInfo(string languageCode)
        {
            // A null code maps to the invariant culture rather than throwing; any other unknown or
            // malformed code is left to the CultureInfo constructor.
            return languageCode != null ? new CultureInfo(languageCode) : CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Returns the culture assigned to <paramref name="user"/>, or to the
        /// <paramref name="defaultLanguageCode"/> (basic config by default) when the user did
        /// not assign any culture of his own.
        /// </summary>
        public static CultureInfo GetCultureInfo(this PlayerModel user, string defaultLanguageCode = null)
        {
            // An explicit default wins over the configured language; the player's own code wins
            // over both.
            defaultLanguageCode ??= AldenoConfiguration.LanguageCode;

            return GetCultureInfo(user?.LanguageCode ?? defaultLanguageCode);
        }

        /// <summary>
        /// Same precedence as for players: the hand's code, then the given default, then the
        /// configured language.
        /// </summary>
        public static CultureInfo GetCultureInfo(this HandModel hand, string defaultLanguageCode = null)
        {
            defaultLanguageCode ??= AldenoConfiguration.LanguageCode;

            return GetCultureInfo(hand?.LanguageCode ?? defaultLanguageCode);
        }

        public static CultureInfo GetCultureInfo(this Telegram.Bot.Types.User user, string defaultLanguageCode = null)
        {
            defaultLanguageCode ??= AldenoConfiguration.LanguageCode;

            return GetCultureInfo(user?.LanguageCode ?? defaultLanguageCode);
        }

        /// <summary>
        /// Resolves a single culture for a match's both players hands, falling back to
        /// <paramref name="defaultLanguageCode"/> when
        /// the players carry different languages (otherwise the unique language would be
        /// picked up and forced to the other player).
        /// </summary>
        public static CultureInfo GetCultureInfo(IEnumerable<GameModel> games, string defaultLanguageCode)
        {
            // Both hands of every game feed one set, so a single differing hand is enough to fall
            // back to the default.
            var cultures = games
                .Select(game => game.PlayerHand1.LanguageCode)
                .Union(games.Select(game => game.PlayerHand2.LanguageCode))
                .Distinct();
            // With exactly one distinct code that code is used; an empty sequence yields null and
            // so the invariant culture. The default is used only when two or more codes disagree.
            return cultures.Count() > 1 ? GetCultureInfo(defaultLanguageCode) : GetCultureInfo(cultures.FirstOrDefault());
        }

        public static CultureInfo GetCultureInfo(this GameModel game, string defaultLanguageCode)
        {
            return GetCultureInfo(new List<GameModel> { game }, defaultLanguageCode);
        }

        /// <summary>
        /// A null code counts as a distinct value, so one player without a language and one with it
        /// make two codes and force the default.
        /// </summary>
        public static CultureInfo GetCultureInfo(IEnumerable<PlayerModel> users, string defaultLanguageCode)
        {
            var cultures = users.Select(user => user.LanguageCode).Distinct();
            return cultures.Count() > 1 ? GetCultureInfo(defaultLanguageCode) : GetCultureInfo(cultures.FirstOrDefault());
        }

        public static CultureInfo GetCultureInfo(IEnumerable<HandModel> users, string defaultLanguageCode)
        {
            var cultures = users.Select(user => user.LanguageCode).Distinct();
            return cultures.Count() > 1 ? GetCultureInfo(defaultLanguageCode) : GetCultureInfo(cultures.FirstOrDefault());
        }
    }
}
