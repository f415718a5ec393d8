namespace ALDENO.Types;

/// <summary>
/// A chat in the list of chats with tops: its games, the player's games in it, and its distance
/// from the player in metres when both locations are known.
/// </summary>
public record TopChats(int ChatId, string? ChatName, string? ChatLink, int TotalPlayerGames, int TotalGames, double? Distance);
