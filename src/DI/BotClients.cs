/*
 * Builds the Telegram side of the bot: settings bound from configuration, a bot type chosen from
 * the hosting environment, and a named HttpClient behind ITelegramBotClient with pooled sockets, a
 * 429 logger and a Polly retry-plus-timeout pipeline. SetupBotSettings must be registered before
 * the client is resolved, because the typed-client factory pulls BotSettings from the container.
 * Both the retry rule and the timeout key off the Bot API method name, which GetTelegramMethod
 * takes from the request path, so getUpdates long-polling gets a longer timeout and no retries.
 */
namespace ALDENO.DI;

using Configuration;
using Cache;
using Core;
using PushNotifications;
using RatingSystems;
using Services;
using Services.Abstractions;
using GeocodeSharp.Google;
using Microsoft.Extensions.Http.Resilience;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using Telegram.Bot;
using Types;

public static class BotClients
{
    // Per-attempt timeout for getUpdates long-polling.
    private static readonly TimeSpan GetUpdatesCeiling = TimeSpan.FromSeconds(75);

    /// <summary>
    /// Fails at startup if "AldenoConfiguration" is missing. It registers both IOptions and a plain
    /// singleton copy of the same section.
    /// </summary>
    public static IServiceCollection SetupBotSettings(this IServiceCollection services, IConfiguration configuration)
    {
        var telegramBotConfiguration = configuration.GetSection("AldenoConfiguration");
        services.Configure<Configuration.AldenoConfiguration>(telegramBotConfiguration);
        // Get returns null when the section is absent, so the failure happens during registration
        // rather than on first use.
        var telegramSettings = telegramBotConfiguration.Get<Configuration.AldenoConfiguration>()
                               ?? throw new InvalidOperationException("Configuration section 'AldenoConfiguration' is missing or invalid.");
        services.AddSingleton(telegramSettings);

        services.AddSingleton(sp =>
        {
            // This is an exact, case-sensitive match: any other value, or an unset variable,
            // selects the dev bot.
            if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == "Production")
            {
                return ActivatorUtilities.CreateInstance<BotSettings>(sp, BotType.tt_rating_bot);
            }
            else
            {
                return ActivatorUtilities.CreateInstance<BotSettings>(sp, BotType.tt_rating_dev_bot);
            }
        });

