/*
 * Reads an RTTF tournament page into an ExternalTournament. LoadAsync normalizes the link, fetches
 * the page through the provider (which logs in when needed), then reads the players table before
 * the games table, because each game takes its players' names and hands from it. Ratings are
 * converted into this service's scale; the imported counts and tournaments counts stay unset here.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Types;
using TournamentStatus = ALDENO.ExternalRatings.Models.TournamentStatus;

namespace ALDENO.ExternalRatings;

/// <summary>
/// Loads RTTF tournament pages: the name, date and status, the players with their ratings at the
/// tournament, and the games.
/// </summary>
public partial class RttfTournaments(AbstractRttfProvider rttfProvider, IRatingConverter ratingConverter) : IExternalTournamentProvider
{
	/// <summary>
	/// Turns a tournament link of the site (also its mobile version, with any query) into
	/// ".../tournaments/{id}"; any other link throws <see cref="ArgumentException"/>.
	/// </summary>
	public Uri GetNormalizedUri(Uri uri)
	{
		var match = uri.IsAbsoluteUri ? TournamentPathRegex().Match(uri.AbsolutePath) : Match.Empty;
		if (!match.Success || (uri.Host != AbstractRttfProvider.BaseUri.Host && uri.Host != "m." + AbstractRttfProvider.BaseUri.Host))
		{
			throw new ArgumentException($"Not an RTTF tournament link: {uri}", nameof(uri));
		}

		return new Uri(AbstractRttfProvider.BaseUri, $"tournaments/{match.Groups[1].Value}");
	}

	public async Task<ExternalTournament> LoadAsync(Uri uri, CancellationToken cancellationToken)
	{
		uri = GetNormalizedUri(uri);
		using var document = await rttfProvider.GetAuthenticatedPageAsync(uri, cancellationToken);

		var info = document.QuerySelector("section.tournament-info")
			?? throw new InvalidOperationException("Unable to find the tournament information.");
		var date = info.QuerySelectorAll("p").FirstOrDefault(p => p.TextContent.TrimStart().StartsWith("Дата"))?.QuerySelector("strong")
			?? throw new InvalidOperationException("Unable to find the tournament date.");

		var ratings = new Dictionary<int, int>();
		var players = new Dictionary<int, (string Name, HandType HandType)>();
		foreach (var row in document.QuerySelectorAll("section.tournament-players tr[data-player]"))
		{
			// A player listed twice keeps the last row's name, hand and rating.
			var id = int.Parse(row.GetAttribute("data-player")!);
			// As on the profile page, "rat_h" marks the weak hand.
			var handType = row.GetAttribute("data-tab") == "rat_h" ? HandType.Weak : HandType.Main;
			players[id] = (row.QuerySelector("a")!.TextContent.Trim(), handType);
			ratings[id] = ratingConverter.Convert(int.Parse(row.QuerySelector("td.rating")!.TextContent));
		}

		var games = new List<RttfGame>();
		foreach (var row in document.QuerySelectorAll("section.tournament-games tr"))
		{
			var player1 = PlayerId(row.QuerySelectorAll("a")[0]);
			var player2 = PlayerId(row.QuerySelectorAll("a")[1]);
			// A walkover ("+:-") has no numeric score.
			var score = row.QuerySelector("td.score")!.TextContent.Split(':');
			// The non-short-circuit & runs both parses, so score2 is always assigned; if either
			// fails, both scores are null. Example: "3:1" gives 3 and 1, while "+:-" gives null
			// and null.
			var scored = int.TryParse(score[0], out var score1) & int.TryParse(score[1], out var score2);
			// Both ids must appear in the players table read above, or these lookups throw
			// KeyNotFoundException.
			games.Add(new RttfGame(
				player1, players[player1].Name, players[player1].HandType,
				player2, players[player2].Name, players[player2].HandType,
				scored ? score1 : null, scored ? score2 : null));
		}

		// Status is Completed only for data-status "finished"; any other value, or none, is
		// NotFinished. The date must be exactly dd.MM.yyyy, e.g. "05.03.2024", or parsing throws
		// FormatException.
		return new ExternalTournament
		{
			Name = info.QuerySelector("h1")!.TextContent.Trim(),
			Uri = uri,
			Date = DateTime.ParseExact(date.TextContent.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture),
			Status = info.GetAttribute("data-status") == "finished" ? TournamentStatus.Completed : TournamentStatus.NotFinished,
			Games = games,
			GamesCount = games.Count,
			PlayersCount = players.Count,
			PlayerRatings = ratings
		};
	}

	/// <summary>
	/// An href without "players/" followed by digits yields an empty group, which int.Parse rejects
	/// with FormatException.
	/// </summary>
	private static int PlayerId(IElement link) => int.Parse(PlayerLinkRegex().Match(link.GetAttribute("href")!).Groups[1].Value);

	/// <summary>
	/// The "$" ties the id to the end of the path, so "/tournaments/42/games" does not match.
	/// </summary>
	[GeneratedRegex(@"/tournaments/(\d+)/?$")]
	private static partial Regex TournamentPathRegex();

	[GeneratedRegex(@"players/(\d+)")]
	private static partial Regex PlayerLinkRegex();
}
