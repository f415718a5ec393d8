/*
 * Groups four unrelated enums. Only TopInterval sets explicit values, and they are not
 * consecutive; the others are numbered from zero by position.
 */
namespace ALDENO.Types;

public enum GameRegistrationStatus
{
    Success,
    DailyLimitReached,
    Failure,
    PlayerNotFound,
    SelfPlay,
    ChatNotFound,
    InvalidScore,
    ConfirmationImpossible
}

public enum Role
{
    Admin,
    ChatModerator,
}

public enum BotType
{
    tt_rating_bot,
    tt_rating_dev_bot
}

/// <summary>
/// Values are explicit and not consecutive, so an integer cast must match one of them exactly.
/// </summary>
public enum TopInterval
{
    Full = 0,
    Daily = 1,
    Weekly = 7,
    Monthly = 30,
    Yearly = 365
}
