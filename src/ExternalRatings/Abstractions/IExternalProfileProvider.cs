/*
 * Defines an external rating source: it names its rating system, builds profile links, loads
 * profiles by int or string id with an error value, and checks a player's confirmation.
 */
using ALDENO.DataProviders.Models;
using ALDENO.ExternalRatings.Models;

namespace ALDENO.ExternalRatings.Abstractions;

public interface IExternalProfileProvider
{
    string RatingSystemName { get; }
    string CreateProfileLink(int profileId, string name);
    Task<(ExternalProfile?, LoadProfileError)> TryLoadProfileAsync(int profileId, CancellationToken cancellationToken);
    Task<(ExternalProfile?, LoadProfileError)> TryLoadProfileAsync(string linkId, CancellationToken cancellationToken);
    Task<PlayerModel?> CheckConfirmationAsync(PlayerModel player, CancellationToken cancellationToken);
}
