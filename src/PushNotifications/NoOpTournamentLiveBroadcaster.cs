namespace ALDENO.PushNotifications;

/// <summary>
/// <see cref="ITournamentLiveBroadcaster"/> that does nothing.
/// </summary>
public sealed class NoOpTournamentLiveBroadcaster : ITournamentLiveBroadcaster
{
    /// <summary>
    /// Completes immediately and ignores the tournament, change and version, so callers can await
    /// it where no live channel is configured.
    /// </summary>
    public Task BroadcastAsync(int tournamentId, TournamentChange change, long version, CancellationToken cancellationToken = default)
        => Task.CompletedTask;
}
