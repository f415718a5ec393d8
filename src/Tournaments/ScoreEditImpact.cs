/*
 * Kinds of result returned by EditMatchScoreAsync. NoDownstreamEffect is 0 and the default.
 */
namespace ALDENO.Tournaments;

public enum ScoreEditImpact
{
    NoDownstreamEffect,
    WarnAlreadyFinalized,
    RebuiltQueue,
    Downstream,
    DownstreamScoreChanged
}
