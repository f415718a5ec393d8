/*
 * Serves a system status snapshot and records exceptions reported by clients. The status path
 * reads the assembly version and probes the database with a single read. The logging path runs in
 * the background: it looks up the player, saves the log to the database, then reports to the super
 * admin over Telegram. Identical errors that repeat are grouped into batched notices using static
 * fields, so that state is shared by every instance and every background task.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;
using ALDENO.Types.ApiResponses;

namespace ALDENO.Services;

public class SystemService : ISystemService
{
    private readonly IDbService _database;
    private readonly IPlayerService _playerService;
    private readonly ITelegramBotClient _botClient;
    private readonly AldenoConfiguration _configuration;
    private readonly IHostEnvironment _env;

    public SystemService(
        IDbService _database,
        IPlayerService _playerService,
        ITelegramBotClient _botClient,
        AldenoConfiguration _configuration,
        IHostEnvironment _env)
    {
        this._database = _database;
        this._playerService = _playerService;
        this._botClient = _botClient;
        this._configuration = _configuration;
        this._env = _env;
    }

    /// <summary>
    /// The version falls back to "unknown" when the assembly has none, and the timestamp is always
    /// UTC.
    /// </summary>
    public async Task<SystemStatusResponse> GetSystemStatusAsync()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";

        // Check DB availability
        var dbStatus = await CheckDatabaseAvailabilityAsync();

        return new SystemStatusResponse
        {
            EnvironmentName = _env.EnvironmentName,
            Version = version,
            DatabaseStatus = dbStatus,
            UseRttfProxy = RttfConfiguration.UseProxy,
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Availability is probed by reading the hand with id 1. Any exception is turned into a
    /// "Failed: " string, so a database outage shows up in the status response instead of failing
    /// the call.
    /// </summary>
    private async Task<string> CheckDatabaseAvailabilityAsync()
    {
        try
        {
            await _database.GetHandAsync(1, false);
            return "Ok";
        }
        catch (Exception ex)
        {
            return "Failed: " + ex.Message;
        }
    }

    /// <summary>Debounce counter for repeated error reporting.</summary>
    private static int _repeatCount = 0;

    /// <summary>Timestamp of the first repeat occurrence.</summary>
    private static DateTime _firstRepeatTime = DateTime.MinValue;

    /// <summary>Window size for grouping repeated errors.</summary>
    private static readonly TimeSpan _repeatWindow = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Returns at once and discards the task, so the caller never sees a failure from the lookup,
    /// the save or the Telegram send. A userId of 0 (the default) is stored with a null player id.
    /// </summary>
    public void LogException(int userId, string message, string stackTrace, string deviceInfo, Version appVersion, Dictionary<string, object>? additionalInfo)
    {
        // Fire-and-forget: offload exception logging to background task
        _ = Task.Run(async () =>
        {
            var (playerName, playerLink) = await GetPlayerNameAndLinkAsync(userId);
            var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";

            var exceptionLog = new ExceptionLogModel
            {
                PlayerId = userId == default ? null : userId,
                Message = message,
                StackTrace = stackTrace,
                DeviceInfo = deviceInfo,
                AppVersion = appVersion.ToString(),
                Version = version,
                AdditionalInfo = additionalInfo
            };
            await _database.SaveExceptionLogAsync(exceptionLog);

            await ReportToTelegramAdminAsync(playerName, playerLink, message, stackTrace, deviceInfo, appVersion, additionalInfo);
        });
    }

    /// <summary>
    /// Both values stay "N/A" for userId 0 or an unknown player. For a player who is not a Telegram
    /// user, the link is just the plain name.
    /// </summary>
    private async Task<(string PlayerName, string PlayerLink)> GetPlayerNameAndLinkAsync(int userId)
    {
        string playerName = "N/A";
        string playerLink = "N/A";
        if (userId != default)
        {
            var player = await _playerService.GetPlayerAsync(userId);
            playerName = player?.GetDisplayName() ?? "N/A";
            playerLink = player != null && player.IsTelegramUser() == true
                ? Helper.CreateUserLink(player.TelegramUserId!.Value, playerName)
                : playerName;
        }
        return (playerName, playerLink);
    }

    private async Task ReportToTelegramAdminAsync(string playerName, string playerLink, string message, string stackTrace, string deviceInfo, Version appVersion, Dictionary<string, object>? additionalInfo)
    {
        // The key joins message and stack trace, so the same message with a different stack counts
        // as a different error.
        var errorKey = message + "|" + stackTrace;
        var now = DateTime.UtcNow;

        var translation = Helper.GetTranslation(CultureInfoHelper.GetCultureInfo(_configuration.SuperAdminLanguageCode));

        // Example: the first repeat at 10:00:00 sets count 1 and starts the window. Repeats before
        // 10:01:00 only increase the count. A repeat at 10:03:10 sends the batch and moves the
        // window start to 10:01:00, then 10:02:00, then 10:03:00. The count is not reset here, so
        // a later batch reports the running total.
        if (errorKey == _lastErrorKey)
        {
            _repeatCount++;

            // First repeat occurrence: start the debounce window
            if (_repeatCount == 1)
            {
                _firstRepeatTime = now;
            }

            // Send a batched notification when the window expires
            if (now - _firstRepeatTime >= _repeatWindow)
            {
                var batchText = string.Format(
                    translation.Exception_repeatable_log,
                    _repeatCount,
                    WebUtility.HtmlEncode(message));

                await _botClient.SendMessage(_configuration.SuperAdmin, batchText, parseMode: ParseMode.Html);

                // Advance the window so leftover errors are not lost
                _firstRepeatTime = _firstRepeatTime.Add(_repeatWindow);

                // If more of the fixed window has passed, keep advancing
                while (now - _firstRepeatTime >= _repeatWindow)
                {
                    _firstRepeatTime = _firstRepeatTime.Add(_repeatWindow);
                }
            }

            // Within the same window as the first repeat — skip sending
            return;
        }

        // Different error — flush any pending repeats first
        if (_repeatCount > 1 && now - _firstRepeatTime <= _repeatWindow)
        {
            var batchText = string.Format(
                translation.Exception_repeatable_log,
                _repeatCount,
                WebUtility.HtmlEncode(_lastErrorMessage));

            await _botClient.SendMessage(_configuration.SuperAdmin, batchText, parseMode: ParseMode.Html);
        }

        // The new error becomes the one that later repeats are compared against, and the repeat
        // tracking starts over.
        _lastErrorKey = errorKey;
        _lastErrorMessage = message;
        _repeatCount = 0;
        _firstRepeatTime = DateTime.MinValue;

        // Each entry is added as a "key: value" line with a leading newline; the whole block is
        // HTML-encoded below.
        string? additionalInfoText = "";
        if (additionalInfo != null)
        {
            foreach (var item in additionalInfo!)
            {
                additionalInfoText += $"\n{item.Key}: {item.Value}";
            }
        }

        // playerLink is passed unencoded, while every other text value is HTML-encoded, because
        // the message is sent in HTML parse mode.
        var text = string.Format(translation.Exception_log,
            playerLink,
            WebUtility.HtmlEncode(playerName),
            WebUtility.HtmlEncode(deviceInfo),
            appVersion,
            WebUtility.HtmlEncode(message),
            WebUtility.HtmlEncode(stackTrace),
            WebUtility.HtmlEncode(additionalInfoText));
        await _botClient.SendMessage(_configuration.SuperAdmin, text, parseMode: ParseMode.Html);
    }

    /// <summary>
    /// Starts as null, so the first error reported always takes the new-error path.
    /// </summary>
    private static string? _lastErrorKey;

    private static string? _lastErrorMessage;
}
