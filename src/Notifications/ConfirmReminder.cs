using System.Collections.Generic;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Translations;

namespace ALDENO.Notifications;

/// <summary>
/// A game that needs a confirmation nudge. IsLastReminder tells the final reminder apart from the earlier ones.
/// </summary>
public record ConfirmReminder(GameModel Game, int HoursLeft, bool IsLastReminder)
{
    /// <summary>
    /// No confirmation needed: the game counts on its own.
    /// </summary>
    public bool AutoConfirms => Game.AutoConfirms();

    /// <summary>
    /// The hands whose confirmation the game is still waiting for.
    /// </summary>
    public IEnumerable<HandModel> NonConfirmers
    {
        get
        {
            // Each unconfirmed side is yielded, so the sequence holds zero, one or both hands;
            // both when neither has confirmed.
            if (!Game.IsConfirmed1)
                yield return Game.PlayerHand1;
            if (!Game.IsConfirmed2)
                yield return Game.PlayerHand2;
        }
    }

    /// <summary>
    /// The player worth a second nudge on the last reminder: only when the game is still waiting for one confirmation
    /// and the other side has already confirmed.
    /// </summary>
    public HandModel? ConfirmerToNudge
    {
        get
        {
            // Equal flags mean both confirmed or neither did; either way there is no single
            // confirmed side to lean on.
            if (!IsLastReminder || AutoConfirms || Game.IsConfirmed1 == Game.IsConfirmed2)
                return null;

            // The hand returned is the one that already confirmed, not the one still missing.
            return Game.IsConfirmed1 ? Game.PlayerHand1 : Game.PlayerHand2;
        }
    }

    /// <summary>
    /// The other hand of the game.
    /// </summary>
    public HandModel OpponentOf(HandModel hand)
        => ReferenceEquals(hand, Game.PlayerHand1) ? Game.PlayerHand2 : Game.PlayerHand1;

    /// <summary>
    /// An auto-confirming game gets its own last warning text, since it will count without the
    /// confirmation.
    /// </summary>
    public string LastWarning(TranslationBase translation)
        => AutoConfirms
        ? translation.Reminder_last_warning_AutoConfirm
        : translation.Reminder_last_warning;

    /// <summary>
    /// The hour word follows the count, e.g. 1, 2 and 5 hours can each take a different form in the
    /// translation's culture.
    /// </summary>
    public string FormatTimeLeft(TranslationBase translation)
        => $"{HoursLeft} {Helper.NumDeclension(translation.CultureInfo, HoursLeft, translation.hour_nominative, translation.hour_plural, translation.hour_genitive)}";
}
