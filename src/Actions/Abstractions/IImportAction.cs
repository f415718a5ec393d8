/*
 * Declares importing an external tournament from a chat message. Its steps are checking the
 * tournament link, importing it, and registering the tournament's games for an owner. The target
 * Telegram ids for those games carry no message id.
 */
using Telegram.Bot.Types;
using ALDENO.Commands.Models;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Models;
using ALDENO.Types;

namespace ALDENO.Actions.Abstractions;

public interface IImportAction : IAldenoAction
{
	Task CheckTournamentLinkAsync(Message message, PlayerModel owner, ImportCommandData model, CancellationToken cancellationToken);
	Task ImportTournamentAsync(Message message, PlayerModel owner, ImportCommandData model, CancellationToken cancellationToken);
	Task RegisterTournamentGamesAsync(ExternalTournament tournament, TelegramIds idsWithoutMessageId, PlayerModel owner, CancellationToken cancellationToken);
}
