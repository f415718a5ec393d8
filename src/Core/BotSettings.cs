/*
 * Maps the running bot's type to its rating rules, display names and rank data. Every member
 * switches on Type: the two known types, tt_rating_bot and tt_rating_dev_bot, get identical
 * results, and any other value throws NotImplementedException when that member is read, not at
 * construction. DefaultRatingType and WinsDivider pass through values from Configuration, while
 * the other members return fixed values or look them up in RatingTypeMappings, RankMapper or the
 * given translation object.
 */
using ALDENO.Commands.Parsers;
using ALDENO.Configuration;
using ALDENO.Services;
using ALDENO.Translations;
using ALDENO.Types;

namespace ALDENO.Core;

public class BotSettings
{
    /// <summary>
    /// Both arguments are stored as given, with no null check.
    /// </summary>
    public BotSettings(AldenoConfiguration _configuration, BotType _botType)
    {
        Configuration = _configuration;
        Type = _botType;
    }
    
    public AldenoConfiguration Configuration { get; }
    /// <summary>
    /// Type is init-settable, so an object initializer can replace the value passed to the
    /// constructor.
    /// </summary>
    public BotType Type { get; init; }

    /// <summary>
    /// Gives the enum member's name as text, for example "tt_rating_bot".
    /// </summary>
    public string Name => Type.ToString();

    public HandType DefaultRatingType => Type switch
    {
        BotType.tt_rating_bot => Configuration.DefaultRatingType,
        BotType.tt_rating_dev_bot => Configuration.DefaultRatingType,
        _ => throw new NotImplementedException()
    };
    
    /// <summary>
    /// A new list is built on every read, so a caller that changes the returned list does not
    /// affect later reads.
    /// </summary>
    public List<HandType> RatingSet => Type switch
    {
        BotType.tt_rating_bot => [HandType.Main, HandType.Weak],
        BotType.tt_rating_dev_bot => [HandType.Main, HandType.Weak],
        _ => throw new NotImplementedException(),
    };
    
    public IDictionary<HandType, List<string>> RatingTypeMapping => Type switch
    {
        BotType.tt_rating_bot => RatingTypeMappings.TT,
        BotType.tt_rating_dev_bot => RatingTypeMappings.TT,
        _ => throw new NotImplementedException()
    };
    
    /// <summary>
    /// Returns the configured divider unchanged, with no check here on its value.
    /// </summary>
    public int WinsDivider => Type switch
    {
        BotType.tt_rating_bot => Configuration.WinsDivider,
        BotType.tt_rating_dev_bot => Configuration.WinsDivider,
        _ => throw new NotImplementedException()
    };

    /// <summary>
    /// Both known bot types allow only integer scores.
    /// </summary>
    public bool OnlyIntScoreAllowed => Type switch
    {
        BotType.tt_rating_bot => true,
        BotType.tt_rating_dev_bot => true,
        _ => throw new NotImplementedException(),
    };
    
    /// <summary>
    /// The rating name comes from the caller's translation, so it follows whatever language that
    /// object holds.
    /// </summary>
    public string RatingName(TranslationBase translation) => Type switch
    {
        BotType.tt_rating_bot => translation.Rating_name_TT,
        BotType.tt_rating_dev_bot => translation.Rating_name_TT,
        _ => throw new NotImplementedException()
    };
    
    public string BotFullName(TranslationBase translation) => Type switch
    {
        BotType.tt_rating_bot => translation.Bot_name_TT,
        BotType.tt_rating_dev_bot => translation.Bot_name_TT,
        _ => throw new NotImplementedException()
    };
    
    /// <summary>
    /// Gets the rank mapping dictionary for rating ranges.
    /// </summary>
    public Dictionary<Rank, int> RankRatingMap => Type switch
    {
        BotType.tt_rating_bot => RankMapper.DefaultRanks,
        BotType.tt_rating_dev_bot => RankMapper.DefaultRanks,
        _ => throw new NotImplementedException()
    };
    
    /// <summary>
    /// Gets the rank description for a specific rank.
    /// </summary>
    public string GetRankDescription(Rank rank, TranslationBase translation) => Type switch
    {
        BotType.tt_rating_bot => RankMapper.DefaultRankDescription(rank, translation),
        BotType.tt_rating_dev_bot => RankMapper.DefaultRankDescription(rank, translation),
        _ => throw new NotImplementedException()
    };
}
