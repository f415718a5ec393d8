using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

namespace ALDENO.Core
{
    /// <summary>Logs Telegram Bot API throttling (HTTP 429) together with the response body.</summary>
    internal sealed class TelegramRateLimitLogger(ILogger<TelegramRateLimitLogger> _logger)
        : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Every other status passes through untouched; only 429 answers are read and logged.
            if (response.StatusCode != HttpStatusCode.TooManyRequests)
                return response;

            // Telegram's own back-off instruction lives in the answer body (parameters.retry_after). Keep it.
            await response.Content.LoadIntoBufferAsync(cancellationToken);
            // The body is buffered first, so reading it here still leaves it readable for the
            // Telegram client.
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            // Path is ".../bot{token}/{Method}" – the method name only, never the token.
            var method = request.RequestUri?.Segments is { Length: > 0 } segments
                ? segments[^1]
                : "unknown";

            // Logged as a warning and the 429 response is still returned; this handler never
            // retries.
            _logger.LogWarning("Telegram rate-limited '{Method}': {Response}", method, body);
            return response;
        }
    }
}
