/*
 * Builds the localized Telegram message texts for game results: confirmed games, pending
 * confirmations, discard-only prompts, expired confirmations and qualification congratulations.
 * Each method picks a culture and gets a translation set through the inherited Translation. It
 * fills the format templates with player history links and scores, then appends notes for weak
 * hands, qualifying games and games with no rating change. The confirmation builders also return
 * inline keyboards. Single games use the callbacks MatchConfirmed and MatchDiscarded, and batches
 * use MatchConfirmedAll and MatchDiscardedAll. GenerateAdditionalUsername is shared by every
 * builder to tell apart players whose transliterated names coincide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using ALDENO.DataProviders.Models.Comparers;
using ALDENO.Extensions;
using ALDENO.DataProviders.Models;
using ALDENO.Commands.Models;
using ALDENO.Helpers;
using Telegram.Bot.Types.ReplyMarkups;
using ALDENO.DataProviders.Abstractions;
using Microsoft.Extensions.Logging;
using ALDENO.Core;

namespace ALDENO.Services;

/// <summary>
/// The constructor passes logger, database and settings to ActionsBase. The inherited
/// _botSettings.Configuration is what the batch builder uses to decide whether a game has expired.
/// </summary>
public class GameMessageGenerator(ILogger<GameMessageGenerator> logger, IDbService database, BotSettings botSettings)
    : Actions.ActionsBase(logger, database, botSettings)
{
    /// <summary>
    /// The full announcement for one confirmed game. The template arguments are always in this
    /// order: both player labels, both scores, then both formatted ratings with their deltas.
    /// </summary>
    public string NewConfirmedGame(GameModel game, CultureInfo cultureInfo)
    {
        var translationBase = Translation(cultureInfo);

        // Only the two opponents form the comparison set, so a username suffix appears only when
        // these two players' names collide.
        var users = new[] { game.PlayerHand1, game.PlayerHand2 };

        var message = translationBase.New_confirmed_game_Header;
        message += string.Format(translationBase.New_confirmed_game_Template,
            game.PlayerHand1.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand1, users),
            game.PlayerHand2.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand2, users),
            game.Score1, game.Score2,
            Helper.FormatPlayerRating(game.PlayerHand1, game.RatingDelta1),
            Helper.FormatPlayerRating(game.PlayerHand2, game.RatingDelta2));
        message += translationBase.NewLine;
        if (game.ContainsWeakHand())
        {
            message += WeakHandNote(cultureInfo);
        }

        if (game.IsQualifying)
        {
            message += string.Format(translationBase.New_qualification_note, BotName);
        }

        // When both rating deltas are exactly zero, the ideal-game note is appended.
        if (game.RatingDelta1 == 0 && game.RatingDelta2 == 0)
        {
            // A separating newline is added only when no qualification note was appended just
            // before.
            if (!game.IsQualifying)
            {
                message += translationBase.NewLine;
            }

            message += string.Format(translationBase.New_ideal_game_note, BotName);
        }

        return message;
    }

    /// <summary>
    /// The note always starts with a newline, so callers can append it directly after the last text
    /// line.
    /// </summary>
    private string WeakHandNote(CultureInfo cultureInfo)
    {
        var translationBase = Translation(cultureInfo);
        return translationBase.NewLine + translationBase.Weak_hand_Note;
    }

    /// <summary>
    /// A one-line summary of a confirmed game, used inside batch listings. allUsers widens the
    /// name-collision check to every participant of the batch; without it, only the two opponents
    /// are compared.
    /// </summary>
    public string NewConfirmedGameShort(GameModel game, CultureInfo cultureInfo, IEnumerable<HandModel>? allUsers = null)
    {
        var translationBase = Translation(cultureInfo);
        var users = allUsers ?? [game.PlayerHand1, game.PlayerHand2];

        // External hands get their Rating overwritten with the game's start rating before they are
        // passed to FormatPlayerRating. This writes to the shared hand object, so the change stays
        // visible to every holder of that game.
        if (game.PlayerHand1.IsExternal)
        {
            game.PlayerHand1.Rating = game.StartRatingPlayer1;
        }

        if (game.PlayerHand2.IsExternal)
        {
            game.PlayerHand2.Rating = game.StartRatingPlayer2;
        }

        var message = string.Format(translationBase.New_confirmed_games_Template,
            game.PlayerHand1.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand1, users),
            game.PlayerHand2.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand2, users),
            game.Score1, game.Score2,
            Helper.FormatPlayerRating(game.PlayerHand1, game.RatingDelta1),
            Helper.FormatPlayerRating(game.PlayerHand2, game.RatingDelta2));
        if (game.IsQualifying)
        {
            message += string.Format(translationBase.New_short_qualification_note, BotName);
        }

        // The qualifying note sits before the closing period, and each summary ends with a newline
        // so that batch entries stack line by line.
        message += ".\n";
        return message;
    }

    /// <summary>
    /// Returns a formatted Telegram username only when the player has one and a different PlayerId
    /// in the list has the same transliterated name. The player's own entry never triggers it. For
    /// example, two players with different ids whose names transliterate to the same string each
    /// get their username appended, if they have one.
    /// </summary>
    public string GenerateAdditionalUsername(HandModel player, IEnumerable<HandModel> players)
    {
        if (player.TelegramUsername != null && players.Any(p => p.Name.Transliterate() == player.Name.Transliterate() && p.PlayerId != player.PlayerId))
        {
            // The suffix text uses the player's own culture with no chat language, not the culture
            // of the surrounding message.
            return string.Format(Translation(CultureInfoHelper.GetCultureInfo(player, (string?)null)).Top_alternative_username, player.TelegramUsername);
        }

        return string.Empty;
    }

    /// <summary>
    /// Throws ArgumentNullException when the command is incomplete. After that check, the hands and
    /// scores are treated as non-null. chatLanguage is forwarded as non-null even though the
    /// parameter allows null.
    /// </summary>
    public string Confirmation(NewCommandData command, CultureInfo cultureInfo, string? chatLanguage, out InlineKeyboardMarkup keyboard, HandModel? recipient = null)
    {
        if (!command.IsFull())
        {
            throw new ArgumentNullException(nameof(command));
        }

        return Confirmation(command.Hand1!, command.Hand2!, command.Score1!.Value, command.Score2!.Value, command.IsConfirmed1, command.IsConfirmed2, false, cultureInfo, chatLanguage!, out keyboard, recipient);
    }

    /// <summary>
    /// Same single-game prompt built from a stored game, offering both Confirm and Discard.
    /// </summary>
    public string Confirmation(GameModel game, CultureInfo cultureInfo, string? chatLanguage, out InlineKeyboardMarkup keyboard, HandModel? recipient = null)
    {
        return Confirmation(game.PlayerHand1, game.PlayerHand2, game.Score1, game.Score2, game.IsConfirmed1, game.IsConfirmed2, false, cultureInfo, chatLanguage!, out keyboard, recipient);
    }

    /// <summary>
    /// A discard-only variant: the prompt gets a single Discard button and no recipient filtering.
    /// </summary>
    public string ConfirmationDiscard(NewCommandData command, CultureInfo cultureInfo, string chatLanguage, out InlineKeyboardMarkup keyboard)
    {
        if (!command.IsFull())
        {
            throw new ArgumentNullException(nameof(command));
        }

        return Confirmation(command.Hand1!, command.Hand2!, command.Score1!.Value, command.Score2!.Value, command.IsConfirmed1, command.IsConfirmed2, true, cultureInfo, chatLanguage, out keyboard);
    }

    public string ConfirmationDiscard(GameModel game, CultureInfo cultureInfo, string chatLanguage, out InlineKeyboardMarkup keyboard)
    {
        return Confirmation(game.PlayerHand1, game.PlayerHand2, game.Score1, game.Score2, game.IsConfirmed1, game.IsConfirmed2, true, cultureInfo, chatLanguage, out keyboard);
    }

    /// <summary>
    /// The text for a game whose confirmation window ran out. It has the discarded-match header,
    /// then the expired template, then a blank line and the expiry notice. No username
    /// disambiguation is applied here.
    /// </summary>
    public string ConfirmationExpired(GameModel game, CultureInfo cultureInfo)
    {
        var translationBase = Translation(cultureInfo);

        var message = translationBase.New_discarded_match;

        message += string.Format(
            translationBase.New_expired_game_Template,
            game.PlayerHand1.ToHistoryLink(BotName), game.PlayerHand2.ToHistoryLink(BotName),
            game.Score1, game.Score2);

        message += $"\n\n{translationBase.Confirmation_expired}";
        return message;
    }

    /// <summary>
    /// The shared single-game builder that every public Confirmation and ConfirmationDiscard
    /// overload calls.
    /// </summary>
    internal string Confirmation(HandModel player1, HandModel player2, decimal score1, decimal score2, bool isConfirmed1, bool isConfirmed2, bool isDiscardOnly, CultureInfo cultureInfo, string chatLanguage, out InlineKeyboardMarkup keyboard, HandModel? recipient = null)
    {
        // Collects the players who still have to confirm.
        var unconfirmedUsers = new List<HandModel>();
        if (!isConfirmed1)
        {
            unconfirmedUsers.Add(player1);
        }

        if (!isConfirmed2)
        {
            unconfirmedUsers.Add(player2);
        }

        // With a recipient, the list keeps only that player. It becomes empty if the recipient has
        // already confirmed or does not play in this game.
        if (recipient != null)
        {
            unconfirmedUsers = unconfirmedUsers.Where(u => u.PlayerId == recipient.PlayerId)
                .ToList();
        }

        // A null culture is resolved from the remaining unconfirmed players and the chat language.
        if (cultureInfo == null)
        {
            cultureInfo = CultureInfoHelper.GetCultureInfo(unconfirmedUsers, chatLanguage);
        }

        var translationBase = Translation(cultureInfo);

        var users = new[] { player1, player2 };

        var message = translationBase.New_unconfirmed_game_Header;
        // The template receives RatingName as a fifth argument after the two labels and two
        // scores.
        message += string.Format(translationBase.New_unconfirmed_game_Template + ".\n",
            player1.ToHistoryLink(BotName) + GenerateAdditionalUsername(player1, users),
            player2.ToHistoryLink(BotName) + GenerateAdditionalUsername(player2, users),
            score1, score2, RatingName);
        if (users.ContainsWeakHand())
        {
            message += WeakHandNote(cultureInfo);
        }

        // In discard-only mode, the prompt offers just one Discard button.
        if (isDiscardOnly)
        {
            message += translationBase.New_game_Discard_request;
            keyboard = new InlineKeyboardMarkup(new[]
            {
                new InlineKeyboardButton(translationBase.ButtonDiscard)
                {
                    CallbackData = "MatchDiscarded"
                }
            });
        }
        else
        {
            // The confirm request names the players still pending. If the recipient filter emptied
            // the list, the joined name string is empty. Both buttons share a single keyboard row.
            message += string.Format(translationBase.New_game_Confirm_request, string.Join(", ", unconfirmedUsers.Select(user => user.ToUserLink(null, false))));
            keyboard = new InlineKeyboardMarkup(new[]
            {
                new InlineKeyboardButton(translationBase.ButtonConfirm)
                {
                    CallbackData = "MatchConfirmed"
                },
                new InlineKeyboardButton(translationBase.ButtonDiscard)
                {
                    CallbackData = "MatchDiscarded"
                }
            });
        }

        return message;
    }

    /// <summary>
    /// Renders a batch of games into one message plus an optional keyboard; noHeader suppresses the
    /// title line. uniqueUsers holds every participating hand, deduplicated by id, and serves both
    /// for name disambiguation and for culture selection when nothing is pending.
    /// </summary>
    public string Confirmation(IEnumerable<GameModel> games, string chatLanguage, out InlineKeyboardMarkup? keyboard, bool noHeader = false, HandModel? recipient = null)
    {
        var uniqueUsers = games.Select(g => g.PlayerHand1).Union(games.Select(g => g.PlayerHand2)).Distinct(new HandModelIdComparer());
        // The players who still owe a confirmation on a game that is not discarded, deduplicated
        // by player. With a recipient, this is cut down to that player alone.
        var users = games.Where(g => !g.IsDiscarded() && !g.IsConfirmed1).Select(g => g.PlayerHand1.Player)
            .Union(games.Where(g => !g.IsDiscarded() && !g.IsConfirmed2).Select(g => g.PlayerHand2.Player))
            .Distinct(new PlayerModelComparer()).ToList();
        if (recipient != null)
        {
            users = users.Where(p => p.Id == recipient.PlayerId).Distinct(new PlayerModelComparer()).ToList();
        }

        var isAllConfirmed = games.All(g => g.IsConfirmed() || g.IsDiscarded());

        // The culture comes from the recipient if one is given, otherwise from the players still
        // pending, and once everything is settled from all participants.
        CultureInfo cultureInfo;
        if (recipient != null)
        {
            cultureInfo = CultureInfoHelper.GetCultureInfo(recipient, chatLanguage);
        }
        else if (!isAllConfirmed)
        {
            cultureInfo = CultureInfoHelper.GetCultureInfo(users, chatLanguage);
        }
        else
        {
            cultureInfo = CultureInfoHelper.GetCultureInfo(uniqueUsers, chatLanguage);
        }

        var translationBase = Translation(cultureInfo);

        var message = "";
        if (!noHeader)
        {
            // The confirmed-games header is used when every game is settled or as soon as any game
            // has expired.
            if (isAllConfirmed || games.Any(g => g.IsExpired(this._botSettings.Configuration)))
            {
                message = translationBase.New_confirmed_games_Header;
            }
            else
            {

                message = translationBase.New_unconfirmed_games_Header;
            }
        }

        // Each game is rendered by its first matching state, in this order: confirmed, discarded,
        // expired, pending. Confirmed games go through NewConfirmedGameShort, which may rewrite
        // external hands' Rating.
        foreach (var game in games)
        {
            if (game.IsConfirmed())
            {
                message += this.NewConfirmedGameShort(game, cultureInfo, uniqueUsers);
            }
            else if (game.IsDiscarded())
            {
                message += string.Format(translationBase.New_discarded_game_Template + ".\n",
                    game.PlayerHand1.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand1, uniqueUsers),
                    game.PlayerHand2.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand2, uniqueUsers),
                    game.Score1, game.Score2);
            }
            else if (game.IsExpired(this._botSettings.Configuration))
            {
                message += string.Format(translationBase.New_expired_game_Template + ".\n",
                    game.PlayerHand1.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand1, uniqueUsers),
                    game.PlayerHand2.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand2, uniqueUsers),
                    game.Score1, game.Score2);
            }
            else
            {
                message += string.Format(translationBase.New_unconfirmed_games_Template + ".\n",
                    game.PlayerHand1.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand1, uniqueUsers),
                    game.PlayerHand2.ToHistoryLink(BotName) + GenerateAdditionalUsername(game.PlayerHand2, uniqueUsers),
                    game.Score1, game.Score2);
            }
        }

        if (games.ContainsWeakHand())
        {
            message += WeakHandNote(cultureInfo);
        }


        // Any single expired game blocks the keyboard for the whole batch.
        var isNowExpired = games.Any(g => g.IsExpired(_botSettings.Configuration));
        if (recipient != null)
        {
            // needsConfirmation holds the recipient's open games. myGame is true when the
            // recipient's own side is unconfirmed in at least one of them. For example, if the
            // recipient is PlayerHand2 with IsConfirmed2 true but IsConfirmed1 false, myGame is
            // false and only Discard All is offered.
            var needsConfirmation = games.Where(g => !g.IsConfirmed() && !g.IsDiscarded() && (g.PlayerHand1.PlayerId == recipient.PlayerId || g.PlayerHand2.PlayerId == recipient.PlayerId));
            var myGame = needsConfirmation.Any(g => g.PlayerHand1.PlayerId == recipient.PlayerId ? !g.IsConfirmed1 : !g.IsConfirmed2);
            // No keyboard is returned when something expired or when the recipient has no open
            // game.
            if (isNowExpired || !needsConfirmation.Any())
            {
                keyboard = null;
            }
            else
            {
                if (myGame)
                {
                    // Here users has already been narrowed to the recipient, so the request names
                    // only them. Confirm All and Discard All are placed on separate rows.
                    message += string.Format(translationBase.New_game_Confirm_request, string.Join(", ", users.Select(user => user.ToUserLink())));
                    keyboard = new InlineKeyboardMarkup([
                        [new InlineKeyboardButton(translationBase.ButtonConfirmAll)
                        {
                            CallbackData = "MatchConfirmedAll"
                        }],
                        [new InlineKeyboardButton(translationBase.ButtonDiscardAll)
                        {
                            CallbackData = "MatchDiscardedAll"
                        }]
                    ]);
                }
                else
                {
                    message += translationBase.New_game_Discard_request;
                    keyboard = new InlineKeyboardMarkup([[new InlineKeyboardButton(translationBase.ButtonDiscardAll)
                    {
                        CallbackData = "MatchDiscardedAll"
                    }]]);
                }
            }
        }
        else
        {
            // Without a recipient, the keyboard appears only while at least one game is pending
            // and none has expired. Otherwise the out value is null.
            if (!isAllConfirmed && !isNowExpired)
            {
                message += string.Format(translationBase.New_game_Confirm_request, string.Join(", ", users.Select(user => user.ToUserLink())));
                keyboard = new InlineKeyboardMarkup([
                    [new InlineKeyboardButton(translationBase.ButtonConfirmAll)
                    {
                        CallbackData = "MatchConfirmedAll"
                    }],
                    [new InlineKeyboardButton(translationBase.ButtonDiscardAll)
                    {
                        CallbackData = "MatchDiscardedAll"
                    }]
                ]);
            }
            else
            {
                keyboard = null;
            }
        }

        return message;
    }

    /// <summary>
    /// Renders a batch of commands that are not yet saved. It throws ArgumentNullException if any
    /// command is incomplete, so all hands and scores below are treated as non-null.
    /// </summary>
    public string Confirmation(IEnumerable<NewCommandData> commands, string chatLanguage, out InlineKeyboardMarkup? keyboard, HandModel? recipient = null)
    {
        if (commands.Any(c => !c.IsFull()))
        {
            throw new ArgumentNullException(nameof(commands));
        }

        var users = commands.Select(g => g.Hand1!).Union(commands.Select(g => g.Hand2!)).Distinct();
        CultureInfo cultureInfo;
        if (recipient != null)
        {
            cultureInfo = CultureInfoHelper.GetCultureInfo(recipient, chatLanguage);
        }
        else
        {
            // Starts from the chat language. When all hands share one language code, or there are
            // no codes, that code decides the culture instead. An empty batch therefore resolves
            // through FirstOrDefault's null.
            cultureInfo = CultureInfoHelper.GetCultureInfo(chatLanguage);
            var languageCodes = commands.Select(cmd => cmd.Hand1!.LanguageCode).Union(commands.Select(cmd => cmd.Hand2!.LanguageCode)).Distinct();
            if (languageCodes.Count() <= 1)
            {
                cultureInfo = CultureInfoHelper.GetCultureInfo(languageCodes.FirstOrDefault());
            }
        }

        var message = Translation(cultureInfo).New_unconfirmed_games_Header;
        foreach (var command in commands)
        {
            message += string.Format(Translation(cultureInfo).New_unconfirmed_games_Template + ".\n",
                command.Hand1!.ToHistoryLink(BotName) + GenerateAdditionalUsername(command.Hand1, users),
                command.Hand2!.ToHistoryLink(BotName) + GenerateAdditionalUsername(command.Hand2, users),
                command.Score1, command.Score2);
        }

        if (commands.ContainsWeakHand())
        {
            message += WeakHandNote(cultureInfo);
        }

        // A recipient who takes part in no command, or who has confirmed every command they play
        // in, gets only the Discard All button.
        if (recipient != null && !commands
                .Where(cmd => (cmd.Hand1!.PlayerId == recipient.PlayerId || cmd.Hand2!.PlayerId == recipient.PlayerId))
                .Any(cmd => cmd.Hand1!.PlayerId == recipient.PlayerId ? !cmd.IsConfirmed1 : !cmd.IsConfirmed2)
            )
        {
            message += Translation(cultureInfo).New_game_Discard_request;
            keyboard = new InlineKeyboardMarkup([
                [new InlineKeyboardButton(Translation(cultureInfo).ButtonDiscardAll)
                {
                    CallbackData = "MatchDiscardedAll"
                }]
            ]);
        }
        else
        {
            // For a recipient, the list is that player's own link, listed once. Otherwise it holds
            // every hand still unconfirmed across the batch, deduplicated by link text.
            var names = recipient != null
                ? commands
                    .Where(cmd => (cmd.Hand1!.PlayerId == recipient.PlayerId || cmd.Hand2!.PlayerId == recipient.PlayerId))
                    .Where(cmd => cmd.Hand1!.PlayerId == recipient.PlayerId ? !cmd.IsConfirmed1 : !cmd.IsConfirmed2)
                    .Select(cmd => (cmd.Hand1!.PlayerId == recipient.PlayerId ? cmd.Hand1 : cmd.Hand2!).ToUserLink(null, false)).Distinct()
                : commands.Where(cmd => !cmd.IsConfirmed1).Select(cmd => cmd.Hand1!.ToUserLink(null, false))
                    .Union(commands.Where(cmd => !cmd.IsConfirmed2).Select(cmd => cmd.Hand2!.ToUserLink(null, false))).Distinct();

            message += string.Format(Translation(cultureInfo).New_game_Confirm_request, string.Join(", ", names));
            // Confirm All and Discard All are built as two single-button rows.
            keyboard = new InlineKeyboardMarkup(new List<InlineKeyboardButton[]>
            {
                new[]
                {
                    new InlineKeyboardButton(Translation(cultureInfo).ButtonConfirmAll)
                    {
                        CallbackData = "MatchConfirmedAll"
                    }
                },
                new[]
                {
                    new InlineKeyboardButton(Translation(cultureInfo).ButtonDiscardAll)
                    {
                        CallbackData = "MatchDiscardedAll"
                    }
                }
            });
        }

        return message;
    }

    /// <summary>
    /// The culture comes from the player and chat language. The congratulation shows the history
    /// link and the player's current Rating.
    /// </summary>
    public string QualificationCongrats(HandModel player, string chatLanguage)
    {
        var cultureInfo = CultureInfoHelper.GetCultureInfo(player, chatLanguage);
        var translationBase = Translation(cultureInfo);
        var user = player.ToHistoryLink(BotName);

        return string.Format(translationBase.Qualification_congrats, user, player.Rating);
    }
}
