/*
 * Builds the application's outgoing emails and hands each one to IEmailSender. Every method
 * follows the same steps: one recipient, a translation picked from a language code, a localized
 * subject, and an HTML body made by inserting arguments into a localized template. The
 * account-removal notice goes to a fixed admin mailbox in the super admin's language. The other
 * emails go to the given address in the requested language.
 */
#region

using System.Net;
using ALDENO.Configuration;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;

#endregion

namespace ALDENO.Services;

internal class EmailService : IEmailService
{
    private readonly IEmailSender _emailSender;
    private readonly AldenoConfiguration _configuration;
    /// <summary>
    /// Parsed once at construction; every account-removal notice is sent to this mailbox.
    /// </summary>
    private readonly MimeKit.MailboxAddress _adminAddress;

    public EmailService(IEmailSender _emailSender, AldenoConfiguration _configuration)
    {
        this._emailSender = _emailSender;
        this._configuration = _configuration;
        _adminAddress = MimeKit.MailboxAddress.Parse("admin@ratingbot.example");
    }

    public async Task InformAccountRemovalRequestAsync(
        string email,
        string reason)
    {
        var message = new MimeKit.MimeMessage();
        message.To.Add(_adminAddress);

        // Uses the configured super admin language, not the requester's.
        var culture = CultureInfoHelper.GetCultureInfo(_configuration.SuperAdminLanguageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_AccountRemoval_ToAdmin_Subject;

        // Both values are HTML-encoded because the body is HTML, and a null reason becomes "N/A";
        // slot {0} is the email, {1} the reason.
        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_AccountRemoval_ToAdmin_Body, WebUtility.HtmlEncode(email), WebUtility.HtmlEncode(reason ?? "N/A"))
        };

        await _emailSender.SendAsync(message);
    }

    public async Task SendPasswordResetAsync(
        string email,
        string resetLink,
        string languageCode,
        CancellationToken cancellationToken = default)
    {
        var message = new MimeKit.MimeMessage();
        // MailboxAddress.Parse throws on an address it cannot parse, before any translation lookup
        // or sending.
        message.To.Add(MimeKit.MailboxAddress.Parse(email));

        var culture = CultureInfoHelper.GetCultureInfo(languageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_PasswordReset_Subject;

        // {0} is the reset link, inserted as given.
        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_PasswordReset_Body, resetLink)
        };

        await _emailSender.SendAsync(message);
    }
    public async Task SendEmailConfirmationAsync(
        string email,
        string confirmLink,
        string languageCode,
        CancellationToken cancellationToken = default)
    {
        var message = new MimeKit.MimeMessage();
        message.To.Add(MimeKit.MailboxAddress.Parse(email));

        var culture = CultureInfoHelper.GetCultureInfo(languageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_EmailConfirmation_Subject;

        // {0} is the confirmation link, inserted as given.
        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_EmailConfirmation_Body, confirmLink)
        };

        await _emailSender.SendAsync(message);
    }

    public async Task SendEmailChangeConfirmationAsync(
        string newEmail,
        string confirmLink,
        string languageCode,
        CancellationToken cancellationToken = default)
    {
        var message = new MimeKit.MimeMessage();
        // The recipient is the new address, the one the link confirms.
        message.To.Add(MimeKit.MailboxAddress.Parse(newEmail));

        var culture = CultureInfoHelper.GetCultureInfo(languageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_EmailChange_Subject;

        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_EmailChange_Body, confirmLink)
        };

        await _emailSender.SendAsync(message);
    }

    public async Task SendTournamentInvitedAsync(
        string email,
        string confirmLink,
        string tournamentName,
        string languageCode,
        CancellationToken cancellationToken = default)
    {
        var message = new MimeKit.MimeMessage();
        message.To.Add(MimeKit.MailboxAddress.Parse(email));

        var culture = CultureInfoHelper.GetCultureInfo(languageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_TournamentInvited_Subject;

        // {0} is the confirm link, {1} the HTML-encoded tournament name.
        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_TournamentInvited_Body, confirmLink, WebUtility.HtmlEncode(tournamentName))
        };

        await _emailSender.SendAsync(message);
    }

    public async Task SendTournamentRegisteredAsync(
        string email,
        string tournamentPageUrl,
        string tournamentName,
        string languageCode,
        CancellationToken cancellationToken = default)
    {
        var message = new MimeKit.MimeMessage();
        message.To.Add(MimeKit.MailboxAddress.Parse(email));

        var culture = CultureInfoHelper.GetCultureInfo(languageCode);
        var translation = Helper.GetTranslation(culture);
        message.Subject = translation.Email_TournamentRegistered_Subject;

        // {0} is the tournament page URL and {1} the HTML-encoded name, in the same slot order as
        // the invitation.
        message.Body = new MimeKit.TextPart("html")
        {
            Text = string.Format(translation.Email_TournamentRegistered_Body, tournamentPageUrl, WebUtility.HtmlEncode(tournamentName))
        };

        await _emailSender.SendAsync(message);
    }
}
