/*
 * Builds the EF Core context for the bot's MariaDB database. It declares one set per table,
 * configures the MySQL provider with retry on failure, spatial types and a collation interceptor,
 * and adds relationships, indexes and value conversions in OnModelCreating. That method ends with
 * a pass over every entity type. The pass maps enum properties whose column type is a MySQL enum
 * to strings, and it turns optional foreign keys left at ClientSetNull into database SetNull. The
 * pass reads column types and delete behaviours, so it only sees what the explicit configuration
 * above it has set.
 */
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Logging;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// The MariaDB database of the bot. Each instance owns one connection and is disposed by its
/// creator; the tables are created by DataProviders/Schema/schema.sql.
/// </summary>
public class TTRatingDB(ILoggerFactory loggerFactory, string connectionString, bool isDebug) : DbContext
{
    /// <summary>
    /// The server version is fixed so that building a context never opens a connection to detect it.
    /// </summary>
    public static readonly ServerVersion ServerVersion = new MariaDbServerVersion(new Version(10, 11, 0));

    /// <summary>
    /// Each set is queried by the repositories through GetContext. PlayersChatsModel has no set but
    /// is configured as an entity below.
    /// </summary>
    public DbSet<PlayerModel> Players { get; set; }
    public DbSet<HandModel> Hands { get; set; }
    public DbSet<GameModel> Games { get; set; }
    public DbSet<ChatModel> Chats { get; set; }
    public DbSet<DialogModel> Dialogs { get; set; }
    public DbSet<ImportModel> Imports { get; set; }
    public DbSet<ImageModel> Images { get; set; }
    public DbSet<ExceptionLogModel> ExceptionLogs { get; set; }
    public DbSet<SecurityAuditLogModel> SecurityAuditLogs { get; set; }
    public DbSet<RefreshTokenModel> RefreshTokens { get; set; }
    public DbSet<PlayerSessionModel> PlayerSessions { get; set; }
    public DbSet<TelegramTokenModel> TelegramTokens { get; set; }
    public DbSet<FcmTokenModel> FcmTokens { get; set; }
    public DbSet<LoginExchangeTokenModel> LoginExchangeTokens { get; set; }
    public DbSet<AccountRemovalModel> AccountRemovals { get; set; }
    public DbSet<ExternalTournamentModel> ExternalTournaments { get; set; }
    public DbSet<TournamentModel> Tournaments { get; set; }
    public DbSet<TournamentMatchModel> TournamentMatches { get; set; }
    public DbSet<TournamentParticipantModel> TournamentParticipants { get; set; }
    public DbSet<TournamentCoOrganizerModel> TournamentCoOrganizers { get; set; }
    public DbSet<TournamentParticipationTokenModel> TournamentParticipationTokens { get; set; }
    public DbSet<TournamentRoundModel> TournamentRounds { get; set; }
    public DbSet<PrivateMessagesModel> PrivateMessages { get; set; }
    public DbSet<ConfirmationMessageModel> ConfirmationMessages { get; set; }
    public DbSet<ConfirmationMessageGameModel> ConfirmationMessageGames { get; set; }
    public DbSet<StatsSnapshotModel> StatsSnapshots { get; set; }
    public DbSet<IdempotencyKeyModel> IdempotencyKeys { get; set; }
    public DbSet<KeyValueEntryModel> KeyValueStore { get; set; }
    public DbSet<VenueModel> Venues { get; set; }

    /// <summary>
    /// When isDebug is true, parameter values are included in the EF log output.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The retrying strategy is what ExecuteInTransactionAsync runs its transactions under.
        optionsBuilder
            .UseMySql(connectionString, ServerVersion, o => o
                .EnableRetryOnFailure()
                .UseNetTopologySuite())
            .UseLoggerFactory(loggerFactory)
            .AddInterceptors(new ConnectionCollationInterceptor())
            .EnableSensitiveDataLogging(isDebug);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Sets the model-wide default collation and character set. Columns without their own
        // setting inherit them.
        modelBuilder.UseCollation("utf8mb4_general_ci").HasCharSet("utf8mb4");

        modelBuilder.Entity<PlayerModel>(player =>
        {
            // A many-to-many link through a shared-type join table named ChatAdmins, which has no
            // class of its own.
            player.HasMany(p => p.AdminChats).WithMany(c => c.Admins).UsingEntity("ChatAdmins");
            // Full-text index for the name search (EF.Functions.Match).
            player.HasIndex(p => new { p.CustomName, p.Name, p.TelegramUsername, p.RttfUsername }).IsFullText();
            player.HasIndex(p => p.TelegramUserId);
        });

        modelBuilder.Entity<ChatModel>(chat =>
        {
            // One-way reference with no inverse collection on the player.
            chat.HasOne(c => c.LastMessagePlayer).WithMany().HasForeignKey(c => c.LastMessagePlayerId);
            // The unique index makes a second chat row with the same Telegram chat id fail on
            // insert.
            chat.HasIndex(c => c.TelegramChatId).IsUnique();
        });

