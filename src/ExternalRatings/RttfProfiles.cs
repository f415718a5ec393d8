/*
 * Fetches player profile pages from the RTTF site through an authenticated provider, parses them
 * with AngleSharp selectors into an ExternalProfile (name, per-hand rating stats, city, birth
 * year), and confirms that a player owns an RTTF account by reading private messages. Loading
 * failures come back as a LoadProfileError next to a null profile. Parsing failures also come back
 * this way, not as exceptions. Confirmation reuses the profile loader: a matched code triggers a
 * profile load, and ratings are imported for each hand that is not yet qualified. All dependencies
 * are set once in the constructor and never reassigned.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Microsoft.Extensions.Logging;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.ExternalRatings.Abstractions;
using ALDENO.ExternalRatings.Models;
using ALDENO.Types;

namespace ALDENO.ExternalRatings;

public partial class RttfProfiles : IExternalProfileProvider
{
    public RttfProfiles(ILogger<RttfProfiles> _logger, IDbService _database, IRttfRepository _rttfRepository, IRatingConverter _ratingConverter, AbstractRttfProvider _rttfProvider)
    {
        logger = _logger;
        database = _database;
        rttfRepository = _rttfRepository;
        ratingConverter = _ratingConverter;
        rttfProvider = _rttfProvider;
    }

    /// <summary>
    /// Passed as the rating-system label to ImportRatingAsync when confirmed ratings are imported.
    /// </summary>
    public string RatingSystemName => "RTTF";

    public string CreateProfileLink(int profileId, string name)
    {
        // Only the display name is HTML-encoded; the href comes from CreateProfileUri built from
        // an integer id.
        return $"<a href=\"{CreateProfileUri(profileId)}\">{WebUtility.HtmlEncode(name)}</a>";
    }

    public async Task<(ExternalProfile?, LoadProfileError)> TryLoadProfileAsync(int profileId,
        CancellationToken cancellationToken)
    {
        // Goes through the string overload, which recovers the id by matching the ProfilesUri
        // prefix followed by digits, so both overloads share one loading path.
        var uri = CreateProfileUri(profileId).AbsoluteUri;

        return await TryLoadProfileAsync(uri, cancellationToken);
    }

    public async Task<(ExternalProfile?, LoadProfileError)> TryLoadProfileAsync(string linkId,
        CancellationToken cancellationToken)
    {
        // Stays None on success, so callers get the profile with None and never both null values.
        var error = LoadProfileError.None;
        ExternalProfile? externalProfile = null;
        // Accepts a bare numeric id, a ProfilesUri link or a link matching MobileVersionRegex;
        // anything else is reported as IncorrectUri without a network call.
        if (!TryParseProfileId(linkId, out var profileId))
        {
            error = LoadProfileError.IncorrectUri;
            return (null, error);
        }

        var uri = CreateProfileUri(profileId);

        IHtmlDocument document;
        // The filtered catch clauses must precede the unfiltered ones of the same type: a 404,
        // whether wrapped in an AggregateException or thrown directly, maps to IncorrectId, and
        // every other failure maps to UnavailableUri.
        try
        {
            document = await rttfProvider.GetAuthenticatedPageAsync(uri, cancellationToken);
        }
        catch (AggregateException ex) when (ex.InnerExceptions.Any(e =>
                               e is HttpRequestException { StatusCode: HttpStatusCode.NotFound }))
        {
            logger.LogWarning("Unable to locate RTTF profile id {id}", profileId);
            error = LoadProfileError.IncorrectId;
            return (null, error);
        }
        catch (AggregateException ex)
        {
            logger.LogWarning("Unable to get {url}: {error}", uri, ex.Flatten().Message);
            error = LoadProfileError.UnavailableUri;
            return (null, error);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            logger.LogWarning("Unable to locate RTTF profile id {id}", profileId);
            error = LoadProfileError.IncorrectId;
            return (null, error);
        }
        catch (Exception ex)
        {
            logger.LogWarning("Unable to get {url}: {error}", uri, ex.Message);
            error = LoadProfileError.UnavailableUri;
            return (null, error);
        }

        // Any exception from the parsers, such as int.Parse on unexpected text or a missing stats
        // node, is reported as ParsingError instead of propagating.
        try
        {
            externalProfile = new ExternalProfile
            {
                Id = profileId,
                Name = ParseProfileName(document),
                RatingInfo = ParseRatingInfo(document),
                City = ParseCity(document),
                BornYear = ParseBornYear(document)
            };
        }
        catch (Exception ex)
        {
            logger.LogWarning("Unable to get {url}: {error}", uri, ex.Message);
            error = LoadProfileError.ParsingError;
            return (null, error);
        }

        document.Dispose();

        return (externalProfile, error);
    }

    /// <summary>
    /// First checks the conversation with the player's stored RTTF user id, if one is set, then
    /// checks every conversation flagged as new. Only the first check can change the returned
    /// player. The later checks run only for their side effects: the repository confirmation and
    /// the rating imports.
    /// </summary>
    public async Task<PlayerModel> CheckConfirmationAsync(PlayerModel player, CancellationToken cancellationToken)
    {
        PlayerModel? updatedPlayer = null;

        if (player.RttfUserId.HasValue)
        {
            var uri = CreateUserPmLink(player.RttfUserId.Value);
            updatedPlayer = await CheckConfirmationFromMessagesAsync(uri, player, cancellationToken);
        }

        using var newMessagesDocument =
            await rttfProvider.GetAuthenticatedPageAsync(AbstractRttfProvider.MessagesUri, cancellationToken);
        // Selects top-level message blocks carrying both the last and new classes; an empty result
        // means the loop does nothing.
        var messagesList = newMessagesDocument.QuerySelectorAll("#messages > div.last.new");

        foreach (var messageBlock in messagesList)
        {
            // Each block's conversation link lives in its onclick handler; blocks without a
            // parsable one are logged and skipped so the remaining blocks are still checked.
            var uri = ExtractUri(messageBlock);
            if (uri == null)
            {
                logger.LogError(
                    "'onclick' attribute does not contain a valid relative URL. HTML content: " +
                    messageBlock.OuterHtml + ".");
                continue;
            }

            await CheckConfirmationFromMessagesAsync(uri, player, cancellationToken);
        }

        // Falls back to the caller's player when the stored-id conversation did not confirm this
        // same player.
        return updatedPlayer ?? player;
    }

    private async Task<PlayerModel?> CheckConfirmationFromMessagesAsync(Uri uri, PlayerModel player,
        CancellationToken cancellationToken)
    {
        PlayerModel? updatedPlayer = null;
        // Relies on the "?userID=n" shape from CreateUserPmLink; for example "…?userID=123" splits
        // on '=' to "123".
        var rttfUserId = ExtractRttfUserId(uri);

        // Excludes blocks with the out class, so only the other side's messages are tried as
        // codes.
        var messages = (await rttfProvider.GetAuthenticatedPageAsync(uri, cancellationToken))
            .QuerySelectorAll("#messages > div:not(.out)");

        foreach (var message in messages)
        {
            // A message without the expected body paragraph is logged and skipped rather than
            // ending the scan.
            var messageNode = message.QuerySelector("div:nth-child(2) > div > p");

            if (messageNode is null)
            {
                logger.LogError($"Unable to load RTTF profile for {rttfUserId}: message not found.");

                continue;
            }

            var textContent = messageNode.Text();
            // Removes every character that is neither a word character nor a space, then trims;
            // "Code: ab12!" becomes "Code ab12", and the whole cleaned text is the guess.
            var codeGuess = ExceptCharactersRegex().Replace(textContent, "").Trim();

            // A non-null result is treated as a confirmed match for this RTTF user id.
            var confirmedPlayer = await rttfRepository.ConfirmRttfProfileAsync(rttfUserId, codeGuess, cancellationToken);
            if (confirmedPlayer is not null)
            {
                // Passes the numeric id as a string, which TryParseProfileId accepts directly.
                var (externalProfile, error) = await TryLoadProfileAsync(rttfUserId.ToString(), cancellationToken);

                if (externalProfile is null)
                {
                    logger.LogError($"Unable to load RTTF profile for {rttfUserId}: {error}");

                    continue;
                }

                foreach (var handRttf in externalProfile.RatingInfo)
                {
                    var hand = await database.GetOrCreatePlayerHandAsync(confirmedPlayer.Id, handRttf.Key, cancellationToken);
                    // Imports only into hands not yet qualified and only with more than five
                    // tournaments; a hand with exactly 5 is skipped. Both the converted rating and
                    // the raw RTTF rating are stored, together with the profile link.
                    if (hand.IsNotQualified() && handRttf.Value.Tournaments > 5)
                    {
                        await database.ImportRatingAsync(hand.Id, ratingConverter.Convert(handRttf.Value.Rating), handRttf.Value.Games, RatingSystemName,
                            handRttf.Value.Rating, CreateProfileUri(rttfUserId).ToString());
                    }
                }

                // The first confirming message ends the scan either way; a confirmation for a
                // different player is not reported back.
                if (confirmedPlayer.Id != player.Id) break;

                updatedPlayer = confirmedPlayer;

                break;
            }
        }

        return updatedPlayer;
    }

    /// <summary>
    /// Includes only the hands whose tab shows a rating, so the dictionary can be empty; the
    /// indexer would throw on a missing hand.
    /// </summary>
    private static Dictionary<HandType, ExternalRatingInfo> ParseRatingInfo(IHtmlDocument document)
    {
        var ratingInfos = new Dictionary<HandType, ExternalRatingInfo>();

        if (TryGetHandRating(document, HandType.Main, out var ratingInfoMain))
        {
            ratingInfos.Add(HandType.Main, ratingInfoMain!);
        }

        if (TryGetHandRating(document, HandType.Weak, out var ratingInfoWeak))
        {
            ratingInfos.Add(HandType.Weak, ratingInfoWeak!);
        }

        return ratingInfos;
    }

    private static bool TryGetHandRating(IHtmlDocument document, HandType handType, out ExternalRatingInfo? ratingInfo)
    {
        // The same suffix selects both the hand's tab (data-tab) and its stats section (class).
        // Hand types other than Main and Weak throw.
        var handSelector = handType switch { HandType.Main => "rat_s", HandType.Weak => "rat_h", _ => throw new ArgumentOutOfRangeException(nameof(handType)) };

        var ratingNode = document.QuerySelector($"#tabs > li[data-tab='{handSelector}'] > dfn");

        // An absent or empty tab rating means the hand is simply unrated. Once a rating is
        // present, though, missing tournament, game or latest-tournament nodes throw.
        if (string.IsNullOrEmpty(ratingNode?.TextContent))
        {
            ratingInfo = null;

            return false;
        }

        var rating = int.Parse(ratingNode.Text());
        // Row 2 of the stats table holds the tournament count and row 3 the games text.
        var tournamentsNode = document.QuerySelector("body > div.wrapper > main > section." + handSelector +" > section.player-stats > table > tbody > tr:nth-child(2) > td:nth-child(2)");
        if (tournamentsNode is null || string.IsNullOrWhiteSpace(tournamentsNode.TextContent))
        {
            throw new InvalidOperationException("Unable to find or parse tournaments information.");
        }

        var tournaments = int.Parse(tournamentsNode.Text());
        var gamesNode = document.QuerySelector("body > div.wrapper > main > section." + handSelector + " > section.player-stats > table > tbody > tr:nth-child(3) > td:nth-child(2)");
        if (gamesNode is null || string.IsNullOrWhiteSpace(gamesNode.TextContent))
        {
            throw new InvalidOperationException("Unable to find or parse games information.");
        }

        // Both counts come from the same text; for example "1'234 (700-534)" gives 1234 games and
        // 700 wins.
        var games = GetGamesCount(gamesNode.Text());
        var wins = GetWinsCount(gamesNode.Text());

        // Takes the first link whose href starts with "tournaments/" in the results section.
        var latestTournamentInfo =
            document.QuerySelector("body > div.wrapper > main > section." + handSelector +
                                   " > section.player-results > a[href^='tournaments/']") ??
            throw new InvalidOperationException("Unable to find the latest tournament information.");
        var latestTournamentDate = GetLatestTournamentDate(latestTournamentInfo.Text());

        ratingInfo = new ExternalRatingInfo
        {
            Rating = rating,
            Games = games,
            Wins = wins,
            Tournaments = tournaments,
            LatestTournamentDate = latestTournamentDate
        };

        return true;
    }

    /// <summary>
    /// Tries the first two space-separated tokens as a ru-RU date and time, then the first token
    /// alone; if neither parses it returns default(DateTime) instead of throwing.
    /// </summary>
    private static DateTime GetLatestTournamentDate(string latestTournamentInfo)
    {
        var splittedInfo = latestTournamentInfo.Split(' ');

        if (DateTime.TryParse(string.Join(' ', splittedInfo.Take(2)), new CultureInfo("ru-RU"), DateTimeStyles.None,
                out var latestTournamentDate))
        {
            return latestTournamentDate;
        }

        if (DateTime.TryParse(splittedInfo[0], new CultureInfo("ru-RU"), DateTimeStyles.None,
                out latestTournamentDate))
        {
            return latestTournamentDate;
        }

        return default;
    }

    internal static int GetWinsCount(string gamesInfo)
    {
        // Wins are the digits between '(' and the first '-'; text without '(' throws
        // IndexOutOfRangeException.
        return int.Parse(gamesInfo.Split('(')[1].Split("-")[0].Replace("'", ""));
    }

    internal static int GetGamesCount(string gamesInfo)
    {
        // The apostrophe is removed as a digit-group separator; int.Parse tolerates the trailing
        // space left before '('.
        return int.Parse(gamesInfo.Split('(')[0].Replace("'", ""));
    }

    private static int ExtractRttfUserId(Uri uri)
    {
        return int.Parse(uri.AbsoluteUri.Split('=')[1]);
    }

    private Uri? ExtractUri(IElement node)
    {
        // A missing or blank handler yields null, and the caller logs the block and skips it.
        var onClickAttribute = node.GetAttribute("onclick");

        if (string.IsNullOrWhiteSpace(onClickAttribute))
        {
            return null;
        }

        // Captures the text between the quotes of location='…'; and resolves it against BaseUri.
        var regexp = new Regex("location='([^']*)';");

        var match = regexp.Match(onClickAttribute);

        if (match.Success)
        {
            var relativeUrl = match.Groups[1].Value;

            return new Uri(AbstractRttfProvider.BaseUri, relativeUrl);
        }

        return null;
    }

    private static bool TryParseProfileId(string link, out int profileId)
    {
        // A plain integer wins first. Otherwise the ProfilesUri pattern is tried, then
        // MobileVersionRegex, whose digits are in group 2 because group 1 is the optional host
        // prefix. profileId is 0 when false is returned.
        if (!int.TryParse(link, out profileId))
        {
            var match = Regex.Match(link, $"{AbstractRttfProvider.ProfilesUri}" + @"(\d+)");
            if (match.Success)
            {
                profileId = int.Parse(match.Groups[1].Value);

                return true;
            }

            match = MobileVersionRegex().Match(link);
            if (match.Success)
            {
                profileId = int.Parse(match.Groups[2].Value);

                return true;
            }

            return false;
        }

        return true;
    }

    private static string ParseProfileName(IHtmlDocument document)
    {
        var profileNameNode = document.QuerySelector(
            "body > div.wrapper > main > section.player-info > h1");

        // Falls back to the h3 heading when the h1 is missing or blank; if the h3 is also missing,
        // parsing fails. The text is returned untrimmed.
        if (string.IsNullOrWhiteSpace(profileNameNode?.TextContent))
        {
            profileNameNode = document.QuerySelector(
                "body > div.wrapper > main > section.player-info > h3");
        }

        if (profileNameNode is null)
        {
            throw new InvalidOperationException("Unable to parse player name.");
        }

        return profileNameNode.TextContent;
    }

    /// <summary>
    /// Returns the strong element of the first paragraph whose text starts with the label, ignoring
    /// case. Later matching rows are ignored, and the result is null if that row has no strong
    /// element.
    /// </summary>
    private static AngleSharp.Dom.IElement? FindPlayerInfoValue(IHtmlDocument document, string label)
    {
        foreach (var row in document.QuerySelectorAll("body > div.wrapper > main > section.player-info > p"))
        {
            if (row.TextContent.TrimStart().StartsWith(label, StringComparison.OrdinalIgnoreCase))
            {
                return row.QuerySelector("strong");
            }
        }

        return null;
    }

    private static string? ParseCity(IHtmlDocument document)
    {
        var cityNode = FindPlayerInfoValue(document, "город");
        var city = cityNode?.TextContent.Trim();
        // A missing or whitespace-only value becomes null instead of an empty string.
        return string.IsNullOrWhiteSpace(city) ? null : city;
    }

    private static int? ParseBornYear(IHtmlDocument document)
    {
        // Prefers the year from a dd.mm.yyyy value under one label, then falls back to a bare 19xx
        // or 20xx year under another, and returns null when neither matches.
        var dobNode = FindPlayerInfoValue(document, "Дата рождения");
        if (dobNode is not null)
        {
            var match = BornYearRegex().Match(dobNode.TextContent);
            if (match.Success && int.TryParse(match.Groups[1].Value, out var year))
            {
                return year;
            }
        }

        var yearNode = FindPlayerInfoValue(document, "Год рождения");
        if (yearNode is not null)
        {
            var match = BareYearRegex().Match(yearNode.TextContent);
            if (match.Success && int.TryParse(match.Value, out var year))
            {
                return year;
            }
        }

        return null;
    }

    private static Uri CreateProfileUri(int profileId)
    {
        return new Uri(AbstractRttfProvider.ProfilesUri, $"{profileId}");
    }

    private static Uri CreateUserPmLink(int profileId)
    {
        // ExtractRttfUserId depends on this exact query shape, with the id as the text after the
        // first '='.
        return new Uri(AbstractRttfProvider.MessagesUri, $"?userID={profileId}");
    }

    /// <summary>
    /// Anchored with $, so a profile link with trailing text after the digits does not match.
    /// </summary>
    [GeneratedRegex(@"https://(m.)*rttf.ru/players/(\d+)$")]
    private static partial Regex MobileVersionRegex();
    private readonly ILogger<RttfProfiles> logger;
    private readonly IDbService database;
    private readonly IRttfRepository rttfRepository;
    private readonly IRatingConverter ratingConverter;
    private readonly AbstractRttfProvider rttfProvider;
    /// <summary>
    /// Used to clean message text into a confirmation-code guess.
    /// </summary>
    [GeneratedRegex(@"[^\w ]")]
    private static partial Regex ExceptCharactersRegex();

    /// <summary>
    /// Group 1 captures the year of a dd.mm.yyyy value, and \b stops it from matching inside longer
    /// digit runs.
    /// </summary>
    [GeneratedRegex(@"\b\d{2}\.\d{2}\.(\d{4})\b")]
    private static partial Regex BornYearRegex();

    // Fallback used when the value shown next to "Год рождения" is a bare
    // 4-digit year.
    [GeneratedRegex(@"\b(19|20)\d{2}\b")]
    private static partial Regex BareYearRegex();
}
