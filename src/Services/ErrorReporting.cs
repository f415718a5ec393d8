/*
 * Reports failures to the configured super admin over Telegram and also logs them. Register hooks
 * process-wide unhandled and unobserved-task exceptions. HandleHttpExceptionAsync reads the error
 * from ASP.NET Core's exception-handler feature, reports it, and writes a JSON 500 response. Every
 * route goes through ReportErrorToAdminAsync, which HTML-encodes the text, wraps the exception in
 * <pre> when it fits in one message, and otherwise sends a divided plain version. A failure to
 * report is logged and never rethrown.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Configuration;
using ALDENO.Extensions;
using ALDENO.Services.Abstractions;
using ALDENO.Types.ApiResponses;
using System.Web;

namespace ALDENO.Services;

/// <summary>
/// Telegram-нотификация ошибок.
/// </summary>
public class ErrorReporting : IErrorReporting
{
    private readonly ILogger<ErrorReporting> _logger;
    private readonly AldenoConfiguration _configuration;
    private readonly ITelegramBotClient _botClient;

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorReporting"/> class.
    /// </summary>
    public ErrorReporting(
        ILogger<ErrorReporting> _logger,
        AldenoConfiguration _configuration,
        ITelegramBotClient _botClient)
    {
        this._logger = _logger;
        this._configuration = _configuration;
        this._botClient = _botClient;
    }

    /// <inheritdoc />
    public void Register()
    {
        // The lambda is async void, so the raising code does not wait for the Telegram send. The
        // try/catch keeps a failed report from raising a new unhandled exception.
        AppDomain.CurrentDomain.UnhandledException += async (sender, eventArgs) =>
        {
            _logger.LogCritical(eventArgs.ExceptionObject as Exception, "Unhandled exception occurred.");

            try
            {
                var exception = eventArgs.ExceptionObject as Exception;
                var message = exception?.Message ?? "Unknown unhandled exception";
                await ReportErrorToAdminAsync(message, exception);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to report unhandled exception to admin.");
            }
        };

        TaskScheduler.UnobservedTaskException += async (sender, eventArgs) =>
        {
            _logger.LogCritical(eventArgs.Exception, "Unobserved task exception occurred.");

            try
            {
                var message = eventArgs.Exception.Message ?? "Unknown unobserved task exception";
                await ReportErrorToAdminAsync(message, eventArgs.Exception);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to report unobserved task exception to admin.");
            }

            // Marks the task exception observed once the report attempt has finished or failed.
            eventArgs.SetObserved();
        };
    }

    /// <inheritdoc />
    public async Task HandleHttpExceptionAsync(HttpContext context)
    {
        // The feature is populated by the exception-handler middleware; if it is absent, the
        // exception is null and a generic message is reported.
        var exceptionFeature = context.Features.Get<IExceptionHandlerPathFeature>();
        var exception = exceptionFeature?.Error;
        _logger.LogCritical(exception, "Unhandled exception in HTTP pipeline.");
        try
        {
            var message = exception?.Message ?? "Unknown unhandled exception";
            await ReportErrorToAdminAsync(message, exception);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to report unhandled exception to admin.");
        }

        // The client receives only fixed text, so exception details go to the admin and the log
        // but not into the HTTP response.
        await WriteErrorResponse(context,
            ErrorCode.Exception,
            "Internal Server Error", 
            "An unexpected error occurred.",
            StatusCodes.Status500InternalServerError);
    }
        
    private static async Task WriteErrorResponse(
        HttpContext context,
        ErrorCode code,
        string title,
        string detail,
        int status)
    {
        // Content type and status are set before the body is written, since headers cannot change
        // once the response has started.
        context.Response.ContentType = "application/json";
        context.Response.StatusCode = status;

        var convertedJson = JsonSerializer.Serialize(new ErrorResponse
        {
            ErrorCode = code,
            Title = title,
            Detail = detail,
            Status = status
        });
        await context.Response.WriteAsync(convertedJson);
    }

    /// <summary>
    /// Sends an error report to the admin via Telegram bot.
    /// </summary>
    /// <param name="errorMessage">The error message to send.</param>
    /// <param name="exception">The exception, if any.</param>
    /// <param name="encodeMessage">Indicates whether to HTML-encode the error message.</param>
    public async Task ReportErrorToAdminAsync(string errorMessage, Exception exception, bool encodeMessage = true)
    {
        // Encode the text if needed before composing the content
        var encodedError = encodeMessage ? HttpUtility.HtmlEncode(errorMessage) : errorMessage;
        // HtmlEncode on an object encodes its string form, which for an exception includes the
        // type, message and stack trace.
        var encodedException = exception != null ? HttpUtility.HtmlEncode(exception) : null;

        // Initial content: send as <pre> (legacy behavior)
        var content = exception == null
            ? encodedError
            : encodedError + $"\n\n<pre>{encodedException}</pre>";

        // If too long → drop the <pre> wrapper so the text can be split into several messages
        // (already encoded above; no second encoding)
        if (content.Length > AldenoConfiguration.MaxMessageLength && exception != null)
        {
            // The version without <pre> may still be over the limit, in which case the divided
            // send below handles it.
            content = encodedError + "\n\n" + encodedException; // single HTML encode applied above
        }

        try
        {
            if (content.Length > AldenoConfiguration.MaxMessageLength)
            {
                await _botClient.SendTextMessageDivided(_configuration.SuperAdmin, content, parseMode: ParseMode.Html, linkPreviewOptions: LinkPreviewOptions.Disabled);
                return;
            }

            // No cancellation token is passed, so the report is not cut short by request
            // cancellation.
            await _botClient.SendMessage(_configuration.SuperAdmin, content, ParseMode.Html,
                linkPreviewOptions: LinkPreviewOptions.Disabled);
        }
        catch (Exception e)
        {
            // Only the delivery failure's message is logged here; the original error was already
            // logged by each caller.
            _logger.LogCritical("Unable to report error: {ErrorMessage}", e.Message);
        }
    }
}
