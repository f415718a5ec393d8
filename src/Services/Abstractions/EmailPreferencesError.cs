namespace ALDENO.Services.Abstractions;

/// <summary>
/// Why <see cref="IPlayerService.ApplyEmailPreferencesByTokenAsync"/> could not act.
/// </summary>
public enum EmailPreferencesError
{
    /// <summary>
    /// No player matches the token.
    /// </summary>
    PlayerNotFound = 0,
    InvalidToken = 1,
    UnknownTopic = 2,
    LockedTopic = 3,
}
