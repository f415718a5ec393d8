/*
 * Stores dialogs per player, keyed by Telegram ids. It updates them with a command type and
 * command object given as strings, completes and loads them, lists expired dialogs, and finds the
 * latest active dialog for a chat and topic.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders.Abstractions;

public interface IDialogRepository
{
	Task UpdateDialogAsync(TelegramIds confirmationIds, int? newMessageId, string commandType, string commandObject, int playerId, bool completeDialog = false);
	Task CompleteDialogAsync(TelegramIds confirmationIds, int? playerId);
	Task<LoadDialogData?> LoadDialogAsync(TelegramIds confirmationIds, int playerId);
	Task<List<DialogModel>> GetExpiredDialogsAsync();
	/// <summary>
	/// topicId is nullable, so the search also covers chats without a topic.
	/// </summary>
	Task<DialogModel?> FindLatestActiveDialogAsync(long chatId, int? topicId, int playerId);
}
