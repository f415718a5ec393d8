/*
 * Immutable value pairing a player id with a CanFinish flag, compared by value.
 */
namespace ALDENO.Tournaments;

public readonly record struct CoOrganizerInput(int PlayerId, bool CanFinish);
