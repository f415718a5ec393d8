/*
 * Estimates tournament duration and table counts. EstimateBySchema raises the participant count to
 * at least 2, validates the schema and passes the validator's normalized schema to
 * SchemaCalculator.Estimate, falling back to the given schema if the validator returns none.
 * EstimateDuration and RecommendTablesCount build a default schema from the tournament type and
 * sets, then go through EstimateBySchema, using 1 when no table count is recommended.
 * GetRealTimeRecommendation works separately: it compares a live pace projection with the time
 * left in the schedule.
 */
using ALDENO.Tournaments.Schedulers;
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments;

public class TournamentCalculator : ITournamentCalculator
{
    public SchemaEstimate EstimateBySchema(
        int participantCount,
        int tablesCount,
        int targetDurationMinutes,
        TournamentSchema schema,
        DateTime? startTime = null)
    {
        if (participantCount < 2)
        {
            participantCount = 2;
        }

        var validation = TournamentSchemaValidator.Validate(schema, participantCount);
        var normalized = validation.Schema ?? schema;

        return SchemaCalculator.Estimate(participantCount, tablesCount, targetDurationMinutes, normalized, startTime);
    }

    public TournamentEstimate EstimateDuration(int participantCount, int tablesCount, int setsInMatch, TournamentType tournamentType)
    {
        var schema = SchemaCalculator.DefaultSchemaFor(tournamentType, setsInMatch);
        // The target duration is SchemaGeometry.DefaultTarget, not a caller value.
        var estimate = EstimateBySchema(participantCount, tablesCount, SchemaGeometry.DefaultTarget, schema);

        return new TournamentEstimate
        {
            MatchCount = estimate.MatchCount,
            TotalDurationMinutes = estimate.TotalDurationMinutes,
            AverageWaitMinutes = estimate.AverageWaitMinutes,
            RecommendedTablesCount = estimate.RecommendedTablesCount ?? 1
        };
    }

    public int RecommendTablesCount(int participantCount, int targetDurationMinutes, int setsInMatch, TournamentType tournamentType = TournamentType.RoundRobin)
    {
        if (participantCount < 2)
        {
            return 1;
        }

        var schema = SchemaCalculator.DefaultSchemaFor(tournamentType, setsInMatch);
        // Only the recommended table count is read, so the estimate runs with a single table.
        var estimate = EstimateBySchema(participantCount, 1, targetDurationMinutes, schema);
        return estimate.RecommendedTablesCount ?? 1;
    }

    public TableRecommendation GetRealTimeRecommendation(int currentTablesCount, int remainingMatchCount, int elapsedMinutes, int scheduledDurationMinutes, int completedMatchCount = 0)
    {
        if (currentTablesCount < 1)
        {
            currentTablesCount = 1;
        }

        if (remainingMatchCount <= 0)
        {
            return new TableRecommendation
            {
                CurrentTablesCount = currentTablesCount,
                RecommendedTablesCount = currentTablesCount,
                EstimatedRemainingMinutes = 0
            };
        }

        // Default pace of 13 minutes until at least one match has completed and time has elapsed.
        var averageMatchMinutes = 13;
        if (completedMatchCount > 0 && elapsedMinutes > 0)
        {
            // Table-minutes per completed match, clamped to 3..40: 60 minutes × 2 tables / 10
            // matches gives 12.
            averageMatchMinutes = (int)Math.Round(
                Math.Clamp((double)elapsedMinutes * currentTablesCount / completedMatchCount, 3, 40),
                MidpointRounding.AwayFromZero);
        }

        // At that pace, 20 matches on 2 tables give ceil(20 × 12 / 2) = 120 minutes.
        var estimatedRemainingMinutes = (int)Math.Ceiling((double)remainingMatchCount * averageMatchMinutes / currentTablesCount);
        var plannedRemainingMinutes = scheduledDurationMinutes - elapsedMinutes;
        var recommended = currentTablesCount;

        // The schedule is already used up, so one more table is suggested.
        if (plannedRemainingMinutes <= 0)
        {
            recommended = currentTablesCount + 1;
        }
        else if (estimatedRemainingMinutes > plannedRemainingMinutes)
        {
            // Tables needed to finish in time: ceil(20 × 12 / 90) = 3.
            recommended = (int)Math.Ceiling((double)remainingMatchCount * averageMatchMinutes / plannedRemainingMinutes);
        }
        else if (estimatedRemainingMinutes < plannedRemainingMinutes / 2)
        {
            // Finishing in under half the planned time frees one table, but never the last one.
            recommended = Math.Max(1, currentTablesCount - 1);
        }

        // More tables than remaining matches would sit idle.
        recommended = Math.Clamp(recommended, 1, Math.Max(1, remainingMatchCount));

        return new TableRecommendation
        {
            CurrentTablesCount = currentTablesCount,
            RecommendedTablesCount = recommended,
            EstimatedRemainingMinutes = estimatedRemainingMinutes
        };
    }
}
