using System.Linq;
using ALDENO.Configuration;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Types;

namespace ALDENO.Messages;

public static class ChatModerators
{
	// Who: Any chat moderator/admin, and any Telegram user whose ID is configured as SuperAdmin.
	public static bool IsModerator(
		IPlayerRolesStore roles,
		AldenoConfiguration configuration,
		int playerId,
		long? telegramUserId)
	{
		var current = roles.GetRoles(playerId);

		// A null Telegram ID matches SuperAdmin only if it is null too; roles are checked first,
		// so a role grants moderation without any Telegram ID.
		return current.Contains(Role.ChatModerator) ||
			   current.Contains(Role.Admin) ||
			   telegramUserId == configuration.SuperAdmin;
	}
}
