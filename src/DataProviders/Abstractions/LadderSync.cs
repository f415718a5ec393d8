using System.Collections.Generic;

using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions
{
    /// <summary>Outcome of a ladder sync: confirmed and rejected games plus the number withdrawn. <see cref="None"/> is the empty result.</summary>
    public sealed record LadderSync(
        IReadOnlyList<TournamentLadderGameModel> Confirmed,
        IReadOnlyList<TournamentLadderGameModel> Rejected,
        int Withdrawn)
    {
        public static readonly LadderSync None = new([], [], 0);

        /// <summary>
        /// True only when both lists are empty and nothing was withdrawn, so a sync with only
        /// withdrawals is not empty.
        /// </summary>
        public bool IsEmpty
            => Confirmed.Count == 0 && Rejected.Count == 0 && Withdrawn == 0;
    }
}
