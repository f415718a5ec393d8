using System.Collections.Generic;
using ALDENO.Types;

namespace ALDENO.Services.Abstractions;

/// <summary>
/// One topic row on the manage-emails page. The settings UI walks a
/// list of these and draws a checkbox per row; the controller fills
/// it from <see cref="PlayerEmailPreferencesModel"/> so the page
/// doesn't have to know about the player service.
/// </summary>
/// <param name="Topic">The wire value of the topic (matches the JSON path / DB column).</param>
/// <param name="Enabled">True when the player should currently receive emails for this topic, ignoring locks.</param>
/// <param name="Locked">True when account state forces this topic off (e.g. an undeliverable address). Checkbox renders disabled with an explainer banner.</param>
/// <param name="HasEmails">True when at least one email template exists for this topic in the shared library — used on tab pages to decide whether to draw an "Emails" toggle.</param>
public sealed record EmailTopicState(
    NotificationTopic Topic,
    bool Enabled,
    bool Locked,
    bool HasEmails);

/// <summary>
/// Backing model for the manage-emails page. <see cref="Email"/> is
/// the on-file address (null when the player has none on record),
/// <see cref="EmailVerified"/> drives the "verify your address"
/// banner, and <see cref="LanguageCode"/> picks the active tab.
/// </summary>
public sealed record EmailPreferences(
    string? Email,
    bool EmailVerified,
    string LanguageCode,
    IReadOnlyList<EmailTopicState> Topics);

/// <summary>
/// Outcome of loading the email preferences: the preferences when
/// they could be read, otherwise the error that prevented it.
/// </summary>
public sealed record EmailPreferencesResult(
    EmailPreferences? Preferences,
    EmailPreferencesError? Error);

/// <summary>Stamp at the bottom of every email template, emitted by
/// CommS via the email-event payload. CommS keeps its own per-recipient
/// opt-out list and owns the unsubscribe URL signing + landing page.
/// </summary>
/// <param name="ManageUrl">Player-facing /emails/manage URL.</param>
/// <param name="UnsubscribeUrl">CommS unsubscribe URL (brand-bound, lang-shortened). Target of the visible footer link.</param>
/// <param name="OneClickUrl">CommS one-click URL (POST/DELETE accept) — target of the per-message Gmail/iOS List-Unsubscribe button.</param>
public sealed record EmailFooter(
    string ManageUrl,
    string UnsubscribeUrl,
    string OneClickUrl);
