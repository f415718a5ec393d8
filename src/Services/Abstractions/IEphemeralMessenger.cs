namespace ALDENO.Services.Abstractions;

using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;

/// <summary>
/// Telegram messaging contract built on Telegram.Bot Message, InputFile and markup types. Text or
/// photo sends reply to a source Message, choose an EphemeralFallback and return an
/// EphemeralResult. Edits and deletes address a chat id and a receiver user id, with optional
/// message ids.
/// </summary>
public interface IEphemeralMessenger
{
	Task<EphemeralResult> SendAsync(
		Message sourceMessage,
		string text,
		EphemeralFallback fallback,
		CancellationToken cancellationToken,
		long? receiverUserId = null,
		ReplyMarkup replyMarkup = null,
		string callbackQueryId = null);

	Task<EphemeralResult> SendPhotoAsync(
		Message sourceMessage,
		InputFile photo,
		string caption,
		EphemeralFallback fallback,
		CancellationToken cancellationToken,
		long? receiverUserId = null);

	/// <summary>
	/// messageId and ephemeralMessageId are both nullable; receiverUserId is required here, though
	/// optional on the send methods.
	/// </summary>
	Task EditAsync(
		long chatId,
		int? messageId,
		long receiverUserId,
		int? ephemeralMessageId,
		string text,
		CancellationToken cancellationToken,
		InlineKeyboardMarkup replyMarkup = null,
		int? topicId = null);

	Task DeleteAsync(
		long chatId,
		int? messageId,
		long receiverUserId,
		int? ephemeralMessageId,
		CancellationToken cancellationToken);
}
