/*
 * Immutable record that pairs a player model with four boolean flags, compared by value.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments;

public sealed record GuestLinkCandidate(
        PlayerModel Player,
        bool IsNew,
        bool InTournament,
        bool SimilarName,
        bool CreatedAfterTournament);