        modelBuilder.Entity<PlayersChatsModel>(playersChats =>
        {
            // The composite key lets a player-chat pair appear only once.
            playersChats.HasKey(pc => new { pc.PlayersId, pc.ChatsId });
            playersChats.HasOne(pc => pc.Player).WithMany(p => p.PlayersChats).HasForeignKey(pc => pc.PlayersId);
            playersChats.HasOne(pc => pc.Chat).WithMany(c => c.PlayersChats).HasForeignKey(pc => pc.ChatsId);
        });

        // One-to-one with the foreign key on the import side, so each import row points at the
        // hand it produced.
        modelBuilder.Entity<HandModel>()
            .HasOne(h => h.Import).WithOne(i => i.Hand).HasForeignKey<ImportModel>(i => i.HandId);

        modelBuilder.Entity<GameModel>(game =>
        {
            // Valuable: confirmed by both players and not discarded. Virtual, since MariaDB does not
            // store a column computed from one whose foreign key sets null.
            game.Property(g => g.IsValuable)
                .HasComputedColumnSql("`IsConfirmed1` AND `IsConfirmed2` AND `DiscardedById` IS NULL", stored: false);
            // A hand with games is never deleted along with them.
            game.HasOne(g => g.PlayerHand1).WithMany().HasForeignKey(g => g.PlayerHand1Id).OnDelete(DeleteBehavior.Restrict);
            // Deleting a hand that either side of a game references fails instead of cascading.
            game.HasOne(g => g.PlayerHand2).WithMany().HasForeignKey(g => g.PlayerHand2Id).OnDelete(DeleteBehavior.Restrict);
            // Supports finding games by the chat and Telegram message they were posted with.
            game.HasIndex(g => new { g.ChatId, g.TelegramMessageId });
        });

        modelBuilder.Entity<TournamentMatchModel>(match =>
        {
            // Self-references that link bracket matches to the match the winner, or the loser,
            // moves on to; neither has an inverse collection.
            match.HasOne(m => m.NextMatch).WithMany().HasForeignKey(m => m.NextMatchId);
            match.HasOne(m => m.LoserNextMatch).WithMany().HasForeignKey(m => m.LoserNextMatchId);
        });

        modelBuilder.Entity<ConfirmationMessageGameModel>(messageGame =>
        {
            messageGame.HasKey(mg => new { mg.ConfirmationMessageId, mg.GameId });
            // The composite key lets each game appear only once per confirmation message.
            messageGame.HasOne(mg => mg.ConfirmationMessage).WithMany(m => m.Games).HasForeignKey(mg => mg.ConfirmationMessageId);
        });

        modelBuilder.Entity<ConfirmationMessageModel>()
            .HasIndex(m => new { m.TelegramChatId, m.MessageId });

        // The string is stored as its UTF-8 bytes and decoded the same way on read.
        modelBuilder.Entity<DialogModel>()
            .Property(d => d.ICommandClass)
            .HasConversion(s => Encoding.UTF8.GetBytes(s), b => Encoding.UTF8.GetString(b));

        // The comparer compares two dictionaries by their serialized JSON, so changing an entry
        // inside the dictionary is detected as a change. The snapshot copies the top-level
        // dictionary.
        modelBuilder.Entity<ExceptionLogModel>()
            .Property(e => e.AdditionalInfo)
            .HasColumnType("json")
            .HasConversion(
                d => d == null ? null : JsonSerializer.Serialize(d, (JsonSerializerOptions?)null),
                s => s == null ? null : JsonSerializer.Deserialize<Dictionary<string, object>>(s, (JsonSerializerOptions?)null),
                new ValueComparer<Dictionary<string, object>?>(
                    (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions?)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions?)null),
                    d => JsonSerializer.Serialize(d, (JsonSerializerOptions?)null).GetHashCode(),
                    d => d == null ? null : new Dictionary<string, object>(d)));

        // The duplicate-key errors of these two are caught by the callers.
        modelBuilder.Entity<IdempotencyKeyModel>()
            .HasIndex(k => new { k.PlayerId, k.KeyHash }).IsUnique();
        // Only one snapshot row can exist per Kind and Range pair.
        modelBuilder.Entity<StatsSnapshotModel>()
            .HasIndex(s => new { s.Kind, s.Range }).IsUnique();

        // Runs after all explicit configuration, including the join entities configured above.
        foreach (var entityType in modelBuilder.Model.GetEntityTypes())
        {
            foreach (var property in entityType.GetProperties())
            {
                // Enum columns hold the member names; stored as numbers they would be read as
                // 1-based positions in the list.
                var enumType = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
                // Only properties whose configured column type starts with enum( are changed.
                // Other enum properties keep EF's default numeric mapping.
                if (enumType.IsEnum && property.GetColumnType()?.StartsWith("enum(", StringComparison.OrdinalIgnoreCase) == true)
                {
                    property.SetProviderClrType(typeof(string));
                }
            }

            // Deleting a row clears the optional references to it; required ones go with it.
            foreach (var foreignKey in entityType.GetForeignKeys())
            {
                // Foreign keys that were explicitly set, such as the Restrict keys on games, are
                // not ClientSetNull and stay as they are.
                if (!foreignKey.IsRequired && foreignKey.DeleteBehavior == DeleteBehavior.ClientSetNull)
                {
                    foreignKey.DeleteBehavior = DeleteBehavior.SetNull;
                }
            }
        }
    }
}
