namespace ALDENO.Services.Abstractions;

/// <summary>
/// One game that's waiting on the recipient's confirmation, ready
/// to drop into the daily reminder email. The
/// <c>DailyConfirmReminderEmailService</c> builds these out of
/// every player row in a confirmable state (<c>ResultConfirming</c>,
/// <c>Conflict</c>, or a stale <c>Unconfirmed</c>) and hands them
/// to the template.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="TimeLeft"/> is pre-formatted server-side in the
/// player's language so the template doesn't need to know about
/// per-culture deadline arithmetic. Examples: a tri-dropdown
/// expiry looks like "in 12 h" or "in 45 min"; an Unconfirmed
/// nag (drop-Foe fallback) usually shows the auto-drop header
/// instead, in which case <see cref="AutoConfirms"/> is true and
/// the template renders a second variant.
/// </para>
/// </remarks>
/// <param name="PlayerName">The recipient's own playmat name for this row — personalises the greeting line.</param>
/// <param name="Score">Formatted score, e.g. "10-8".</param>
/// <param name="OpponentName">Opponent's playmat name.</param>
/// <param name="TimeLeft">Pre-localised "in 12 h" / "in 45 min" string for the merged deadline display.</param>
/// <param name="AutoConfirms">True when the deadline is the <c>verify</c> / <c>unconfirmedDrop</c> fallback (no dropdown expiry); the email switches to a stronger "this will auto-confirm" header in that case.</param>
public record ConfirmReminderEmailGame(
    string PlayerName,
    string Score,
    string OpponentName,
    string TimeLeft,
    bool AutoConfirms = false);
