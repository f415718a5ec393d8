using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Abstractions;

namespace ALDENO.Tournaments.Rttf;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
public class RttfExportService : IRttfExportService
{
    private readonly IRatingConverter ratingConverter;

    public RttfExportService(IRatingConverter _ratingConverter)
    {
        ratingConverter = _ratingConverter;
    }

    /// <summary>
    /// Exports the tournament in RTTF format. Only non-removed participants are exported, keyed by
    /// player, each as a fresh record from <see cref="RttfPlayerInfoFactory"/>.
    /// </summary>
    public string Export(TournamentModel tournament)
    {
        // ToDictionary throws on a duplicate PlayerId, so a player entered twice without being
        // removed fails the export; removed entries are dropped before keying.
        var players = tournament.Participants
            .Where(p => !p.RemovedAt.HasValue)
            .ToDictionary(
                p => p.PlayerId,
                p => RttfPlayerInfoFactory.From(p.Player, RttfRating(p)));

        return RttfExporter.Export(tournament, players);
    }

    /// <summary>
    /// The participant's rating converted back to the RTTF scale.
    /// Prefers the per-participant <see cref="TournamentParticipantModel.SeedRating"/>; otherwise uses the rating
    /// of the player's hand that matches the participant's hand type.
    /// </summary>
    private int? RttfRating(TournamentParticipantModel p)
    {
        var seed = p.SeedRating;
        // SeedRating wins even when a hand rating exists; a player with no hand of the
        // participant's hand type, or no hands at all, yields null.
        var nationalRating = seed ?? p.Player?.Hands?.FirstOrDefault(h => h.HandType == p.HandType)?.Rating;

        if (!nationalRating.HasValue)
        {
            // A missing rating is passed on as null rather than zero, so the record is marked
            // unrated.
            return null;
        }

        return ratingConverter.ConvertBack(nationalRating.Value);
    }
}
#pragma warning restore CS1591
