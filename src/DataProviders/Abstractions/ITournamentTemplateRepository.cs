using ALDENO.DataProviders.Models;

namespace ALDENO.DataProviders.Abstractions;

/// <summary>
/// Players' saved tournament creation templates (<see cref="TournamentTemplateModel"/>).
/// </summary>
public interface ITournamentTemplateRepository
{
    /// <summary>
    /// Every template the player may create a tournament from: their own personal templates plus the
    /// club templates of venues they administer.
    /// </summary>
    Task<List<TournamentTemplateModel>> GetVisibleTemplatesAsync(int playerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The template, or null when it does not exist.
    /// </summary>
    Task<TournamentTemplateModel> GetTemplateAsync(int templateId, CancellationToken cancellationToken = default);

    /// <summary>
    /// How many personal templates the player currently owns; the quota check runs on this.
    /// </summary>
    Task<int> CountPersonalTemplatesAsync(int authorId, CancellationToken cancellationToken = default);

    /// <summary>
    /// How many club templates the venue currently owns.
    /// </summary>
    Task<int> CountClubTemplatesAsync(int venueId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The template with its assigned id.
    /// </summary>
    Task<TournamentTemplateModel> AddTemplateAsync(TournamentTemplateModel template, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the template by id.
    /// </summary>
    Task UpdateTemplateAsync(TournamentTemplateModel template, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false when no such template.
    /// </summary>
    Task<bool> DeleteTemplateAsync(int templateId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts one creation from the template. Returns false when the template is gone.
    /// </summary>
    Task<bool> IncrementTemplateUsesAsync(int templateId, CancellationToken cancellationToken = default);
}
