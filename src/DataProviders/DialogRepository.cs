/*
 * Stores and retrieves per-chat command dialogs through short-lived database contexts from
 * GetContext(), with each public method opening and disposing its own. UpdateDialogAsync creates
 * or updates a dialog row and CompleteDialogAsync closes one. LoadDialogAsync,
 * GetExpiredDialogsAsync and FindLatestActiveDialogAsync read rows untracked and judge freshness
 * by UpdateDate against a cutoff of DialogTimeout minutes before _now().
 */
using ALDENO.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telegram.Bot.Types;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Types;

namespace ALDENO.DataProviders;

internal class DialogRepository : SqlServicesBase, IDialogRepository
{
    private AldenoConfiguration _configuration;

  public DialogRepository(ILoggerFactory loggerFactory, string connectionString, AldenoConfiguration _aldenoConfiguration, TimeProvider timeProvider) : base(loggerFactory, connectionString, timeProvider)
    {
        _configuration = _aldenoConfiguration;
    }

  /// <summary>
  /// Upserts the dialog found for confirmationIds; when one exists, its chat, topic, player,
  /// receiver and ephemeral ids are kept and only the message id, command data, completion flag and
  /// UpdateDate are overwritten.
  /// </summary>
  public async Task UpdateDialogAsync(TelegramIds confirmationIds, int? newMessageId, string? commandType, string? commandObject, int playerId, bool completeDialog = false)
    {
        // exactly one of the two message ids must be given
        if (newMessageId.HasValue == confirmationIds.EphemeralMessageId.HasValue)
        {
            throw new ArgumentException($"A dialog must have exactly one of an ordinary message id or an ephemeral id set (messageId={newMessageId}, ephemeralId={confirmationIds.EphemeralMessageId}).", nameof(newMessageId));
        }

        using var context = GetContext();
        var dialog = await context.Dialogs.FirstOrDefaultAsync(confirmationIds);

        if (dialog == null)
        {
            dialog = new DialogModel
            {
            TelegramChatId = confirmationIds.ChatId,
            TelegramTopicId = confirmationIds.TopicId,
            PlayerId = playerId,
            ReceiverUserId = confirmationIds.ReceiverUserId,
            EphemeralMessageId = confirmationIds.EphemeralMessageId
            };

            // The new entity is tracked, so the property assignments below reach it and a single
            // SaveChangesAsync inserts it.
            await context.Dialogs.AddAsync(dialog);
        }

        dialog.TelegramMessageId = newMessageId;
        dialog.ICommandClass = commandObject;
        dialog.IsCompleted = completeDialog;
        dialog.CommandType = commandType;
        dialog.UpdateDate = _now();

        await context.SaveChangesAsync();
    }

  /// <summary>
  /// Does nothing when no dialog matches; otherwise marks it completed and replaces its PlayerId,
  /// which may be set to null.
  /// </summary>
  public async Task CompleteDialogAsync(TelegramIds confirmationIds, int? playerId)
    {
        using var context = GetContext();
        var dialog = await context.Dialogs.FirstOrDefaultAsync(confirmationIds);

        if (dialog != null)
        {
            dialog.IsCompleted = true;
            dialog.PlayerId = playerId;
            dialog.UpdateDate = _now();

            await context.SaveChangesAsync();
        }
    }

  /// <summary>
  /// Returns only the command data and message id of the first available dialog, or null when none
  /// is open and recent enough.
  /// </summary>
  public async Task<LoadDialogData?> LoadDialogAsync(TelegramIds confirmationIds, int playerId)
    {
        using var context = GetContext();
        var dialog = await QueryAvailableDialogs(context, confirmationIds, playerId)
            .AsNoTracking()
            .FirstOrDefaultAsync();

        return dialog == null ? null : new LoadDialogData(dialog.ICommandClass, dialog.CommandType, dialog.TelegramMessageId);
    }

  /// <summary>
  /// Both branches require the same chat, topic and player, an open dialog, and an UpdateDate after
  /// the cutoff; with a timeout of 10 and _now() at 12:30, a dialog updated at 12:20 is excluded.
  /// </summary>
  private IOrderedQueryable<DialogModel> QueryAvailableDialogs(TTRatingDB context, TelegramIds confirmationIds, int playerId)
    {
        var fromDate = _now() - TimeSpan.FromMinutes(_configuration.DialogTimeout);

        // Ephemeral dialogs must match the receiver and ephemeral id exactly, and the most
        // recently updated one comes first.
        if (confirmationIds.IsEphemeral)
        {
            return context.Dialogs
                .Where(d => d.TelegramChatId == confirmationIds.ChatId &&
                            d.TelegramTopicId == confirmationIds.TopicId &&
                            d.PlayerId == playerId &&
                            d.ReceiverUserId == confirmationIds.ReceiverUserId &&
                            d.EphemeralMessageId == confirmationIds.EphemeralMessageId &&
                            d.UpdateDate > fromDate &&
                            d.IsCompleted == false)
                .OrderByDescending(d => d.UpdateDate);
        }

        // Ordinary dialogs take the highest message id not above the incoming one; with dialogs at
        // messages 10 and 14 and an incoming message 12, the dialog at 10 is returned.
        return context.Dialogs
            .Where(d => d.TelegramChatId == confirmationIds.ChatId &&
                        d.TelegramTopicId == confirmationIds.TopicId &&
                        d.PlayerId == playerId &&
                        d.EphemeralMessageId == null &&
                        d.TelegramMessageId <= confirmationIds.MessageId &&
                        d.UpdateDate > fromDate &&
                        d.IsCompleted == false)
            .OrderByDescending(d => d.TelegramMessageId);
    }

  /// <summary>
  /// Selects every open dialog last updated before the cutoff, across all chats and players.
  /// </summary>
  public async Task<List<DialogModel>> GetExpiredDialogsAsync()
    {
        using var context = GetContext();
        var fromDate = _now() - TimeSpan.FromMinutes(_configuration.DialogTimeout);

        return await context.Dialogs
            .AsNoTracking()
            .Where(d => d.UpdateDate < fromDate && !d.IsCompleted)
            .ToListAsync();
    }

  /// <summary>
  /// Ignores message and ephemeral ids, so ordinary and ephemeral dialogs compete, and the most
  /// recently updated one wins.
  /// </summary>
  public async Task<DialogModel?> FindLatestActiveDialogAsync(long chatId, int? topicId, int playerId)
    {
        using var context = GetContext();
        var fromDate = _now() - TimeSpan.FromMinutes(_configuration.DialogTimeout);

        return await context.Dialogs
            .AsNoTracking()
            .Where(d => d.TelegramChatId == chatId &&
                        d.TelegramTopicId == topicId &&
                        d.PlayerId == playerId &&
                        d.UpdateDate > fromDate &&
                        d.IsCompleted == false)
            .OrderByDescending(d => d.UpdateDate)
            .FirstOrDefaultAsync();
    }
}
