using AngleSharp.Html.Dom;

namespace ALDENO.ExternalRatings.Abstractions;

/// <summary>
/// Fetches pages of the RTTF website, the messages pages as the bot's logged-in account.
/// </summary>
public abstract class AbstractRttfProvider
{
	/// <summary>
	/// The site's address, ending with "/"; set from the "RTTF:BaseAddress" setting at registration.
	/// </summary>
	public static Uri BaseUri { get; set; } = new("http://localhost:8082/");

	/// <summary>
	/// Player profiles; a profile's address is this one followed by the player id.
	/// </summary>
	public static Uri ProfilesUri => new(BaseUri, "players/");

	/// <summary>
	/// The bot account's messages list; "?userID=N" opens the conversation with player N.
	/// </summary>
	public static Uri MessagesUri => new(BaseUri, "messages");

	/// <summary>
	/// Loads and parses a page, logging in first when the site asks for it. A missing page throws
	/// <see cref="HttpRequestException"/> with status 404.
	/// </summary>
	public abstract Task<IHtmlDocument> GetAuthenticatedPageAsync(Uri uri, CancellationToken cancellationToken);
}
