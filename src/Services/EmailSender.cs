/*
 * Delivers MimeKit messages over SMTP with MailKit, using settings copied from configuration when
 * the object is built. When sending is disabled it only logs the recipients and subject and drops
 * the message.
 */
#region

using Microsoft.Extensions.Logging;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using ALDENO.Configuration;
using ALDENO.Services.Abstractions;

#endregion

namespace ALDENO.Services;

internal class EmailSender : IEmailSender
{
    private readonly ILogger<EmailSender> _logger;
    private readonly string _smtpHost;
    private readonly int _smtpPort;
    private readonly string _smtpUser;
    private readonly string _smtpPassword;
    private readonly MailboxAddress _sender;
    private readonly SecureSocketOptions _secureSocketOptions;
    private readonly bool _disableSending;

    public EmailSender(EmailConfiguration emailConfig, ILogger<EmailSender> _logger)
    {
        this._logger = _logger;
        _smtpHost = emailConfig.SmtpHost;
        _smtpPort = emailConfig.SmtpPort;
        _smtpUser = emailConfig.SmtpUser;
        _smtpPassword = emailConfig.SmtpPassword;
        // The sender is parsed once here, so an invalid sender address fails at construction and
        // not on each send.
        _sender = MailboxAddress.Parse(emailConfig.Sender);
        _secureSocketOptions = emailConfig.SecureSocketOptions;
        _disableSending = emailConfig.DisableSending;
    }

    public async Task SendAsync(MimeMessage message)
    {
        if (_disableSending)
        {
            _logger.LogInformation(
                "Email sending disabled (sandbox): dropped message to {Recipients} \"{Subject}\".",
                string.Join(", ", message.To),
                message.Subject);
            return;
        }

        // This changes the caller's message itself by appending the configured sender to From.
        message.From.Add(_sender);
        // Each message gets a new client that connects, authenticates, sends, then disconnects
        // with QUIT. The client is disposed even if a step throws, and the exception reaches the
        // caller.
        using var smtpClient = new SmtpClient();
        await smtpClient.ConnectAsync(_smtpHost, _smtpPort, _secureSocketOptions);
        await smtpClient.AuthenticateAsync(_smtpUser, _smtpPassword);
        await smtpClient.SendAsync(message);
        await smtpClient.DisconnectAsync(true);
    }
}
