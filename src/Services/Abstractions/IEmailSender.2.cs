namespace ALDENO.Services.Abstractions;

using System.Threading.Tasks;
using MimeKit;

/// <summary>
/// Sends one MimeKit MimeMessage asynchronously, with no cancellation token.
/// </summary>
public interface IEmailSender
{
	Task SendAsync(MimeMessage message);
}
