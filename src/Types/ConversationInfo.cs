/*
 * Pairs a sender player with the latest private message model.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Types;

public record ConversationInfo(PlayerModel Sender, PrivateMessagesModel LatestMessage);
