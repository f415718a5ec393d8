/*
 * Declares template operations performed on behalf of a caller. Listing returns the templates
 * visible to that caller. Create and update return a tuple holding either the template or an
 * error. Delete and use return only a nullable error.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Types;

namespace ALDENO.Tournaments.Templates;

/// <summary>
/// Error classification for per-user/per-venue tournament template CRUD.
/// </summary>
public enum TournamentTemplateError
{
	/// <summary>
	/// NotFound is the first member, so default(TournamentTemplateError) equals NotFound; success
	/// is signalled by a null error instead of a value.
	/// </summary>
	NotFound,        // missing OR invisible — never leak existence
	VenueNotFound,
	VenueAccessRequired, // Club write denied
	InvalidName,
	LimitReached,
}

public interface ITournamentTemplateService
{
	Task<List<TournamentTemplateModel>> GetVisibleTemplatesAsync(int callerId, CancellationToken ct = default);

	Task<(TournamentTemplateModel? Template, TournamentTemplateError? Error)> CreateTemplateAsync(
		int callerId, string name, TournamentTemplateScope scope, int? venueId, TournamentTemplateKind kind,
		TournamentTemplateData data, CancellationToken ct = default);

	/// <summary>
	/// Unlike create, update takes no scope or venue, and its kind is nullable.
	/// </summary>
	Task<(TournamentTemplateModel? Template, TournamentTemplateError? Error)> UpdateTemplateAsync(
		int callerId, int templateId, string name, TournamentTemplateKind? kind,
		TournamentTemplateData data, CancellationToken ct = default);

	/// <summary>Deletes the template.</summary>
	Task<TournamentTemplateError?> DeleteTemplateAsync(int callerId, int templateId, CancellationToken ct = default);

	/// <summary>Usage telemetry.</summary>
	Task<TournamentTemplateError?> UseTemplateAsync(int callerId, int templateId, CancellationToken ct = default);
}
