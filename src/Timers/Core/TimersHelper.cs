/*
 * Turns an exception into a critical log entry and an admin message made from its text and the
 * first line of its stack trace.
 */
using Microsoft.Extensions.Logging;
using ALDENO.Services.Abstractions;
using ALDENO.Timers.Abstractions;
using System.Net;
using System.Runtime.CompilerServices;

namespace ALDENO.Timers.Core;

public class TimersHelper : ITimersHelper
{
    private readonly ILogger<TimersHelper> _logger;
    private readonly IErrorReporting _errorReporting;

    public TimersHelper(ILogger<TimersHelper> _logger, IErrorReporting _errorReporting)
    {
        this._logger = _logger;
        this._errorReporting = _errorReporting;
    }

    public async Task ReportErrorToAdminAsync(Exception exception, [CallerMemberName] string callerName = "")
    {
        // Gives null when the exception has no stack trace, and then no location is added to the
        // message.
        var firstLineOfStackTrace = exception.StackTrace?.Split(Environment.NewLine).FirstOrDefault()?.Trim();
        _logger.LogCritical("Unhandled exception in {className}: {error}. \nLocation: {location}", callerName,
            exception.Message, firstLineOfStackTrace);
        // The exception text is HTML-encoded because it is embedded between bold tags in the admin
        // message.
        var message = $"Unhandled exception in {callerName}: <b>{WebUtility.HtmlEncode(exception.Message)}</b>";
        if (firstLineOfStackTrace != null)
        {
            message += $"\n\nLocation: {firstLineOfStackTrace}";
        }

        await _errorReporting.ReportErrorToAdminAsync(message, exception, false);
    }
}
