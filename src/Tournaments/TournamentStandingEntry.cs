namespace ALDENO.Tournaments
{
    using ALDENO.Types;

    /// <summary>
    /// Denormalized standing row for one player in a tournament, used for
    /// persistence and for display.
    /// </summary>
    public record TournamentStandingEntry
    {
        /// <summary>Stage where this standing was computed.</summary>
        public TournamentStage Stage { get; init; }

        /// <summary>Group number; <c>null</c> when the stage has no groups.</summary>
        public int? GroupNumber { get; init; }

        /// <summary>Place among rows of the same stage and group.</summary>
        public int Place { get; init; }

        /// <summary>The player.</summary>
        public int PlayerId { get; init; }

        /// <summary>Player display name.</summary>
        public string PlayerName { get; init; } = string.Empty;

        /// <summary>Player avatar path, if any.</summary>
        public string? AvatarPath { get; init; }

        /// <summary>Wins in this (Tournament, Stage, GroupNumber) bucket.</summary>
        public int Wins { get; init; }

        /// <summary>Losses in this bucket.</summary>
        public int Losses { get; init; }

        /// <summary>Sets won in this bucket.</summary>
        public int SetsWon { get; init; }

        /// <summary>Sets lost in this bucket.</summary>
        public int SetsLost { get; init; }

        /// <summary>Points won in this bucket.</summary>
        public decimal PointsWon { get; init; }

        /// <summary>Points lost in this bucket.</summary>
        public decimal PointsLost { get; init; }

        /// <summary>Number of matches in this bucket won by walkover.</summary>
        public int WalkoverWins { get; init; }

        /// <summary>Ranking points for this placement.</summary>
        public int RankingPoints { get; init; }
    }
}
