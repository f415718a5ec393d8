using Microsoft.Extensions.Logging;
using Telegram.Bot;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.Actions;

/// <summary>
/// Takes a moderator's decision from a button under a report alert in Telegram. The button data is
/// "ModerationDecision_{targetPlayerId}_{action}"; the decision goes through the moderation service like
/// every other moderation call.
/// </summary>
public class ModerationDecisionAction(
    ILogger<ModerationDecisionAction> _logger,
    IDbService database,
    BotSettings botSettings,
    ITelegramBotClient _botClient,
    IModerationService _moderationService) : ActionsBase(_logger, database, botSettings)
{
    public const string MODERATION_DECISION = "ModerationDecision";

    public async Task DecideAsync(CallbackQuery callbackQuery, PlayerModel player, CancellationToken cancellationToken)
    {
        if (!callbackQuery.Data!.TryParseCallbackLink(MODERATION_DECISION, out int targetPlayerId, out ModerationAction action))
        {
            throw new ArgumentException($"Unable to parse callback data: {callbackQuery.Data}", nameof(callbackQuery));
        }

        var draft = new DecisionDraft(targetPlayerId, action, null, null, null, ModerationPurge.None, null, DecisionSource.Telegram);
        var outcome = await _moderationService.DecideAsync(player.Id, draft, cancellationToken);

        // Once the report is decided, by this press or another moderator's, the buttons are taken
        // off so it is not decided again.
        if (outcome.Error is ModerationError.None or ModerationError.AlreadyDecided && callbackQuery.Message is { } message)
        {
            AddDeferred(_botClient.SafeEditMessageText(_logger, message.Chat.Id, message.Id, message.Text ?? string.Empty,
                entities: message.Entities, cancellationToken: cancellationToken));
        }

        await _botClient.SafeAnswerCallbackQuery(_logger, callbackQuery.Id,
            outcome.Error == ModerationError.None ? Translation().Confirmation_accepted : outcome.Error.ToString(),
            cancellationToken: cancellationToken);
    }
}
