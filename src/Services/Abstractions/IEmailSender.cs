/*
 * Declares one asynchronous operation that sends a prepared MimeKit message.
 */
#region

using MimeKit;

#endregion

namespace ALDENO.Services.Abstractions;

public interface IEmailSender
{
    Task SendAsync(MimeMessage message);
}
