/*
 * Seven ways a player's tournament participation can change.
 */
namespace ALDENO.Notifications;

public enum ParticipationChange
{
    PromotedByOrganizer,
    NowWaitsForPair,
    NowWaitsForSeat,
    DroppedAtStart,
    DroppedOnCancel,
    DroppedOnClose,
    RemovedByOrganizer,
}
