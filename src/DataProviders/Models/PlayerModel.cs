/*
 * Maps a player to the Players table, covering Telegram identity, names, locations, email and
 * password fields, language, a linked rttf.eu profile and navigations to chats, hands, tokens,
 * sessions and images. JsonIgnore keeps the locations, password, refresh tokens, sessions and FCM
 * tokens out of Newtonsoft serialization. ToString picks a display name through a fallback chain,
 * and the internal constructor seeds one hand.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using NetTopologySuite.Geometries;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

[Table("Players")]
public class PlayerModel
{
    [Key]
    public int Id { get; set; }
    public long? TelegramUserId { get; set; }
    public string? TelegramUsername { get; set; }
    public string? Name { get; set; }
    [JsonIgnore]
    public Point? Location { get; set; }
    [JsonIgnore]
    public Point? LastGameLocation { get; set; }
    public DateTime? LastTokenDate { get; set; }
    /// <summary>
    /// New players start with ShouldCopyPmToTelegram and UseRttfName on, while IsEmailVerified and
    /// IsPMAllowed start off.
    /// </summary>
    public bool ShouldCopyPmToTelegram { get; set; } = true;
    public bool UseRttfName { get; set; } = true;
    public string? RttfUsername { get; set; }
    public string? CustomName { get; set; }
    public string? Email { get; set; }
    public bool IsEmailVerified { get; set; } = false;
    [MaxLength(255)]
    public string? PendingEmail { get; set; }
    [MaxLength(255)]
    [JsonIgnore]
    public string? Password { get; set; }
    [MaxLength(10)]
    public string? TelegramLanguageCode { get; set; }
    [MaxLength(10)]
    public string? PreferredLanguageCode { get; set; }
    [NotMapped]
    public string? LanguageCode => PreferredLanguageCode ?? TelegramLanguageCode;
    public bool IsPMAllowed { get; set; } = false;
    public DateTime? LastAvatarCheck { get; set; }
    [MaxLength(20)]
    public string? Version { get; set; }

    // External profile (rttf.eu) linking.
    public int? RttfUserId { get; set; }
    /// <summary>
    /// The attribute only tells nullable analysis that RttfUserId is non-null when this is true, so
    /// code setting IsExternal must also set RttfUserId.
    /// </summary>
    [MemberNotNullWhen(true, nameof(RttfUserId))]
    public bool IsExternal { get; set; }
    public bool IsTournamentGuest { get; set; }
    public bool IsRttfProfileConfirmed { get; set; }
    public int? RttfLinkedByPlayerId { get; set; }
    [MaxLength(32)]
    public string? RttfConfirmationCode { get; set; }
    [MaxLength(100)]
    public string? RttfCity { get; set; }

    [Column(TypeName = "tinyint")]
    public HandSide? MainHand { get; set; }
    public int? RttfBornYear { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Country code worked out from the player's locations, and when it was worked out.
    /// </summary>
    [MaxLength(2)]
    public string? ComputedCountryCode { get; set; }
    public DateTime? ComputedCountryAt { get; set; }
    [JsonIgnore]
    public Point? LastChatLocation { get; set; }

    [NotMapped]
    public bool IsExternalOrGuest => this.IsExternal || this.IsTournamentGuest;

    /// <summary>
    /// Collections start empty so callers can add to a new player without null checks.
    /// </summary>
    public IList<ChatModel> AdminChats { get; set; } = new List<ChatModel>();
    public IList<PlayersChatsModel> PlayersChats { get; set; } = new List<PlayersChatsModel>();
    public IList<HandModel> Hands { get; set; } = new List<HandModel>();

    [JsonIgnore]
    public IList<RefreshTokenModel> RefreshTokens { get; set; } = new List<RefreshTokenModel>();

    [JsonIgnore]
    public IList<PlayerSessionModel> Sessions { get; set; } = new List<PlayerSessionModel>();

    [JsonIgnore]
    public IList<FcmTokenModel> FcmTokens { get; set; } = new List<FcmTokenModel>();

    public IList<ImageModel> Images { get; set; } = new List<ImageModel>();

    public PlayerModel()
    {
        // Empty constructor for EF Core
    }

    public override string ToString()
    {
        return ToString(false);
    }

    public string ToString(bool hideTelegramUserId)
    {
        // The name falls back from CustomName to RttfUsername (only if UseRttfName), then Name,
        // then "@" plus TelegramUsername; the concatenation is never null, so a player with no
        // names shows "@". For example, only TelegramUsername "bob" with id 42 gives "@bob (42)",
        // and a null id gives "@bob ()".
        string telegramId = this.TelegramUserId.ToString();
        string username =
            this.CustomName
            ?? (this.UseRttfName ? this.RttfUsername : null)
            ?? this.Name
            ?? "@" + this.TelegramUsername
            ?? "";
            
        return hideTelegramUserId ? username : $"{username} ({telegramId})";
    }

    // Convenience constructor for direct instantiation
    internal PlayerModel(long? telegramUserId, string? telegramUsername, string? name, 
        HandType handType, int rating, byte qualificationPoints, int games, string? languageCode, int playerId = 0)
    {
        // Id and the seeded hand's PlayerId both take playerId, which defaults to 0, the unset key
        // EF uses for new rows.
        this.Id = playerId;
        this.TelegramUserId = telegramUserId;
        this.TelegramUsername = telegramUsername;
        this.Name = name;
        // The given language goes to TelegramLanguageCode, so LanguageCode returns it until
        // PreferredLanguageCode is set.
        this.TelegramLanguageCode = languageCode;
        // Keep previous behavior of seeding first hand
        this.Hands.Add(new HandModel { Player = this, PlayerId = playerId, HandType = handType, Rating = rating, Games = games, QualificationPoints = qualificationPoints });
    }
}
