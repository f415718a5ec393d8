using ALDENO.Types;

namespace ALDENO.Places;

/// <summary>
/// Tracks the health of the place services and raises the failure alarm.
/// </summary>
public interface IPlaceHealthMonitor
{
    /// <summary>
    /// Records a success with no channel named.
    /// </summary>
    void Succeeded(MapProvider provider);

    /// <summary>
    /// <paramref name="channel"/> names which path answered.
    /// </summary>
    void Succeeded(MapProvider provider, string channel);

    /// <summary>
    /// Records a failure and may raise the alarm.
    /// </summary>
    Task FailedAsync(PlaceFailure failure);
}
