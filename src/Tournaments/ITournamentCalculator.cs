/*
 * Tournament planning: warning codes, duration estimates by schema or by tournament type, and a
 * table-count recommendation from participants, target minutes and sets per match. It also gives a
 * live recommendation from the current tables, remaining matches and minutes.
 */
namespace ALDENO.Tournaments;

using System;
using ALDENO.Types;

/// <summary>
/// Values follow declaration order from LeagueNoTables = 0, so inserting a member shifts every
/// later value by one.
/// </summary>
public enum CalcWarningCode
{
	LeagueNoTables,
	TablesOverCap,
	OverFiveHours,
	HalfOutAfterOne,
	BigGroups,
	FinalTooSmall,
	PlayersDropped,
	EveryoneAdvances,
	UnevenFinals,
	FinalsSetsSpread,
	UnevenGroups,
	FewMatchesForSome,
}

public interface ITournamentCalculator
{
	SchemaEstimate EstimateBySchema(int participantCount, int tablesCount, int targetDurationMinutes, TournamentSchema schema, DateTime? startTime = null);
	TournamentEstimate EstimateDuration(int participantCount, int tablesCount, int setsInMatch, TournamentType tournamentType);
	int RecommendTablesCount(int participantCount, int targetDurationMinutes, int setsInMatch, TournamentType tournamentType = TournamentType.RoundRobin);
	TableRecommendation GetRealTimeRecommendation(int currentTablesCount, int remainingMatchCount, int elapsedMinutes, int scheduledDurationMinutes, int completedMatchCount = 0);
}
