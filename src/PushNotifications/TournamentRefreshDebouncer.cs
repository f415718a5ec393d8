using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;

namespace ALDENO.PushNotifications;

/// <summary>
/// Gathers the refresh signals of one tournament for a short delay, then sends one silent push to
/// all recipients gathered and one live broadcast, with the tournament's current version and the
/// last change signalled. A singleton: each send runs in its own service scope.
/// </summary>
public sealed class TournamentRefreshDebouncer(IServiceScopeFactory scopeFactory, ILogger<TournamentRefreshDebouncer> logger) : ITournamentRefreshDebouncer
{
    private static readonly TimeSpan Delay = TimeSpan.FromSeconds(2);
    private readonly Dictionary<int, (HashSet<int> Recipients, TournamentChange Change)> _pending = new();
    private readonly Lock _gate = new();

    public void Signal(int tournamentId, IReadOnlyCollection<int> recipients, TournamentChange change)
    {
        lock (_gate)
        {
            // A tournament already waiting only gains recipients and takes the latest change.
            if (_pending.TryGetValue(tournamentId, out var pending))
            {
                pending.Recipients.UnionWith(recipients);
                _pending[tournamentId] = (pending.Recipients, change);
                return;
            }

            _pending[tournamentId] = ([.. recipients], change);
        }

        _ = SendLaterAsync(tournamentId);
    }

    private async Task SendLaterAsync(int tournamentId)
    {
        await Task.Delay(Delay);
        (HashSet<int> recipients, TournamentChange change) pending;
        lock (_gate)
        {
            _pending.Remove(tournamentId, out pending);
        }

        try
        {
            using IServiceScope scope = scopeFactory.CreateScope();
            var tournament = await scope.ServiceProvider.GetRequiredService<ITournamentRepository>().GetTournamentAsync(tournamentId);
            long version = tournament?.Version ?? 0;
            await scope.ServiceProvider.GetRequiredService<IFcmNotificationService>()
                .SendTournamentDataChangedAsync(pending.recipients, tournamentId, pending.change, version);
            await scope.ServiceProvider.GetRequiredService<ITournamentLiveBroadcaster>()
                .BroadcastAsync(tournamentId, pending.change, version);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to send the refresh of tournament {TournamentId}", tournamentId);
        }
    }
}
