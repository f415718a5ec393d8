/*
 * Immutable geo chat result records: a send result holding an optional message plus an error
 * value, a reader's status, and activity totals.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Messages;

namespace ALDENO.Services.Abstractions;

public sealed record GeoChatSendResult(GeoChatMessageModel? Message, GeoChatError Error);

public sealed record GeoChatStatus(int RadiusKm, int LastReadMessageId, bool HasUnreadMention, bool HasNewMessages,
    PlayerBan? ChatBan = null);

public sealed record GeoChatActivity(int Messages, int Authors, DateTime? LastMessageAt, int? RadiusKm);
