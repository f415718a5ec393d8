namespace ALDENO.Services.Abstractions;

/// <summary>
/// Why a post or a radius change was refused.
/// </summary>
public enum GeoChatError
{
    /// <summary>
    /// The post or radius change was accepted.
    /// </summary>
    None = 0,
    EmptyContent = 1,
    ContentTooLong = 2,
    LocationRequired = 3,
    Disabled = 4,
    TooFrequent = 5,
    Duplicate = 6,
    MentionLimit = 7,
    LinksNotAllowed = 8,
    InvalidRadius = 9,
    Banned = 10,
    /// <summary>
    /// The content must pass moderation first.
    /// </summary>
    ModerationRequired = 11,
}
