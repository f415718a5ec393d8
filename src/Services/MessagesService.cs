using NetTopologySuite.Geometries;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Notifications;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.Services;

/// <summary>
/// Private messages through the messages repository; every notification channel is told about a
/// message once it is stored.
/// </summary>
public class MessagesService : IMessagesService
{
    private readonly IMessagesRepository _messagesRepository;
    private readonly IEnumerable<INotificationService> _notificationServices;

    public MessagesService(IMessagesRepository _messagesRepository, IEnumerable<INotificationService> _notificationServices)
    {
        this._messagesRepository = _messagesRepository;
        this._notificationServices = _notificationServices;
    }

    public Task<List<ConversationInfo>> GetConversationsAsync(int recipientId, CancellationToken cancellationToken = default) =>
        _messagesRepository.GetConversationsAsync(recipientId, cancellationToken);

    public Task<List<PrivateMessagesModel>> GetMessagesAsync(int recipientId, int senderId, CancellationToken cancellationToken = default) =>
        _messagesRepository.GetMessagesAsync(recipientId, senderId, cancellationToken);

    /// <summary>
    /// Returns null, and notifies nobody, when the sender or the recipient does not exist.
    /// </summary>
    public async Task<PrivateMessagesModel> SendMessageAsync(int senderId, int recipientId, string content, Point location = null, CancellationToken cancellationToken = default)
    {
        PrivateMessagesModel? message = await _messagesRepository.AddMessageAsync(senderId, recipientId, content, location, cancellationToken);
        if (message is not null)
        {
            await Task.WhenAll(_notificationServices.Select(service => service.NotifySendMessage(message, cancellationToken)));
        }

        return message;
    }
}
