/*
 * Stores and reads private messages between players through EF Core, opening a fresh context from
 * the base class on every call. The conversation list keeps only the newest message from each
 * sender to one recipient. A thread loads the messages of a pair in both directions, oldest first.
 * Adding a message looks up both players first and stores nothing when either is missing.
 * IsLastMessage is set in memory on the returned rows to mark the end of a list; those reads are
 * untracked, so nothing writes it back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.DataProviders;

/// <summary>
/// Private messages between players. Each method opens and disposes its own context.
/// </summary>
internal class MessagesRepository(ILoggerFactory loggerFactory, string connectionString, TimeProvider timeProvider)
    : SqlServicesBase(loggerFactory, connectionString, timeProvider), IMessagesRepository
{
    public async Task<List<ConversationInfo>> GetConversationsAsync(int recipientId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // This query is not run here; it becomes a subquery of the next one, so the whole list
        // costs one round trip. The highest Id in each sender group stands for that sender's
        // newest message.
        var latestIds = context.PrivateMessages
            .Where(m => m.RecipientId == recipientId)
            .GroupBy(m => m.SenderId)
            .Select(g => g.Max(m => m.Id));
        var latest = await context.PrivateMessages.AsNoTracking()
            .Include(m => m.Sender)
            .Where(m => latestIds.Contains(m.Id))
            .OrderByDescending(m => m.SentAt).ThenByDescending(m => m.Id)
            .ToListAsync(cancellationToken);
        // Every row is the tail of its own conversation, so each one gets the flag.
        return latest.Select(m =>
        {
            m.IsLastMessage = true;
            return new ConversationInfo(m.Sender, m);
        }).ToList();
    }

    public async Task<List<PrivateMessagesModel>> GetMessagesAsync(int recipientId, int senderId, CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // The two OR branches pick up both directions of the pair, for example messages 5→9 and
        // 9→5 when recipientId is 9 and senderId is 5.
        var messages = await context.PrivateMessages.AsNoTracking()
            .Include(m => m.Sender)
            .Include(m => m.Recipient)
            .Where(m => (m.RecipientId == recipientId && m.SenderId == senderId)
                || (m.RecipientId == senderId && m.SenderId == recipientId))
            .OrderBy(m => m.SentAt).ThenBy(m => m.Id)
            .ToListAsync(cancellationToken);
        // Only the final message after the sort is flagged; an empty thread comes back as an empty
        // list.
        if (messages.Count > 0)
        {
            messages[^1].IsLastMessage = true;
        }

        return messages;
    }

    public async Task<PrivateMessagesModel?> AddMessageAsync(int senderId, int recipientId, string content, Point? location = null,
        CancellationToken cancellationToken = default)
    {
        using var context = GetContext();
        // Both players are loaded as entities, because the new message is wired to them through
        // navigations rather than raw ids.
        var sender = await context.Players.FindAsync([senderId], cancellationToken);
        var recipient = await context.Players.FindAsync([recipientId], cancellationToken);
        // Returns null when either player does not exist.
        if (sender == null || recipient == null)
        {
            return null;
        }

        // Setting Sender and Recipient fills both foreign keys on save, and SentAt comes from the
        // injected clock through _now.
        var message = new PrivateMessagesModel
        {
            Sender = sender,
            Recipient = recipient,
            Content = content,
            SentAt = _now(),
            Location = location,
            IsLastMessage = true
        };
        context.PrivateMessages.Add(message);
        await context.SaveChangesAsync(cancellationToken);
        return message;
    }
}