        return services;
    }

    public static IServiceCollection AddTelegramBotEngine(this IServiceCollection services,
        IConfiguration configuration)
    {
        // Did we already register this client to avoid duplicies?
        var containsBot =
            services.Any(d => d.ServiceType == typeof(ReceiverService));

        // ReceiverService is registered near the end of this method, so its presence means an
        // earlier call already did all of the work below.
        if (containsBot)
            // If so, no need to configure
            return services;

        services.AddTransient<TelegramRateLimitLogger>();
        services.AddHttpClient("telegram_bot_client")
            .RemoveAllLoggers()
            // 'Non-logging handler' forces Http client to not log anything. This handler should be at the end.
            .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(2),
                PooledConnectionIdleTimeout = TimeSpan.FromSeconds(90),
                KeepAlivePingDelay = TimeSpan.FromSeconds(30),
                KeepAlivePingTimeout = TimeSpan.FromSeconds(15),
            })
            // No httpClient timeout so resilience applies per attempt; getUpdates gets a longer per-attempt budget below.
            .ConfigureHttpClient(client => client.Timeout = Timeout.InfiniteTimeSpan)
            // Outside the resilience handler, so a 429 is logged once per call.
            .AddHttpMessageHandler<TelegramRateLimitLogger>()
            .AddTypedClient<ITelegramBotClient>((httpClient, sp) =>
            {
                // "TelegramBotApiUrl" points the client at another Bot API server; empty means
                // Telegram's own.
                var baseUrl = configuration.GetValue<string>("TelegramBotApiUrl");
                // A missing "TokenTT" throws when the client is first created, not at startup.
                // RetryThreshold and RetryCount are the Telegram library's own settings; the Polly
                // pipeline below does not retry a 429.
                TelegramBotClientOptions options = new(
                    configuration.GetValue<string>("TokenTT") ?? throw new InvalidOperationException("Configuration section 'AldenoConfiguration' is missing."),
                    string.IsNullOrEmpty(baseUrl) ? null : baseUrl)
                {
                    RetryThreshold = 60,
                    RetryCount = 5,
                };
                var botSettings = sp.GetRequiredService<BotSettings>();
                // Both known bot types build the same client, and any other type throws when the
                // client is resolved.
                return botSettings.Type switch
                {
                    BotType.tt_rating_bot => ActivatorUtilities.CreateInstance<TelegramBotClient>(sp, options, httpClient),
                    BotType.tt_rating_dev_bot => ActivatorUtilities.CreateInstance<TelegramBotClient>(sp, options, httpClient),
                    _ => throw new NotImplementedException()
                };
            })
            // Configure retry + timeout.
            .AddResilienceHandler("telegram-retry", (ResiliencePipelineBuilder<HttpResponseMessage> builder, ResilienceHandlerContext context) =>
            {
                var logger = context.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("TelegramRetry");

                // The retry is added before the timeout, so it is the outer strategy and each
                // attempt gets its own timeout. Up to 3 retries make 4 attempts, and with a 1s
                // exponential base the waits are about 1s, 2s and 4s plus jitter. A call that
                // keeps returning 503 can therefore run about 4 × 30s + 7s ≈ 127s before failing.
                builder.AddRetry(new HttpRetryStrategyOptions
                {
                    MaxRetryAttempts = 3,
                    BackoffType = DelayBackoffType.Exponential,
                    Delay = TimeSpan.FromSeconds(1),
                    UseJitter = true,
                    ShouldHandle = args =>
                    {
                        // Never auto-retry getUpdates: Telegram long-polling is single-slot and a
                        // replayed request yields 409 Conflict. Let the receiver loop recover.
                        if (string.Equals(GetTelegramMethod(args.Context), "getUpdates", StringComparison.OrdinalIgnoreCase))
                            return ValueTask.FromResult(false);

                        // The inner timeout strategy raises this when one attempt runs out of
                        // time, so the call gets another try, while a caller cancellation below
                        // does not.
                        if (args.Outcome.Exception is TimeoutRejectedException)
                            return ValueTask.FromResult(true);

                        if (args.Outcome.Exception is TaskCanceledException or OperationCanceledException)
                            return ValueTask.FromResult(false);

                        // Network failures and 502/503/504 are retried, and any other status,
                        // including 429 and 500, goes back to the caller as is.
                        var shouldRetry = args.Outcome.Exception is HttpRequestException or TimeoutException ||
                                          args.Outcome.Result?.StatusCode is
                                              System.Net.HttpStatusCode.BadGateway or
                                              System.Net.HttpStatusCode.ServiceUnavailable or
                                              System.Net.HttpStatusCode.GatewayTimeout;

                        return ValueTask.FromResult(shouldRetry);
                    },
                    OnRetry = args =>
                    {
                        // AttemptNumber is zero-based, so the first retry is logged as attempt 1.
                        logger.LogWarning(
                            "Retrying Telegram API call '{Method}' (attempt {Attempt}) after {Reason}",
                            GetTelegramMethod(args.Context),
                            args.AttemptNumber + 1,
                            args.Outcome.Exception?.Message ?? args.Outcome.Result?.StatusCode.ToString());
                        return ValueTask.CompletedTask;
                    }
                });

                // Every method other than getUpdates gets 30 seconds per attempt, and the waits
                // between retries are not counted against it.
                builder.AddTimeout(new HttpTimeoutStrategyOptions
                {
                    // Give getUpdates a 75s per-attempt budget before retries.
                    TimeoutGenerator = args => new ValueTask<TimeSpan>(
                        string.Equals(GetTelegramMethod(args.Context), "getUpdates", StringComparison.OrdinalIgnoreCase)
                            ? GetUpdatesCeiling
                            : TimeSpan.FromSeconds(30)),
                    OnTimeout = args =>
                    {
                        logger.LogWarning(
                            "Telegram API call '{Method}' timed out after {Timeout}",
                            GetTelegramMethod(args.Context),
                            args.Timeout);
                        return ValueTask.CompletedTask;
                    }
                });
            });

        services.AddScoped<UpdateHandler>();
        services.AddScoped<ReceiverService>();

        services.AddDatabase(configuration);

        services.AddCommands(configuration);

        return services;
    }

    private static string GetTelegramMethod(Polly.ResilienceContext context)
    {
        // Takes the last URI segment, so a path ending in /sendMessage gives "sendMessage". With
        // no request message or URI it returns "unknown", which matches no method and so gets the
        // default timeout and the normal retry rules.
        var segments = context.GetRequestMessage()?.RequestUri?.Segments;
        return segments is { Length: > 0 } ? segments[^1] : "unknown";
    }
}
