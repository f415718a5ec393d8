using System.Collections.Generic;
using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// What a ladder sign-up resolved to, by the same rule the site's
/// join/waitlist forms follow: a stranded ladder point when there is one,
/// the next seat while space is left, the waitlist once it is full. Full
/// is whether there was space at all rather than whether the point itself
/// is stranded — a seat left to fill means the player is no longer
/// stranded.
/// </summary>
/// <param name="Seated">The ladder's current seats by place.</param>
/// <param name="Closed">The ladder is locked or its own window has closed.</param>
public sealed record LadderSignUp(
    bool Full,
    TournamentParticipantModel? Participant,
    TournamentWaitlistEntryModel? Entry,
    int Position,
    IReadOnlyList<TournamentParticipantModel> Seated,
    bool Closed = false);
