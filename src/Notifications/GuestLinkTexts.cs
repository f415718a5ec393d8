using System;
using System.Globalization;
using ALDENO.Helpers;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Notifications;

/// <summary>
/// The guest-link message parts in one place, so a push and the email about the same event share them.
/// </summary>
internal static class GuestLinkTexts
{
    /// <summary>
    /// Any mode other than Transfer or Append falls back to the Replace text, so a new mode shows
    /// Replace until it gets its own case.
    /// </summary>
    public static string Outcome(TranslationBase translation, GuestLinkMode mode, int? ratingAfter)
        => mode switch
        {
            GuestLinkMode.Transfer => string.Format(translation.GuestLink_Outcome_Transfer, ratingAfter),
            GuestLinkMode.Append => translation.GuestLink_Outcome_Append,
            _ => translation.GuestLink_Outcome_Replace
        };

    /// <summary>
    /// Without a deadline the part is empty, letting callers append it unconditionally.
    /// </summary>
    public static string Deadline(TranslationBase translation, CultureInfo culture, DateOnly? deadline)
        => deadline is DateOnly date
        ? string.Format(translation.GuestLink_Deadline, DateText.DayMonth(date, culture))
        : string.Empty;
}
