namespace ALDENO.PushNotifications;

/// <summary>
/// Sorts push types into categories by how urgently the player needs to respond.
/// </summary>
public static class PushTypeExtensions
{
    /// <summary>
    /// Null for types with no category: unknown and silent data pushes.
    /// </summary>
    public static PushCategory? GetCategory(this PushType pushType) => pushType switch
    {
        PushType.NewGame or PushType.ConfirmReminder or PushType.TournamentMatchCall or PushType.TournamentInvited
            or PushType.TournamentNoShow or PushType.TournamentTableFree => PushCategory.ActionRequired,
        PushType.GameConfirmed or PushType.GameDiscarded or PushType.GameReverted or PushType.NewMessage
            or PushType.TournamentMatchStarted or PushType.TournamentMatchCompleted or PushType.TournamentRegistered
            or PushType.TournamentFinished or PushType.TournamentParticipationReset or PushType.TournamentCancelled
            or PushType.TournamentCoOrganizerAssigned or PushType.TournamentCoOrganizerRemoved
            or PushType.TournamentCoOrganizerRightChanged or PushType.RttfProfileLinked => PushCategory.Activity,
        PushType.Information or PushType.QualificationPassed or PushType.Inactive => PushCategory.Info,
        _ => null
    };
}
