/*
 * Moderation enums with implicit zero-based values; ModerationAction and ModerationPurge start
 * with None, while the others default to their first real member.
 */
namespace ALDENO.Types;

public enum BanScope
{
	Chat,
	All,
}

public enum DecisionSource
{
	Admin,
	Chat,
	Telegram,
}

public enum ModerationAction
{
	None,
	DeleteMessages,
	BanChat,
	BanAll,
	Unban,
}

public enum ModerationPurge
{
	None,
	Message,
	Reported,
	All,
}

public enum NoConfirmReason
{
	NoAccount,
	NoDirectMessages,
}

public enum ReportContext
{
	Geo,
	Private,
}

public enum ReportReason
{
	Spam,
	Rude,
	Threat,
	Other,
}
