using System.Net.Sockets;

namespace ALDENO.Core;

/// <summary>
/// Determines whether an exception is a critical (infrastructure) error
/// that should trigger a full bot reconnection, vs. a non-critical error
/// that should be handled locally.
/// </summary>
public static class CriticalErrorDetector
{
    /// <summary>
    /// Cooldown duration after a critical error before restarting the polling loop.
    /// </summary>
    public static readonly TimeSpan ErrorCooldown = TimeSpan.FromSeconds(5);
    
    /// <summary>
    /// Checks if the exception represents a critical infrastructure error
    /// (DB, network, Telegram API) that requires full reconnect.
    /// </summary>
    /// <param name="exception">The exception to check.</param>
    /// <param name="treatSocketErrorsAsCritical">
    /// Whether to treat <see cref="SocketException"/> and <see cref="IOException"/> as critical.
    /// Set to <c>false</c> for update handler errors which are often user-specific.
    /// </param>
    /// <returns><c>true</c> if critical; <c>false</c> otherwise.</returns>
    public static bool IsCriticalError(Exception exception, bool treatSocketErrorsAsCritical = true)
    {
        // Timeout and cancellation are always critical
        if (exception is TimeoutException or OperationCanceledException)
            return true;

        // Socket/IO errors are critical only for infrastructure failures (polling path)
        if (treatSocketErrorsAsCritical && exception is SocketException or IOException)
            return true;

        // Database context errors (provider-agnostic - type name contains "Sql" or "Database")
        if (exception.GetType().Name.Contains("Sql") || 
            exception.GetType().Name.Contains("Database") || 
            exception.GetType().Namespace?.Contains("EntityFramework") == true ||
            exception.GetType().Namespace?.Contains("Npgsql") == true)
        {
            // Matching by type name and namespace avoids a provider reference. Any EF Core
            // exception matches through the "EntityFramework" namespace check.
            return true;
        }

        // Pattern matching on exception message for connection issues
        var exceptionString = exception.ToString().ToLowerInvariant();
        // These are matched against the lowercased ToString(), which includes the stack trace and
        // inner exceptions. So "timeout" anywhere in that text marks the error critical.
        var criticalPatterns = new[]
        {
            "deadlock",
            "connection pool",
            "timeout",
            "cannot access a disposed object",
            "the connection is broken",
            "connection refused",
            "no connection could be made"
        };

        // Inner exceptions are still walked so the type and name checks apply to wrapped
        // exceptions.
        if (criticalPatterns.Any(pattern => exceptionString.Contains(pattern)))
            return true;

        // Check inner exception recursively
        return exception.InnerException != null && IsCriticalError(exception.InnerException, treatSocketErrorsAsCritical);
    }
}
