/*
 * Answers Telegram inline queries with a page of player search results.
 * ShowInlineSearchResultsAsync first resolves the querying player and their translation. It turns
 * the query offset into a page number. For a non-empty query it calls CreateSearchResults, which
 * searches players by name using the player's current or last game location, and turns each match
 * into an article that posts a /whois command naming that player. The title, description and
 * entity helpers format each article. Outside the sender's private chat, a button with an encoded
 * start parameter goes with the answer.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using static ALDENO.Commands.Models.StartCommandData;
using ALDENO.Helpers;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.InlineQueryResults;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.Pagination;
using ALDENO.Translations;

namespace ALDENO.Actions
{
    public class SearchAction : ActionsBase
    {
        private ILogger<SearchAction> logger;
        private ITelegramBotClient botClient;

        public SearchAction(ILogger<SearchAction> logger, IDbService database, BotSettings botSettings,
            ITelegramBotClient botClient)
            : base(logger, database, botSettings)
        {
            this.logger = logger;
            this.botClient = botClient;
        }

        /// <summary>
        /// Shows the inline search results based on the provided query.
        /// </summary>
        public async Task ShowInlineSearchResultsAsync(InlineQuery inlineQuery, CancellationToken cancellationToken)
        {
            logger.LogDebug($"Obtaining search data for \"{inlineQuery.Query}\" with offset {inlineQuery.Offset}...");
            var player = await inlineQuery.From.GetOrCreatePlayerAsync(_database, null, cancellationToken);
            var translation = Translation(player.GetCultureInfo());

            // Telegram sends an empty offset on the first request, so that maps to page 1. Later
            // requests echo back the nextOffset this method returned. A non-numeric offset makes
            // int.Parse throw.
            var currentPage = string.IsNullOrEmpty(inlineQuery.Offset) ? 1 : int.Parse(inlineQuery.Offset);
            var pageInfo = new PageInfo
            {
                PageSize = 20,
                CurrentPage = currentPage
            };

            var results = new List<InlineQueryResult>();

            // An empty query leaves the list empty, but the query is still answered, so the button
            // below can still appear.
            if (!string.IsNullOrEmpty(inlineQuery.Query))
            {
                results = await CreateSearchResults(inlineQuery.Query, translation, pageInfo, player.Location ?? player.LastGameLocation, cancellationToken);
            }

            // Create switch to PM button only if not in the private chat with the sender (to prevent duplicate PMs)
            InlineQueryResultsButton? button = null;
            if (inlineQuery.ChatType != ChatType.Sender)
            {
                var startText = EncodeStartParameter(inlineQuery);
                button = new InlineQueryResultsButton(translation.Search_Switch_to_PM)
                {
                    StartParameter = startText
                };
            }

            // nextOffset is always the current page plus one, even when the page came back short.
            // For example, page 3 yields "4". isPersonal keeps Telegram's cached results specific
            // to this user, and a null cacheTime leaves Telegram's default in place.
            await botClient.AnswerInlineQuery(
                inlineQueryId: inlineQuery.Id,
                results: results,
                cacheTime: null,
                isPersonal: true,
                nextOffset: (pageInfo.CurrentPage + 1).ToString(),
                button: button,
                cancellationToken: cancellationToken
            );
        }

        private static string EncodeStartParameter(InlineQuery inlineQuery)
        {
            // The start parameter carries at most the first 30 characters of the query. A
            // 45-character query keeps only its first 30. A blank or whitespace-only query carries
            // nothing after the '='.
            var startParamArgs = string.IsNullOrWhiteSpace(inlineQuery.Query) ? string.Empty : inlineQuery.Query.Substring(0, inlineQuery.Query.Length >= 30 ? 30 : inlineQuery.Query.Length);
            return Helper.ToBase64Url($"{StartType.SearchSwitch}={startParamArgs}");
        }

        private async Task<List<InlineQueryResult>> CreateSearchResults(string query, TranslationBase translation, PageInfo pageInfo, NetTopologySuite.Geometries.Point? location, CancellationToken cancellationToken = default)
        {
            var searchPattern = Helper.CreateMultilanguageSearchPattern(query);
            // Only the first element of the returned tuple is used. The raw query is passed along
            // with the multilanguage pattern built from it.
            var searchResults = (await _database.SearchByName(searchPattern, pageInfo, false, false, false, location, null, query, cancellationToken)).Item1;
            var players = searchResults.Select(s => s.Player);
            var list = new List<InlineQueryResult>();
            foreach (var player in players)
            {
                // Prefers "@username" when the player has one, falls back to the display name, and
                // uses an empty string if both are missing.
                var playerUsername = !string.IsNullOrEmpty(player.TelegramUsername) ? "@" + player.TelegramUsername : player.GetDisplayName() ?? "";
                
                // Use /whois command as message
                var messageText = "/whois";
                
                // Create message entities for proper formatting
                var commandEntity = CreateCommandEntity(messageText);
                // This is null unless the player has no username but does have a Telegram user id.
                // In that case the entity links the plain display name to that account.
                var userEntity = CreateUserEntity(player, playerUsername, messageText);
                
                // Wraps the player id in tildes, so id 42 becomes "~42~" at the end of the posted
                // message.
                var trackingInfo = $"~{player.Id}~";
                
                var title = GeneratePlayerTitle(player, playerUsername);
                var description = GeneratePlayerDescription(player, translation);
                
                // Using the player id as the result id keeps each article unique within the page.
                // The sent text looks like "/whois @alice ~42~". The name is HTML-encoded because
                // the content uses HTML parse mode.
                list.Add(new InlineQueryResultArticle
                    (
                        id: player.Id.ToString(),
                        title: title,
                        inputMessageContent: new InputTextMessageContent($"{messageText} {System.Web.HttpUtility.HtmlEncode(playerUsername)} {trackingInfo}")
                        {
                            LinkPreviewOptions = LinkPreviewOptions.Disabled,
                            ParseMode = ParseMode.Html,
                            Entities = userEntity is null ? [commandEntity] : [commandEntity, userEntity]
                        }
                    )
                    {
                        Description = description
                    }
                );
            }

            return list;
        }

        /// <summary>
        /// Generates player description with statistics
        /// </summary>
        private string GeneratePlayerDescription(PlayerModel player, TranslationBase translation)
        {
            // Rating, games and qualification all come from the hand for DefaultRatingType.
            var hand = player.Hand(DefaultRatingType);

            // The note is added only for a hand that is not qualified. It is filled with the
            // hand's qualification points and the configured required points.
            var qualificationNote = hand.IsNotQualified() ? string.Format(translation.Search_qualification_note, hand.QualificationPoints, AldenoConfiguration.EloQualificationPoints) : string.Empty;
            // Produces text such as "1500 {RatingName}{note}, {Top_games}: 12".
            var description = $"{hand.Rating} {RatingName}{qualificationNote}, {translation.Top_games}: {hand.Games}";

            // Only a weak hand with at least one game played is shown, and only the first such
            // hand.
            var handWeak = player.Hands.FirstOrDefault(h => h.HandType == Types.HandType.Weak && h.Games > 0);

            if (handWeak is not null)
            {
                description += $" ({translation.Label_weak_hand}*: {handWeak.Rating} {RatingName})";
            }

            return description;
        }

        /// <summary>
        /// Generates player title with player name and username
        /// </summary>
        private string GeneratePlayerTitle(PlayerModel player, string username)
        {
            var hand = player.Hand(DefaultRatingType);

            // Falls back to the username string when there is no display name.
            var playerName = player.GetDisplayName() ?? username;
            // When this hand has a Telegram username, the title becomes, for example, "Alice
            // (@alice)".
            if (!string.IsNullOrEmpty(hand.TelegramUsername)) 
            {
                playerName = playerName + " (" + username + ")";
            }

            return playerName;
        }

        private static MessageEntity CreateCommandEntity(string commandText)
        {
            // Marks the whole command as a bot command, so "/whois" has offset 0 and length 6.
            return new MessageEntity
            {
                Type = MessageEntityType.BotCommand,
                Offset = 0,
                Length = commandText.Length
            };
        }

        private static MessageEntity? CreateUserEntity(PlayerModel player, string username, string commandText)
        {
            // For "/whois", the mention starts at offset 7, right after the space. It spans the
            // display name, whose length is counted in UTF-16 units, the same as Telegram entity
            // offsets.
            if (string.IsNullOrEmpty(player.TelegramUsername) && player.TelegramUserId.HasValue)
            {
                return new MessageEntity
                {
                    Type = MessageEntityType.TextMention,
                    Offset = commandText.Length + 1, // +1 for the space between command and user
                    Length = username.Length,
                    User = new User { Id = player.TelegramUserId.Value, IsBot = false, FirstName = username }
                };
            }
            return null;
        }

    }
}
