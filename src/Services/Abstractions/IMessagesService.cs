namespace ALDENO.Services.Abstractions;

using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

/// <summary>
/// Private messaging between player ids: the conversation list for a recipient, the messages
/// between a recipient and a sender, and sending text with an optional NetTopologySuite Point
/// location, which returns the PrivateMessagesModel.
/// </summary>
public interface IMessagesService
{
	Task<List<ConversationInfo>> GetConversationsAsync(
		int recipientId,
		CancellationToken cancellationToken = default);

	Task<List<PrivateMessagesModel>> GetMessagesAsync(
		int recipientId,
		int senderId,
		CancellationToken cancellationToken = default);

	Task<PrivateMessagesModel> SendMessageAsync(
		int senderId,
		int recipientId,
		string content,
		Point location = null,
		CancellationToken cancellationToken = default);
}
